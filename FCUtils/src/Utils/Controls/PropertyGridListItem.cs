/*
 * Holds a nested grid and its IniFile result, and saves that result as a UTF-16 encoded blob under
 * one key, skipping the write when there is no result.
 */
using System;
using System.Text;
using System.Windows;

namespace Utils.Controls
{
	public class PropertyGridListItem : ItemBase
	{
		public PropertyItemList SubGrid { get; set; }
		public IniFile Result { get; set; }
		public Func<IniFile, string> MakeTitle { get; set; }

		public override void SaveToIni(IniFile ini)
		{
			if (Result != null)
				ini.SetBlob(Section, Name, Encoding.Unicode.GetBytes(Result.ToString()));
		}

		public override ItemBase Clone()
		{
			PropertyGridListItem item = new PropertyGridListItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is PropertyGridListItem src)
			{
				// SubGrid must be set on the source. The MakeTitle delegate is shared, not copied.
				this.SubGrid = src.SubGrid.Clone();
				this.Result = src.Result?.Clone();
				this.MakeTitle = src.MakeTitle;
			}
		}
	}
}
