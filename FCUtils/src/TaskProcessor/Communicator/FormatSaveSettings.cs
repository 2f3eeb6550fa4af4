/*
 * Holds the save options of one output format and moves them between an ini section, an in-memory
 * object and a property editor list. Each nullable option also works as a switch: a subclass
 * constructor sets to null the options its format lacks, and Get, Set and Set_Format_PIL then skip
 * them. Options behind the PictureFormat check apply only when a subclass sets a picture format.
 * FromIni builds an object, loads it from the section named after its FileType and then lets
 * Validate correct combinations. A Set_Format_PIL override must fill availPixelTypes before it
 * calls the base version.
 */
using System;
using System.Collections.Generic;
using Utils;
using Utils.Controls;
using Utils.Localization;

namespace TaskProcessor.Communicator
{
    public abstract class FormatSaveSettings
    {
        /// <summary>
        /// pfUnknown marks a format that is not an image. Any other value turns on the picture
        /// block in Get, Set and Set_Format_PIL.
        /// </summary>
        public PictureFormat  PictureFormat  { get; protected set; } = PictureFormat.pfUnknown;
        public PixelType      PixelType      { get; set; } = PixelType.PT_RGB_24;
        /// <summary>
        /// Used for PixelType when the ini lacks the key, and offered as the default by the pixel
        /// type list box.
        /// </summary>
        protected PixelType   DefPixelType   { get; set; } = PixelType.PT_RGB_24;
        /// <summary>
        /// For the nullable options, null means the format has no such option, so it is not read,
        /// written or shown. A non-null initializer is only the start value until Get runs.
        /// </summary>
        public int?           QuantizeColors { get; set; } = 256;
        public int?           QuantizeQuality { get; set; } = 8;
        public int?           AlphaThreshold { get; set; } = 127;
        /// <summary>
        /// -1 is the start value and the ini fallback for both resolutions. Unlike the nullable
        /// options, they are handled every time the picture block runs.
        /// </summary>
        public int            HorResolution  { get; set; } = -1;
        public int            VerResolution  { get; set; } = -1;
        public bool           WriteCreatorString { get; set; } = true;
        public bool?          CreateThumbnail { get; set; } = false;
        public bool?          QuantUseAlphaChannel { get; set; } = false;
        public bool?          Dithering { get; set; } = true;
        /// <summary>
        /// This is a plain field with no initializer, so it stays null, and is skipped everywhere,
        /// unless a subclass constructor assigns it. Once it is set, Get falls back to 70.
        /// </summary>
        public int?           FlateCompressionLevel;

        public bool?          MinSize { get; set; } = false;
        public bool?          Ocr { get; set; } = false;
        /// <summary>
        /// Starts as AsIs, but Get falls back to Combine, so an object loaded from a section
        /// without a MultipageType key ends up as Combine.
        /// </summary>
        public MultipageType? MultipageType { get; set; } = Utils.MultipageType.AsIs;
        public int?           SplitStep { get; set; } = 1;
        public int?           InsertTo { get; set; } = -1;
        public string         CombineFile { get; set; } = "";

        /// <summary>
        /// Label and value pairs for the pixel type list box. When this is null, Set_Format_PIL
        /// adds no pixel type item, but PixelType is still read and written.
        /// </summary>
        protected List<Tuple<string, int>> availPixelTypes;
        /// <summary>
        /// Fallback for CombineFile in Get and in the property list. Subclasses set it together
        /// with CombineFile.
        /// </summary>
        protected string DefaultCombineFile { get; set; } = "";

        public abstract FileType FileType { get; protected set; }
        /// <summary>
        /// Name is the string form of FileType, and SectionName adds the OutFormat_ prefix to give
        /// the ini section that FromIni reads.
        /// </summary>
        public string Name => $"{FileType}";
        public string SectionName => $"OutFormat_{Name}";

        /// <summary>
        /// Each guarded option is read only while it is non-null, so a null set by the constructor
        /// survives loading. The fallbacks here match the defaults that Set_Format_PIL shows.
        /// </summary>
        virtual public void Get(IniFile ini, string section) // read settings from ini
        {
            if (MinSize != null)
                MinSize = ini.GetBool(section, "MinSize", false);
            if (Ocr != null)
                Ocr = ini.GetBool(section, "Ocr", false);
            if (MultipageType != null)
                MultipageType = (MultipageType)ini.GetInt(section, "MultipageType", (int)Utils.MultipageType.Combine);
            if (SplitStep != null)
                SplitStep = ini.GetInt(section, "SplitStep", 1);
            if (InsertTo != null)
                InsertTo = ini.GetInt(section, "InsertTo", -1);
            if (CombineFile != null)
                CombineFile = ini.GetString(section, "CombineFile", DefaultCombineFile);

            // In the picture-only block, PixelType, the creator string flag and both resolutions
            // are read unconditionally; the rest are read only when non-null.
            if (PictureFormat != PictureFormat.pfUnknown) // if picture format
            {
                // The unsigned ini number becomes the PixelType as it stands; correcting
                // combinations is left to Validate.
                PixelType = (PixelType)ini.GetUInt(section, "PixelType", (uint)DefPixelType);
                if (FlateCompressionLevel != null)
                    FlateCompressionLevel = ini.GetInt(section, "FlateCompressionLevel", 70);
                if (QuantizeColors != null)
                    QuantizeColors = ini.GetInt(section, "QuantizeColors", 256);
                if (QuantizeQuality != null)
                    QuantizeQuality = ini.GetInt(section, "QuantizeQuality", 8);
                if (AlphaThreshold != null)
                    AlphaThreshold = ini.GetInt(section, "AlphaThreshold", 127);
                if (CreateThumbnail != null)
                    CreateThumbnail = ini.GetBool(section, "CreateThumbnail", false);
                if (QuantUseAlphaChannel != null)
                    QuantUseAlphaChannel = ini.GetBool(section, "QuantUseAlphaChannel", false);
                if (Dithering != null)
                    Dithering = ini.GetBool(section, "Dithering", true);
                WriteCreatorString = ini.GetBool(section, "WriteCreatorString", true);
                HorResolution      = ini.GetInt(section, "HorResolution", -1);
                VerResolution      = ini.GetInt(section, "VerResolution", -1);
            }
        }
        /// <summary>
        /// Mirrors Get over the same keys and null conditions. Each cast to bool or int relies on
        /// the null check just before it.
        /// </summary>
        public virtual void Set(IniFile ini, string section) // write settings to ini
        {
            if (MinSize != null)
                ini.SetBool(section, "MinSize", (bool)MinSize);
            if (Ocr != null)
                ini.SetBool(section, "Ocr", (bool)Ocr);
            if (MultipageType != null)
                ini.SetInt(section, "MultipageType", (int)MultipageType);
            if (SplitStep != null)
                ini.SetInt(section, "SplitStep", (int)SplitStep);
            if (InsertTo != null)
                ini.SetInt(section, "InsertTo", (int)InsertTo);
            if (CombineFile != null)
                ini.SetString(section, "CombineFile", CombineFile);

            if (PictureFormat != PictureFormat.pfUnknown) // if picture format
            {
                // Written with the {0:X8} pattern, which gives eight uppercase hex digits.
                ini.SetUInt(section, "PixelType", (uint)PixelType, "{0:X8}");
                if (FlateCompressionLevel != null)
                    ini.SetInt(section, "FlateCompressionLevel", (int)FlateCompressionLevel);
                if (QuantizeColors != null)
                    ini.SetInt(section, "QuantizeColors", (int)QuantizeColors);
                if (QuantizeQuality != null)
                    ini.SetInt(section, "QuantizeQuality", (int)QuantizeQuality);
                if (AlphaThreshold != null)
                    ini.SetInt(section, "AlphaThreshold", (int)AlphaThreshold);
                if (CreateThumbnail != null)
                    ini.SetBool(section, "CreateThumbnail", (bool)CreateThumbnail);
                if (QuantUseAlphaChannel != null)
                    ini.SetBool(section, "QuantUseAlphaChannel", (bool)QuantUseAlphaChannel);
                if (Dithering != null)
                    ini.SetBool(section, "Dithering", (bool)Dithering);
                ini.SetBool(section, "WriteCreatorString", WriteCreatorString);
                ini.SetInt(section, "HorResolution", HorResolution);
                ini.SetInt(section, "VerResolution", VerResolution);
            }
        }

        /// <summary>
        /// Empty hook that FromIni calls right after Get. Overrides change values that cannot go
        /// together.
        /// </summary>
        virtual protected void Validate() // validate & modify wrong settings
        {
        }

        /// <summary>
        /// The parameterless constructor runs first, so the subclass's option switches and defaults
        /// are in place before Get reads the SectionName section. Calling new, then Get, then
        /// Validate lets Validate see the loaded values.
        /// </summary>
        public static T FromIni<T>(IniFile ini) where T: FormatSaveSettings, new()
        {
            T sett = new T();
            sett.Get(ini, sett.SectionName);
            sett.Validate();
            return sett;
        }

        /// <summary>
        /// Builds editor items for the same options Get handles, but takes their current values
        /// from the ini passed as from, not from this object. Only the object's null state and
        /// availPixelTypes decide which items appear. Each item repeats the getter's fallback as
        /// its default.
        /// </summary>
        virtual public void Set_Format_PIL(PropertyItemList lst, in IniFile from, string section)
        {
            if (MinSize != null)
                lst.AddBool(null, section, "MinSize", T._("Minimize file size"), from.GetBool(section, "MinSize", false), false);
            if (Ocr != null)
                lst.AddBool(null, section, "Ocr", T._("Make searchable (OCR)"), from.GetBool(section, "Ocr", false), false);

            if (MultipageType != null)
                lst.AddListBox((string)null, section, "MultipageType", T._("Multipage"),
                               from.GetInt(section, "MultipageType", (int)Utils.MultipageType.Combine),
                               (int)Utils.MultipageType.Combine,
                               LocalizedEnums.NamesOf<Utils.MultipageType>(LocalizedEnums.GetNameOf_MultipageType));
            if (SplitStep != null)
                lst.AddInt(null, section, "SplitStep", T._("Split step"), from.GetInt(section, "SplitStep", 1), 1);
            if (InsertTo != null)
                lst.AddInt(null, section, "InsertTo", T._("Page index to insert"), from.GetInt(section, "InsertTo", -1), -1);
            if (CombineFile != null)
                lst.AddString(null, section, "CombineFile", T._("Combined file"), from.GetString(section, "CombineFile", DefaultCombineFile), DefaultCombineFile);

            if (PictureFormat != PictureFormat.pfUnknown) // if picture format
            {
                // The subclass override fills this list before it calls this method. The stored
                // uint is cast to int for the list box.
                if (availPixelTypes != null)
                    lst.AddListBox((string)null, section, "PixelType", T._("Pixel type"), (int)from.GetUInt(section, "PixelType", (uint)DefPixelType), (int)DefPixelType, availPixelTypes);

                // Shown as an up-down control from 0 to 100 in steps of 1, with a percent label
                // and a default of 70.
                if (FlateCompressionLevel != null)
                    lst.AddLongUpDown(null, section, "FlateCompressionLevel", T._("Flate compression level"), from.GetInt(section, "FlateCompressionLevel", 70), 70, 0, 100, 1, "{0}%");
                if (QuantizeColors != null)
                    lst.AddInt(null, section, "QuantizeColors", T._("Quantize colors"), from.GetInt(section, "QuantizeColors", 256), 256);
                if (QuantizeQuality != null)
                    lst.AddInt(null, section, "QuantizeQuality", T._("Quantize quality"), from.GetInt(section, "QuantizeQuality", 8), 8);
                if (AlphaThreshold != null)
                    lst.AddInt(null, section, "AlphaThreshold", T._("Alpha threshold"), from.GetInt(section, "AlphaThreshold", 127), 127);
                if (QuantUseAlphaChannel != null)
                    lst.AddBool(null, section, "QuantUseAlphaChannel", T._("Quantize alpha channel"), from.GetBool(section, "QuantUseAlphaChannel", false), false);
                if (CreateThumbnail != null)
                    lst.AddBool(null, section, "CreateThumbnail", T._("Create thumbnail"), from.GetBool(section, "CreateThumbnail", false), false);
                if (Dithering != null)
                    lst.AddBool(null, section, "Dithering", T._("Dithering"), from.GetBool(section, "Dithering", true), true);

                // As in Get, these three items are added for every picture format whatever the
                // null state.
                lst.AddBool(null, section, "WriteCreatorString", T._("Write creator string"), from.GetBool(section, "WriteCreatorString", true), true);
                lst.AddInt(null, section, "HorResolution", T._("Horizontal resolution"), from.GetInt(section, "HorResolution", -1), -1);
                lst.AddInt(null, section, "VerResolution", T._("Vertical Resolution"), from.GetInt(section, "VerResolution", -1), -1);
            }
        }
    }
}
