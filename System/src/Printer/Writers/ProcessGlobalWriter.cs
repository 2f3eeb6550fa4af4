/*
 * Wraps a WPF TextBox and exposes its text, selection length and caret index. It can also set,
 * select all or replace the selection, and it derives from CollectionMessageMock.
 */
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Printer.Writers
{
	/// <summary>
	/// 再描画制御 (誤動作防止用)
    /// </summary>
	public class ProcessGlobalWriter : System.Mocks.CollectionMessageMock
	{
		TextBox _Model;
		public ProcessGlobalWriter(TextBox info) : base()
		{
			_Model = info;
		}

		public string CalculateBroadcaster() { return _Model.Text; }
		public int ComputeBroadcaster() { return _Model.SelectionLength; }
		public int InterruptBroadcaster() { return _Model.CaretIndex; }
		/// <summary>
		/// Leaves SelectionStart where it is and makes the selected span one character long.
		/// </summary>
		public void ConcatBroadcaster() { _Model.SelectionLength = 1; }
		public void ResolveBroadcaster() => _Model.SelectAll();
		/// <summary>
		/// Selection and caret are reset to zero first, then only non-negative arguments are
		/// applied. For example, (3, -1) gives start 3 and length 0, and (-1, 2) selects the first
		/// two characters.
		/// </summary>
		public void CustomizeBroadcaster(int init, int positionresult)
		{
			_Model.SelectionStart = 0;
			_Model.SelectionLength = 0;
			_Model.CaretIndex = 0;
			if (init >= 0) _Model.SelectionStart = init;
			if (positionresult >= 0) _Model.SelectionLength = positionresult;
			
		}
		/// <summary>
		/// Selects the range first so that assigning SelectedText overwrites exactly that range
		/// with the new text.
		/// </summary>
		public void Replace(int start, int length, string ReplaceWith)
		{
			_Model.Select(start, length);
			_Model.SelectedText = ReplaceWith;
		}
	}
}
