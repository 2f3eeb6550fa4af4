/*
 * Keeps a font choice as separate fields, renders them as one comma-separated line, and saves them
 * as seven indexed values under one INI key. IsDefault compares that line with the text form of
 * DefaultFont, so the two formats must match field by field.
 */
using System.Windows.Media;

namespace Utils.Controls
{
	public class FontPickerItem : ItemBase
	{
		public string Family { get; set; }
		public decimal Size { get; set; }
		public Measurement.Unit SizeUnit { get; set; } = Measurement.Unit.Point_72i;
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public bool Underline { get; set; }
		public SolidColorBrush TextColor { get; set; }

		public TaskProcessor.Communicator.Tp_Font DefaultFont { get; set; }

		public override string DisplayValue
		{
			get
			{
				// The comma swap keeps the decimal point fixed, so 10,5 under a comma culture
				// still shows as 10.5. TextColor must be set before this runs.
				return
					$"{Family}, {Size.ToString().Replace(',', '.')}, " +
					$"{SizeUnit}, {Bold}, {Italic}, {Underline}, " +
					$"0x{Func.ToUint(TextColor.Color).ToString("X8")}";
			}
		}

		public override bool IsDefault
		{
			get { return this.DefaultFont == null ? true : this.DefaultFont.ToString() == DisplayValue; }
		}

		public override void SaveToIni(IniFile ini)
		{
			ini.SetString(Section, Name, Family, 0);
			ini.SetFloat(Section, Name, Size, 1);
			// Bold is stored as a weight, 800 or 400.
			ini.SetInt(Section, Name, Bold ? 800 : 400, 2);
			ini.SetBool(Section, Name, Italic, 3);
			ini.SetBool(Section, Name, Underline, 4);
			ini.SetUInt(Section, Name, Func.ToUint(TextColor.Color), 5, "{0:X8}");
			ini.SetInt(Section, Name, (int)SizeUnit, 6);
		}

		public override ItemBase Clone()
		{
			FontPickerItem item = new FontPickerItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is FontPickerItem src)
			{
				this.Family = src.Family;
				this.Size = src.Size;
				this.Bold = src.Bold;
				this.Italic = src.Italic;
				this.Underline = src.Underline;
				// The brush reference is shared, not copied.
				this.TextColor = src.TextColor;
				this.SizeUnit = src.SizeUnit;
				// A copy, so the clone's default does not change with the source's.
				this.DefaultFont = src.DefaultFont?.Clone();
			}
		}
	}
}
