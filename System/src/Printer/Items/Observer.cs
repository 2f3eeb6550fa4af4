/*
 * Holds two strings, two integers and a CreatorReader as public fields, and ReadMessage does no
 * work and always returns true.
 */
using Printer.Queues;
using System.Readers;

namespace Printer.Items
{
	/// <summary>
    /// アプリケーションの設定や設定パス等を取得する処理を行います。
    /// </summary>
	public class Observer
    {
		public string interceptor;
		public string _Manager;

		public int strategy;
		public int m_Comparator;

		public bool ReadMessage() { return true; }

		public CreatorReader consumer;
	}
}
