/*
 * Wraps picker controls for settings that live in an INI file, so that each one can be edited in a
 * dialog and written back. Each class builds its picker control in the constructor from values
 * read out of the given IniFile. Once the control's properties are set, it calls UpdateData with
 * ActualData.Save. SaveToIni later copies the control's current values back to the same keys.
 * SaveToIni first checks that Dialog is still the expected control type, and writes nothing if it
 * is not. The two-places scale-mode class reuses the base wrapper and also writes the same values
 * under a second, fixed pair of keys.
 */
namespace TaskProcessor.Communicator
{
    using System.Windows;
    using Utils;
    using Utils.Controls;
    using static Utils.Localization.T;

    public class SrcFilesPostProcessAction : CustomDialogData
    {
        /// <summary>
        /// Fixed at construction, this flag picks which pair of PostProcessing keys both the
        /// constructor and SaveToIni use, so the keys read and the keys written always match.
        /// </summary>
        private readonly bool succeedFiles;

        public SrcFilesPostProcessAction(bool succeedFiles, in IniFile from)
        {
            this.succeedFiles = succeedFiles;

            // When a key is missing, GetInt returns -1, and that value is cast to
            // PostProcessFilesAction as it is.
            if (succeedFiles)
            {
                Dialog = new PostActionOfProcessedFiles()
                {
                    Action = (TaskInvoker.PostProcessFilesAction)from.GetInt("PostProcessing", "SucceedFilesAction", -1),
                    Folder = from.GetString("PostProcessing", "ProcessedFolder"),
                };
            }
            else
            {
                Dialog = new PostActionOfProcessedFiles()
                {
                    Action = (TaskInvoker.PostProcessFilesAction)from.GetInt("PostProcessing", "FailedFilesAction", -1),
                    Folder = from.GetString("PostProcessing", "UnableToProcessFolder"),
                };
            }

            // UpdateData runs only after the object initializer has filled Action and Folder from
            // the INI.
            Dialog.UpdateData(CustomDialogPickerBase.ActualData.Save);
        }

        public override void SaveToIni(IniFile ini)
        {
            // The pattern match guards the cast, so if Dialog holds another control type the INI
            // is left untouched.
            if (Dialog is PostActionOfProcessedFiles p)
            {
                if (succeedFiles)
                {
                    ini.SetInt("PostProcessing", "SucceedFilesAction", (int)p.Action);
                    ini.SetString("PostProcessing", "ProcessedFolder", p.Folder);
                }
                else
                {
                    ini.SetInt("PostProcessing", "FailedFilesAction", (int)p.Action);
                    ini.SetString("PostProcessing", "UnableToProcessFolder", p.Folder);
                }
            }
        }
    }

    public class ScaleMode_CustomDialogData : CustomDialogData
    {
        /// <summary>
        /// The section and key names are kept so SaveToIni writes to exactly the keys the
        /// constructor read. They are protected so the two-places subclass can reuse section.
        /// </summary>
        protected readonly string section;
        protected readonly string en_scale, en_zoom;

        public ScaleMode_CustomDialogData(in IniFile from, string section, string en_scale, string en_zoom, ScaleMode defValue)
        {
            this.section = section;
            this.en_scale = en_scale;
            this.en_zoom = en_zoom;

            // A missing scale key falls back to defValue and a missing zoom key falls back to 100.
            // defValue is also handed to the control.
            Dialog = new ScaleMode_PickerControl()
            {
                ScaleMode = (ScaleMode)from.GetInt(section, en_scale, (int)defValue),
                ZoomPercent = from.GetInt(section, en_zoom, 100),
                defValue = defValue,
            };

            Dialog.UpdateData(CustomDialogPickerBase.ActualData.Save);
        }

        public override void SaveToIni(IniFile ini)
        {
            if (Dialog is ScaleMode_PickerControl p)
            {
                ini.SetInt(section, en_scale, (int)p.ScaleMode);
                ini.SetInt(section, en_zoom, p.ZoomPercent);
            }
        }
    }

    public class SMTPServerSettings_CustomDialogData : CustomDialogData
    {
        protected readonly string section;

        public SMTPServerSettings_CustomDialogData(in IniFile from, string section)
        {
            this.section = section;
            // Tp_SMTPServerSettings.FromIni reads the settings and Sss.Set writes them back, both
            // using the same section.
            Dialog = new SMTPServerSettings_PickerControl()
            {
                Sss = Tp_SMTPServerSettings.FromIni(from, section),
            };

            Dialog.UpdateData(CustomDialogPickerBase.ActualData.Save);
        }

        public override void SaveToIni(IniFile ini)
        {
            if (Dialog is SMTPServerSettings_PickerControl p)
            {
                p.Sss.Set(ini, section);
            }
        }
    }

    public class LanguageSelector : CustomDialogData
    {
        public LanguageSelector(in IniFile from, string defaultFullId)
        {
            // When no language is stored, the current id passed to the control is "en".
            Dialog = new LanguageSelector_PickerControl(from.GetString("Interface", "Language", "en"), defaultFullId);
            Dialog.UpdateData(CustomDialogPickerBase.ActualData.Save);
        }

        public override void SaveToIni(IniFile ini)
        {
            if(Dialog is LanguageSelector_PickerControl p)
            {
                // The saved value is FullId with each hyphen turned into an underscore, so "pt-BR"
                // is stored as "pt_BR". When FullId is null or empty, LangId is stored instead.
                ini.SetString("Interface", "Language", p.FullId.IsNullOrEmpty() ? p.LangId : p.FullId.Replace('-','_'));
            }
        }
    }

    public class ScaleMode_2PlacesToSave_CustomDialogData : ScaleMode_CustomDialogData
    {
        public ScaleMode_2PlacesToSave_CustomDialogData(in IniFile from, string section, string en_scale, string en_zoom, ScaleMode defValue)
            : base(in from, section, en_scale, en_zoom, defValue)
        {
        }

        public override void SaveToIni(IniFile ini)
        {
            // The base call writes the en_scale and en_zoom keys. The same two values are then
            // also stored under ExportScaleMode and ExportZoomPercent in the same section.
            base.SaveToIni(ini);

            if (Dialog is ScaleMode_PickerControl p)
            {
                ini.SetInt(section, "ExportScaleMode", (int)p.ScaleMode);
                ini.SetInt(section, "ExportZoomPercent", p.ZoomPercent);
            }
        }
    }

    public class MaxCopiesPerJob_CustomDialogData : CustomDialogData
    {
        public MaxCopiesPerJob_CustomDialogData(in IniFile from, int defaultValue = -1)
        {
            // With no argument and no stored key, both Value and DefaultValue are -1.
            Dialog = new MaxCopiesPerJob_PickerControl()
            {
                Value = from.GetInt("Print", "MaxCopiesPerJob", defaultValue),
                DefaultValue = defaultValue,
            };

            Dialog.UpdateData(CustomDialogPickerBase.ActualData.Save);
        }

        public override void SaveToIni(IniFile ini)
        {
            if (Dialog is MaxCopiesPerJob_PickerControl p)
            {
                ini.SetInt("Print", "MaxCopiesPerJob", p.Value);
            }
        }
    }
}
