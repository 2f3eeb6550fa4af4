/*
 * Plain text output settings with no picture format. The constructor drops MinSize, InsertTo and
 * CombineFile, so only Ocr, MultipageType and SplitStep pass through the base Get, Set and editor
 * list.
 */
using Utils;
using Utils.Controls;

namespace TaskProcessor.Communicator
{
    public class Text_SaveSettings : FormatSaveSettings
    {
        public override FileType FileType { get; protected set; } = Utils.FileType.Text;

        public Text_SaveSettings()
        {
            MinSize = null;
            InsertTo = null;
            CombineFile = null;
        }

        public override void Get(IniFile ini, string section) // read settings from ini
        {
            base.Get(ini, section);
        }

        public override void Set(IniFile ini, string section) // write settings to ini
        {
            base.Set(ini, section);
        }

        /// <summary>
        /// Forwards to the base. availPixelTypes plays no part here because the picture block never
        /// runs.
        /// </summary>
        public override void Set_Format_PIL(PropertyItemList lst, in IniFile from, string section)
        {
            base.Set_Format_PIL(lst, from, section);
        }
    }
}
