/*
 * Wraps a CustomDialogData whose Dialog supplies the shown text and the default test, while saving
 * is left to the data object itself. Clone shares the same data object rather than copying it.
 */
using System.Windows;

namespace Utils.Controls
{
	public abstract class CustomDialogData
	{
		public abstract void SaveToIni(IniFile ini);
		public CustomDialogPickerBase Dialog { get; set; }
	}

	public class CustomDialogPickerItem : ItemBase
	{
		public CustomDialogData Data { get; set; }

		public CustomDialogPickerBase Dialog
		{
			get { return this.Data?.Dialog; }
			set { /*NOP*/ }
		}

		public override string DisplayValue
		{
			get { return Data.Dialog.Title; }
		}

		public override bool IsDefault
		{
			// A normal title weight is read as the default state.
			get { return Data.Dialog.TitleFontWeight == FontWeights.Normal; }
		}

		public override void SaveToIni(IniFile ini)
		{
			Data.SaveToIni(ini);
		}

		public override ItemBase Clone()
		{
			CustomDialogPickerItem item = new CustomDialogPickerItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is CustomDialogPickerItem src)
			{
				Data			= src.Data;
			}
		}
	}
}
