/*
 * Output settings for Word documents. No picture format is set, so only the base page and combine
 * options apply, and they are loaded, saved and listed through the base class unchanged.
 */
using Utils;
using Utils.Controls;

namespace TaskProcessor.Communicator
{
    public class DocX_SaveSettings : FormatSaveSettings
    {
        public override FileType FileType { get; protected set; } = Utils.FileType.DocX;

        public DocX_SaveSettings()
        {
            // The current and the fallback combined-file name both start as Combined.docx, and Get
            // and the property list fall back to it.
            CombineFile = DefaultCombineFile = "Combined.docx";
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
            base.Set_Format_PIL(lst, from, section);
        }
    }
}
