/*
 * Holds the TIFF-specific save options on top of FormatSaveSettings and moves them between this
 * object, an INI section and a property-list editor. The constructor sets TIFF defaults for
 * inherited members too. Get and Set call the base first and then handle each TIFF key, using the
 * same defaults as the property initialisers, so a section without these keys yields a freshly
 * constructed object's values. Validate reconciles Compression with PixelType. Set_Format_PIL
 * installs the TIFF pixel-type choices before delegating to the base, then appends the TIFF-only
 * items.
 */
using System;
using System.Collections.Generic;
using Utils;
using static Utils.Localization.T;

namespace TaskProcessor.Communicator
{
    public class Tiff_SaveSettings : FormatSaveSettings
    {
        /// <summary>
        /// The file type is fixed to Tiff when the object is created.
        /// </summary>
        public override FileType FileType { get; protected set; } = FileType.Tiff;

        public TiffCompression Compression { get; set; } = TiffCompression.cmprsAuto;
        public int JpegQuality { get; set; } = 85;
        public uint JpegSampling { get; set; } = 286331153; // 0x11111111 it's "1 1" and "1 1" (no sampling)
        public int FillOrder { get; set; } = 1;
        public int PhotometricMono { get; set; } = 0;
        public int T4Options { get; set; } = 0;
        public bool IsBigTIFF { get; set; } = false;
        public bool Littleendian { get; set; } = true;
        public bool Tiled { get; set; } = false;
        public bool MultiStrip { get; set; } = true;
        public bool LZW_Flate_Predictor { get; set; } = true;

        public Tiff_SaveSettings()
        {
            PictureFormat = PictureFormat.pfTIFF;
            // Converting through uint keeps the 32-bit pattern in C#'s default unchecked context,
            // so negative ints map to a PixelType as well.
            PixelType EncodePT(int value) => (PixelType)(uint)value;
            // PixelType and DefPixelType start from the same value.
            var v = 50397960; // 24 bpp RGB
            PixelType = EncodePT(v);
            DefPixelType = EncodePT(v);
            FlateCompressionLevel = 70;

            MultipageType = Utils.MultipageType.AsIs;
            InsertTo = -1;

            // The chained assignment gives both CombineFile and DefaultCombineFile the value
            // "Combined.tif".
            DefaultCombineFile = CombineFile = "Combined.tif";

            MinSize = default;
            Ocr = default;
        }

        public override void Get(IniFile ini, string section)
        {
            // Inherited keys are loaded first, then the TIFF keys, each with the same default as
            // its property initialiser.
            base.Get(ini, section);

            Compression = (TiffCompression)ini.GetInt(section, "Compression", (int)TiffCompression.cmprsAuto);
            JpegQuality = ini.GetInt(section, "JpegQuality", 85);
            JpegSampling = ini.GetUInt(section, "JpegSampling", 286331153);
            FillOrder = ini.GetInt(section, "FillOrder", 1);
            PhotometricMono = ini.GetInt(section, "PhotometricMono", 0);
            T4Options = ini.GetInt(section, "T4Options", 0);
            IsBigTIFF = ini.GetBool(section, "IsBigTIFF", false);
            Littleendian = ini.GetBool(section, "Littleendian", true);
            Tiled = ini.GetBool(section, "Tiled", false);
            MultiStrip = ini.GetBool(section, "MultiStrip", true);
            LZW_Flate_Predictor = ini.GetBool(section, "LZW_Flate_Predictor", true);
        }

        public override void Set(IniFile ini, string section)
        {
            base.Set(ini, section);

            ini.SetInt(section, "Compression", (int)Compression);
            ini.SetInt(section, "JpegQuality", JpegQuality);
            // JpegSampling is written as eight upper-case hex digits, using the "{0:X8}" format,
            // and Get reads it back with GetUInt.
            ini.SetUInt(section, "JpegSampling", JpegSampling, default, "{0:X8}");
            ini.SetInt(section, "FillOrder", FillOrder);
            ini.SetInt(section, "PhotometricMono", PhotometricMono);
            ini.SetInt(section, "T4Options", T4Options);
            ini.SetBool(section, "IsBigTIFF", IsBigTIFF);
            ini.SetBool(section, "Littleendian", Littleendian);
            ini.SetBool(section, "Tiled", Tiled);
            ini.SetBool(section, "MultiStrip", MultiStrip);
            ini.SetBool(section, "LZW_Flate_Predictor", LZW_Flate_Predictor);
        }

        /// <summary>
        /// Puts Compression into a combination that fits the pixel type. Auto is replaced and the
        /// method returns early, so the mono/colour check below runs only for the chosen codecs.
        /// </summary>
        protected override void Validate()
        {
            // These local helpers read the current Compression each time they are called, so they
            // reflect any change made earlier in the method.
            bool IsFaxCmprs() => Compression == TiffCompression.cmprsFAX_MH || Compression == TiffCompression.cmprsFAX_T4 || Compression == TiffCompression.cmprsFAX_T6;
            bool IsJpgCmprs() => Compression == TiffCompression.cmprsOJPEG || Compression == TiffCompression.cmprsJPEG;

            // Every explicitly supported codec is listed here. Any other value, including one read
            // from the INI that matches no listed member, goes to the default branch.
            switch (Compression)
            {
                case TiffCompression.cmprsNone:
                case TiffCompression.cmprsCCITTRLEW:
                case TiffCompression.cmprsPackBits:
                case TiffCompression.cmprsJbig:
                case TiffCompression.cmprsCCITTRLE:
                case TiffCompression.cmprsFAX_T4:
                case TiffCompression.cmprsFAX_T6:
                case TiffCompression.cmprsLZW:
                case TiffCompression.cmprsOJPEG:
                case TiffCompression.cmprsJPEG:
                case TiffCompression.cmprsAdobeFlate:
                case TiffCompression.cmprsFlate:
                    break;
                default:
                    // Auto lands here: mono becomes Fax4 and everything else becomes Flate.
                    Compression = (PixelType == PixelType.PT_MONO) ? TiffCompression.cmprsFAX_T6 : TiffCompression.cmprsAdobeFlate;
                    return;
            }

            // For example, a mono image with cmprsJPEG becomes cmprsFAX_T6, and a 24-bit image
            // with cmprsFAX_T4 becomes cmprsAdobeFlate. Other codecs, such as LZW or PackBits, are
            // kept for both kinds of image.
            if (PixelType == PixelType.PT_MONO)
            {
                if (IsJpgCmprs()) Compression = TiffCompression.cmprsFAX_T6;
            }
            else if (IsFaxCmprs()) Compression = TiffCompression.cmprsAdobeFlate;
        }

        public override void Set_Format_PIL(Utils.Controls.PropertyItemList lst, in IniFile from, string section)
        {
            // These label and value pairs are assigned before the base call, so the base method
            // already sees the TIFF choices. The values are plain ints, so some are negative.
            availPixelTypes = new List<Tuple<string, int>>()
            {
                new("64 (True color, RGBA)", -2097085424),
                new("48 (True color, RGB)",  50397968),
                new("32 (True color, RGBA)", -2097085432),
                new("32 (True color, CMYK)", 83952648),
                new("24 (True color, RGB)",  50397960),
                new("8 (Indexed)",           33620232),
                new("4 (Indexed)",           33620228),
                new("8 (Grayscale)",         16843016),
                new("4 (Grayscale)",         16843012),
                new("1 (Mono)",              16843009),
            };

            base.Set_Format_PIL(lst, in from, section);

            // The first entry is shown as "-Default-" and stores cmprsAuto, which Validate later
            // replaces.
            var comprs = new List<Tuple<string, int>>()
            {
                new("-Default-",        (int)TiffCompression.cmprsAuto),
                new("None",             (int)TiffCompression.cmprsNone),
                new("CCITT RLE (T.4)",  (int)TiffCompression.cmprsCCITTRLE),
                new("CCITT RLE word aligned",  (int)TiffCompression.cmprsCCITTRLEW),
                new("CCITT Fax3 (T.4)", (int)TiffCompression.cmprsFAX_T4),
                new("CCITT Fax4 (T.6)", (int)TiffCompression.cmprsFAX_T6),
                new("LZW",              (int)TiffCompression.cmprsLZW),
                new("JPEG; rev 6.0",    (int)TiffCompression.cmprsOJPEG),
                new("JPEG; rev 6.0+",   (int)TiffCompression.cmprsJPEG),
                new("Packbits",         (int)TiffCompression.cmprsPackBits),
                new("Flate",            (int)TiffCompression.cmprsAdobeFlate),
                new("JBIG",             (int)TiffCompression.cmprsJbig),
            };
            // The initial value comes from the INI, falling back to cmprsAuto, which is also the
            // reset value, as in Get.
            lst.AddListBox(null, section, "Compression",
                _("Compression"), from.GetInt(section, "Compression", (int)TiffCompression.cmprsAuto), (int)TiffCompression.cmprsAuto, comprs);

            // The editor accepts 25 to 100 in steps of 1, defaults to 85, and shows the value with
            // a "%" suffix.
            lst.AddLongUpDown(null, section, "JpegQuality",
                _("Jpeg quality"), from.GetInt(section, "JpegQuality", 85), 85, 25, 100, 1, "{0}%");

            // Each sampling choice is stored as the int listed next to its label.
            var j_samples = new List<Tuple<string, int>>()
            {
                new("1:1:1 (11:11:11)", 286331153),
                new("4:2:2 (22:21:21)", 572596514),
                new("4:2:2 (22:21:12)", 572592674),
                new("4:2:2 (22:12:21)", 571613474),
                new("4:2:2 (22:12:12)", 571609634),
                new("4:2:1 (22:21:11)", 572592418),
                new("4:2:1 (22:12:11)", 571609378),
                new("4:1:2 (22:11:21)", 571547938),
                new("4:1:2 (22:11:12)", 571544098),
                new("4:4:2 (22:22:21)", 572662050),
                new("4:4:2 (22:22:12)", 572658210),
                new("4:4:1 (22:22:11)", 572657954),
                new("4:1:1 (22:11:11)", 571543842),
                new("2:1:1 (21:11:11)", 554766625),
                new("2:1:1 (12:11:11)", 303108370),
                new("2:2:2 (21:21:21)", 555819297),
            };
            // The default 0x11111111 is the same number as the 286331153 used by the property
            // initialiser and by Get.
            lst.AddListBox(null, section, "JpegSampling", _("Jpeg sampling"), from.GetInt(section, "JpegSampling", 0x11111111), 0x11111111, j_samples);

            // Fill order is stored as 1 or 2, with 1 as the default.
            var fillorders = new List<Tuple<string, int>>()
            {
                new("msb to lsb", 1), new("lsb tp msb", 2),
            };
            lst.AddListBox(null, section, "FillOrder", _("Fill order"), from.GetInt(section, "FillOrder", 1), 1, fillorders);

            // The list shows the options in the order 0, 2, 1, so the position of an item in the
            // list is not its stored value.
            var photo_mono = new List<Tuple<string, int>>()
            {
                new("as is", 0), new("min is black", 2), new("min is white", 1),
            };
            lst.AddListBox(null, section, "PhotometricMono", _("Photometric mono"), from.GetInt(section, "PhotometricMono"), 0, photo_mono);

            // The remaining options use the same defaults as Get: 0 for T4Options, false for
            // IsBigTIFF and Tiled, and true for the others.
            lst.AddInt(null, section, "T4Options", _("T4 options"), from.GetInt(section, "T4Options"), 0);
            lst.AddBool(null, section, "IsBigTIFF", _("Is big TIFF"), from.GetBool(section, "IsBigTIFF"), false);
            lst.AddBool(null, section, "Littleendian", _("Littleendian"), from.GetBool(section, "Littleendian", true), true);
            lst.AddBool(null, section, "Tiled", _("Tiled"), from.GetBool(section, "Tiled"), false);
            lst.AddBool(null, section, "MultiStrip", _("Multi strip"), from.GetBool(section, "MultiStrip", true), true);
            lst.AddBool(null, section, "LZW_Flate_Predictor", _("Use LZW/Flate predictor"), from.GetBool(section, "LZW_Flate_Predictor", true), true);
        }
    }
}
