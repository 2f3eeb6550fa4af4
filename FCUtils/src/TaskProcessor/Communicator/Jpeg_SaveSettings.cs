/*
 * JPEG output settings: a picture format that drops every page, combine and quantize option and
 * adds the coding mode, quality, sampling and Huffman flags. Get loads the base options and then
 * its own keys. FromIni then runs Validate, which moves a pixel type the chosen mode cannot carry
 * to a mode that can. The property list pairs pixel types grouped by coding mode with the mode,
 * sampling and quality controls.
 */
using System;
using System.Collections.Generic;
using Utils;
using Utils.Controls;
using Utils.Localization;

namespace TaskProcessor.Communicator
{
    public class Jpeg_SaveSettings : FormatSaveSettings
    {
        public JpegMode Mode { get; set; } = JpegMode.mrSOF0;
        public int Quality { get; set; } = 85;
        /// <summary>
        /// This default sampling value is shared with Get's fallback and with the first sampling
        /// list entry, which is labelled 1:1:1.
        /// </summary>
        public uint Sampling { get; set; } = 0x11111111;
        public bool Opthuff { get; set; }
        public bool Interleaved { get; set; } = true;
        public override FileType FileType { get; protected set; } = Utils.FileType.Jpeg;

        public Jpeg_SaveSettings()
        {
            PictureFormat = PictureFormat.pfJPEG;
            PixelType = DefPixelType = PixelType.PT_YCbCr_24;

            // With these nulls, the base handles only PixelType, CreateThumbnail,
            // WriteCreatorString and the two resolutions for JPEG. FlateCompressionLevel stays
            // null too.
            MinSize = null;
            Ocr = null;
            MultipageType = null;
            SplitStep = null;
            InsertTo = null;
            CombineFile = null;
            QuantizeColors = null;
            QuantizeQuality = null;
            AlphaThreshold = null;
            QuantUseAlphaChannel = null;
            Dithering = null;
        }

        public override void Get(IniFile ini, string section) // read settings from ini
        {
            base.Get(ini, section);
            // Mode and Quality are taken as stored; the 25 to 100 quality bound exists only in the
            // editor item.
            Mode = (JpegMode)ini.GetInt(section, "Mode", (int)JpegMode.mrSOF0);
            Quality = ini.GetInt(section, "Quality", 85);
            Sampling = ini.GetUInt(section, "Sampling", 0x11111111);
            Opthuff = ini.GetBool(section, "Opthuff", false);
            Interleaved = ini.GetBool(section, "Interleaved", true);
        }
        public override void Set(IniFile ini, string section) // write settings to ini
        {
            base.Set(ini, section);
            // Mode is written with the {0:X} hex pattern and Sampling with {0:X8}; Quality is
            // written as a plain number.
            ini.SetInt(section, "Mode", (int)Mode, "{0:X}");
            ini.SetInt(section, "Quality", Quality);
            ini.SetUInt(section, "Sampling", Sampling, "{0:X8}");
            ini.SetBool(section, "Opthuff", Opthuff);
            ini.SetBool(section, "Interleaved", Interleaved);
        }

        /// <summary>
        /// Runs after Get in FromIni and rewrites only Mode. Baseline JPEG carries 8-bit samples,
        /// so 12-bit gray moves from SOF0 to SOF1. The 36-bit YCbCr and 48-bit YCbCrK types accept
        /// only SOF1 or SOF2, so SOF0 or SOF3 becomes SOF1. For example, PT_YCbCr_36 with SOF3 ends
        /// as SOF1, while PT_GRAY_12 with SOF2 is kept. Other pixel types are left as they are.
        /// </summary>
        protected override void Validate() // validate & modify wrong settings
        {
            switch (PixelType)
            {
                case PixelType.PT_GRAY_12:
                    if (Mode == JpegMode.mrSOF0)
                        Mode = JpegMode.mrSOF1;
                    break;
                case PixelType.PT_YCbCr_36:
                case PixelType.PT_YCbCrK_48:
                    if (Mode != JpegMode.mrSOF1 && Mode != JpegMode.mrSOF2)
                        Mode = JpegMode.mrSOF1;
                    break;
            }
        }

        public override void Set_Format_PIL(PropertyItemList lst, in IniFile from, string section)
        {
            // Entries that start with n-- and carry -1 split the list into Baseline, Extended
            // Sequential/Progressive and Lossless runs, the same groups as the Mode choices, so a
            // label can repeat across groups. The list must be set before the base call, which
            // builds the list box from it.
            availPixelTypes = new List<Tuple<string, int>>
            {
                new Tuple<string, int>("n--Baseline",  -1),
                new Tuple<string, int>("32 (True color, YCbCrK)",  0x07010408),
                new Tuple<string, int>("24 (True color, YCbCr)",  0x06010308),
                new Tuple<string, int>("32 (True color, CMYK)",  0x05010408),
                new Tuple<string, int>("8 (Grayscale)",  0x01010108),
                new Tuple<string, int>("n--Extended Sequential/Progressive",  -1),
                new Tuple<string, int>("48 (True color, YCbCrK)",  0x0701040C),
                new Tuple<string, int>("32 (True color, YCbCrK)",  0x07010408),
                new Tuple<string, int>("36 (True color, YCbCr)",  0x0601030C),
                new Tuple<string, int>("24 (True color, YCbCr)",  0x06010308),
                new Tuple<string, int>("32 (True color, CMYK)",  0x05010408),
                new Tuple<string, int>("36 (True color, RGB)",  0x0301030C),
                new Tuple<string, int>("24 (True color, RGB)",  0x03010308),
                new Tuple<string, int>("12 (Grayscale)",  0x0101010C),
                new Tuple<string, int>("8 (Grayscale)",  0x01010108),
                new Tuple<string, int>("n--Lossless",  -1),
                new Tuple<string, int>("64 (True color, RGBA)",  -0x7CFEFBF0),
                new Tuple<string, int>("32 (True color, RGBA)",  -0x7CFEFBF8),
                new Tuple<string, int>("48 (True color, RGB)",  0x03010310),
                new Tuple<string, int>("36 (True color, RGB)",  0x0301030C),
                new Tuple<string, int>("24 (True color, RGB)",  0x03010308),
                new Tuple<string, int>("16 (Grayscale)",  0x01010110),
                new Tuple<string, int>("12 (Grayscale)",  0x0101010C),
                new Tuple<string, int>("8 (Grayscale)",  0x01010108),
            };
            // The base adds the pixel type list and the remaining picture items before the
            // JPEG-only items.
            base.Set_Format_PIL(lst, from, section);
            var mode = new List<Tuple<string, int>>
            {
                new Tuple<string, int>("Baseline",  (int)JpegMode.mrSOF0),
                new Tuple<string, int>("Extended Sequential",  (int)JpegMode.mrSOF1),
                new Tuple<string, int>("Progressive",  (int)JpegMode.mrSOF2),
                new Tuple<string, int>("Lossless",  (int)JpegMode.mrSOF3),
            };
            // These items are read from the ini with the same fallbacks as Get: SOF0 mode, the
            // 1:1:1 sampling value and quality 85.
            lst.AddListBox((string)null, section, "Mode", T._("Mode"), from.GetInt(section, "Mode", (int)JpegMode.mrSOF0), (int)JpegMode.mrSOF0, mode);

            var sampling = new List<Tuple<string, int>>
            {
                new Tuple<string, int>("1:1:1 (11:11:11)",  0x11111111),
                new Tuple<string, int>("4:2:2 (22:21:21)",  0x22212122),
                new Tuple<string, int>("4:2:2 (22:21:12)",  0x22211222),
                new Tuple<string, int>("4:2:2 (22:12:21)",  0x22122122),
                new Tuple<string, int>("4:2:2 (22:12:12)",  0x22121222),
                new Tuple<string, int>("4:2:1 (22:21:11)",  0x22211122),
                new Tuple<string, int>("4:2:1 (22:12:11)",  0x22121122),
                new Tuple<string, int>("4:1:2 (22:11:21)",  0x22112122),
                new Tuple<string, int>("4:1:2 (22:11:12)",  0x22111222),
                new Tuple<string, int>("4:4:2 (22:22:21)",  0x22222122),
                new Tuple<string, int>("4:4:2 (22:22:12)",  0x22221222),
                new Tuple<string, int>("4:4:1 (22:22:11)",  0x22221122),
                new Tuple<string, int>("4:1:1 (22:11:11)",  0x22111122),
                new Tuple<string, int>("2:1:1 (21:11:11)",  0x21111121),
                new Tuple<string, int>("2:1:1 (12:11:11)",  0x12111112),
                new Tuple<string, int>("2:2:2 (21:21:21)",  0x21212121),
            };
            // Sampling is read with GetInt here but with GetUInt in Get. Every listed value fits
            // in a positive int.
            lst.AddListBox((string)null, section, "Sampling", T._("Sampling"), from.GetInt(section, "Sampling", 0x11111111), 0x11111111, sampling);
            // Quality up-down from 25 to 100 in steps of 1, with a default of 85 and a percent
            // sign.
            lst.AddLongUpDown(null, section, "Quality", T._("Quality"), from.GetInt(section, "Quality", 85), 85, 25, 100, 1, "{0}%");
            lst.AddBool(null, section, "Opthuff", T._("Optimize huffman tables"), from.GetBool(section, "Opthuff", false), false);
            lst.AddBool(null, section, "Interleaved", T._("Interleaved"), from.GetBool(section, "Interleaved", true), true);
        }
    }
}
