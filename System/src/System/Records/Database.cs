/*
 * Wraps a WPF RichTextBox under the same member names as the TextBox wrapper, working on the
 * current selection through TextPointer positions. Offsets here are symbol counts in the
 * FlowDocument, not plain character indexes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;

namespace System.Records
{
	/// <summary>
	/// 再描画制御 (誤動作防止用)
	/// </summary>
	public class Database : Mocks.CollectionMessageMock
	{
		RichTextBox _Item;
		TextRange context;
		public Database(RichTextBox item) : base()
		{
			_Item = item;
		}

		public string CalculateBroadcaster() { return _Item.Selection.Text; }
		public int ComputeBroadcaster() { return _Item.Selection.Text.Length; }
		/// <summary>
		/// Measures from the document start to the selection end. Element boundaries count as
		/// symbols too, so the result can be larger than the number of characters before that
		/// point.
		/// </summary>
		public int InterruptBroadcaster() { return _Item.CaretPosition.DocumentStart.GetOffsetToPosition(_Item.Selection.End); }
		/// <summary>
		/// Extends the selection one symbol forward from its start. At the document end
		/// GetPositionAtOffset yields null, so the selection collapses to its start.
		/// </summary>
		public void ConcatBroadcaster() { _Item.Selection.Select(_Item.Selection.Start, CreateClass(_Item.Selection.Start, 1) ?? _Item.Selection.Start); }
		public void ResolveBroadcaster() => _Item.SelectAll();
		/// <summary>
		/// The body is empty, so neither argument changes the selection.
		/// </summary>
		public void CustomizeBroadcaster(int task_High, int position_vis)
		{
		}
		void PushClass(object sender, RoutedEventArgs cust)
		{
		}
		/// <summary>
		/// Ignores start and length and replaces whatever is currently selected.
		/// </summary>
		public void Replace(int start, int length, string ReplaceWith) => _Item.Selection.Text = ReplaceWith;
		static TextPointer CreateClass(TextPointer value, int no__attr)
		{
			return value.GetPositionAtOffset(no__attr, LogicalDirection.Forward);
		}
		/// <summary>
		/// Returns a signed offset, which is negative when second lies before last.
		/// </summary>
		static int SetupClass(TextPointer last, TextPointer second) => last.GetOffsetToPosition(second);
	}
}
