/*
 * Finds out which source formats can be converted to the configured output formats, and which apps
 * a file type would still need installed or updated. It asks the worker once through SendCommand
 * and caches the answer as (source, destination) pairs. Both CanConvertFile overloads call
 * FillConversionsList first, so the query runs on first use. Once the set holds any entry, the
 * query is not sent again, even after a failed query. TryBuildOutputFilename builds the
 * destination path from the output file name template, and the other methods move settings to and
 * from ini files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
namespace TaskProcessor.Communicator
{
    public class Converter : TaskInvoker
    {
        /// <summary>
        /// Cached (source, destination) pairs, filled by FillConversionsList and treated as loaded
        /// whenever it holds any entry.
        /// </summary>
        HashSet<Tuple<FileType, FileType>> availableConversions = new HashSet<Tuple<FileType, FileType>>();
        /// <summary>
        /// For each source file type, the apps reported by the worker whose status is not CanUsed,
        /// in the order found; CanConvertFile reports only the first of them.
        /// </summary>
        Dictionary<FileType, List<Tuple<AppId, AppStatus>>> needInstallApps = new Dictionary<FileType, List<Tuple<AppId, AppStatus>>>();
        /// <summary>
        /// Replaced on each successful query, and becomes null when the reply holds no
        /// AllPossibleApps list.
        /// </summary>
        public List<AppId> allPossibleApps = new List<AppId>();
        public override void LoadCommunicatorSetting(IniFile ini, string section, bool iniFileReadenOk)
        {
            base.LoadCommunicatorSetting(ini, section, iniFileReadenOk);
            // Acrobat is disabled by default only when the ini file could not be read and the base
            // load left no disabled helpers.
            if (disabledHelpers.IsEmpty() && !iniFileReadenOk)
            {
                disabledHelpers.Add(HelperId.Acrobat);
            }
        }

        public override void LoadAdditionalSettings(IniFile ini)
        {
            base.LoadAdditionalSettings(ini);
        }

        public override void SaveAdditionalSettings(IniFile ini)
        {
            base.SaveAdditionalSettings(ini);
        }

        public void LoadOutFormatSettings(IniFile ini, string sectionNamePrefix)
        {
            foreach (FormatSaveSettings format in ofms.Values)
            {
                // Each output format reads its own section, named by the prefix plus the format's
                // name; for example, prefix "Out_" and a format named "X" give section "Out_X".
                format.Get(ini, sectionNamePrefix + format.Name);
            }
        }

        public void SaveOutFormatSettings(IniFile ini, string sectionNamePrefix)
        {
            foreach (FormatSaveSettings format in ofms.Values)
            {
                format.Set(ini, sectionNamePrefix + format.Name);
            }
        }

        protected override void OnFillGlobalSettings(IniFile ini)
        {
            base.OnFillGlobalSettings(ini);
            // The SHX font options are written to the Settings section after the base class has
            // filled in its part.
            ini.SetBool("Settings", "TryUseSHXFonts", cad_tryUseSHXFonts);
            ini.SetStringList("Settings", "SHXFontFolders", cad_SHXFontFolders);
        }

        public ERetcode FillConversionsList()
        {
            // Cache check: a second call returns Ok without querying, even when the first call
            // failed.
            if (availableConversions.Count > 0)
                return ERetcode.rc_Ok;

            IniFile ini = new IniFile();
            ini.SetString("Query", "Verb", "GetConversionsForFormat");
            int i = 0;
            foreach (var format in outFormats)
            {
                // Destination formats are numbered DstFormat_0, DstFormat_1 and so on, in
                // outFormats order; the reply uses the same index in SrcFormat_N.
                ini.SetInt("Query", string.Format("DstFormat_{0}", i++), (int)format);
            }
            ERetcode rc = SendCommand(ini);
            if (rc != ERetcode.rc_Ok)
            {
                if(log != null) log.Error("FillConversionsList(): rc=" + Func.GetErrorCodeString(rc) + "\n\n");
                // The (Unknown, Unknown) pair makes the set non-empty, so later calls do not
                // repeat the failed query.
                availableConversions.Add(new Tuple<FileType, FileType>(FileType.Unknown, FileType.Unknown));
                return rc;
            }
            int index = 0;
            foreach (var f in outFormats)
            {
                int j = 0;
                while (true)
                {
                    // The reply is read back from the same ini object that was sent. Item j of
                    // SrcFormat_index is a source for the index-th output format, and reading
                    // stops at the first value equal to FileType.Unknown.
                    FileType format = (FileType)ini.GetInt("Query", string.Format("SrcFormat_{0}", index), -1, j++);
                    if (format == FileType.Unknown)
                        break;
                    availableConversions.Add(new Tuple<FileType, FileType>(format, f));
                }
                ++index;
            }
            allPossibleApps = ini.GetIntList("Query", "AllPossibleApps")?.Cast<AppId>().ToList();
            if (allPossibleApps != null)
            {
                foreach (var appId in allPossibleApps)
                {
                    var info = appInfo.GetAppInfo(appId);
                    // Each app that is not usable is recorded under every file type that its
                    // semicolon-separated extension list resolves to; extensions that GetFileType
                    // rejects are skipped.
                    if (info != null && info.status != AppStatus.CanUsed)
                    {
                        string[] exts = info.exts.Split(';');
                        foreach (var ext in exts)
                        {
                            if (fileInfo.GetFileType(ext, out var type) == ERetcode.rc_Ok)
                            {
                                if (!needInstallApps.ContainsKey(type))
                                {
                                    needInstallApps.Add(type, new List<Tuple<AppId, AppStatus>>());
                                }
                                needInstallApps[type].Add(new Tuple<AppId, AppStatus>(appId, info.status));
                            }
                        }
                    }
                }
            }
            return ERetcode.rc_Ok;
        }

        /// <summary>
        /// Returns true with rc Ok if the file's type converts to any configured output format.
        /// Otherwise rc stays UnsupportedFileType, unless needInstallApps lists an app for that
        /// type; then needApp is the first such app and rc tells whether it has the wrong version
        /// or was not found.
        /// </summary>
        public bool CanConvertFile(string filepath, out FileType fileType, out AppId needApp, out ERetcode rc)
        {
            needApp = AppId.Unknown;
            rc = ERetcode.rc_UnsupportedFileType;
            // The result code is ignored here; a failed query leaves only the (Unknown, Unknown)
            // pair, so no real file type matches.
            FillConversionsList();
            if (GetFileType(filepath, fileInfo, out fileType) == ERetcode.rc_Ok)
            {
                foreach (var f in outFormats)
                {
                    if (availableConversions.Contains(new Tuple<FileType, FileType>(fileType, f)))
                    {
                        rc = ERetcode.rc_Ok;
                        return true;
                    }
                }
                if (needInstallApps.ContainsKey(fileType))
                {
                    foreach (var item in needInstallApps[fileType])
                    {
                        needApp = item.Item1;
                        rc = item.Item2 == AppStatus.WrongVersion ?
                            ERetcode.rc_RequiredAppTLIsWrongVersion :
                            ERetcode.rc_RequiredAppTLNotFound;
                        break;
                    }
                }
            }
            return false;
        }

        public bool CanConvertFile(FileType src, FileType dst)
        {
            FillConversionsList();
            return availableConversions.Contains(new Tuple<FileType, FileType>(src, dst));
        }

        /// <summary>
        /// Returns false and a null path when Text, Pdf or Tiff output is set to Split. Otherwise
        /// it expands outFileNameTemplate with the source path and the extension for outFileType,
        /// and joins the result to outFolder.
        /// </summary>
        public bool TryBuildOutputFilename(string srcFilepath, FileType outFileType, string outFolder, out string outFilepath)
        {
            outFilepath = null;
            
            switch (outFileType)
            {
            case FileType.Text:
                if(S_Text.MultipageType == MultipageType.Split)
                    return false; // fail
                break;
               
            case FileType.Pdf:
                if (S_Pdf.MultipageType == MultipageType.Split)
                    return false; // fail
                break;

            case FileType.Tiff:
                if (S_Tiff.MultipageType == MultipageType.Split)
                    return false; // fail
                break;
            }
                        
            var macros = new MacrosWrapper() { srcFilepath = srcFilepath, dstFileExt = fileInfo.GetFileExtensionByType(outFileType) };
            outFilepath = Utils.LongPath.Combine(outFolder, macros.Expand(outFileNameTemplate));

            return true;
        }
    }
}
