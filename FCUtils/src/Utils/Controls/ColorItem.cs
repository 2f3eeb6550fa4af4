/*
 * Holds one editable color setting, shows it as a hex number and writes it to one INI key. A
 * missing default counts as default, and Clone copies both colors through Assign.
 */
using System.Windows.Media;

namespace Utils.Controls
{
	public class ColorItem : ItemBase
	{
		public Color SelectedColor { get; set; }
		public Color? DefaultColor { get; set; }

		public override string DisplayValue
		{
			// X8 pads to eight hex digits, so a value of 0xFF0000 shows as 0x00FF0000.
			get { return "0x" + Func.ToUint(SelectedColor).ToString("X8"); }
		}

		public override bool IsDefault
		{
			get { return this.DefaultColor == null ? true : this.SelectedColor == this.DefaultColor; }
		}

		public override void SaveToIni(IniFile ini)
		{
			ini.SetUInt(Section, Name, Func.ToUint(SelectedColor), 0, "{0:X8}");
		}

		public override ItemBase Clone()
		{
			ColorItem item = new ColorItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is ColorItem src)
			{
				this.SelectedColor = src.SelectedColor;
				this.DefaultColor = src.DefaultColor;
			}
		}
	}
}
