/*
 * Holds a paper size and its default as Paper.PD objects, with their text forms serving for
 * display and for the default test. With no PaperSize, the display is empty and SaveToIni writes
 * nothing.
 */
using System.Windows;

namespace Utils.Controls
{
	public class PaperSizeItem : ItemBase
	{
		public Paper.PD PaperSize { get; set; }
		public Paper.PD DefaultPaperSize { get; set; }
		public Measurement.Unit Unit { get; set; }

		public Visibility DefaultRbtVisibility { get; set; }

		public override string DisplayValue
		{
			get { return PaperSize?.ToString() ?? ""; }
		}

		public override bool IsDefault
		{
			// Defaults compare by text form, so two separate objects with equal text count as
			// equal.
			get { return this.DefaultPaperSize == null ? true : this.DefaultPaperSize.ToString() == this.PaperSize.ToString(); }
		}

		public override void SaveToIni(IniFile ini)
		{
			PaperSize?.SetToIni(ini, Section, Name);
		}

		public override ItemBase Clone()
		{
			PaperSizeItem item = new PaperSizeItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is PaperSizeItem src)
			{
				this.PaperSize = src.PaperSize;
				this.DefaultPaperSize = src.DefaultPaperSize;
				this.Unit = src.Unit;
				this.DefaultRbtVisibility = src.DefaultRbtVisibility;
			}
		}
	}
}
