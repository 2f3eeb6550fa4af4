/*
 * Holds XPS save options, adding only Text2Curves to FormatSaveSettings. The constructor resets
 * several inherited options. Get and Set handle the base keys first and then Text2Curves.
 */
using Utils;
using static Utils.Localization.T;

namespace TaskProcessor.Communicator
{
    public class Xps_SaveSettings : FormatSaveSettings
    {
        public override FileType FileType { get; protected set; } = FileType.Xps;
        public bool Text2Curves { get; set; }

        /// <summary>
        /// Ocr, MultipageType, SplitStep, InsertTo and CombineFile are all cleared to their default
        /// values.
        /// </summary>
        public Xps_SaveSettings()
        {
            Ocr = default;
            MultipageType = default;
            SplitStep = default;
            InsertTo = default;

            CombineFile = default;
        }

        public override void Get(IniFile ini, string section)
        {
            base.Get(ini, section);

            // No explicit default is passed here.
            Text2Curves = ini.GetBool(section, "Text2Curves");
        }

        public override void Set(IniFile ini, string section)
        {
            base.Set(ini, section);

            ini.SetBool(section, "Text2Curves", Text2Curves);
        }

        /// <summary>
        /// Only the base items are added, so Text2Curves gets no entry of its own in the property
        /// list.
        /// </summary>
        public override void Set_Format_PIL(Utils.Controls.PropertyItemList lst, in IniFile from, string section)
        {
            base.Set_Format_PIL(lst, in from, section);
        }
    }
}
