/*
 * Defines setting records that load themselves from and save themselves to a Utils.IniFile under a
 * caller-chosen section and entry-name prefix, so one class can serve several places in one file.
 * Tp_Margins and Tp_Font each pack their values into a single entry picked by index, while
 * Tp_TextWatermark spreads values over separate prefix-plus-suffix entries and nests its font
 * under prefix + "Font". Get and Set must use matching names and indices. Clone gives an
 * independent copy, Assign overwrites in place and Equals compares field by field; these Equals
 * methods are overloads, not overrides, so object.Equals and hashing still use reference identity.
 */
using System;
using System.Text;

using Utils;

namespace TaskProcessor.Communicator
{
    public class Tp_RecurseSubfolders
    {
        public bool recurseSubfolders;
        public string subfolderExcludeMasks;

        /// <summary>
        /// Returns false for a null rhs or differing flags. Masks that are both null or empty count
        /// as equal, so null and "" match. Otherwise == compares them ordinally, so "*.tmp" and
        /// "*.TMP" differ, and masks are compared even when both flags are false.
        /// </summary>
        public bool Equals(in Tp_RecurseSubfolders rhs)
        {
            if (rhs != null)
            {
                if (recurseSubfolders != rhs.recurseSubfolders)
                    return false;

                if ((Utils.StringExtensions.IsNullOrEmpty(subfolderExcludeMasks) && Utils.StringExtensions.IsNullOrEmpty(rhs.subfolderExcludeMasks)))
                    return true;

                return subfolderExcludeMasks == rhs.subfolderExcludeMasks;
            }
            return false;
        }
    }

    public class Tp_Margins
    {
        public decimal left;
        public decimal top;
        public decimal right;
        public decimal bottom;

        public static Tp_Margins FromIni(Utils.IniFile ini, string section, string entryNamePrefix, decimal l, decimal t, decimal r, decimal b)
        {
            var obj = new Tp_Margins(); obj.Get(ini, section, entryNamePrefix, l, t, r, b); return obj;
        }

        public Tp_Margins Clone()
        {
            return new Tp_Margins()
            {
                left = this.left,
                top = this.top,
                right = this.right,
                bottom = this.bottom,
            };
        }

        /// <summary>
        /// All four values share one entry named prefix + "Margins", at index 0 to 3 in left, top,
        /// right, bottom order; with prefix "Page" the entry is "PageMargins". Set writes the same
        /// indices, so the order must stay identical in both methods.
        /// </summary>
        public void Get(Utils.IniFile ini, string section, string entryNamePrefix, decimal l, decimal t, decimal r, decimal b)
        {
            var entryName = entryNamePrefix + "Margins";
            this.left = ini.GetFloat(section, entryName, l, 0);
            this.top = ini.GetFloat(section, entryName, t, 1);
            this.right = ini.GetFloat(section, entryName, r, 2);
            this.bottom = ini.GetFloat(section, entryName, b, 3);
        }

        public void Set(Utils.IniFile ini, string section, string entryNamePrefix)
        {
            var entryName = entryNamePrefix + "Margins";
            ini.SetFloat(section, entryName, this.left, 0);
            ini.SetFloat(section, entryName, this.top, 1);
            ini.SetFloat(section, entryName, this.right, 2);
            ini.SetFloat(section, entryName, this.bottom, 3);
        }
    }

    public class Tp_Font
    {
        public string family = "Consolas";
        public decimal size = 11.0m;
        /// <summary>
        /// Derived from weight, not stored: only 800 and above counts, so a weight of 700 reads as
        /// not bold.
        /// </summary>
        public bool IsBold { get { return this.weight >= 800; } }
        public int weight = 400;
        public bool italic = false;
        public bool underline = false;
        public UInt32 color = 0xFF000000u;
        public Utils.Measurement.Unit sizeUnit = Utils.Measurement.Unit.Point_72i;

        /// <summary>
        /// Collapses boldness to two weights, so SetBold(false) on 900 leaves 400 and SetBold(true)
        /// on 600 leaves 800; any other weight is lost.
        /// </summary>
        public void SetBold(bool bold)
        {
            this.weight = bold ? 800 : 400;
        }

        public override string ToString()
        {
            // Size is formatted in the current culture and then commas become dots, so 11.5 in a
            // comma culture prints as "11.5" rather than "11,5". Colour is shown as eight hex
            // digits and boldness as True or False, so the exact weight does not appear.
            return string.Format("{0}, {1}, {2}, {3}, {4}, {5}, 0x{6}", family, size.ToString().Replace(',', '.'), sizeUnit, IsBold, italic, underline, color.ToString("X8")); ;
        }

        public static Tp_Font FromIni(Utils.IniFile ini, string section, string entryNamePrefix = "")
        {
            var obj = new Tp_Font(); obj.Get(in ini, section, entryNamePrefix); return obj;
        }

        public Tp_Font Clone()
        {
            var obj = new Tp_Font()
            {
                family = this.family,
                size = this.size
            };

            obj.sizeUnit = this.sizeUnit;
            obj.weight = this.weight;
            obj.italic = this.italic;
            obj.underline = this.underline;
            obj.color = this.color;

            return obj;
        }

        /// <summary>
        /// Seven values share one entry named prefix + "Font": 0 family, 1 size, 2 weight, 3
        /// italic, 4 underline, 5 colour, 6 size unit. The fallbacks passed here match the field
        /// initializers.
        /// </summary>
        public void Get(in Utils.IniFile ini, string section, string entryNamePrefix)
        {
            var entryName = entryNamePrefix + "Font";

            this.family = ini.GetString(section, entryName, "Consolas", 0);
            this.size = ini.GetFloat(section, entryName, 11.0m, 1);
            this.weight = ini.GetInt(section, entryName, 400, 2);
            this.italic = ini.GetBool(section, entryName, false, 3);
            this.underline = ini.GetBool(section, entryName, false, 4);
            this.color = ini.GetUInt(section, entryName, 0xFF000000u, 5);
            this.sizeUnit = (Utils.Measurement.Unit)ini.GetInt(section, entryName, (int)Utils.Measurement.Unit.Point_72i, 6);
        }

        public void Set(Utils.IniFile ini, string section, string entryNamePrefix)
        {
            var entryName = entryNamePrefix + "Font";
            ini.SetString(section, entryName, this.family, 0);
            ini.SetFloat(section, entryName, this.size, 1);
            ini.SetInt(section, entryName, this.weight, 2);
            ini.SetBool(section, entryName, this.italic, 3);
            ini.SetBool(section, entryName, this.underline, 4);
            ini.SetUInt(section, entryName, this.color, 5, "{0:X8}");
            ini.SetInt(section, entryName, (int)this.sizeUnit, 6);
        }

        /// <summary>
        /// Copies into this existing instance instead of replacing it, so anyone holding a
        /// reference to this font sees the new values; a null rhs changes nothing.
        /// </summary>
        public void Assign(in Tp_Font rhs)
        {
            if (rhs != null)
            {
                this.family = rhs.family;
                this.size = rhs.size;
                this.sizeUnit = rhs.sizeUnit;
                this.weight = rhs.weight;
                this.italic = rhs.italic;
                this.underline = rhs.underline;
                this.color = rhs.color;
            }
        }

        /// <summary>
        /// Compares the raw weight, not IsBold, so weights 400 and 700 differ even though neither
        /// is bold. The family comparison is ordinal and case-sensitive.
        /// </summary>
        public bool Equals(in Tp_Font rhs)
        {
            return rhs != null &&
                this.family == rhs.family &&
                this.size == rhs.size &&
                this.sizeUnit == rhs.sizeUnit &&
                this.weight == rhs.weight &&
                this.italic == rhs.italic &&
                this.underline == rhs.underline &&
                this.color == rhs.color;
        }
    }

    public class Tp_TextWatermark
	{
		public bool enabled = false;
		public bool forPrinting = true;
		public string pageRange = "all";
		public Tp_Font font = new Tp_Font();
		public Utils.Position horPos = Position.super;
		public Utils.Position verPos = Position.super;
		public decimal horOffset;
		public decimal verOffset;
		public Utils.Measurement.Unit units = Utils.Measurement.Unit.Percent;
		public int rotationAngle = 0;
		public bool rotationClockwise = true;
		public UInt32 backgroundColor = 0xFFFFFFFFu;
		public bool ignoreHardMarginsOnPage;
		public string template = "";
		public bool zOrderForeground = true;
		public string url = null;

		public static Tp_TextWatermark FromIni(Utils.IniFile ini, string section, string entryNamePrefix)
		{
			var obj = new Tp_TextWatermark(); obj.Get(ini, section, entryNamePrefix); return obj;
		}

		public Tp_TextWatermark Clone()
		{
			// Deep copy: the font is cloned, not shared, so changing the copy's font leaves the
			// source alone. In an object initializer the unqualified rotationAngle on the right
			// resolves to this instance's field, so it is copied like the rest.
			var res = new Tp_TextWatermark()
			{
				enabled = this.enabled,
				forPrinting = this.forPrinting,
                pageRange = this.pageRange,
                font = this.font.Clone(),
                backgroundColor = this.backgroundColor,
                rotationAngle = rotationAngle,
                rotationClockwise = this.rotationClockwise,
                horPos = this.horPos,
                verPos = this.verPos,
                horOffset = this.horOffset,
                verOffset = this.verOffset,
                units = this.units,
                ignoreHardMarginsOnPage = this.ignoreHardMarginsOnPage,
                template = this.template,
                zOrderForeground = this.zOrderForeground,
                url = this.url,
            };

			return res;
		}

		/// <summary>
		/// Each value sits in its own entry named prefix + suffix at index 0, except the font,
		/// which fills the single entry prefix + "Font". With prefix "Wm" the entries are
		/// WmEnabled, WmPageRange, WmFont and so on.
		/// </summary>
		public void Get(Utils.IniFile ini, string section, string entryNamePrefix = "")
		{
			this.enabled = ini.GetBool(section, entryNamePrefix + "Enabled", false, 0);

			this.pageRange = ini.GetString(section, entryNamePrefix + Common.en_PageRange, "all", 0);

			this.font.Get(in ini, section, entryNamePrefix);

			this.backgroundColor = ini.GetUInt(section, entryNamePrefix + "BackgroundColor", 0xFFFFFFFFu, 0);

			this.rotationAngle = ini.GetInt(section, entryNamePrefix + "RotationAngle", 0, 0);
			
			this.rotationClockwise = ini.GetBool(section, entryNamePrefix + "RotationClockwise", true, 0);

			this.horPos = (Utils.Position)ini.GetInt(section, entryNamePrefix + "HorPos", (int)Position.super, 0);

			this.verPos = (Utils.Position)ini.GetInt(section, entryNamePrefix + "VerPos", (int)Position.super, 0);

			this.horOffset = ini.GetFloat(section, entryNamePrefix + Common.en_HorOffset, 0.0m, 0);

			this.verOffset = ini.GetFloat(section, entryNamePrefix + Common.en_VerOffset, 0.0m, 0);

			this.units = (Utils.Measurement.Unit)ini.GetInt(section, entryNamePrefix + "Units", (int)Utils.Measurement.Unit.Percent, 0);

			this.template = ini.GetString(section, entryNamePrefix + "Template", "", 0);

			// After Get the template is never empty, because an empty result becomes
			// "{srcfilepageno}"; a freshly constructed or assigned instance can still hold "".
			if (this.template.IsNullOrEmpty()) this.template = "{srcfilepageno}";

			this.zOrderForeground = ini.GetBool(section, entryNamePrefix + "ZOrderForeground", true, 0);

			this.url = ini.GetString(section, entryNamePrefix + "Url", (string)null, 0);

			// forPrinting must be read before the test below. When it is false,
			// ignoreHardMarginsOnPage is not read and keeps whatever value this instance already
			// held, rather than falling back to false.
			this.forPrinting = ini.GetBool(section, entryNamePrefix + "ForPrinting", true, 0);

			if (this.forPrinting)
			{
				this.ignoreHardMarginsOnPage = ini.GetBool(section, entryNamePrefix + "IgnoreHardMarginsOnPage", false, 0);
			}
		}

		public void Set(Utils.IniFile ini, string section, string entryNamePrefix = "")
		{
			ini.SetBool(section, entryNamePrefix + "Enabled", this.enabled, 0);

			ini.SetString(section, entryNamePrefix + Common.en_PageRange, this.pageRange, 0);

			this.font.Set(ini, section, entryNamePrefix);

			ini.SetUInt(section, entryNamePrefix + "BackgroundColor", this.backgroundColor, 0, "{0:X8}");

			ini.SetInt(section, entryNamePrefix + "RotationAngle", this.rotationAngle);
			
			ini.SetBool(section, entryNamePrefix + "RotationClockwise", this.rotationClockwise);

			ini.SetInt(section, entryNamePrefix + "HorPos", (int)this.horPos);

			ini.SetInt(section, entryNamePrefix + "VerPos", (int)this.verPos);

			ini.SetFloat(section, entryNamePrefix + Common.en_HorOffset, this.horOffset);

			ini.SetFloat(section, entryNamePrefix + Common.en_VerOffset, this.verOffset);

			ini.SetInt(section, entryNamePrefix + "Units", (int)this.units);

			ini.SetString(section, entryNamePrefix + "Template", this.template);

			ini.SetBool(section, entryNamePrefix + "ZOrderForeground", this.zOrderForeground);

			ini.SetString(section, entryNamePrefix + "Url", this.url);

			ini.SetBool(section, entryNamePrefix + "ForPrinting", this.forPrinting);

			// Mirrors Get: with forPrinting false nothing is written for ignoreHardMarginsOnPage,
			// so a value stored earlier is left in the file unchanged.
			if (this.forPrinting)
			{
				ini.SetBool(section, entryNamePrefix + "IgnoreHardMarginsOnPage", this.ignoreHardMarginsOnPage);
			}
		}

		/// <summary>
		/// Overwrites in place and copies the font through Tp_Font.Assign, so the font object
		/// already held here is kept rather than swapped for rhs's own; a null rhs changes nothing.
		/// </summary>
		public void Assign(in Tp_TextWatermark rhs)
		{
			if (rhs != null)
			{
				this.enabled = rhs.enabled;
				this.forPrinting = rhs.forPrinting;
				this.pageRange = rhs.pageRange;
				this.font.Assign(in rhs.font);
				this.backgroundColor = rhs.backgroundColor;
				this.rotationAngle = rhs.rotationAngle;
				this.rotationClockwise = rhs.rotationClockwise;
				this.horPos = rhs.horPos;
				this.verPos = rhs.verPos;
				this.horOffset = rhs.horOffset;
				this.verOffset = rhs.verOffset;
				this.units = rhs.units;
				this.ignoreHardMarginsOnPage = rhs.ignoreHardMarginsOnPage;
				this.template = rhs.template;
				this.zOrderForeground = rhs.zOrderForeground;
				this.url = rhs.url;
			}
		}

        /// <summary>
        /// Covers every field, the nested font through Tp_Font.Equals. url goes through the
        /// StatesEqual helper instead of ==, so its null handling follows that helper.
        /// </summary>
        public bool Equals(in Tp_TextWatermark rhs)
        {
            return rhs != null &&
                this.enabled == rhs.enabled &&
                this.forPrinting == rhs.forPrinting &&
                this.pageRange == rhs.pageRange &&
                this.font.Equals(in rhs.font) &&
                this.backgroundColor == rhs.backgroundColor &&
                this.rotationAngle == rhs.rotationAngle &&
                this.rotationClockwise == rhs.rotationClockwise &&
                this.horPos == rhs.horPos &&
                this.verPos == rhs.verPos &&
                this.horOffset == rhs.horOffset &&
                this.verOffset == rhs.verOffset &&
                this.units == rhs.units &&
                this.ignoreHardMarginsOnPage == rhs.ignoreHardMarginsOnPage &&
				this.template == rhs.template &&
                this.zOrderForeground == rhs.zOrderForeground &&
                this.url.StatesEqual(rhs.url)
				;
        }
	}
}
