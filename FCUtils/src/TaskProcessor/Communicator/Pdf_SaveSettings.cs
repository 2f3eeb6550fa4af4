/*
 * PDF output settings: a format with no picture block that keeps every page and combine option of
 * the base. It adds keys for version, PDF/A, text to curves, page size and bookmarks, each read
 * and written after the base call.
 */
using Utils;
using Utils.Controls;
using Utils.Localization;

namespace TaskProcessor.Communicator
{
    public class Pdf_SaveSettings : FormatSaveSettings
    {
        /// <summary>
        /// Members count up from 13, so v14 is 14 and so on to v17 at 17. Get casts the stored int
        /// directly, so for example 15 loads as v15.
        /// </summary>
        public enum FileVersion { v13 = 13, v14, v15, v16, v17 }
        public FileVersion PdfFileVersion { get; set; } = FileVersion.v13;
        public bool PdfA { get; set; }
        public bool Text2Curves { get; set; }
        /// <summary>
        /// -1 is the start value and the ini fallback for both page sizes.
        /// </summary>
        public decimal PageCreationWidth { get; set; } = -1;
        public decimal PageCreationHeight { get; set; } = -1;
        /// <summary>
        /// Bookmarks are kept unless the ini sets KeepBookmarks to false.
        /// </summary>
        public bool KeepBookmarks { get; set; } = true;
        public string NewFileBookmarksTitleTemplate { get; set; }
        public override FileType FileType { get; protected set; } = Utils.FileType.Pdf;

        public Pdf_SaveSettings()
        {
            CombineFile = DefaultCombineFile = "Combined.pdf";
        }

        public override void Get(IniFile ini, string section) // read settings from ini
        {
            base.Get(ini, section);
            PdfFileVersion = (FileVersion)ini.GetInt(section, "PdfFileVersion", (int)FileVersion.v13);
            PdfA = ini.GetBool(section, "PdfA", false);
            Text2Curves = ini.GetBool(section, "Text2Curves", false);
            PageCreationWidth = ini.GetFloat(section, "PageCreationWidth", -1);
            PageCreationHeight = ini.GetFloat(section, "PageCreationHeight", -1);
            KeepBookmarks = ini.GetBool(section, "KeepBookmarks", true);
            // Falls back to null when the key is missing, whereas the editor item falls back to an
            // empty string.
            NewFileBookmarksTitleTemplate = ini.GetString(section, "NewFileBookmarksTitleTemplate", null);
        }

        public override void Set(IniFile ini, string section) // write settings to ini
        {
            base.Set(ini, section);
            ini.SetInt(section, "PdfFileVersion", (int)PdfFileVersion);
            ini.SetBool(section, "PdfA", PdfA);
            ini.SetBool(section, "Text2Curves", Text2Curves);
            ini.SetFloat(section, "PageCreationWidth", PageCreationWidth);
            ini.SetFloat(section, "PageCreationHeight", PageCreationHeight);
            ini.SetBool(section, "KeepBookmarks", KeepBookmarks);
            ini.SetString(section, "NewFileBookmarksTitleTemplate", NewFileBookmarksTitleTemplate);
        }

        public override void Set_Format_PIL(PropertyItemList lst, in IniFile from, string section)
        {
            base.Set_Format_PIL(lst, from, section);
            // The stored number is cast to FileVersion before the enum item is built, with v13 as
            // its default.
            lst.AddEnum(null, section, "PdfFileVersion", T._("File version"),
                        (FileVersion)(
                        from.GetInt(section, "PdfFileVersion", (int)FileVersion.v13)), FileVersion.v13);
            lst.AddBool(null, section, "PdfA", "PdfA", from.GetBool(section, "PdfA", false), false);
            lst.AddBool(null, section, "Text2Curves", T._("Text to curves"), from.GetBool(section, "Text2Curves", false), false);
            lst.AddFloat(null, section, "PageCreationWidth", T._("Page creation width"), from.GetFloat(section, "PageCreationWidth", -1), -1);
            lst.AddFloat(null, section, "PageCreationHeight", T._("Page creation height"), from.GetFloat(section, "PageCreationHeight", -1), -1);
            // Edits the base SplitStep key as a count of pages per file, bounded from 1 to
            // int.MaxValue in steps of 1.
            lst.AddLongUpDown(null, section, "SplitStep", T._("Split multipage PDF by"), from.GetInt(section, "SplitStep", 1), 1, 1, int.MaxValue, 1, T._("{0} page(s) per file"));
            lst.AddBool(null, section, "KeepBookmarks", T._("Keep bookmarks"), from.GetBool(section, "KeepBookmarks", true), true);
            // Template text with a picker over the macros that MacrosWrapper lists for output file
            // path templates.
            lst.AddMacrosPicker(null, section, "NewFileBookmarksTitleTemplate", T._("New file bookmarks title template"),
                from.GetString(section, "NewFileBookmarksTitleTemplate", ""), "",
                MacrosWrapper.Get_OutFilepathTemplate_MacrosList());
        }
    }
}
