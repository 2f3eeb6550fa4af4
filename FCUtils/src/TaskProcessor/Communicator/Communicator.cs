/*
 * Runs commands in a separate worker process started through the DataTransfer base class and turns
 * its replies into return codes and out values. Each verb method returns rc_ProcessBusy while a
 * command is running. Otherwise it fills a "Query" section of an IniFile with a Verb and its
 * arguments and passes it to SendCommand. SendCommand sends global settings when the worker is not
 * ready, then any pending loading settings, then the command, and reloads the same IniFile with
 * the reply, so callers read "Result" from the object they built. After each call the verb methods
 * copy the worker's log file into the logger and delete it. Setup creates the temp folder and log
 * paths that SendCommand passes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utils;
using Utils.Controls;
using Utils.Localization;
using static Utils.Win32;
using Entry = Utils.Archive.Entry;



namespace TaskProcessor.Communicator
{
    /// <summary>
    /// Settings are held in fields that LoadCommunicatorSetting and SaveCommunicatorSetting move to
    /// and from an IniFile section, and that the worker receives through SendCommand's global
    /// settings or OnFillLoadingSettings.
    /// </summary>
    public class Communicator : DataTransfer
    {
        /// <summary>
        /// Set only by the Setup overloads to a unique, newly created folder; it holds the tp_logs
        /// subfolder and is deleted by Cleanup.
        /// </summary>
        public string TempFolderPath { get; private set; }
        public const string Def_TempFolderTemplate = "%TEMP%";
        public string tempFolderTemplate = Def_TempFolderTemplate; // may contain %ENV_VAR% to expand
        /// <summary>
        /// Converted to milliseconds twice: in _Setup for the launcher, and in the global settings
        /// on every worker start. For example, 5 minutes becomes 300000.
        /// </summary>
        public TimeSpan timeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Sent to the worker only in the global settings, so a new value reaches it after the next
        /// worker start.
        /// </summary>
        private int leaksLimitMb = 512;
        /// <summary>
        /// Like leaksLimitMb, sent only in the global settings.
        /// </summary>
        private int restartAfterJobs = 4096;
        public bool enableCustomScripts = true;
        public bool enableCallback = true;
        public bool useABC;
        public bool useOCR;
        public bool useCopyOfTheSourceFile;
        /// <summary>
        /// Sent to the worker both in the loading settings and, as an integer, through the settings
        /// grid and the ini section.
        /// </summary>
        internal RasterImageHelperId rasterImageHelperId = RasterImageHelperId.GDIPlus;
        /// <summary>
        /// Rebuilt from the ini in LoadCommunicatorSetting and sent as an enum list in the loading
        /// settings.
        /// </summary>
        internal HashSet<HelperId> disabledHelpers = new HashSet<HelperId>();
        internal HelperId rebexMHT2PDFHelperId = HelperId.AsposeWords;
        /// <summary>
        /// Maps a known extension key (lowercase, for example "txt") to extra extensions that
        /// GetFileType treats as that key. Filled by LoadCommunicatorSetting from both the AddExts
        /// blob and AddExt_ entries.
        /// </summary>
        public Dictionary<string, List<string>> additionalExts = new Dictionary<string, List<string>>();
        public Communicator() { }

        /// <summary>
        /// The lookup runs in order: the alias map first, then the lowercase extension, then the
        /// full path with the extra flag set. For example, with the default aliases, "run.py" has
        /// ext "py", which is found in the "txt" list, so fi resolves "txt". An alias match returns
        /// at once and never falls back to the other two lookups.
        /// </summary>
        public Utils.ERetcode GetFileType(string filepath, FilesInfo fi, out FileType result)
        {
            result = FileType.Unknown;
            var ext = filepath.GetExtLower();
            // GetExtLower may return null, and the alias search below needs a value, so this case
            // is reported as an invalid parameter.
            if (ext == null)
                return ERetcode.rc_InvalidParameter;


            foreach (var pair in additionalExts)
            {
                // The alias lists are compared ignoring case, even though ext is already
                // lowercase, because the lists come from user-edited ini text.
                if (pair.Value.Contains(ext, StringComparer.InvariantCultureIgnoreCase))
                {
                    fi.GetFileType(pair.Key, out result);
                    return result == FileType.Unknown ? ERetcode.rc_UnsupportedFileType : ERetcode.rc_Ok;
                }
            }
            var ret = fi.GetFileType(ext, out result);
            if (ret == ERetcode.rc_Ok) 
                return ret;
            // Last attempt: the whole path, with the third argument set, is passed so fi can look
            // beyond the extension.
            ret = fi.GetFileType(filepath, out result, true);
            if (ret == ERetcode.rc_Ok) 
                return ret;
            return ERetcode.rc_UnsupportedFileType;
        }

        /// <summary>
        /// headers is written as a string list in the query; only the return code is reported back,
        /// and the worker writes its output to outIniFilepath.
        /// </summary>
        public virtual ERetcode ConvertExcelToIniFile(string filepath, string outIniFilepath, List<string> headers)
        { 
            // Checked here so the query is not built when SendCommand would refuse it anyway.
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "ConvertExcelToIniFile");
            ini.SetString("Query", "Filepath", filepath);
            ini.SetString("Query", "OutIniFilepath", outIniFilepath);
            ini.SetStringList("Query", "Headers", headers);

            var ret = SendCommand(ini);
            // The worker writes its log to logTL_Filepath. Deleting the file after appending it
            // keeps the next call from logging the same lines again.
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {  log?.Ok("Excel to ini Ok"); }
            else
            {  log?.Error($"Excel->Ini error: {ret.GetErrorCodeString()}"); }

            return ret;
        }

        public virtual ERetcode CheckMailBoxSettings(Tp_IncomingEMailSettings ims)
        { 
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "CheckMailBoxSettings");
            // ims writes its own keys into the ini; only Verb is set here.
            ims.Set(ini);
            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            { log?.Ok(" Ok \n"); }
            else
            { log?.Error($"Test EMail connect error: {ret.GetErrorCodeString()}\n"); }

            log?.Info("\n");
            return ret;
        }

        /// <summary>
        /// On success with a MessagesCount above zero, outFiles receives the names in the F_
        /// entries, and their number must equal the count. With a count of zero, outFiles stays
        /// null and the result is still rc_Ok.
        /// </summary>
        public virtual ERetcode GetEMailMessages(Tp_IncomingEMailSettings ims, string outFolder, out List<string> outFiles)
        {
            outFiles = null;
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "GetEMailMessages");
            ims.Set(ini);
            ini.SetString("Query", "OutFolder", outFolder);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok(" Ok \n");
                var cnt = ini.GetInt("Result", "MessagesCount");
                if (cnt > 0)
                {
                    // The names are read from the "Query" section of the reply, not from "Result"
                    // as in ExtractFiles.
                    outFiles = ini.GetStringEntriesList("Query", "F_");
                    // A missing list or a count mismatch turns the worker's success into
                    // rc_InternalError.
                    if (outFiles.IsNullOrEmpty() || outFiles.Count != cnt)
                    {
                        ret = ERetcode.rc_InternalError;
                        log?.Error($"Mail messages i/o error: \"{ret.GetErrorCodeString()}\"");
                    }
                }
            }
            else
            { log?.Error($"Get EMail messages error: {ret.GetErrorCodeString()}\n"); }

            log?.Info("\n");
            return ret;
        }

        /// <summary>
        /// One post-processing request for a message identified by uid. DoEMailMessagesAction
        /// writes it as its own M_ section.
        /// </summary>
        public class EMailPostProcess
        {
            public string uid;
            public bool markAsRead;
            public Tp_IncomingEMailSettings.PostProcessAction action;
            public string folder;
        }

        /// <summary>
        /// The list order gives the section names M_0, M_1 and so on. An empty list sends only the
        /// mailbox settings and the Verb.
        /// </summary>
        public ERetcode DoEMailMessagesAction(Tp_IncomingEMailSettings ims, List<EMailPostProcess> epp)
        {
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "DoEMailMessagesAction");
            ims.Set(ini);
            
            var cnt = 0;
            foreach (var x in epp)
            {
                var section = $"M_{cnt++}";
                ini.SetString(section, "Uid", x.uid);
                ini.SetBool(section, "MarkAsRead", x.markAsRead);
                // The action travels as the enum's integer value, so the worker must use the same
                // numbering.
                ini.SetInt(section, "Action", (int)x.action);
                ini.SetString(section, "Folder", x.folder);
            }

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            { log?.Ok(" Ok \n"); }
            else
            { log?.Error($"EMail messages action failed: {ret.GetErrorCodeString()}\n"); }

            log?.Info("\n");
            return ret;
        }

        /// <summary>
        /// Extracts everything ("*.*"), including nested archives and attachments. The names found
        /// go into the caller's list, which is appended to and not cleared. A null outFiles is
        /// allowed, and the names are then dropped.
        /// </summary>
        public virtual ERetcode ExtractFiles(string filepath, string outFolder, List<string> outFiles, List<string> srcPwd)
        { 
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "ExtractContent");
            ini.SetString("Query", "Filepath", filepath);
            ini.SetString("Query", "OutFolder", outFolder);
            ini.SetString("Query", "ExtractIncludeMask", "*.*");
            ini.SetBool("Query", "ExtractNestedArchives", true);
            ini.SetBool("Query", "ExtractAttachments", true);
            ini.SetStringList("Query", "SrcPwd", srcPwd);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok(" Ok \n");
                outFiles?.AddRange(ini.GetStringEntriesList("Result", "F_"));
            }
            else
            { log?.Error($"Extract content error: {ret.GetErrorCodeString()}\n"); }

            log?.Info("\n");
            return ret;
        }

        /// <summary>
        /// Both thresholds default to 0 when missing from the ini, and are sent only with the
        /// ColorBWPagesCount verb.
        /// </summary>
        private decimal minColorPixelsQtyPercentThreshold;
        private decimal minColorChannelsDifferencePercentThreshold;

        public void LoadFileInfoSetting(IniFile ini, string section)
        {
            minColorPixelsQtyPercentThreshold = ini.GetFloat(section, "MinColorPixelsQtyPercentThreshold", 0m);
            minColorChannelsDifferencePercentThreshold = ini.GetFloat(section, "MinColorChannelsDifferencePercentThreshold", 0m);
        }

        public void SaveFileInfoSetting(IniFile ini, string section)
        {
            ini.SetFloat(section, "MinColorPixelsQtyPercentThreshold", minColorPixelsQtyPercentThreshold);
            ini.SetFloat(section, "MinColorChannelsDifferencePercentThreshold", minColorChannelsDifferencePercentThreshold);
        }

        /// <summary>
        /// The caller names the reply section that holds the metadata. meta stays null when that
        /// section is missing or has no keys, even though the result is rc_Ok.
        /// </summary>
        public virtual ERetcode GetFileMetadata(string filepath, in List<string> srcPwd, string metadataSectionName, 
            out Dictionary<string, string> meta, bool expandBinaryToReadable)
        {
            meta = null;
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "GetFileMetadata");
            ini.SetString("Query", "Filepath", filepath);
            ini.SetStringList("Query", "SrcPwd", srcPwd);
            ini.SetBool("Query", "ExpandBinaryToReadable", expandBinaryToReadable);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok("Get file metadata Ok");
                if (ini.SectionExists(metadataSectionName))
                {
                    var keys = ini.EnumNames(metadataSectionName);
                    if (!keys.IsNullOrEmpty())
                    {
                        meta = new Dictionary<string, string>();
                        foreach (var key in keys)
                        {
                            // Keys are copied one by one, so a repeated key keeps the last value
                            // read.
                            meta[key] = ini.GetString(metadataSectionName, key);
                        }
                    }
                }
            }
            else
            { log?.Error($"Get file metadata failed: {ret.GetErrorCodeString()}\n{filepath}"); }

            return ret;
        }

        /// <summary>
        /// The worker is asked for the count together with a file list. It answers with
        /// Result/AttachmentsCount and one F_i section per attachment, i = 0 to count - 1. An empty
        /// result turns a successful call into rc_FileListIsEmpty.
        /// </summary>
        public virtual ERetcode GetAttachments(string filepath, out List<Entry> outFiles, in List<string> srcPwd)
        { 
            outFiles = null;
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "AttachmentsCount");
            ini.SetString("Query", "Filepath", filepath);
            ini.SetStringList("Query", "SrcPwd", srcPwd);
            ini.SetBool("Query", "GetAttachmentsFileList", true);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok("Get attachments Ok");

                var attachmentsCount = ini.GetInt("Result", "AttachmentsCount");
                for (var i = 0; i < attachmentsCount; i++)
                {
                    var section = $"F_{i}";
                    // Each entry records the source file as its archive. An unparsable Size gives
                    // 0.
                    var entry = new Entry()
                    {
                        path = ini.GetString(section, "Path"),
                        archive = filepath,
                        size = long.TryParse(ini.GetString(section, "Size"), out var size) ? size : 0,
                    };
                    // Times arrive as DateTime.ToBinary values. A missing or malformed value
                    // throws in long.Parse and leaves the field at its default.
                    try { entry.lastModifiedTime = DateTime.FromBinary(long.Parse(ini.GetString(section, "LastModifiedTime"))); } catch { }
                    try { entry.mailDeliveryTime = DateTime.FromBinary(long.Parse(ini.GetString(section, "MailDeliveryTime"))); } catch { }

                    if (outFiles == null)
                    { outFiles = new List<Entry>(); }
                    outFiles.Add(entry);
                }

                if (outFiles.IsNullOrEmpty())
                {
                    ret = ERetcode.rc_FileListIsEmpty;
                    log?.Error($"{ret.GetErrorCodeString()}");
                }
            }
            else
            { log?.Error($"Extract content failed: {ret.GetErrorCodeString()}\n{filepath}"); }
            return ret;
        }

        /// <summary>
        /// Archive is written only when given, so the worker sees no Archive key for a plain file.
        /// pagesCount stays 0 on any failure.
        /// </summary>
        public virtual ERetcode GetPagesCount(string filepath, string archive, out int pagesCount, bool exactButSlowly, List<string> srcPwd)
        { 
            pagesCount = 0;
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "PagesCount");
            ini.SetString("Query", "Filepath", filepath);
            if (!archive.IsNullOrEmpty())
            { ini.SetString("Query", "Archive", archive); }
            ini.SetStringList("Query", "SrcPwd", srcPwd);
            ini.SetBool("Query", "PagesNumber_ExactButSlowly", exactButSlowly);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok("Get pages count Ok");
                pagesCount = ini.GetInt("Result", "PagesCount");
            }
            else
            { log?.Error($"Get pages count failed: {ret.GetErrorCodeString()}\n{filepath}"); }

            return ret;
        }

        /// <summary>
        /// Like GetPagesCount, but also sends the colour thresholds loaded by LoadFileInfoSetting.
        /// The worker's GrayPagesCount value is returned as bwPagesCount.
        /// </summary>
        public virtual ERetcode GetColorBWPagesCount(string filepath, string archive, out int pagesCount, out int colorPagesCount, out int bwPagesCount, 
            bool exactButSlowly, List<string> srcPwd)
        {
            pagesCount = 0;
            colorPagesCount = 0;
            bwPagesCount = 0;
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "ColorBWPagesCount");
            ini.SetString("Query", "Filepath", filepath);
            if (!archive.IsNullOrEmpty())
            { ini.SetString("Query", "Archive", archive); }
            ini.SetStringList("Query", "SrcPwd", srcPwd);
            ini.SetBool("Query", "PagesNumber_ExactButSlowly", exactButSlowly);
            ini.SetFloat("Query", "MinColorPixelsQtyPercentThreshold", minColorPixelsQtyPercentThreshold);
            ini.SetFloat("Query", "MinColorChannelsDifferencePercentThreshold", minColorChannelsDifferencePercentThreshold);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok("Get colorBW pages count Ok");

                colorPagesCount = ini.GetInt("Result", "ColorPagesCount");
                bwPagesCount = ini.GetInt("Result", "GrayPagesCount");
                pagesCount = ini.GetInt("Result", "PagesCount");
            }
            else
            { log?.Error($"Get pages count failed: {ret.GetErrorCodeString()}\n{filepath}"); }

            return ret;
        }

        /// <summary>
        /// Each returned tuple is (page id, width, height), read from Result entries PageSize_0,
        /// PageSize_1 and so on.
        /// </summary>
        public virtual ERetcode GetPageSizes(string filepath, string archive, string pageRange, 
            bool exactButSlowly, List<string> srcPwd, 
            out List<Tuple<int, decimal, decimal>> pageSizes)
        { 
            pageSizes = null;
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "PageSizes");
            ini.SetString("Query", "Filepath", filepath);
            if (!archive.IsNullOrEmpty())
            { ini.SetString("Query", "Archive", archive); }
            ini.SetString("Query", "PageRange", pageRange);
            ini.SetStringList("Query", "SrcPwd", srcPwd);
            ini.SetBool("Query", "PagesNumber_ExactButSlowly", exactButSlowly);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok("Get page sizes Ok");

                var i = 0;
                // Reading stops at the first missing index, so a gap in the numbering hides all
                // later pages.
                for ( ; ; ++i)
                {
                    var section = $"PageSize_{i}";
                    if (!ini.EntryExists("Result", section))
                    { break; }

                    if (pageSizes.IsNullOrEmpty())
                    { pageSizes = new List<Tuple<int, decimal, decimal>>(); }
                    // The same entry is read three times: as an integer for the page id, and with
                    // positions 1 and 2 for width and height.
                    var pageId = ini.GetInt("Result", section);
                    var width = ini.GetFloat("Result", section, 0, 1);
                    var height = ini.GetFloat("Result", section, 0, 2);
                    pageSizes.Add(new Tuple<int, decimal, decimal>(pageId, width, height));
                }

                // A successful reply with no PageSize_ entries is reported as rc_FileListIsEmpty
                // without a log line.
                if (pageSizes.IsNullOrEmpty())
                {
                    ret = ERetcode.rc_FileListIsEmpty;
                }
            }
            else
            { log?.Error($"Get page sizes failed: {ret.GetErrorCodeString()}\n{filepath}"); }

            return ret;
        }

        public virtual ERetcode CheckFtpSettings(Tp_FtpSettings ftp)
        {
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            // The clone keeps the caller's settings unchanged while recursion is switched off, so
            // the check only lists the top folder.
            var ftpCopy = ftp.Clone();
            ftpCopy.recurseSubFolders = false;
            var ini = new IniFile();
            ini.SetString("Query", "Verb", "GetFtpItemsList");
            ftpCopy.Set(ini);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok(" Ok \n");
                // An empty listing still returns rc_Ok, and only a log line records it.
                if (ini.GetInt("Result", "ItemsCount") == 0)
                {
                    ret = ERetcode.rc_Ok;
                    log?.Error($"{ret.GetErrorCodeString()}");
                }
            }
            else
            { log?.Error($"Get Ftp items list failed: {ret.GetErrorCodeString()}\n"); }

            log?.Info("\n");
            return ret;
        }

        /// <summary>
        /// As in GetEMailMessages, names come from the "Query" section. A FilesCount of 0 gives
        /// rc_Ok and a null list. An empty list gives rc_FileListIsEmpty, and a count mismatch
        /// gives rc_InternalError.
        /// </summary>
        public virtual ERetcode GetFtpFiles(Tp_FtpSettings ims, string outFolder, out List<string> outFiles)
        {
            outFiles = null;
            if (Busy)
            { return ERetcode.rc_ProcessBusy; }

            var ini = new IniFile();
            ini.SetString("Query", "Verb", "GetFtpFiles");
            ims.Set(ini);
            ini.SetString("Query", "OutFolder", outFolder);

            var ret = SendCommand(ini);
            log?.AppendFrom(logTL_Filepath);
            logTL_Filepath.DeleteFile();
            if (ret == ERetcode.rc_Ok)
            {
                log?.Ok(" Ok \n");
                var cnt = ini.GetInt("Result", "FilesCount");
                if (cnt == 0)
                {
                    ret = ERetcode.rc_Ok;
                    log?.Error($"{ret.GetErrorCodeString()}");
                }
                else
                {
                    outFiles = ini.GetStringEntriesList("Query", "F_");
                    if (outFiles.IsNullOrEmpty())
                    {
                        ret = ERetcode.rc_FileListIsEmpty;
                        log?.Error($"{ret.GetErrorCodeString()}");
                    }
                    else if (outFiles.Count != cnt)
                    {
                        ret = ERetcode.rc_InternalError;
                        log?.Error($"{ret.GetErrorCodeString()}");
                    }
                }
            }
            else
            { log?.Error($"Get Ftp files error: {ret.GetErrorCodeString()}\n"); }

            log?.Info("\n");
            return ret;
        }

        /// <summary>
        /// Adds grid rows for the "General" keys that LoadCommunicatorSetting reads. Each row shows
        /// the value from `from`, has its own default, and for numbers a range and step. For
        /// example, LeaksLimitMb runs from 1 to 8192 in steps of 64.
        /// </summary>
        public void Set_Communicator_PIL(PropertyItemList lst, in IniFile from)
        {
            var defTimeoutMinutes = 5;
            string cat = "Task processor".T();

            lst.AddFloatUpDown(cat, "General", "Timeout", "Timeout".T(),
                from.GetFloat("General", "Timeout", 5),
                defTimeoutMinutes,
                1, int.MaxValue, 1,
                "{0} minutes");
            lst.AddLongUpDown(cat, "General", "LeaksLimitMb", "Memory leaks limit".T(),
                from.GetInt("General", "LeaksLimitMb", 512), 512, 1, 8192, 64, 
                "{0} MB");
            lst.AddLongUpDown(cat, "General", "RestartAfterJobs", "Restart after jobs number".T(),
                from.GetInt("General", "RestartAfterJobs", 4096), 4096, 1, long.MaxValue, 1024, 
                "{0} jobs");
            lst.AddBool(cat, "General", "EnableCustomScripts", "Enable custom scripts".T(),
                from.GetBool("General", "EnableCustomScripts", true), true);
            lst.AddBool(cat, "General", "EnableCallback", "Display progress bar for each file".T(),
                from.GetBool("General", "EnableCallback", true), true);
            // List items pair a display name with the enum's integer value, which is what the ini
            // stores.
            var engineRaster = new List<Tuple<string, int>>()
            {
                new("GDIPlus", (int) RasterImageHelperId.GDIPlus),
                new("Graphic Processor", (int) RasterImageHelperId.GProcessor),
            };
            lst.AddListBox(cat, "General", "RasterImageHelperId", "Raster image engine".T(),
                from.GetInt("General", "RasterImageHelperId", (int) RasterImageHelperId.GDIPlus), 
                (int) RasterImageHelperId.GDIPlus, engineRaster);
            var engineRebex = new List<Tuple<string, int>>()
            {
                new("AsposeWords", (int) HelperId.AsposeWords),
                new("Word", (int) HelperId.WordDotNET),
            };
            lst.AddListBox(cat, "General", "RebexMHT2PDFHelperId", "RebexMHT to PDF engine".T(),
                from.GetInt("General", "RebexMHT2PDFHelperId", (int)HelperId.AsposeWords), 
                (int)HelperId.AsposeWords, engineRebex);

            cat = "Files and folders".T();
            lst.AddBool(cat, "General", "UseCopyOfTheSourceFile", "Keep source files available for editing".T(),
                from.GetBool("General", "UseCopyOfTheSourceFile", false), false);
            // The stored value keeps any %VAR% text. The callback only expands it for display.
            lst.AddFolderPicker(cat, "General", "TempFolderPath", "Temp folder".T(),
                from.GetString("General", "TempFolderPath", Def_TempFolderTemplate),
                Def_TempFolderTemplate, x => Environment.ExpandEnvironmentVariables(x));
        }

        /// <summary>
        /// Adds one sub-grid row whose editor has an E_{ext} entry for every extension FilesInfo
        /// knows. Entries already in additionalExts are filled with their alias list.
        /// </summary>
        public void Set_CommunicatorFileExts_PIL(PropertyItemList lst, in IniFile from)
        {
            var cat = "Files and folders".T();
            var pil = new PropertyItemList();
            foreach (var ext in FilesInfo.EnumAllExtensions())
            {
                var name = ext.ToUpperInvariant();
                if (additionalExts.ContainsKey(ext))
                {
                    pil.AddQuotedTextEditorPicker(null, "Exts", $"E_{ext}", name, additionalExts[ext]);
                }
                else
                {
                    pil.AddQuotedTextEditorPicker(null, "Exts", $"E_{ext}", name, null);
                }
            }

            // The lambda builds the summary text shown for the sub-grid. For E_txt holding
            // ["py","js"], it gives "TXT=py,js ".
            lst.AddSubGrid(cat, "General", "AddExts", "Add extension".T(), pil, new IniFile(), iniData =>
            {
                var sum = "";
                var names = iniData.EnumNames("Exts", "E_");
                if (names != null)
                {
                    foreach (var name in names)
                    {
                        var extList = iniData.GetStringList("Exts", name);
                        // Entries with no aliases, or with an empty first alias, are left out of
                        // the summary, matching how LoadCommunicatorSetting ignores them.
                        if (extList.IsNullOrEmpty() || extList[0].IsNullOrEmpty())
                        { continue; }

                        sum += $"{name.Substring(2).ToUpperInvariant()}=";
                        foreach (var ext in extList)
                        {
                            sum += ext;
                            if (ext != extList.Last())
                            {
                                sum += ",";
                            }
                        }

                        sum += " ";
                        // After the text passes 300 characters, "..." is added and no more
                        // extensions are listed.
                        if (sum.Length > 300)
                        {
                            sum += "...";
                            break;
                        }
                    }
                }

                return sum;
            });
        }

        /// <summary>
        /// Scalar keys fall back to the same defaults as the field initialisers. The helper set and
        /// the alias map are cleared and rebuilt. When iniFileReadenOk is false, the default
        /// aliases are first written into the ini as AddExt_ entries, so the reading below picks
        /// them up.
        /// </summary>
        public virtual void LoadCommunicatorSetting(IniFile ini, string section, bool iniFileReadenOk)
        {

            timeout = TimeSpan.FromMinutes((double)ini.GetFloat(section, "Timeout", 5));
            leaksLimitMb = ini.GetInt(section, "LeaksLimitMb", 512);
            restartAfterJobs = ini.GetInt(section, "RestartAfterJobs", 4096);
            useCopyOfTheSourceFile = ini.GetBool(section, "UseCopyOfTheSourceFile", false);
            tempFolderTemplate = ini.GetString(section, "TempFolderPath", Def_TempFolderTemplate);
            enableCustomScripts = ini.GetBool(section, "EnableCustomScripts", true);
            enableCallback = ini.GetBool(section, "EnableCallback", true);
            // Unlike the other keys, this GetInt passes no explicit default.
            rasterImageHelperId = (RasterImageHelperId)ini.GetInt(section, "RasterImageHelperId");
            rebexMHT2PDFHelperId = (HelperId) ini.GetInt(section, "RebexMHT2PDFHelperId", (int)HelperId.AsposeWords);

            disabledHelpers.Clear();
            ini.GetEnumList<HelperId>(section, "DisabledHelpers")?.ForEach(x => disabledHelpers.Add(x));

            additionalExts.Clear();
            if (!iniFileReadenOk)
            {
                foreach (var item in GetDefault_FileExtensionAliases())
                {
                    ini.SetStringList(section, $"AddExt_{item.Key}", item.Value);
                }
            }

            // AddExts holds the sub-grid's ini text as a Unicode (UTF-16) blob. Its E_ names lose
            // the two-character prefix and are lowercased to form the map keys.
            var value = ini.GetBlob(section, "AddExts");
            if (value != null)
            {
                var subIni = IniFile.FromString(Encoding.Unicode.GetString(value));
                subIni?.EnumNames("Exts", "E_")?.ForEach(name =>
                {
                    if (name.Length > 2)
                    {
                        var val = subIni.GetStringList("Exts", name);
                        if (!val.IsNullOrEmpty() && !val[0].IsNullOrEmpty())
                        {
                            var key = name.Substring(2).ToLowerInvariant();
                            additionalExts[key] = val;
                        }
                    }
                });
            }

            // AddExt_ entries are read after the blob, so for the same extension they replace what
            // the blob gave. The prefix "AddExt_" is 7 characters, which explains the length check
            // and Substring(7).
            var names = ini.EnumNames(section, "AddExt_");
            if (!names.IsNullOrEmpty())
            {
                foreach (var name in names)
                {
                    var val = ini.GetStringList(section, name);
                    if (!val.IsNullOrEmpty() && !val[0].IsNullOrEmpty())
                    {
                        if (name.Length > 7)
                        {
                            var key = name.Substring(7).ToLowerInvariant();
                            additionalExts[key] = val;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new dictionary on each call, so callers may change it without affecting later
        /// calls.
        /// </summary>
        public static Dictionary<string, List<string>> GetDefault_FileExtensionAliases() => new()
        {
            { "txt", new List<string> { "bat", "cmd", "c", "cpp", "h", "java", "js", "php", "ps1", "ps1m", "py", "vb", "vbs" } },
        };
        
        /// <summary>
        /// Writes the alias map only as AddExt_ entries, one per key; the AddExts blob is not
        /// written here.
        /// </summary>
        public virtual void SaveCommunicatorSetting(IniFile ini, string section)
        {
            ini.SetFloat(section, "Timeout", (decimal)timeout.TotalMinutes);
            ini.SetInt(section, "LeaksLimitMb", leaksLimitMb);
            ini.SetInt(section, "RestartAfterJobs", restartAfterJobs);
            ini.SetBool(section, "UseCopyOfTheSourceFile", useCopyOfTheSourceFile);
            ini.SetString(section, "TempFolderPath", tempFolderTemplate);
            ini.SetBool(section, "EnableCustomScripts", enableCustomScripts);
            ini.SetBool(section, "EnableCallback", enableCallback);
            ini.SetInt(section, "RasterImageHelperId", (int)rasterImageHelperId);
            ini.SetInt(section, "RebexMHT2PDFHelperId", (int)rebexMHT2PDFHelperId);
            ini.SetEnumList(section, "DisabledHelpers", disabledHelpers.ToList());

            foreach (var item in additionalExts)
            {
                ini.SetStringList(section, $"AddExt_{item.Key}", item.Value);
            }
        }

        //---------------------------------------------------------------------
        // Lifetime functions
        //---------------------------------------------------------------------

        public volatile bool refreshExecutorSettings = false;
        /// <summary>
        /// Called by the base class. It sets the flag so the next SendCommand sends the loading
        /// settings again. The flag is volatile because it is read and written from more than one
        /// thread.
        /// </summary>
        protected override ERetcode OnLoad()
        {
            refreshExecutorSettings = true;
            return ERetcode.rc_Ok;
        }

        /// <summary>
        /// An empty template uses the system temp path; otherwise %VAR% parts are expanded first.
        /// In both cases a unique subfolder named from AppName is created.
        /// </summary>
        public virtual bool Setup(string AppName, XmlLogger log, bool tlVisible = false)
        {
            if (tempFolderTemplate.IsNullOrEmpty())
            { TempFolderPath = LongPath.GetTempPath().GetUniqueFolder(AppName, needToCreate: true); }
            else
            { TempFolderPath = Environment.ExpandEnvironmentVariables(tempFolderTemplate).GetUniqueFolder(AppName, needToCreate: true); }

            return _Setup(log, tlVisible);
        }

        /// <summary>
        /// Uses the given folder directly as the parent of the unique subfolder, without expanding
        /// variables.
        /// </summary>
        public virtual bool Setup(string tempFolder, string subFolderPrefix, XmlLogger log, bool tlVisible = false)
        {
            TempFolderPath = tempFolder.GetUniqueFolder(subFolderPrefix, needToCreate: true);
            return _Setup(log, tlVisible);
        }

        private bool _Setup(XmlLogger log, bool tlVisible)
        {
            // The worker's log is tp_log.xml in the tp_logs subfolder. The second log path adds
            // ".2.xml" to it, giving tp_log.xml.2.xml.
            string logFilepath = $"{TempFolderPath}\\tp_logs";
            logTL_Filepath = $"{logFilepath}\\tp_log.xml";
            logTP_Filepath = $"{logTL_Filepath}.2.xml";

            logFilepath.CreateFolder();
            // Hands the launcher name and the timeout in milliseconds to the base class. The
            // timeout is read now, so a later change does not reach this call.
            return Set(log, "TaskLauncher.exe", pathIsAbsolute: false, (long)timeout.TotalMilliseconds, tlVisible);
        }

        public void Cleanup()
        {
            // Clear runs before the temp folder is deleted, and that folder also holds the logs.
            Clear();
            TempFolderPath.DeleteFolder();
        }


        protected string logTL_Filepath, logTP_Filepath;

        /// <summary>
        /// Set and cleared only inside SendCommand, and read through Busy. It is volatile because
        /// other threads poll it.
        /// </summary>
        protected volatile bool executorDoing = false;
        public bool Busy
        {
            get { return executorDoing; }
        }

        public bool IsInitialized
        {
            // masterHWND comes from the base class and is non-zero once a window handle has been
            // set there.
            get { return masterHWND != IntPtr.Zero; }
        }

        protected virtual void OnAbnormalExit(string reason) { }
        protected virtual void OnFillGlobalSettings(IniFile ini) { }
        /// <summary>
        /// Sends the settings the worker applies while loading. An override that adds keys must
        /// call this base version to keep them.
        /// </summary>
        protected virtual void OnFillLoadingSettings(IniFile ini)
        {
            ini.SetBool("LoadingSettings", "EnableCustomScripts", enableCustomScripts);
            ini.SetInt("LoadingSettings", "RasterImageHelperId", (int) rasterImageHelperId);
            ini.SetInt("LoadingSettings", "RebexMHT2PDFHelperId", (int)rebexMHT2PDFHelperId);
            ini.SetEnumList("LoadingSettings", "DisabledHelpers", disabledHelpers.ToList());

            foreach (var item in additionalExts)
            {
                ini.SetStringList("LoadingSettings", $"AddExt_{item.Key}", item.Value);
            }
        }

        //---------------------------------------------------------------------
        // Executor messages
        //---------------------------------------------------------------------

        public void Restart()
        {
            // Only a worker that is already running is asked to restart. The return code is
            // ignored, and a busy communicator skips the request inside SendCommand.
            if (ReadyForWork)
            {
                var ini = new IniFile();
                ini.SetString("Query", "Verb", "Restart");
                SendCommand(ini);
            }
        }

        /// <summary>
        /// The IniFile is used in both directions: after Execute it is cleared and, when the worker
        /// returns text, reloaded from that reply. A second command in progress gets
        /// rc_ProcessBusy. Exceptions are logged and do not escape.
        /// </summary>
        public Utils.ERetcode SendCommand(Utils.IniFile cmd)
        {
            // Runs under the executorDoing guard, so global and loading settings never overlap
            // with a command.
            Utils.ERetcode Prepare()
            {
                var ret = Utils.ERetcode.rc_Ok;
                // A worker that is not ready gets the full global settings first, including the
                // log paths, limits and timeout.
                if (!ReadyForWork)
                {
                    var globalSettings = new Utils.IniFile();
                    globalSettings.SetString("Settings", "TempFolderPath", TempFolderPath);
                    globalSettings.SetString("Settings", "LogFilePath", logTL_Filepath);
                    globalSettings.SetString("Settings", "LogFilePath_TP", logTP_Filepath);
                    // With no logger, the worker is started at Regular verbosity.
                    globalSettings.SetEnum("Settings", "LogVerbosity", log?.VerbosityLevel ?? IXLogger.Verbosity.Regular);
                    globalSettings.SetInt("Settings", "LeaksLimitMb", leaksLimitMb);
                    globalSettings.SetInt("Settings", "RestartAfterJobs", restartAfterJobs);
                    globalSettings.SetLong("Settings", "Timeout", (long)timeout.TotalMilliseconds);
                    globalSettings.SetBool("Settings", "UseABC", useABC);
                    globalSettings.SetBool("Settings", "UseOCR", useOCR);
                    globalSettings.SetBool("Settings", "UseCopyOfTheSourceFile", useCopyOfTheSourceFile);
                    globalSettings.SetBool("Settings", "EnableCallback", enableCallback);
                    
                    
                    // Lets a subclass add keys before the settings are sent.
                    OnFillGlobalSettings(globalSettings);
                    // rc_Cancel returns at once without OnAbnormalExit. Other failures are
                    // reported, then ret falls through and stops the command in SendCommand; a
                    // pending settings refresh below waits for a worker that has its settings.
                    if ((ret = Execute(globalSettings.ToString(), out var err)) != ERetcode.rc_Ok)
                    {
                        if (ret == ERetcode.rc_Cancel)
                        {
                            return ret;
                        }

                        // The base class's ErrorDetails text is preferred over the plain code
                        // name.
                        var reason = ErrorDetails.IsNullOrEmpty() ? $"{ret.GetErrorCodeString()}\n" :ErrorDetails;
                        OnAbnormalExit(reason);
                    }
                }

                // The flag is cleared before sending and set again when the send fails, so the
                // loading settings are retried on the next command.
                if (ret == ERetcode.rc_Ok && refreshExecutorSettings)
                {
                    refreshExecutorSettings = false;
                    // The ini is built fresh, so keys removed from additionalExts since the last
                    // refresh are not sent.
                    var loadingSettings = new Utils.IniFile();
                    OnFillLoadingSettings(loadingSettings);
                    // The settings refresh result decides whether the command proceeds.
                    ret = loadingSettings.IsEmpty() ? ERetcode.rc_Ok : Execute(loadingSettings.ToString(), out _);
                    if (ret != ERetcode.rc_Ok)
                        refreshExecutorSettings = true;
                }

                return ret;
            }

            // executorDoing is checked and then set as two separate steps.
            if (executorDoing)
            { return ERetcode.rc_ProcessBusy; }
            executorDoing = true;

            // This value is returned when an exception is thrown before any result is assigned.
            Utils.ERetcode ret = Utils.ERetcode.rc_PluginTerminatedUnexpectedly;
            try
            {
                // A failed preparation returns its code without sending cmd; finally still resets
                // executorDoing.
                ret = Prepare();
                if (ret != Utils.ERetcode.rc_Ok)
                { return ret; }

                ret = Execute(cmd.ToString(), out var payload);
                // cmd is cleared even when the reply is empty, so a failed call leaves no stale
                // Query keys for the caller to read.
                cmd.Clear();

                if (!payload.IsNullOrEmpty())
                { cmd.LoadFromString(payload); }
            }
            catch (Exception ex)
            { log?.Error($"TaskLauncher failed: {ex.Message}\n"); }
            finally
            { executorDoing = false; }

            // After a caught exception, this is the last code assigned before the throw.
            return ret;
        }
    }
}
