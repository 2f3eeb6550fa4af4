/*
 * Carries the print options a user can change: source tray, paper size, duplex mode, orientation,
 * color mode, an int and several strings, held as public fields. Each instance is tied to a
 * required Param.
 */
using System;
using System.Windows.Controls;
using Printer.Queues;
using Utils;
using Utils.Controls;

namespace System.Readers
{
    /// <summary>
    /// 印刷時にユーザーが変更可能な項目を取得するクラスです。
    /// </summary>
    public class CreatorReader
    {
		readonly Printer.Definitions.Param m_Utils;
		
		public CreatorReader(Printer.Definitions.Param reference)
        {
			// A null Param is rejected with ArgumentNullException, and since the field is readonly
			// it stays non-null for the object's lifetime.
			m_Utils = reference ?? throw new ArgumentNullException(nameof(reference));
		}
		/// <summary>
		/// Returns null for any spec.
		/// </summary>
		public IniFile DefineMessage(string spec)
		{
			return null;
		}
		public void CallMessage(string key, IniFile b)
		{
		}
		public int candidate;
		public string _Mock;
		public SourceTrayId m_Attribute;
		public PaperSizeId m_Registry;
		public DuplexMode @field;
		public PageOrientation product;
		public PrinterColorMode m_Serializer;
		public string m_Process;
		/// <summary>
		/// Returns null rather than a copy.
		/// </summary>
		internal CreatorReader RestartMessage(){ return null; }
		internal void CompareMessage(CreatorReader config){
		}
	}
}
