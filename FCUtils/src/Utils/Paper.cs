using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Utils
{
	/// <summary>Paper descriptions, sizes kept in inches.</summary>
	public static class Paper
	{
		/// <summary>Standard formats come before Custom.</summary>
		public enum Format { Letter, A3, A4, Custom, Default }

		/// <summary>
		/// One paper choice with its size in inches. Default has no size and keeps -1 x -1.
		/// </summary>
		public class PD
		{
			public Format format;
			public decimal inchX, inchY;
			public string name;

			/// <summary>The Default format: no size of its own (-1 x -1).</summary>
			public PD() : this(Format.Default, -1, -1) { }

			public PD(Format f)
			{
				// The table entries must use the three-argument constructor, because pd is still
				// null while the table is built.
				var std = pd.FirstOrDefault(x => x.format == f);
				format = f;
				inchX = std?.inchX ?? -1;
				inchY = std?.inchY ?? -1;
				name = std?.name ?? f.ToString();
			}

			public PD(Format f, decimal inchX, decimal inchY)
			{
				format = f;
				this.inchX = inchX;
				this.inchY = inchY;
				name = f.ToString();
			}

			/// <summary>
			/// A shallow copy is enough, since every field is a value or an immutable string.
			/// </summary>
			public PD Clone() => (PD)MemberwiseClone();

			/// <summary>Stored as the format name, then the width and height in inches.</summary>
			public void SetToIni(IniFile ini, string section, string entry)
			{
				ini.SetString(section, entry, format.ToString(), 0);
				ini.SetFloat(section, entry, inchX, 1);
				ini.SetFloat(section, entry, inchY, 2);
			}

			public void GetFromIni(IniFile ini, string section, string entry, string defFormatName)
			{
				var f = ini.GetString(section, entry, defFormatName).TryEnumParse(Format.Default);
				// Only Custom reads the stored width and height. Standard formats take their sizes
				// from the table again, so edited sizes in the file are ignored.
				var r = f == Format.Custom ? new PD(f, ini.GetFloat(section, entry, -1, 1), ini.GetFloat(section, entry, -1, 2)) : new PD(f);
				// Fields are copied into this instance, so existing references see the loaded
				// values.
				format = r.format;
				inchX = r.inchX;
				inchY = r.inchY;
				name = r.name;
			}

			public static PD FromIni(IniFile ini, string section, string entry, string defFormatName)
			{
				var r = new PD();
				r.GetFromIni(ini, section, entry, defFormatName);
				return r;
			}

			public override string ToString()
				=> format == Format.Default ? "Default" : format == Format.Custom
					? string.Format(CultureInfo.InvariantCulture, "{0:0.##} x {1:0.##} inch", inchX, inchY) : name;
		}

		/// <summary>
		/// Metric sizes are in inches: A4 is 210 / 25.4, about 8.27, by 297 / 25.4, about 11.69.
		/// </summary>
		public static readonly IEnumerable<PD> pd = new[]
		{
			new PD(Format.Letter, 8.5m, 11m),
			new PD(Format.A3, 297m / 25.4m, 420m / 25.4m),
			new PD(Format.A4, 210m / 25.4m, 297m / 25.4m),
		};

		/// <summary>Letter where the region measures in inches (US), A4 elsewhere.</summary>
		public static PD GetDefaultPaperForRegion()
			=> new PD(RegionInfo.CurrentRegion.IsMetric ? Format.A4 : Format.Letter);
	}

	public static class Measurement
	{
		public enum Unit { Pixel, Percent, Inch, Millimeter, Centimeter, Point_72i, Point_100i, Pica }

		/// <summary>
		/// Units per inch. Percent yields 0, which Convert treats as no conversion.
		/// </summary>
		private static decimal PerInch(decimal dpi, Unit u)
		{
			switch (u)
			{
				case Unit.Pixel: return dpi;
				case Unit.Inch: return 1;
				case Unit.Millimeter: return 25.4m;
				case Unit.Centimeter: return 2.54m;
				case Unit.Point_72i: return 72;
				case Unit.Point_100i: return 100;
				case Unit.Pica: return 6;
				default: return 0;
			}
		}

		/// <summary>Converts a length; pixels use dpi. Percent has no length and is returned as is.</summary>
		public static decimal Convert(decimal dpi, Unit from, decimal value, Unit to)
		{
			decimal f = PerInch(dpi, from), t = PerInch(dpi, to);
			// Values go through inches. 25.4 mm becomes 25.4 / 25.4 * 72 = 72 points, and 2 inches
			// at 96 dpi becomes 192 pixels.
			return from == to || f == 0 || t == 0 ? value : value / f * t;
		}

		public static string GetShortName(Unit u)
		{
			switch (u)
			{
				case Unit.Millimeter: return "mm";
				case Unit.Centimeter: return "cm";
				case Unit.Inch: return "inch";
				case Unit.Pixel: return "px";
				case Unit.Percent: return "%";
				// Both point kinds and Pica all get the "pt" label.
				default: return "pt";
			}
		}
	}
}
