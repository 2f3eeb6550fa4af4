/*
 * Edits a text watermark. Init copies the fields of a Tp_TextWatermark, including its font and
 * colors, into editable properties and keeps that object. SaveToIni writes them back into the same
 * object and lets it persist itself. Colors travel as uint values converted to and from brushes.
 * Init has to come first, since both saving and the default test use the held object.
 */
using System.Windows;
using System.Windows.Media;

namespace Utils.Controls
{
	public class TextWatermarkPickerItem : ItemBase
	{
		/// <summary>
		/// Shared with the caller that passed it to Init, so SaveToIni changes that object in
		/// place.
		/// </summary>
		TaskProcessor.Communicator.Tp_TextWatermark ptw;

		public bool ForPrinting { get; set; }
		public string Text { get; set; }
		public Position AlignX { get; set; }
		public Position AlignY { get; set; }
		public decimal OffsetX { get; set; }
		public decimal OffsetY { get; set; }
		public Measurement.Unit Unit { get; set; }
		public int RotationAngle { get; set; }
		public string Family { get; set; }
		public decimal Size { get; set; }
		public Measurement.Unit SizeUnit { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public bool Underline { get; set; }
		public bool ZOrderForeground { get; set; }
		public bool IgnoreHardMarginsOnPage { get; set; }
		public SolidColorBrush TextColor { get; set; }
		public SolidColorBrush BackgroundColor { get; set; }

		public TaskProcessor.Communicator.Tp_TextWatermark DefaultWatermark { get; set; }

		public void Init(TaskProcessor.Communicator.Tp_TextWatermark p_ptw)
		{
			ptw = p_ptw;

			// ForPrinting is only read from the watermark. SaveToIni does not write it back.
			ForPrinting = ptw.forPrinting;
			Text = ptw.template;
			AlignX = ptw.horPos;
			AlignY = ptw.verPos;
			OffsetX = ptw.horOffset;
			OffsetY = ptw.verOffset;
			Unit = ptw.units;
			RotationAngle = ptw.rotationAngle;
			ZOrderForeground = ptw.zOrderForeground;
			IgnoreHardMarginsOnPage = ptw.ignoreHardMarginsOnPage;

			Family = ptw.font.family;
			Size = ptw.font.size;
			SizeUnit = ptw.font.sizeUnit;
			Bold = ptw.font.IsBold;
			Italic = ptw.font.italic;
			Underline = ptw.font.underline;
			TextColor = new SolidColorBrush(Func.ToColor(ptw.font.color));

			BackgroundColor = new SolidColorBrush(Func.ToColor(ptw.backgroundColor));
		}

		public override string DisplayValue
		{
			get { return Text; }
		}

		public override bool IsDefault
		{
			// The default is compared with the held object, which changes only in SaveToIni. Edits
			// made since Init or the last save therefore do not affect this result.
			get { return this.DefaultWatermark == null ? true : this.DefaultWatermark.Equals(ptw); }
		}

		public override void SaveToIni(IniFile ini)
		{
			ptw.template = Text;
			ptw.horPos = AlignX;
			ptw.verPos = AlignY;
			ptw.horOffset = OffsetX;
			ptw.verOffset = OffsetY;
			ptw.units = Unit;
			ptw.rotationAngle = RotationAngle;
			ptw.ignoreHardMarginsOnPage = IgnoreHardMarginsOnPage;
			ptw.zOrderForeground = ZOrderForeground;
			ptw.font.family = Family;
			ptw.font.size = Size;
			ptw.font.sizeUnit = SizeUnit;
			// Bold goes through SetBold rather than a field, matching the IsBold read in Init.
			ptw.font.SetBold(Bold);
			ptw.font.italic = Italic;
			ptw.font.underline = Underline;
			ptw.font.color = Func.ToUint(TextColor.Color);
			ptw.backgroundColor = Func.ToUint(BackgroundColor.Color);
			// The enabled flag is read from the Name plus Enabled key already in the INI, false
			// when absent. It is not among the edited fields.
			ptw.enabled = ini.GetBool(Section, Name + "Enabled", false);

			ptw.Set(ini, Section, Name);
		}

		public override ItemBase Clone()
		{
			TextWatermarkPickerItem item = new TextWatermarkPickerItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is TextWatermarkPickerItem src)
			{
				this.ForPrinting = src.ForPrinting;
				this.Text = src.Text;
				this.AlignX = src.AlignX;
				this.AlignY = src.AlignY;
				this.OffsetX = src.OffsetX;
				this.OffsetY = src.OffsetY;
				this.Unit = src.Unit;
				this.RotationAngle = src.RotationAngle;
				this.IgnoreHardMarginsOnPage = src.IgnoreHardMarginsOnPage;
				this.ZOrderForeground = src.ZOrderForeground;
				this.Family = src.Family;
				this.Size = src.Size;
				this.SizeUnit = src.SizeUnit;
				this.Bold = src.Bold;
				this.Italic = src.Italic;
				this.Underline = src.Underline;
				this.TextColor = src.TextColor;
				this.BackgroundColor = src.BackgroundColor;
				// The default is copied. The watermark object from Init is not, so a clone needs
				// Init before it can be saved.
				this.DefaultWatermark = src.DefaultWatermark?.Clone();
			}
		}
	}
}
