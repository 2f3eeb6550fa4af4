/*
 * GIF output settings: an indexed 8-bit picture format that keeps the page and combine options but
 * not MinSize or Ocr. Extra GIF keys are handled after each base call.
 */
using Utils;
using Utils.Controls;
using Utils.Localization;

namespace TaskProcessor.Communicator
{
    public class Gif_SaveSettings : FormatSaveSettings
    {
        /// <summary>
        /// Colors is a view of QuantizeColors. Get reads the Colors key after base.Get, so that key
        /// overrides the QuantizeColors value, and Set writes the same number under both keys.
        /// </summary>
        public int Colors { get => QuantizeColors.Value; set => QuantizeColors = value; }
        public bool Interlace { get; set; }
        public bool CreateGlobalPalette { get; set; } = true;
        public bool NearbyFramesInterpolation { get; set; }
        public override FileType FileType { get; protected set; } = Utils.FileType.Gif;

        public Gif_SaveSettings()
        {
            PictureFormat = PictureFormat.pfGIF;
            PixelType = DefPixelType = PixelType.PT_INDEXED_8;
            // This is only a start value: Get falls back to false when the ini lacks
            // QuantUseAlphaChannel.
            QuantUseAlphaChannel = true;
            CombineFile = DefaultCombineFile = "Combined.gif";

            // Set to null so the base skips the minimize and OCR options for GIF.
            MinSize = null;
            Ocr = null;
        }

        public override void Get(IniFile ini, string section) // read settings from ini
        {
            base.Get(ini, section);
            Colors = ini.GetInt(section, "Colors", 256);
            Interlace = ini.GetBool(section, "Interlace", false);
            CreateGlobalPalette = ini.GetBool(section, "CreateGlobalPalette", true);
            NearbyFramesInterpolation = ini.GetBool(section, "NearbyFramesInterpolation", false);
        }

        public override void Set(IniFile ini, string section) // write settings to ini
        {
            base.Set(ini, section);
            ini.SetInt(section, "Colors", Colors);
            ini.SetBool(section, "Interlace", Interlace);
            ini.SetBool(section, "CreateGlobalPalette", CreateGlobalPalette);
            ini.SetBool(section, "NearbyFramesInterpolation", NearbyFramesInterpolation);
        }

        public override void Set_Format_PIL(PropertyItemList lst, in IniFile from, string section)
        {
            // Set to null so the base adds no pixel type list. PixelType still loads with the
            // PT_INDEXED_8 fallback.
            availPixelTypes = null;
            base.Set_Format_PIL(lst, from, section);
            // Bounded from 2 to 256 in steps of 1, with a default of 256 that matches Get's
            // fallback.
            lst.AddLongUpDown(null, section, "Colors", T._("Colors"), from.GetInt(section, "Colors", 256), 256, 2, 256, 1);
            lst.AddBool(null, section, "Interlace", T._("Interlace"), from.GetBool(section, "Interlace", false), false);
            lst.AddBool(null, section, "CreateGlobalPalette", T._("Create global palette"), from.GetBool(section, "CreateGlobalPalette", true), true);
            lst.AddBool(null, section, "NearbyFramesInterpolation", T._("Nearby frames interpolation"), from.GetBool(section, "NearbyFramesInterpolation", false), false);
        }
    }
}
