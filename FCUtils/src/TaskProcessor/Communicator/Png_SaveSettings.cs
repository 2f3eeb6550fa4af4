/*
 * PNG output settings: a picture format without page, combine or thumbnail options that turns on
 * the flate compression level and offers a fixed pixel type list.
 */
using System;
using System.Collections.Generic;
using Utils;
using Utils.Controls;

namespace TaskProcessor.Communicator
{
    public class Png_SaveSettings : FormatSaveSettings
    {
        public override FileType FileType { get; protected set; } = Utils.FileType.Png;

        public Png_SaveSettings()
        {
            PictureFormat = PictureFormat.pfPNG;
            // 24-bit RGB serves as both the start value and the ini fallback.
            PixelType = DefPixelType = PixelType.PT_RGB_24;
            // Assigning the field makes it non-null, and that is what adds FlateCompressionLevel
            // to Get, Set and the editor list. The value 70 matches Get's fallback.
            FlateCompressionLevel = 70;

            MinSize = null;
            Ocr = null;
            MultipageType = null;
            SplitStep = null;
            InsertTo = null;
            CombineFile = null;
            // The quantize, alpha and dithering options stay non-null, so they remain in the
            // picture block.
            CreateThumbnail = null;
        }

        public override void Get(IniFile ini, string section) // read settings from ini
        {
            base.Get(ini, section);
        }

        public override void Set(IniFile ini, string section) // write settings to ini
        {
            base.Set(ini, section);
        }

        public override void Set_Format_PIL(PropertyItemList lst, in IniFile from, string section)
        {
            // Label and value pairs for the pixel type list box, from 64-bit RGBA down to 1-bit
            // mono. The list must be assigned before the base call that reads it.
            availPixelTypes = new List<Tuple<string, int>>
            {
                new Tuple<string, int>("64 (True color, RGBA)",  -0x7CFEFBF0),
                new Tuple<string, int>("48 (True color, RGB)",  0x03010310),
                new Tuple<string, int>("32 (True color, RGBA)",  -0x7CFEFBF8),
                new Tuple<string, int>("24 (True color, RGB)",  0x03010308),
                new Tuple<string, int>("8 (Indexed)",  0x02010108),
                new Tuple<string, int>("4 (Indexed)",  0x02010104),
                new Tuple<string, int>("2 (Indexed)",  0x02010102),
                new Tuple<string, int>("1 (Indexed)",  0x02010101),
                new Tuple<string, int>("32 (Gray Alpha)",  -0x7EFEFDF0),
                new Tuple<string, int>("16 (Gray Alpha)",  -0x7EFEFDF8),
                new Tuple<string, int>("16 (Grayscale)",  0x01010110),
                new Tuple<string, int>("8 (Grayscale)",  0x01010108),
                new Tuple<string, int>("4 (Grayscale)",  0x01010104),
                new Tuple<string, int>("2 (Grayscale)",  0x01010102),
                new Tuple<string, int>("1 (Mono)",  0x01010101),
            };
            base.Set_Format_PIL(lst, from, section);
        }
    }
}
