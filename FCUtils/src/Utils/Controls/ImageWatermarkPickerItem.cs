/*
 * Edits an image watermark by copying fields out of a Tp_ImageWatermark in Init and writing them
 * back into that same object in SaveToIni, which then persists it. Init must therefore run before
 * SaveToIni. Assign copies only the editable fields, not the held object.
 */
using System;
using System.Windows;

namespace Utils.Controls
{
	public class ImageWatermarkPickerItem : ItemBase
	{
		/// <summary>
		/// Set by Init and changed in place by SaveToIni.
		/// </summary>
		TaskProcessor.Communicator.Tp_ImageWatermark ptw;

		public string PageRange { get; set; }
		public string ImagePath { get; set; }
		public Position AlignX { get; set; }
		public Position AlignY { get; set; }
		public int OffsetX { get; set; }
		public int OffsetY { get; set; }
		public int RotationAngle { get; set; }
		public decimal ImageSizePercent { get; set; }
		public bool ZOrderForeground { get; set; }

		public void Init(TaskProcessor.Communicator.Tp_ImageWatermark p_ptw)
		{
			ptw = p_ptw;

			PageRange = ptw.pageRange;
			ImagePath = ptw.imagePath;
			AlignX = ptw.horPos;
			AlignY = ptw.verPos;
			// Offsets become whole numbers here, with halves rounded away from zero: 2.5 gives 3
			// and -2.5 gives -3.
			OffsetX = (int)Math.Round(ptw.horOffset, MidpointRounding.AwayFromZero);
			OffsetY = (int)Math.Round(ptw.verOffset, MidpointRounding.AwayFromZero);
			RotationAngle = ptw.rotationAngle;
			ImageSizePercent = ptw.imageSizePercent;
			ZOrderForeground = ptw.zOrderForeground;
		}

		public override string DisplayValue
		{
			get { return ImagePath; }
		}

		public override void SaveToIni(IniFile ini)
		{
			ptw.pageRange = PageRange;
			ptw.imagePath = ImagePath;
			ptw.horPos = AlignX;
			ptw.verPos = AlignY;
			ptw.horOffset = OffsetX;
			ptw.verOffset = OffsetY;
			ptw.rotationAngle = RotationAngle;
			ptw.imageSizePercent = ImageSizePercent;
			ptw.zOrderForeground = ZOrderForeground;
			// The enabled flag is not edited here. It is taken from the Name plus Enabled key
			// already in the INI, false when absent, before Set writes the watermark.
			ptw.enabled = ini.GetBool(Section, Name + "Enabled", false);

			ptw.Set(ini, Section, Name);
		}

		public override ItemBase Clone()
		{
			ImageWatermarkPickerItem item = new ImageWatermarkPickerItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is ImageWatermarkPickerItem src)
			{
				this.PageRange			= src.PageRange;
				this.ImagePath			= src.ImagePath;
				this.AlignX				= src.AlignX;
				this.AlignY				= src.AlignY;
				this.OffsetX			= src.OffsetX;
				this.OffsetY			= src.OffsetY;
				this.RotationAngle		= src.RotationAngle;
				this.ImageSizePercent	= src.ImageSizePercent;
				this.ZOrderForeground	= src.ZOrderForeground;
			}
		}
	}
}
