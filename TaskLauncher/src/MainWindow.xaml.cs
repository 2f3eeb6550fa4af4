/*
 * Runs document-processing jobs for a host window, or as an interactive console when it is started
 * without host arguments. Jobs arrive as INI text, either in WM_COPYDATA messages from the owner
 * or from the console's run command. RunJob hands each job to Call_TaskProcessor, which creates
 * the engine on the first job, applies the settings sections and dispatches the Query Verb or a
 * Job chain to a handler that calls tpImpl. Handlers return an ERetcode and may put reply INI text
 * in result; RunJob builds a plain Retcode reply when they leave it empty and sends it back
 * through SendResultToOwner. Progress callbacks take the same route unless the console is visible.
 * Shared state is tpImpl, the lazily created wrappers, tempFolderPath, the log, and the memory
 * baseline and job counter that can turn a reply into a restart request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Input;
using FCTaskProc;
using static FCTaskProc.ITaskProc;

using Utils;
using TaskProcessor.Communicator;
using TaskLauncher.TaskProcessor.Communicator;

namespace TaskLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the "dbg-callback" console command. When true, ConsoleCallback prints each
        /// callback stage as text through DebugCallback instead of drawing the progress bar.
        /// </summary>
        private bool dbgCallback = false;
        /// <summary>
        /// Set by the "dbg-dump-script" console command, and overwritten by every job that has an
        /// [Interface] section. When true, Call_TaskProcessor writes each incoming job to a temp
        /// file and opens it with notepad.exe.
        /// </summary>
        private bool dbgDumpScript = false;

        /// <summary>
        /// Message ids above WM_USER that this window and its owner share. READY is sent from
        /// Window_Loaded, OFF is posted from Window_Closing, and WndProc answers GET_BUILD and
        /// QUIT.
        /// </summary>
        private const int WM_TL_READY = NativeMethods.WM_USER + 100;
        private const int WM_TL_OFF = NativeMethods.WM_USER + 101;
        private const int WM_TL_GET_BUILD = NativeMethods.WM_USER + 102;
        private const int WM_TL_QUIT = NativeMethods.WM_USER + 103;

        /// <summary>
        /// Raised only by the PinAngle setter, so bindings on PinAngle follow the Topmost state.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Backing field for PinAngle. LoadSettings and Topmost_btn_Click replace the initial 45
        /// with -45 when topmost or 0 when not.
        /// </summary>
        double pinAngle = 45;

        /// <summary>
        /// One logger for the whole process. Call_TaskProcessor opens it for each job with Setup,
        /// and RunJob closes it with Cleanup once the job is done.
        /// </summary>
        internal TPLog log = new TPLog();
        /// <summary>
        /// Holds the start, constructor-exit and ready-sent timestamps that Init_TaskProc writes to
        /// the log and adds to errorDetails on failure.
        /// </summary>
        internal App app = App.Current as App;
        public WPFConsole con;
        /// <summary>
        /// Backing field for Cfw, which creates it on first access.
        /// </summary>
        internal ConvertFileWrapper _cfw;
        /// <summary>
        /// Helper ids to leave out of GetEnabledHelperIdList. SetLoadingSettings rebuilds the set
        /// from DisabledHelpers for every job that carries LoadingSettings, which also drops
        /// helpers disabled earlier with the console "dh" command.
        /// </summary>
        internal HashSet<FCTaskProc.ITaskProc.EHelperID> disabledHelpers = new HashSet<FCTaskProc.ITaskProc.EHelperID>();
        /// <summary>
        /// Cache of script text keyed by handler method name, created on first use by GetScript. A
        /// null value records a failed read, so the file is not read again.
        /// </summary>
        private Dictionary<string, string> scripts = null;
        /// <summary>
        /// Maps a lowercase source extension to an extension that HandleAdditionalExt appends to a
        /// temp copy of the input. SetLoadingSettings rebuilds it from the AddExt_ entries.
        /// </summary>
        internal Dictionary<string, string> additionalExts = new Dictionary<string, string>();
        internal AppsInfo appInfo = new AppsInfo();
        internal FilesInfo fileInfo = new FilesInfo();
        /// <summary>
        /// Read from LoadingSettings EnableCustomScripts, default true. When false the script hooks
        /// return rc_Ok without looking for a script.
        /// </summary>
        public bool enableCustomScripts = true;
        /// <summary>
        /// Private-memory growth in bytes above which Call_TaskProcessor asks the host for a
        /// restart. 536870912 is 512 * 1024 * 1024, and Init_TaskProc recomputes the value from
        /// LeaksLimitMb.
        /// </summary>
        private long leaksLimit = 536870912L;
        /// <summary>
        /// Number of jobs after which Call_TaskProcessor answers rc_PluginRestartRequest.
        /// Init_TaskProc resets values below 1 to 4096.
        /// </summary>
        private int restartAfterJobs = 4096;

        /// <summary>
        /// Builds collages from the files listed as Query F_ entries. A TIFF output uses
        /// eSG_Collage and a PDF output uses eLP_Collage; any other OutFormat returns
        /// rc_InvalidParameter. Raster inputs are used as they are, and every other input is first
        /// converted to TIFF in a temporary work folder. BuildMode 0 collages each source on its
        /// own, named after it, while any other value passes all sources to one call. The finally
        /// block deletes the work folder on every exit path.
        /// </summary>
        public ERetcode CollageFiles(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;
            string workFolder = null;
            try
            {
                con.Print($"Collage files:\n");
                FileType outFormat = Func.GetFileType(ini, "Query", "OutFormat", fileInfo);
                FCTaskProc.ITaskProc.EHelperID clgHelperID;
                switch (outFormat)
                {
                    case FileType.Tiff:
                        clgHelperID = FCTaskProc.ITaskProc.EHelperID.eSG_Collage;
                        break;
                    case FileType.Pdf:
                        clgHelperID = FCTaskProc.ITaskProc.EHelperID.eLP_Collage;
                        break;
                    default:
                        return ERetcode.rc_InvalidParameter;
                }
                // Reads the F_ entries of Query. An empty list ends the job with rc_ItemNotFound
                // before any temp folder is made.
                List<string> paths = ini.GetStringEntriesList("Query", "F_");
                if (paths.IsNullOrEmpty())
                {
                    return ERetcode.rc_ItemNotFound;
                }

                // One processing-stage callback record, reused to poll CallbackImpl before each
                // file. A false answer, which happens once the window is closing, ends the method
                // with rc_Cancel.
                FCTaskProc.ITaskProc.CDataCallback cd = new FCTaskProc.ITaskProc.CDataCallback() { ps = FCTaskProc.ITaskProc.CDataCallback.EProcStage.eProcessingDoc };

                int collageMode = ini.GetInt("Query", "BuildMode", 0);
                // Unique folder under tempFolderPath that receives the TIFF conversions. It exists
                // only for this call and is removed in the finally block.
                workFolder = Func.GetUniqueFolder(tempFolderPath, "collage");
                string msg = "";

                List<string> srcFiles = new List<string>();
                // A ConvertFile query reused for every non-raster input, where only Filepath
                // changes per iteration. It copies RasterizationResolution and SrcPwd from the
                // caller's query so conversions use the same resolution and passwords.
                IniFile iniChild = new IniFile();
                iniChild.SetString("Query", "Verb", "ConvertFile");
                iniChild.SetString("Query", "OutFolder", workFolder);
                Func.SetFileType(iniChild, "Query", "OutFormat", fileInfo, FileType.Tiff);
                iniChild.SetInt("Query", "ExistingFileActions", 0);
                iniChild.SetInt("Query", "MultipageType", 2);
                iniChild.CopyEntryFrom(ini, "Query", "RasterizationResolution");
                iniChild.CopyEntryFrom(ini, "Query", "SrcPwd");

                foreach (var itPath in paths)
                {
                    if (!CallbackImpl(ref cd)) { return ERetcode.rc_Cancel; }

                    // Raster files go straight into srcFiles. For the others, ConvertFile appends
                    // its output paths to the same list; its return code is not used, so an input
                    // that fails to convert just adds nothing.
                    fileInfo.GetFileType(itPath, out FileType fileType);
                    if (FilesInfo.IsRaster(fileType))
                    {
                        srcFiles.Add(itPath);
                        continue;
                    }

                    iniChild.SetString("Query", "Filepath", itPath);
                    ConvertFile(iniChild, srcFiles, ref msg, out var ar);
                }
                if (srcFiles.IsNullOrEmpty())
                {
                    // rc_FileListIsEmpty here means that no usable raster input remained after conversion.
                    return ERetcode.rc_FileListIsEmpty;
                }

                // Copies the caller's Query as a Collage section and removes its F_ entries, so
                // the helper gets the caller's options without the original file list. The
                // branches below set the list again from srcFiles.
                IniFile clgIni = ini.Clone("Query");
                clgIni.RenameSection("Query", "Collage");
                clgIni.EnumNames("Collage", "F_")?.ForEach(x => clgIni.RemoveEntry("Collage", x));
                FCTaskProc.ITaskProc.Collage_DataExchange de = new FCTaskProc.ITaskProc.Collage_DataExchange()
                {
                    saFilesList = srcFiles.ToArray(), 
                    helperID = clgHelperID, jobIniFile = clgIni,
                    SaveSettings = new FCTaskProc.ITaskProc.CTIFFSaveSettings
                    {
                        sOutFolder = ini.GetString("Query", "OutFolder")
                    }
                };
                // Default output name for one combined collage. Mode 0 replaces it for each source
                // with that source's file name.
                de.mw.outFileNameTemplate = ini.GetString("Query", "OutFileNameTemplate", "Collaged.{*DstFileExt}");

                if (collageMode == 0)
                {
                    // Mode 0 makes one CollageFilesList call per source, with F_0 set to that file
                    // each time. The loop stops at the first error or at a call that succeeds with
                    // no output, which counts as rc_ItemNotFound.
                    foreach (var it in srcFiles)
                    {
                        if (!CallbackImpl(ref cd)) { return ERetcode.rc_Cancel; }

                        con.Print($"{it}\n");
                        de.mw.outFileNameTemplate = Path.GetFileName(it);
                        de.jobIniFile.SetString("Collage", "F_0", it);
                        rc = tpImpl.CollageFilesList(ref de);
                        if ((rc == ERetcode.rc_Ok) && (de.saOutFilesList.IsEmpty()))
                        {
                            rc = ERetcode.rc_ItemNotFound;
                        }
                        if (rc != ERetcode.rc_Ok)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Any other BuildMode writes the whole list as F_0, F_1, ... and makes a
                    // single call after one cancellation check.
                    if (!CallbackImpl(ref cd)) { return ERetcode.rc_Cancel; }

                    de.jobIniFile.SetStringEntriesList(srcFiles, "Collage", "F_");
                    rc = tpImpl.CollageFilesList(ref de);
                }
                // Success with no output files is still reported as rc_ItemNotFound, whichever
                // mode ran.
                if ((rc == ERetcode.rc_Ok) && (de.saOutFilesList.IsEmpty()))
                {
                    rc = ERetcode.rc_ItemNotFound;
                }

                if (rc == ERetcode.rc_Ok)
                {
                    con.Ok(" Ok \n");
                    // The request INI is reused as the reply: it is cleared, then given Retcode,
                    // Files and one F_i per output. Two outputs give Files=2, F_0 and F_1.
                    ini.Clear();
                    ini.SetInt("Result", "Retcode", (int)ERetcode.rc_Ok);

                    ini.SetInt("Result", "Files", de.saOutFilesList.Count);
                    for (int i = 0; i < de.saOutFilesList.Count; i++)
                    {
                        ini.SetString("Result", $"F_{i}", de.saOutFilesList[i].m_sFileName);
                    }
                    result = ini.ToString();

                    ForceRefreshUI();
                }
                else
                {
                    con.Error($"TL.Error: {errorDetails}\n{Func.GetErrorCodeString(rc)}\n");
                }
            }
            catch (Exception ex)
            {
                // An exception appends its message to errorDetails and returns rc_InternalError;
                // the finally block still deletes the work folder.
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }
            finally
            {
                // Runs on every exit, including the early returns that happen before workFolder is
                // assigned.
                Func.DeleteFolder(workFolder);
            }

            return rc;
        }
        /// <summary>
        /// Combines into one PDF the listed files whose type the eCollector helper accepts, and
        /// returns the other files to the caller. The helper's accepted source types come from
        /// GetHelperInfo, and a failure there is logged and returns rc_InvalidParameter. The reply
        /// holds the single output file as OutFile and the files that were not combined as Result
        /// F_ entries.
        /// </summary>
        public ERetcode CombineFiles(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;

            FCTaskProc.ITaskProc.CHelperInfo hi = new FCTaskProc.ITaskProc.CHelperInfo()
            {
                procedureID = FCTaskProc.ITaskProc.EProcID.ePC_LasterProOriginalFormat,
                checkInstalledApps = true
            };
            try
            {
                tpImpl.GetHelperInfo(FCTaskProc.ITaskProc.EHelperID.eCollector, ref hi);
            }
            catch (Exception ex)
            {
                log?.Error(ex.ToString());
                return ERetcode.rc_InvalidParameter;
            }

            List<string> combineFiles = new List<string>();
            List<string> introFiles = new List<string>();
            // Reads F_0, F_1, ... until the first missing or empty entry, so a gap ends the list.
            // F_0 and F_2 without F_1 reads only F_0.
            for (int i = 0; ; i++)
            {
                string path = ini.GetString("Query", $"F_{i}");
                if (path.IsNullOrEmpty())
                {
                    break;
                }

                fileInfo.GetFileType(path, out var ft);
                // Files of an accepted type go to introFiles. When the helper returns no
                // srcFilesList, every file goes to combineFiles.
                if (hi.srcFilesList?.Contains(ft) ?? false)
                {
                    introFiles.Add(path);
                }
                else
                {
                    combineFiles.Add(path);
                }
            }

            // Returns rc_ItemNotFound when no file matches a type the helper accepts, even if other
            // files were given.
            if (introFiles.IsNullOrEmpty())
            {
                return ERetcode.rc_ItemNotFound;
            }

            con.Print($"CombineFiles: {introFiles.Count}\n");

            // Saves all pages into OutFolder. ExistingFileActions comes from the query and
            // defaults to replacing an existing file.
            FCTaskProc.ITaskProc.Combine_DataExchange de = new FCTaskProc.ITaskProc.Combine_DataExchange()
            {
                helperID = FCTaskProc.ITaskProc.EHelperID.eCollector,
                saFilesList = introFiles.ToArray(),
                SaveSettings = new CPDFSaveSettings()
                {
                    sPageRange = "all",
                    sOutFolder = ini.GetString("Query", "OutFolder"),
                    nOverwriteExistingFile = (FCTaskProc.ITaskProc.ExistingFileActions)ini.GetInt("Query", "ExistingFileActions", (int)FCTaskProc.ITaskProc.ExistingFileActions.eoReplaceExistingFile)
                }
            };
            de.mw.outFileNameTemplate = ini.GetString("Query", "OutFileNameTemplate", "Combined.{*DstFileExt}");

            // Clearing the helper log first means AppendFromTPHelperLog below copies only this
            // call's entries.
            log.ClearTPHelperLog();
            try
            {
                // On an exception errorDetails is replaced, not appended, and rc stays
                // rc_UndefinedError, so the error branch runs.
                rc = tpImpl.CombineFilesList(ref de);
            }
            catch (Exception ex)
            {
                errorDetails = $"{ex}\n";
            }
            if ((rc == ERetcode.rc_Ok) && (de.saOutFilesList.IsEmpty()))
            {
                rc = ERetcode.rc_ItemNotFound;
            }

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok(" Ok \n");
                // After success the helper log is copied only at Verbose level; after a failure it
                // is always copied.
                log.AppendFromTPHelperLog_IfVerbose(rc);

                ini.Clear();
                ini.SetInt("Result", "Retcode", (int)rc);
                // Only the first output path is returned as OutFile. The files the helper did not
                // accept are listed as F_ entries so the caller can process them another way.
                ini.SetString("Result", "OutFile", de.saOutFilesList[0].m_sFileName);
                ini.SetStringEntriesList(combineFiles, "Result", "F_");
                result = ini.ToString();
            }
            else
            {
                con.Error($" Error: {Func.GetErrorCodeString(rc)}\n{errorDetails}");
                log.AppendFromTPHelperLog(rc);
            }

            ForceRefreshUI();

            return rc;
        }

        /// <summary>
        /// A double-click in the console copies the text run around the caret into the command box,
        /// so a printed line can be edited and run again. Errors while reading the run are ignored.
        /// </summary>
        private void Text_txt_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is RichTextBox rtb)
            {
                try
                {
                    var textPointer = rtb.CaretPosition;
                    // The text before and after the caret within the same run, joined, gives the
                    // whole run. A caret in the middle of "cls" yields "cls".
                    var s_bwd = textPointer.GetTextInRun(LogicalDirection.Backward);
                    var s_fwd = textPointer.GetTextInRun(LogicalDirection.Forward);
                    Cmd_cbx.Text = s_bwd + s_fwd;
                }
                catch
                {
                    ;
                }
            }
        }
        private void RunCmd(string cmdLine)
        {
            // Splitting on double quotes makes the pieces alternate between outside and inside
            // quotes. Even-index pieces are outside and are split on spaces with empty parts
            // dropped, odd-index pieces are kept whole. For run "a b.txt" 3 the pieces are "run ",
            // "a b.txt" and " 3", which gives the arguments run, a b.txt and 3.
            List<string> argv = cmdLine
                            .Split('\"')
                            .Select((element, index) => index % 2 == 0 
                                            ? element.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries)
                                            : new string[] { element })
                            .SelectMany(element => element)
                            .ToList();
            // A line of only spaces gives no arguments and does nothing.
            if (!argv.IsEmpty())
            {
                RunCmd(argv);
            }
        }
        /// <summary>
        /// Dispatches on the first argument, which the string overload guarantees exists. A known
        /// command with too few arguments does nothing and prints nothing; an unknown one prints a
        /// warning.
        /// </summary>
        private void RunCmd(List<string> argv)
        {
            switch (argv[0])
            {
                case "?":
                case "help":
                    con.Print("=== Commands: ===\n");
                    con.Print("cls - clear console\n");
                    con.Print("run <script path> [N] - N is repeat count\n");
                    con.Print("show-cnv-helpers <from> <to>\n");
                    con.Print("show-cnv-helpers-for-format\n");
                    con.Print("show-cnv-chains-for-format <to> [from]: from == null -> from all formats\n");
                    con.Print("show-prn-helpers-for-format - format OR all\n");
                    con.Print("hl show helpers list\n");
                    con.Print("dh <HelperName> - disable helper\n");
                    con.Print("dbg-callback <0/1> - on/off callback debug mode\n");
                    con.Print("dbg-dump-script <0/1> - on/off get current script\n");
                    con.Print("dbg-stop <0/1> - 1: load debugger\n");
                    con.Print("sinfo: print settings info\n");
                    con.Print("\n");
                    break;
                case "cls":
                    con.Cls();
                    con.Print("");
                    break;
                // The repeat count defaults to "1". RunScript parses it.
                case "run":
                    if (argv.Count >= 2)
                    {
                        RunScript(argv[1], (argv.Count >= 3) ? argv[2] : "1");
                    }
                    break;
                case "show-cnv-helpers":
                    if (argv.Count >= 3)
                    {
                        ShowCnvHelpers(argv[1], argv[2]);
                    }
                    break;
                case "show-cnv-helpers-for-format":
                    if (argv.Count >= 2)
                    {
                        ShowCnvHelpersForFormat(argv[1]);
                    }
                    break;
                case "show-cnv-chains-for-format":
                    if (argv.Count >= 2)
                    {
                        // Without a third argument "from" is null, and ShowConversionsForFormat
                        // then lists chains from every source format.
                        ShowConversionsForFormat(argv[1], (argv.Count >= 3) ? argv[2] : null);
                    }
                    break;
                case "show-prn-helpers-for-format":
                    if (argv.Count >= 2)
                    {
                        ShowPrnHelpersForFormat(argv[1]);
                    }
                    break;
                case "hl":
                    HelpersList();
                    break;
                case "dh":
                    if (argv.Count >= 2)
                    {
                        DisableHelper(argv[1]);
                    }
                    break;
                case "dbg-callback":
                    if (argv.Count >= 2)
                    {
                        // Any integer other than 0 turns the flag on; text that is not an integer
                        // leaves it unchanged and prints a warning.
                        if (int.TryParse(argv[1], out int n1))
                        {
                            dbgCallback = (n1 != 0);
                            con.Print($"dbgCallback={dbgCallback}\n");
                        }
                        else
                        {
                            con.Warning($"Invalid param: {argv[1]}\n");
                        }
                    }
                    break;
                case "dbg-dump-script":
                    if (argv.Count >= 2)
                    {
                        if (int.TryParse(argv[1], out int n1))
                        {
                            dbgDumpScript = (n1 != 0);
                            con.Print($"dbgDumpScript={dbgDumpScript}\n");
                        }
                        else
                        {
                            con.Warning($"Invalid param: {argv[1]}\n");
                        }
                    }
                    break;
                case "dbg-stop":
                    if (argv.Count >= 2)
                    {
                        if (int.TryParse(argv[1], out int n1))
                        {
                            // DbgStop is read by DebugStop at the start of each RunJob.
                            DbgStop = (n1 != 0);
                            con.Print($"DbgStop={DbgStop}\n");
                        }
                        else
                        {
                            con.Warning($"Invalid param: {argv[1]}\n");
                        }
                    }
                    break;
                case "sinfo":
                    Sinfo();
                    break;
                // Not listed by help. It runs the FTP listing in Test.
                case "test":
                    Test();
                    break;
                default:
                    con.Warning($"Illegal: {argv[0]}\n");
                    break;
            }
        }

        /// <summary>
        /// Creates the engine with built-in settings when it does not exist yet, and marks the
        /// process as standalone. Whatever started the process, standalone becomes true here if
        /// tpImpl is still null, and RunJob then sends no replies to an owner. Returns true when
        /// the engine already existed or was created, and the console commands that need tpImpl
        /// call it first.
        /// </summary>
        private bool Init_Standalone()
        {
            if (tpImpl == null)
            {
                standalone = true;
                Title = $"TaskLauncher (Standalone mode)";

                string emsg = "", dmsg = "";
                IniFile ini = new IniFile();
                // Built-in settings turn UseABC and UseOCR off and set verbose logging. The text
                // starts with U+FEFF, the same prefix RunScript adds to script text.
                ini.LoadFromString("\xFEFF[Settings]\nUseABC=0\nUseOCR=0\nLogVerbosity=\"Verbose\"\n");
                ERetcode rc = Init_TaskProc(ini, ref emsg, ref dmsg);
                if (rc != ERetcode.rc_Ok)
                {
                    con.Error($"Init-TP failed: {Func.GetErrorCodeString(rc)}\n{emsg}\n");
                }
                // Reading Cfw creates the ConvertFileWrapper now, during initialization, rather
                // than on the first command that uses it.
                _ = Cfw;
                return rc == ERetcode.rc_Ok;
            }
            return true;
        }

        /// <summary>
        /// For each helper id except Unknown, a first query with checkInstalledApps set decides the
        /// colour: Ok when the helper reports itself installed, Info otherwise. A second pass asks
        /// about every procedure id without the installation check and prints those the helper
        /// answers eOK. The same CHelperInfo object is reused, so procedureID and
        /// checkInstalledApps are set again before every call.
        /// </summary>
        private void HelpersList()
        {
            if (!Init_Standalone())
            {
                return;
            }

            CHelperInfo hi = new CHelperInfo();
            foreach (EHelperID o in Enum.GetValues(typeof(EHelperID)))
            {
                if (o == EHelperID.Unknown)
                {
                    continue;
                }
                bool bInstalled = false;
                try
                {
                    hi.procedureID = EProcID.ePC_LasterProOriginalFormat;
                    hi.checkInstalledApps = true;
                    if (tpImpl.GetHelperInfo(o, ref hi) == ERetCode.eOK)
                    {
                        bInstalled = true;
                    }
                }
                catch (Exception ex)
                {
                    con.Error($"{ex}\n");
                }

                if (bInstalled)
                {
                    con.Ok($"\"{o}\"\t");
                }
                else
                {
                    con.Info($"\"{o}\"\t");
                }

                try
                {
                    foreach (EProcID it in Enum.GetValues(typeof(EProcID)))
                    {
                        hi.procedureID = it;
                        hi.checkInstalledApps = false;
                        if (tpImpl.GetHelperInfo(o, ref hi) == ERetCode.eOK)
                        {
                            con.Print($" {it}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    con.Error($"{ex}\n");
                }

                con.Print("\n");
            }
        }
        /// <summary>
        /// A disabled helper is removed from the conversion wrapper now and remembered in
        /// disabledHelpers. An unknown name maps to Unknown and is reported as not found.
        /// </summary>
        private void DisableHelper(string helperName)
        {
            if (Init_Standalone())
            {
                EHelperID hid = helperName.TryEnumParse(EHelperID.Unknown);
                con.Print($"dh {hid}: {(Cfw.codecs.RemoveAll(x => x.helperId == hid) > 0 ? "Helper disabled" : "Helper not found")}\n");
                // Added even when no codec was removed, so the id also stays out of
                // GetEnabledHelperIdList until a job with LoadingSettings rebuilds the set.
                disabledHelpers.Add(hid);
            }
        }
        /// <summary>
        /// Reads a job file and runs it through RunJob the requested number of times, printing the
        /// return code of each failed run and continuing with the next.
        /// </summary>
        private void RunScript(string scriptFilepath, string repeat)
        {
            if (!Init_Standalone())
            {
                return;
            }

            string job;
            try
            {
                // U+FEFF is prepended to the file text, as in the built-in standalone settings.
                job = "\xFEFF" + File.ReadAllText(scriptFilepath);
            }
            catch (Exception ex)
            {
                con.Error($"Read error: {scriptFilepath}, {ex.Message}\n");
                return;
            }

            con.Print($"Run script: {scriptFilepath}\n");
            ForceRefreshUI();

            // A repeat count that does not parse leaves n1 at 0, so nothing runs. The same happens
            // for 0 or a negative number, and "3" runs the script three times.
            int.TryParse(repeat, out int n1);
            for (int i = 0; i < n1; i++)
            {
                if (n1 > 1)
                {
                    con.Print($"Run script {i + 1} of {n1}\n");
                }
                ERetcode rc = RunJob(job, out string dmsg);
                if (rc != ERetcode.rc_Ok)
                {
                    con.Error($"RunScript-rc={Func.GetErrorCodeString(rc)}\n{dmsg}\n");
                }
                ForceRefreshUI();
            }
        }
        /// <summary>
        /// Types are resolved from the extension of a dummy name "A." plus the argument, so the
        /// user types extensions such as pdf. An unknown source or target is reported and nothing
        /// is listed.
        /// </summary>
        private void ShowCnvHelpers(string from, string to)
        {
            if (!Init_Standalone())
            {
                return;
            }

            fileInfo.GetFileType("A." + from, out FileType f);
            fileInfo.GetFileType("A." + to, out FileType t);

            if (f == FileType.Unknown)
            {
                con.Error($"Unknown file type \"{from}\"\n");
                return;
            }
            if (t == FileType.Unknown)
            {
                con.Error($"Unknown file type \"{to}\"\n");
                return;
            }

            con.Print($"{f}->{t}\n");
            var lst = Cfw.GetConvertHelpers(f, t);

            con.Print($"Found {lst.Count} helpers:\n");
            foreach (var it in lst)
            {
                con.Print($"\t{it}\n");
            }
            con.Print($"\n");
        }
        /// <summary>
        /// Lists each source format that converts to the given format, with the helpers that do it.
        /// Types are resolved from a dummy file name as in ShowCnvHelpers.
        /// </summary>
        private void ShowCnvHelpersForFormat(string to)
        {
            if (!Init_Standalone())
            {
                return;
            }

            fileInfo.GetFileType("A." + to, out FileType t);
            con.Print($"dst: {t}\n");
            if (t == FileType.Unknown)
            {
                con.Error("Unknown file type!\n");
                return;
            }

            ERetcode rc = Cfw.GetConversionsForFormat(t, out List<Tuple<FileType, List<FCTaskProc.ITaskProc.EHelperID>>> helpersAndFormats);

            if (rc == ERetcode.rc_Ok)
            {
                // Sorts entries with fewer helpers first. At equal counts, identical lists compare
                // equal and other lists are ordered by the numeric value of their first helper id.
                // [5, 2] and [3, 9] compare as 5 - 3 = 2, so [3, 9] comes first.
                helpersAndFormats.Sort((a, b) => a.Item2.Count < b.Item2.Count ? -1 : a.Item2.Count == b.Item2.Count
                                                                    ? a.Item2.SequenceEqual(b.Item2) ? 0 /*equal*/ : (int)a.Item2[0] - (int)b.Item2[0]
                                                                    : 1);
                foreach (var it in helpersAndFormats)
                {
                    // Helper names are joined with " / ", and the last helper in the list gets no
                    // separator after it.
                    var s = "";
                    foreach (var it2 in it.Item2)
                    {
                        s += Enum.GetName(typeof(FCTaskProc.ITaskProc.EHelperID), it2);
                        if (it2 != it.Item2.Last())
                        {
                            s += " / ";
                        }
                    }
                    con.Print($"\t{it.Item1} -> {t}; Helpers={s}\n");
                }

                // An empty result prints EMPTY and still counts as Ok.
                if (helpersAndFormats.Count == 0)
                {
                    con.Print("\tEMPTY\n");
                }

                con.Ok($" Ok \n");
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
            }
        }
        /// <summary>
        /// Prints the conversion chains to a target format, for every source format or just one.
        /// Each source has a list of chains, each chain a list of steps, and each step a list of
        /// alternative codecs. Output looks like { (A / B) -&gt; (C) }: parentheses hold the
        /// alternatives for one step and arrows join the steps.
        /// </summary>
        private void ShowConversionsForFormat(string to, string from)
        {
            if (!Init_Standalone())
            {
                return;
            }

            fileInfo.GetFileType("A." + to, out FileType toType);
            con.Print($"dst: {toType}\n");
            if (toType == FileType.Unknown)
            {
                con.Error($"Unknown file type!\n");
                return;
            }

            // With "from" omitted, or naming an unknown type, fromType stays Unknown and the
            // filter below lets every source through.
            FileType fromType = FileType.Unknown;
            if (from != null)
            {
                fileInfo.GetFileType("A." + from, out fromType);
            }

            ERetcode rc = Cfw.GetConversionsForFormat(out List<Tuple<FileType, List<List<List<ConvertFileWrapper.Codec>>>>> conversions, toType);
            if (rc == ERetcode.rc_Ok)
            {
                foreach (var reverseCnv in conversions)
                {
                    if (!((fromType == FileType.Unknown) || (reverseCnv.Item1 == fromType)))
                    {
                        continue;
                    }
                    string s = "";
                    foreach (var cnv in reverseCnv.Item2)
                    {
                        // When a source has more than one chain, the first chain opens on a new
                        // line and the others end with a line break, so each chain sits on its own
                        // line.
                        s += ((reverseCnv.Item2.Count > 1) && (cnv == reverseCnv.Item2.First())) ? "\n{ " : "{ ";
                        foreach (var it in cnv)
                        {
                            s += "(";
                            foreach (var codec in it)
                            {
                                s += Enum.GetName(typeof(FCTaskProc.ITaskProc.EHelperID), codec.helperId);
                                if (codec != it.Last())
                                {
                                    s += " / ";
                                }
                            }
                            s += ")";
                            if (it != cnv.Last())
                            {
                                s += " -> ";
                            }
                        }
                        s += (cnv != reverseCnv.Item2.Last()) ? " }\n" : " }";
                    }

                    con.Print($"\t{reverseCnv.Item1} -> {toType}; Cnv-Chain(s)={s}\n");
                }

                con.Ok($" Ok \n");
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
            }
        }
        /// <summary>
        /// Prints the print helpers per format from Pwr.FormatsAndHelpers. The argument "all" lists
        /// every entry, and any other value lists only the entry for that type.
        /// </summary>
        private void ShowPrnHelpersForFormat(string frm)
        {
            if (!Init_Standalone())
            {
                return;
            }

            fileInfo.GetFileType("A." + frm, out FileType prnType);
            con.Print($"format: {prnType}\n");
            // "all" resolves to Unknown, so Unknown is rejected only when the argument is not
            // "all".
            if ((prnType == FileType.Unknown) && (frm != "all"))
            {
                con.Error($"Unknown file type!\n");
                return;
            }
            if (Pwr.FormatsAndHelpers.IsEmpty())
            {
                con.Error($"\tFormatsAndHelpers is EMPTY\n");
                return;
            }

            foreach (var it in Pwr.FormatsAndHelpers)
            {
                if ((frm == "all") || (prnType == it.Key))
                {
                    string s = "";
                    foreach (var h in it.Value)
                    {
                        s += Enum.GetName(typeof(HelperId), h);
                        if (h != it.Value.Last())
                        {
                            s += " / ";
                        }
                    }

                    con.Print($"\t{it.Key}: Helpers={s}\n");
                }
            }

            con.Ok($" Ok \n");
        }

        /// <summary>
        /// Prints the CAD.FontsFolders loading setting, which Init_TaskProc stores as a string
        /// array or null. It reads tpImpl without calling Init_Standalone, so the engine must
        /// already exist.
        /// </summary>
        private void Sinfo()
        {
            con.Info("===Info===\n");

            if (tpImpl.LoadingSettings.GetValue("CAD.FontsFolders") is IEnumerable<string> fonts)
            {
                fonts.ToList().ForEach(x => con.Print($"CAD_FontsFolders=\"{x}\"\n"));
            }
            else 
            {
                con.Print($"CAD_FontsFolders is null\n");
            }

            con.Info("========\n");
        }
        /// <summary>
        /// Builds FTP settings into a Query section and runs GetFtpItemsList with them. The reply
        /// text lands in debugMsg, which is not printed; only the console output of GetFtpItemsList
        /// shows.
        /// </summary>
        private void Test()
        {
            string errorDetails = "", debugMsg = "";

            IniFile ini = new IniFile();
            Tp_FtpSettings ftp = new Tp_FtpSettings()
            {
                hostName = "ftp.test-host.example",
                userName = "ftp_test_user",
                password = "<password>",
                includeMasks = new List<string>() { "*.html" }
            };
            ftp.Set(ini, "Query");
            ini.SetString("Query", "OutFolder", @"c:\out");

            con.Warning("ftp\n");

            GetFtpItemsList(ini, ref debugMsg, ref errorDetails);
        }
        /// <summary>
        /// Text form of a callback, used when dbgCallback is on. BeginDoc lists the grains as "pid:
        /// duration" joined by "; ", and SavingDoc shows the current grain as a 1-based number.
        /// </summary>
        private void DebugCallback(FCTaskProc.ITaskProc.CDataCallback cbData)
        {
            switch (cbData.ps)
            {
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eBegintDoc:
                    {
                        string s2 = "";
                        foreach (var it in cbData.grains)
                        {
                            s2 += $"{it.pid}: {it.duration}";
                            if (it != cbData.grains.Last())
                            {
                                s2 += "; ";
                            }
                        }
                        con.Debug($"{cbData.ps}, grains={cbData.grains.Count} {(s2.IsEmpty() ? "" : $"[{s2}]")}\n");
                    }
                    break;
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eEndDoc:
                    con.Debug($"{cbData.ps}\n");
                    break;
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eProcessingDoc:
                    con.Debug($"\t{cbData.ps}\n");
                    break;
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eSavingDoc:
                    con.Debug($"\t{cbData.ps} {cbData.nActualGrain + 1} of {cbData.grains.Count}\n");
                    break;
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eProgress:
                    {
                        // Indexes grains with nActualGrain as given, so a Progress callback is
                        // expected to carry a valid current grain.
                        FCTaskProc.ITaskProc.CDataCallback.CGrain g = cbData.grains[cbData.nActualGrain];
                        con.Debug($"\t\t{cbData.ps}, grain={(cbData.nActualGrain + 1)}: {g.pid}, progressIsValid={g.bProgressIsValid}; unit={g.nActual} of {g.nTotal}\n");
                    }
                    break;
            }
        }
        /// <summary>
        /// Draws a text progress bar in the console while the window is visible. Each grain gets 16
        /// * duration characters. Grains before the current one are solid, later ones hollow, and
        /// the current one is filled in proportion to its progress. The glyph pair alternates with
        /// grain parity (i &amp; 1), so neighbouring grains look different.
        /// </summary>
        private void ConsoleCallback(FCTaskProc.ITaskProc.CDataCallback cbData)
        {
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            if (dbgCallback)
            {
                DebugCallback(cbData);
                return;
            }

            char[] HollowRect = new char[] { '▯', '○' };
            char[] SolidRect = new char[] { '▮', '◙' };

            void Draw(FCTaskProc.ITaskProc.CDataCallback cd)
            {
                string s = "";
                for (int i = 0; i < cd.grains.Count; i++)
                {
                    var g = cd.grains[i];
                    // For durations 0.25 and 0.75 the grains get 4 and 12 characters, 16 in all.
                    double n = 16 * (double)g.duration;
                    if (i == cd.nActualGrain)
                    {
                        if (g.bProgressIsValid)
                        {
                            string s1 = "";
                            // For the current grain at 5 of 10 with n = 12, m is (int)(6 + 0.5) =
                            // 6. Since the test is j <= m, positions 0 to 6 are solid: 7 solid and
                            // 5 hollow characters.
                            int m = (int)((n * (double)g.nActual / (double)g.nTotal) + 0.5);
                            for (int j = 0; j < n; j++)
                            {
                                s1 += ((j <= m) ? SolidRect[i & 1] : HollowRect[i & 1]).ToString();
                            }
                            s += s1;
                        }
                        else
                        {
                            // When the grain's progress is not valid, the whole current grain is
                            // drawn solid.
                            s += new string(SolidRect[i & 1], (int)(n + 0.5));
                        }
                    }
                    else
                    {
                        // Grains before the current one are complete and later ones are not
                        // started, so they are drawn all solid or all hollow.
                        char c = (i < cd.nActualGrain) ? SolidRect[i & 1] : HollowRect[i & 1];
                        s += new string(c, (int)(n + 0.5));
                    }
                }
                s += "\n";

                con.CR();
                con.Progress(s);
            }

            switch (cbData.ps)
            {
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eBegintDoc:
                    // ProcessingDoc is not drawn; only these stages update the bar.
                    con.Progress(" ");
                    Draw(cbData);
                    break;
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eEndDoc:
                    con.CR(); 
                    // EndDoc prints a full bar of 16 solid glyphs from the first set.
                    con.Progress(new string(SolidRect[0], 16) + "\n");
                    break;
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eProgress:
                    Draw(cbData);
                    break;
                case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eSavingDoc:
                    Draw(cbData);
                    break;
            }
        }
        /// <summary>
        /// Lets the window process pending work through Func.DoEvents, so console text can appear
        /// while long calls run on the UI thread. A hidden window skips this.
        /// </summary>
        internal void ForceRefreshUI()
        {
            if (Visibility == Visibility.Visible)
            {
                Func.DoEvents();
            }
        }

        /// <summary>
        /// Runs the eEP_ExcelToIniFile helper through GetFilesList on Query Filepath, passing
        /// OutIniFilepath and the Headers list. Headers go into a set, so duplicates collapse. The
        /// reply holds only Retcode.
        /// </summary>
        private ERetcode ConvertExcelToIniFile(IniFile ini, ref string result, ref string errorDetails)
        {
            GetList_DataExchange de = new GetList_DataExchange
            {
                sFile = ini.GetString("Query", "Filepath"),
                sINIFilePath = ini.GetString("Query", "OutIniFilepath"),
                helperID = FCTaskProc.ITaskProc.EHelperID.eEP_ExcelToIniFile,
                headers = new HashSet<string>()
            };
            de.headers.UnionWithCheckNull(ini.GetStringList("Query", "Headers"));

            if (de.sFile.IsNullOrEmpty())
            {
                return ERetcode.rc_InvalidParameter;
            }

            con.Print($"Processing: {de.sFile}\n");
            ERetcode rc = ERetcode.rc_Error;
            try
            {
                rc = tpImpl.GetFilesList(ref de);
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok($"Ok\n");
                ini.Clear();
                ini.SetInt("Result", "Retcode", (int)rc);
                result = ini.ToString();
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();

            return rc;
        }

        /// <summary>
        /// Created on first access. Init_Standalone reads it to create the wrapper during startup.
        /// </summary>
        internal ConvertFileWrapper Cfw
        {
            get
            {
                if (_cfw == null)
                {
                    _cfw = new ConvertFileWrapper();
                }
                return _cfw;
            }
        }
        /// <summary>
        /// Always returns rc_Ok, whatever the wrapper reports; any problem reaches the caller only
        /// through result and errorDetails.
        /// </summary>
        private ERetcode SetConvertSettings(IniFile ini, ref string result, ref string errorDetails)
        {
            con.Print($"SetConvertSettings\n");
            Cfw.SetConvertSettings(ini, ref result, ref errorDetails);
            ForceRefreshUI();
            return ERetcode.rc_Ok;
        }

        /// <summary>
        /// Verb entry point: collects the outputs in a fresh list and formats them as a Files/F_i
        /// reply. On failure result is left untouched, so RunJob builds the reply.
        /// </summary>
        private ERetcode ConvertFile(IniFile ini, ref string result, ref string errorDetails)
        {
            var outFiles = new List<string>();
            ERetcode rc = ConvertFile(ini, outFiles, ref errorDetails, out _);
            if (rc == ERetcode.rc_Ok)
            {
                result = GetOutFilesAsString_IfSuccess(outFiles);
            }

            return rc;
        }
        /// <summary>
        /// Shared conversion used by the ConvertFile verb, CollageFiles, GetInfo and Job chains.
        /// Output paths are appended to the caller's list, so one list can gather the outputs of
        /// several inputs. extractedFiles returns the archive entries the wrapper extracted.
        /// </summary>
        internal ERetcode ConvertFile(IniFile ini, List<string> commonOutFilesList, ref string errorDetails, out List<Archive.Entry> extractedFiles)
        {
            extractedFiles = null;
            string path = ini.GetString("Query", "Filepath");

            if (path.IsNullOrEmpty())
            {
                return ERetcode.rc_InvalidParameter;
            }

            FileType ot = Func.GetFileType(ini, "Query", "OutFormat", fileInfo);
            con.Print($"Convert \"{path}\" to {ot}\n");

            ERetcode rc = Cfw.Convert(ini, path, ref errorDetails, commonOutFilesList, out extractedFiles);
            if (rc == ERetcode.rc_Ok)
            {
                con.Ok(" Ok \n");
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
                if (!errorDetails.IsEmpty())
                {
                    con.Error($"Error: {errorDetails}\n");
                }
            }

            ForceRefreshUI();

            return rc;
        }
        public bool CanConvert(FileType src, FileType dst)
        {
            return Cfw.CanConvert(src, dst, out _);
        }
        /// <summary>
        /// Reads target formats from DstFormat_0, DstFormat_1, ... and asks Cfw for the
        /// source-format chains that reach them. It also gathers the external app ids that any
        /// helper can use.
        /// </summary>
        private ERetcode GetConversionsForFormat(IniFile ini, ref string result, ref string errorDetails)
        {
            List<FileType> dstFormats = new List<FileType>();
            for (int i = 0; ; i++)
            {
                // A missing entry, or one whose value equals Unknown, ends the list.
                FileType f = (FileType)ini.GetInt("Query", $"DstFormat_{i}", (int)FileType.Unknown);
                if (f == FileType.Unknown)
                {
                    break;
                }
                dstFormats.Add(f);
            }

            ERetcode rc = Cfw.GetConversionsForFormatList(dstFormats, out var convChains);

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok($" Ok \n");
                ini.Clear();
                ini.SetInt("Result", "Retcode", (int)rc);

                // Each chain becomes one row, SrcFormat_{row}, with one column per format. The
                // chain [Doc, Pdf] at row 0 sets column 0 to Doc and column 1 to Pdf. These rows
                // are written to the Query section, not Result.
                int row = 0, col;
                foreach (var chain in convChains)
                {
                    col = 0;
                    foreach (var it in chain)
                    {
                        ini.SetInt("Query", $"SrcFormat_{row}", (int)it, col);
                        col++;
                    }
                    row++;
                }

                HashSet<AppId> allPossibleApps = new HashSet<AppId>();
                CHelperInfo h = new CHelperInfo();
                h.procedureID = FCTaskProc.ITaskProc.EProcID.ePC_LasterProOriginalFormat;
                h.checkInstalledApps = false;
                foreach (FCTaskProc.ITaskProc.EHelperID it in Enum.GetValues(typeof(FCTaskProc.ITaskProc.EHelperID)))
                {
                    if (it == FCTaskProc.ITaskProc.EHelperID.Unknown)
                        continue;
                    try
                    {
                        // Asks every helper about procedure ePC_LasterProOriginalFormat without
                        // checking installation. A helper that throws is logged and skipped.
                        if (tpImpl.GetHelperInfo(it, ref h) == FCTaskProc.ERetCode.eOK)
                        {
                            if (h.externalAppsIDs != null)
                            {
                                foreach (var it2 in h.externalAppsIDs)
                                {
                                    allPossibleApps.Add(it2);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log?.Error(ex.ToString());
                    }

                }
                if (!allPossibleApps.IsNullOrEmpty())
                {
                    // The HashSet removes app ids that several helpers share, and the entry is
                    // written only when at least one id was found.
                    ini.SetIntList("Query", "AllPossibleApps", allPossibleApps.Cast<int>().ToList());
                }

                result = ini.ToString();
            }
            else
            {
                con.Error($"GetConversionsForFormat: \"{Func.GetErrorCodeString(rc)}\"\n");
            }

            ForceRefreshUI();
            return rc;
        }
        /// <summary>
        /// Returns script text for a hook method. The file is py-scripts\TP.&lt;name&gt;.py beside
        /// the executable, where &lt;name&gt; is the method name without its "_Handler" suffix:
        /// OnLoadMetadata_Handler reads py-scripts\TP.OnLoadMetadata.py. A read failure stores
        /// null, so later calls return null at once.
        /// </summary>
        private string GetScript(string scriptName)
        {
            if (scripts == null)
                scripts = new Dictionary<string, string>();
            if (!scripts.ContainsKey(scriptName))
            {
                string s = null;
                try
                {
                    s = File.ReadAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\py-scripts\TP." + scriptName.Substring(0, scriptName.Length - "_Handler".Length) + ".py");
                }
                catch
                {
                }
                scripts[scriptName] = s;
            }
            return scripts[scriptName];
        }

        internal ERetcode OnLoadMetadata_Handler(List<FileMetadataBase> metadataList, ref string errorDetails)
        {
            if (!enableCustomScripts)
            {
                return ERetcode.rc_Ok;
            }
            // The script is looked up by this method's own name through reflection, so renaming
            // the method changes which file is read.
            var script = GetScript(MethodBase.GetCurrentMethod().Name);
            if (script.IsNullOrEmpty())
            {
                return ERetcode.rc_Ok;
            }

            // The script sees one variable, metadataList, which is the caller's own list object.
            var var = new Dictionary<string, object>()
            {
                ["metadataList"] = metadataList,
            };

            return TL_PyScript(script, var, ref errorDetails);
        }
        /// <summary>
        /// Runs the script once per converted file. The script can set "result" to an ERetcode to
        /// stop with that code. Returns rc_UndefinedError only when it did nothing; with files and a script,
        /// the loop sets the code.
        /// </summary>
        internal ERetcode OnConvertCompletedSuccessfully_Handler(List<string> filesList, ref string errorDetails)
        {
            if (!enableCustomScripts)
            {
                return ERetcode.rc_Ok;
            }
            if (filesList.IsEmpty())
            {
                return ERetcode.rc_Ok;
            }
            // The script file is found from this method's name, as in OnLoadMetadata_Handler.
            var script = GetScript(MethodBase.GetCurrentMethod().Name);
            if (script.IsNullOrEmpty())
            {
                return ERetcode.rc_Ok;
            }

            var rc = ERetcode.rc_UndefinedError;
            foreach (var it in filesList)
            {
                // A fresh set of variables for each file, so a result set by the script for one
                // file does not carry over to the next. mw gives the script this window.
                var var = new Dictionary<string, object>
                {
                    ["docFilepath"] = it,
                    ["mw"] = this,
                    ["result"] = null
                };
                // A failing script run stops the loop and its code is returned.
                if ((rc = TL_PyScript(script, var, ref errorDetails)) != ERetcode.rc_Ok)
                {
                    break;
                }

                // Only a value of type ERetcode counts. Any other value, or leaving result null,
                // goes on to the next file.
                if (var["result"] is ERetcode irc)
                {
                    if (irc != ERetcode.rc_Ok)
                    {
                        rc = irc;
                        break;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Tests mailbox settings with one request: a POP3 message-count listing, or an IMAP folder
        /// listing for any other server type. Both use TLS. The reply holds only Retcode.
        /// </summary>
        private ERetcode CheckMailBoxSettings(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;
            try
            {
                Tp_IncomingEMailSettings es = Tp_IncomingEMailSettings.FromIni(ini, "Query");
                if (es.serverType == Tp_IncomingEMailSettings.ServerType.POP3)
                {
                    var req = new POP3_MessagesList_DataExchange()
                    {
                        sUserName = es.userName,
                        sPassword = es.password,
                        sHostName = es.server,
                        ssl = SslMode.eSslTls,
                        flds = EPop3ListFields.eMessageCount
                    };
                    rc = tpImpl.GetPOP3MessagesList(ref req);
                }
                else
                {
                    var req = new IMAP_FoldersList_DataExchange()
                    {
                        sUserName = es.userName,
                        sPassword = es.password,
                        sImapSrv = es.server,
                        sImapStartFolder = es.startFolder,
                        ssl = SslMode.eSslTls
                    };
                    rc = tpImpl.GetIMAPFoldersList(ref req);
                }
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok($"Ok\n");
                ini.Clear();
                ini.SetInt("Result", "Retcode", (int)rc);
                result = ini.ToString();
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();

            return rc;
        }
        /// <summary>
        /// Downloads mail into OutFolder. POP3 makes three calls: list the messages, fetch info for
        /// those ids, then download all of them with no filtering. IMAP first searches on the
        /// server, then filters the results here by attachment and size, and downloads while
        /// leaving messages unread. The finally block writes the reply on every path.
        /// </summary>
        private ERetcode GetEMailMessages(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;
            List<CFileData> dt = null;
            try
            {
                Tp_IncomingEMailSettings es = Tp_IncomingEMailSettings.FromIni(ini, "Query");
                if (es.serverType == Tp_IncomingEMailSettings.ServerType.POP3)
                {
                    var req = new POP3_MessagesList_DataExchange()
                    {
                        sUserName = es.userName,
                        sPassword = es.password,
                        sHostName = es.server,
                        ssl = SslMode.eSslTls,
                        flds = EPop3ListFields.eMessageCount
                    };
                    rc = tpImpl.GetPOP3MessagesList(ref req);
                    if (rc != ERetcode.rc_Ok)
                    {
                        return rc;
                    }

                    var reqInfo = new POP3_MessagesInfoList_DataExchange()
                    {
                        sUserName = es.userName,
                        sPassword = es.password,
                        sHostName = es.server,
                        ssl = SslMode.eSslTls,
                        flds = EPop3ListFields.eMessageCount
                    };
                    foreach (var it in req.messagesList)
                    {
                        reqInfo.saMessageUniqueIDs.Add(it.sUniqueID);
                    }
                    rc = tpImpl.GetPOP3MessagesInfoList(ref reqInfo);
                    if (rc != ERetcode.rc_Ok)
                    {
                        return rc;
                    }

                    var r = new POP3_Messages_DataExchange
                    {
                        mw = new MacrosWrapper() { outFileNameTemplate = "{srcfilename}.{dstfileext}" },
                        sUserName = es.userName,
                        sPassword = es.password,
                        sHostName = es.server,
                        ssl = SslMode.eSslTls,
                        sOutFolder = ini.GetString("Query", "OutFolder"),
                        nOverwriteExistingFile = 0
                    };
                    foreach (var it in reqInfo.messagesList)
                    {
                        r.saMessageUniqueIDs.Add(it.sUniqueID);
                    }
                    rc = tpImpl.GetPOP3Messages(ref r);
                    if (rc == ERetcode.rc_Ok)
                    {
                        dt = r.saOutFilesList;
                    }
                }
                else
                {
                    // The search window runs from now minus es.arrivedSince ticks up to now.
                    // 864000000000 ticks is one day, so that value finds mail from the last 24
                    // hours.
                    var req = new IMAP_MessagesList_DataExchange()
                    {
                        sUserName = es.userName,
                        sPassword = es.password,
                        sImapSrv = es.server,
                        sImapStartFolder = es.startFolder,
                        ssl = SslMode.eSslTls,
                        bOnlyUnreadMessages = es.getOnlyUnreadMessages,
                        arrivedBefore = DateTime.Now,
                        arrivedSince = DateTime.Now.Subtract(TimeSpan.FromTicks(es.arrivedSince)),
                        sFromContains = es.from,
                        sSubjectContains = es.subject
                    };
                    // Empty strings are dropped first. The remaining words are sent with eAnd for
                    // words that must be present and eOr for words that must not be, and no
                    // condition is sent when a list ends up empty.
                    es.hasTheWords = (es.hasTheWords ?? new List<string>()).Where(x => !x.IsNullOrEmpty()).ToList();
                    if (!es.hasTheWords.IsNullOrEmpty())
                    {
                        req.saBodyContains = new CSearchParameter()
                        {
                            nConcatenationMode = EConcatenationMode.eAnd,
                            saStrings = es.hasTheWords
                        };
                    }
                    es.doesntHaveWords = (es.doesntHaveWords ?? new List<string>()).Where(x => !x.IsNullOrEmpty()).ToList();
                    if (!es.doesntHaveWords.IsNullOrEmpty())
                    {
                        req.saBodyNotContains = new CSearchParameter()
                        {
                            nConcatenationMode = EConcatenationMode.eOr,
                            saStrings = es.doesntHaveWords
                        };
                    }


                    rc = tpImpl.GetIMAPMessagesList(ref req);
                    if (rc != ERetcode.rc_Ok)
                    {
                        return rc;
                    }

                    var r = new IMAP_Messages_DataExchange
                    {
                        mw = new MacrosWrapper() { outFileNameTemplate = "{srcfilename}.{dstfileext}" },
                        sUserName = es.userName,
                        sPassword = es.password,
                        sImapSrv = es.server,
                        sImapStartFolder = es.startFolder,
                        ssl = SslMode.eSslTls,
                        sOutFolder = ini.GetString("Query", "OutFolder"),
                        nOverwriteExistingFile = 0,
                        bKeepMessageUnread = true
                    };

                    foreach (var it in req.messagesList)
                    {
                        // Only messages whose attachment flag equals es.hasAttachment are kept, so
                        // a setting of false keeps only messages without attachments. A size of -1
                        // skips the size test.
                        if (it.bHasAttachment == es.hasAttachment)
                        {
                            if (es.size != -1)
                            {
                                // With sizeGreatherThan a message needs nLength of at least size,
                                // otherwise at most size. With size 1000 and sizeGreatherThan set,
                                // 999 is skipped and 1000 is kept.
                                if (es.sizeGreatherThan)
                                {
                                    if (it.nLength < es.size)
                                        continue;
                                }
                                else
                                {
                                    if (it.nLength > es.size)
                                        continue;
                                }
                            }
                            r.saMessageUniqueIDs.Add(it.sUniqueID);
                        }
                    }
                    rc = tpImpl.GetIMAPMessages(ref r);
                    if (rc != ERetcode.rc_Ok)
                    {
                        return rc;
                    }

                    dt = r.saOutFilesList;
                }
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }
            finally
            {
                // Runs for every exit, including early returns, and uses rc as it was at that
                // moment. The downloaded file names go into the Query section as F_ entries, while
                // MessagesCount goes into Result.
                if (rc == ERetcode.rc_Ok)
                {
                    con.Ok($"Ok\n");
                    ini.Clear();
                    ini.SetInt("Result", "Retcode", (int)rc);
                    ini.SetInt("Result", "MessagesCount", dt?.Count ?? 0);
                    if (!dt.IsNullOrEmpty())
                    {
                        ini.SetStringEntriesList(dt.Select(x => x.m_sFileName).ToList(), "Query", "F_");
                    }
                    result = ini.ToString();
                }
                else
                {
                    con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
                }
                ForceRefreshUI();
            }

            return rc;
        }
        /// <summary>
        /// Applies per-message actions from sections M_0 to M_{Messages-1}: mark as read, delete,
        /// or move to a folder. POP3 returns rc_InvalidOperation.
        /// </summary>
        private ERetcode DoEMailMessagesAction(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;
            try
            {
                Tp_IncomingEMailSettings es = Tp_IncomingEMailSettings.FromIni(ini, "Query");
                if (es.serverType == Tp_IncomingEMailSettings.ServerType.POP3)
                {
                    return ERetcode.rc_InvalidOperation;
                }
                else
                {
                    var mr = new IMAP_MessagesActions_DataExchange
                    {
                        sUserName = es.userName,
                        sPassword = es.password,
                        sImapSrv = es.server,
                        sImapStartFolder = es.startFolder,
                        ssl = SslMode.eSslTls
                    };


                    // Reads M_0, M_1, ... until the first missing section. With no M_0 an empty
                    // action list is still sent.
                    for (int i = 0; ini.SectionExists($"M_{i}"); i++)
                    {
                        string sSection = $"M_{i}";
                        CMessageAction msg = new CMessageAction { sUniqueID = ini.GetString(sSection, "Uid") };

                        if (ini.GetBool(sSection, "MarkAsRead"))
                        {
                            msg.acts[EMessageAction.ePostAction_MarkAsReadAll] = string.Empty;
                        }

                        // A missing Action reads as -1, which matches neither branch, so only
                        // MarkAsRead can apply.
                        Tp_IncomingEMailSettings.PostProcessAction a = (Tp_IncomingEMailSettings.PostProcessAction)ini.GetInt(sSection, "Action", -1);
                        if (a == Tp_IncomingEMailSettings.PostProcessAction.DeleteFromServer)
                        {
                            msg.acts[EMessageAction.ePostAction_DeleteAll] = string.Empty;
                        }
                        else if (a == Tp_IncomingEMailSettings.PostProcessAction.MoveToAnotherFolder)
                        {
                            msg.acts[EMessageAction.ePostAction_MoveAllToFolder] = ini.GetString(sSection, "Folder");
                        }

                        mr.msgsActions.Add(msg);
                    }

                    rc = tpImpl.DoIMAPMessageActions(ref mr);
                }
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }
            finally
            {
                // Reports for every exit path, and uses rc as it stands, which is still
                // rc_UndefinedError on the POP3 early return.
                if (rc == ERetcode.rc_Ok)
                {
                    con.Ok($"Ok\n");
                    ini.Clear();
                    ini.SetInt("Result", "Retcode", (int)rc);
                    result = ini.ToString();
                }
                else
                {
                    con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
                }
                ForceRefreshUI();
            }

            return rc;
        }

        /// <summary>
        /// Created on first access. The wrapper looks up the main window when it is built.
        /// </summary>
        internal ExtractContentWrapper Ecw
        {
            get
            {
                if (_ecw == null) { _ecw = new ExtractContentWrapper(); }
                return _ecw;
            }
        }
        /// <summary>
        /// Verb entry point. The reply lists the entries of extractedFiles as Files and F_i paths,
        /// and on failure result is left untouched.
        /// </summary>
        public ERetcode ExtractContent(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ExtractContent(ini, out var extractedFiles);
            if (rc == ERetcode.rc_Ok)
            {
                ini.Clear();
                ini.SetInt("Result", "Retcode", (int)rc);

                ini.SetInt("Result", "Files", extractedFiles.Count);
                for (int i = 0; i < extractedFiles.Count; i++)
                {
                    ini.SetString("Result", $"F_{i}", extractedFiles[i].path);
                }
                result = ini.ToString();
            }

            return rc;
        }

        /// <summary>
        /// Loads TLExtender.dll from the executable's folder on first use, creates a
        /// TaskLauncher.TLExtender instance and caches its RunPyScript and TL_RunPyScript methods.
        /// Once tlExtender is set, later calls return true without loading again. On failure the
        /// exception message replaces errorDetails and false is returned.
        /// </summary>
        private bool InitExtender(ref string errorDetails)
        {
            try
            {
                if (tlExtender == null)
                {
                    tlExtender = Assembly.LoadFile($@"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\TLExtender.dll");
                    theType = tlExtender.GetType("TaskLauncher.TLExtender");
                    instance = Activator.CreateInstance(theType);
                    method = theType.GetMethod("RunPyScript");
                    tlMethod = theType.GetMethod("TL_RunPyScript");
                }
                return true;
            }
            catch (Exception ex)
            {
                errorDetails = ex.Message;
            }
            return false;
        }

        private ERetcode PyScript(IniFile ini, ref string result, ref string errorDetails)
        {
            con.Print("Run IronPython script\n");

            ERetcode rc = ERetcode.rc_UndefinedError;
            try
            {
                if (!InitExtender(ref errorDetails))
                {
                    return ERetcode.rc_PluginNotFound;
                }

                // Invoke writes by-reference parameters back into the argument array, so result
                // and errorDetails are read from args afterwards. A return value that is not an
                // ERetcode leaves rc_UndefinedError.
                object[] args = { ini, result, errorDetails };
                var o = method.Invoke(instance, args);
                result = (string)args[1];
                errorDetails = (string)args[2];
                if (o is ERetcode irc)
                {
                    rc = irc;
                }
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                // The exception is reported as rc_PluginNotFound when any cached part of the
                // extender is missing, and as rc_InternalError otherwise.
                if (tlExtender == null || instance == null || theType == null || method == null)
                {
                    rc = ERetcode.rc_PluginNotFound;
                }
                else
                {
                    rc = ERetcode.rc_InternalError;
                }
            }

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok(" Ok \n");
            }
            else
            {
                con.Error($"Error: {errorDetails}\n{Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();
            return rc;
        }
        /// <summary>
        /// Runs script text with a variable dictionary through TL_RunPyScript. The same dictionary
        /// object is passed, so callers read entries the script set, such as "result", after this
        /// returns.
        /// </summary>
        internal ERetcode TL_PyScript(string script, Dictionary<string, object> vars, ref string errorDetails)
        {
            con.Print("TL.Run IronPython script\n");

            ERetcode rc = ERetcode.rc_UndefinedError;
            try
            {
                if (!InitExtender(ref errorDetails))
                {
                    return ERetcode.rc_PluginNotFound;
                }

                object[] args = { script, vars, errorDetails };
                var o = tlMethod.Invoke(instance, args);
                errorDetails = (string)args[2];
                if (o is ERetcode irc)
                {
                    rc = irc;
                }
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                if (tlExtender == null || instance == null || theType == null || method == null)
                {
                    rc = ERetcode.rc_PluginNotFound;
                }
                else
                {
                    rc = ERetcode.rc_InternalError;
                }
            }

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok(" Ok \n");
            }
            else
            {
                con.Error($"Error: {errorDetails}\n{Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();
            return rc;
        }

        /// <summary>
        /// Restores window position, size, Topmost and command history from user settings. PinAngle
        /// is set to match Topmost in the same way as Topmost_btn_Click.
        /// </summary>
        public void LoadSettings()
        {
            Left = Properties.Settings.Default.WindowLeft;
            Top = Properties.Settings.Default.WindowTop;
            Width = Properties.Settings.Default.WindowWidth;
            Height = Properties.Settings.Default.WindowHeight;
            Topmost = Properties.Settings.Default.Topmost;
            foreach (string s in Properties.Settings.Default.CmdLineHistory)
            {
                Cmd_cbx.Items.Add(s);
            }
            PinAngle = Topmost ? -45 : 0;
        }
        /// <summary>
        /// Saves only in standalone mode or after the window was shown while hosted, so a hidden
        /// hosted run keeps the stored geometry. At most the first 16 history entries are kept.
        /// </summary>
        public void SaveSettings()
        {
            if (!standalone && !wasVisibleInTracingMode)
            {
                return;
            }
            Properties.Settings.Default.WindowLeft = Left;
            Properties.Settings.Default.WindowTop = Top;
            Properties.Settings.Default.WindowWidth = Width;
            Properties.Settings.Default.WindowHeight = Height;
            Properties.Settings.Default.Topmost = Topmost;
            Properties.Settings.Default.CmdLineHistory.Clear();
            int n = Math.Min(16, Cmd_cbx.Items.Count);
            for (int i = 0; i < n; i++)
            {
                Properties.Settings.Default.CmdLineHistory.Add(Cmd_cbx.Items[i] as string);
            }
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Verb entry point. The query INI also serves as the job INI handed to the engine.
        /// </summary>
        private ERetcode AddWatermark(IniFile ini, ref string result, ref string errorDetails)
        {
            var outFiles = new List<string>();
            ERetcode rc = AddWatermark(ini, ini, outFiles, ref errorDetails);
            if (rc == ERetcode.rc_Ok)
            {
                result = GetOutFilesAsString_IfSuccess(outFiles);
            }
            return rc;
        }
        /// <summary>
        /// Adds watermarks to a PDF or a raster image, then saves in the same format. Any other
        /// type is logged and returns rc_Ok with no output. Each Watermark_1, Watermark_2, ...
        /// section is one watermark, read until the first missing number. An ImagePath entry makes
        /// it an image watermark, otherwise it is text.
        /// </summary>
        private ERetcode AddWatermark(IniFile ini, IniFile jobIniFile, List<string> commonOutFilesList, ref string errorDetails)
        {
            string path = ini.GetString("Query", "Filepath");
            if (path.IsNullOrEmpty())
            {
                return ERetcode.rc_InvalidParameter;
            }

            fileInfo.GetFileType(path, out var ft);
            // The test relies on the numeric order of FileType: Pdf and any value from Jpeg
            // through Png pass.
            if ((ft != FileType.Pdf)
                && ((ft < FileType.Jpeg) || (ft > FileType.Png)))
            {
                log.Warning($"Watermark on {ft} not supported yet\n");
                return ERetcode.rc_Ok;
            }
            // OutFormat is forced to the source type, so the watermarked file keeps its format.
            Func.SetFileType(ini, "Query", "OutFormat", fileInfo, ft);

            FCTaskProc.ITaskProc.Convert_DataExchange de = new FCTaskProc.ITaskProc.Convert_DataExchange
            {
                sFile = path,
                jobIniFile = jobIniFile,
                helperID = (ft == FileType.Pdf) ? FCTaskProc.ITaskProc.EHelperID.eCollector : FCTaskProc.ITaskProc.EHelperID.eSG_Collage
            };
            de.mw.srcFilepath = path;
            de.mw.outFileNameTemplate = ini.GetString("Query", "OutFileNameTemplate", "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}");
            de.saPassword.UnionWithCheckNull(ini.GetStringList("Query", "SrcPwd"));

            // Types in the raster range with no case here get no save settings, and the page and
            // multipage settings below are then skipped.
            switch (ft)
            {
                case FileType.Pdf:
                    de.SaveSettings = new CPDFSaveSettings() { ps = FormatSaveSettings.FromIni<Pdf_SaveSettings>(ini) };
                    break;
                case FileType.Jpeg:
                    de.SaveSettings = new CJPEGSaveSettings() { js = FormatSaveSettings.FromIni<Jpeg_SaveSettings>(ini) };
                    break;
                case FileType.Png:
                    // RasterizationResolution defaults to 300 for PNG and TIFF.
                    de.SaveSettings = new CPNGSaveSettings() { ps = FormatSaveSettings.FromIni<Png_SaveSettings>(ini), nResolution = ini.GetInt("Query", "RasterizationResolution", 300) };
                    break;
                case FileType.Tiff:
                    de.SaveSettings = new CTIFFSaveSettings() { ts = FormatSaveSettings.FromIni<Tiff_SaveSettings>(ini), nResolution = ini.GetInt("Query", "RasterizationResolution", 300) };
                    break;
            }

            if (de.SaveSettings is FCTaskProc.ITaskProc.CSaveSettings cs)
            {
                cs.sOutFolder = ini.GetString("Query", "OutFolder");
                cs.sPageRange = ini.GetString("Query", "PageRange", "all");
                cs.nOverwriteExistingFile = (FCTaskProc.ITaskProc.ExistingFileActions)ini.GetInt("Query", "ExistingFileActions", (int)FCTaskProc.ITaskProc.ExistingFileActions.eoReplaceExistingFile);
                if (cs is CMultipageSaveSettings cms)
                {
                    var m = (FCTaskProc.ITaskProc.EMultipageMode)ini.GetInt("Query", "MultipageType", (int)FCTaskProc.ITaskProc.EMultipageMode.eCombine);
                    cms.nMultipageMode = m;
                    // Uniting all pages in one file names the output from CombineFile, or
                    // "Combine." plus the type's extension.
                    if (m == FCTaskProc.ITaskProc.EMultipageMode.eUnitePagesListInOneFile)
                    {
                        de.mw.outFileNameTemplate = ini.GetString("Query", "CombineFile", $"Combine.{fileInfo.GetFileExtensionByType(ft, "ext")}");
                    }
                }
            }

            // Sections are numbered from 1. With Watermark_1 and Watermark_2 present and
            // Watermark_3 missing, two watermarks are added; with no Watermark_1 none are, even if
            // Watermark_2 exists.
            for (int wmID = 0; ; wmID++)
            {
                string section = $"Watermark_{wmID + 1}";
                if (!ini.SectionExists(section))
                {
                    break;
                }

                FCTaskProc.ITaskProc.CWatermark cw;
                if (!ini.GetString(section, "ImagePath").IsNullOrEmpty())
                {
                    cw = new FCTaskProc.ITaskProc.CImageWatermark();
                    Tp_ImageWatermark.FromIni(ini, section, "").To_CImageWatermark((FCTaskProc.ITaskProc.CImageWatermark)cw);
                }
                else
                {
                    cw = new FCTaskProc.ITaskProc.CTextWatermark();
                    Tp_TextWatermark.FromIni(ini, section, "").To_CTextWatermark((FCTaskProc.ITaskProc.CTextWatermark)cw);
                }

                de.EditOperationsList.Add(cw);
            }

            con.Print($"Adding watermark: {de.sFile}\n");
            ERetcode rc = ERetcode.rc_Error;
            try
            {
                // The helper log is cleared before the call and copied afterwards whatever the
                // result.
                log.ClearTPHelperLog();
                rc = tpImpl.ConvertFile(ref de);
                log.AppendFromTPHelperLog(rc);
                // Success with no output counts as rc_ItemNotFound.
                if ((rc == ERetcode.rc_Ok) && (de.saOutFilesList.IsEmpty()))
                {
                    rc = ERetcode.rc_ItemNotFound;
                }
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok(" Ok \n");
                for (int i = 0; i < de.saOutFilesList.Count; i++)
                {
                    // Outputs are appended to the caller's list, so a Job chain step gathers
                    // outputs across its inputs.
                    commonOutFilesList.Add(de.saOutFilesList[i].m_sFileName);
                }
            }
            else
            {
                con.Error($" Error: {Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();

            return rc;
        }

        /// <summary>
        /// Downloads Url into OutFolder; both are required. UserAgent is optional, and Timeout
        /// defaults to 300000, the same default as the engine Timeout in Init_TaskProc. A failed
        /// download returns rc_FileIOError with the client's message appended to errorDetails.
        /// </summary>
        private ERetcode GetWebFile(IniFile ini, ref string result, ref string errorDetails)
        {
            string url = ini.GetString("Query", "Url");
            string outFolder = ini.GetString("Query", "OutFolder");
            string userAgent = ini.GetString("Query", "UserAgent");

            if (url.IsNullOrEmpty() || outFolder.IsNullOrEmpty())
            {
                return ERetcode.rc_InvalidParameter;
            }

            WebClientEx wc = new WebClientEx() { timeout = ini.GetInt("Query", "Timeout", 300000) };

            con.Print($"Downloading: {url}\n");

            ERetcode rc = ERetcode.rc_Error;
            if (wc.SaveFileToFolder(outFolder, url, userAgent))
            {
                rc = ERetcode.rc_Ok;
                con.Ok(" Ok \n");
            }
            else
            {
                rc = ERetcode.rc_FileIOError;
                errorDetails += "\n" + wc.errorMsg;
                con.Error($" Error: {Func.GetErrorCodeString(rc)}\n{errorDetails}\n");
            }

            ForceRefreshUI();
            return rc;
        }

        /// <summary>
        /// rc_FileFormatNotSupported is shown as a warning because it also means the file had nothing to
        /// extract.
        /// </summary>
        public ERetcode ExtractContent(IniFile ini, out List<Archive.Entry> extractedFiles)
        {
            extractedFiles = null;

            con.Print($"ExtractContent\n");

            // The wrapper deletes the output folder and returns rc_FileFormatNotSupported when
            // nothing was extracted.
            ERetcode rc = Ecw.ExtractContent(ini, ref extractedFiles);
            if (rc == ERetcode.rc_Ok)
            {
                con.Ok($" Ok \n");
            }
            else if (rc == ERetcode.rc_FileFormatNotSupported)
            {
                con.Warning($"{Func.GetErrorCodeString(rc)}\n");
            }
            else
            {
                con.Error($" Error: {Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();

            return rc;
        }
        /// <summary>
        /// Extracts a file's archive contents and attachments, nested ones included, into a new
        /// unique "att" folder under tempFolderPath and returns that folder in tempFolder.
        /// rc_FileFormatNotSupported, meaning nothing to extract, becomes rc_Ok.
        /// </summary>
        public ERetcode ExtractContentToTempFolder(string filepath, List<string> srcPwd, out string tempFolder, out List<Archive.Entry> extractedFiles,
                                        List<string> extractIncludeMask, List<string> extractExcludeMask, SortAttachments sortAttachments,
                                        bool putMainDocFilenameBeforeItsAttachmentsInList)
        {
            extractedFiles = null;

            tempFolder = Func.GetUniqueFolder(tempFolderPath, "att");
            IniFile ini = new IniFile();
            ini.SetString("Query", "Filepath", filepath);
            ini.SetString("Query", "OutFolder", tempFolder);
            ini.SetStringList("Query", "ExtractIncludeMask", extractIncludeMask);
            ini.SetStringList("Query", "ExtractExcludeMask", extractExcludeMask);
            ini.SetBool("Query", "ExtractNestedArchives", true);
            ini.SetStringList("Query", "SrcPwd", srcPwd);
            ini.SetBool("Query", "ExtractAttachments", true);
            ini.SetInt("Query", "SortAttachments", (int)sortAttachments);
            ini.SetBool("Query", "PutMainDocFilenameBeforeItsAttachmentsInList", putMainDocFilenameBeforeItsAttachmentsInList);

            ERetcode rc = ExtractContent(ini, out extractedFiles);
            if (rc == ERetcode.rc_FileFormatNotSupported)
            {
                return ERetcode.rc_Ok;
            }

            return rc;
        }
        /// <summary>
        /// Extracts one inner file by passing innerFilepath as the only include mask, with nested
        /// archives off. Success with nothing extracted becomes rc_ItemNotFound.
        /// rc_FileFormatNotSupported becomes rc_Ok with resultFilepath left empty, so callers check
        /// the path as well as the code.
        /// </summary>
        public ERetcode ExtractFile(string arcFilepath, string innerFilepath, string outFolder, out string resultFilepath, List<string> srcPwd)
        {
            resultFilepath = "";

            IniFile ini = new IniFile();
            ini.SetString("Query", "Filepath", arcFilepath);
            ini.SetString("Query", "OutFolder", outFolder);
            ini.SetString("Query", "ExtractIncludeMask", innerFilepath);
            ini.SetBool("Query", "ExtractNestedArchives", false);
            ini.SetStringList("Query", "SrcPwd", srcPwd);
            ini.SetBool("Query", "ExtractAttachments", true);

            ERetcode rc = ExtractContent(ini, out var extractedFiles);
            if (rc == ERetcode.rc_Ok)
            {
                if (extractedFiles.IsNullOrEmpty())
                {
                    rc = ERetcode.rc_ItemNotFound;
                }
                else
                {
                    resultFilepath = extractedFiles[0].path;
                }
            }

            if (rc == ERetcode.rc_FileFormatNotSupported)
            {
                return ERetcode.rc_Ok;
            }

            return rc;
        }
        /// <summary>
        /// Answers the page count, colour/gray counts, page sizes and attachment queries through
        /// GetDocInfo. For page counts and page sizes of multipage files other than PDF, it can
        /// first convert the file to PDF in a temporary "fin" folder and query the PDF instead. The
        /// folder is deleted on every exit after the engine call.
        /// </summary>
        private ERetcode GetInfo(IniFile ini, FCTaskProc.ITaskProc.EGetInfoMode verb, ref string result, ref string errorDetails)
        {
            string path = ini.GetString("Query", "Filepath");

            if (path.IsNullOrEmpty())
            {
                return ERetcode.rc_InvalidParameter;
            }

            string workFolder = null;
            fileInfo.GetFileType(path, out FileType fType);
            bool exact = ini.GetBool("Query", "PagesNumber_ExactButSlowly");
            // Page sizes always take the exact path.
            if (verb == FCTaskProc.ITaskProc.EGetInfoMode.eDimensionPerPage)
                exact = true;
            // The PDF detour happens only for exact page counts and for page sizes, and only for
            // non-PDF types that can be multipage. Every other case queries the source file
            // directly.
            if ((exact) && (fType != FileType.Pdf) && FilesInfo.CanBeMultipage(fType))
            {
                if ((verb == FCTaskProc.ITaskProc.EGetInfoMode.ePagesCount) || (verb == FCTaskProc.ITaskProc.EGetInfoMode.eDimensionPerPage))
                {
                    workFolder = Func.GetUniqueFolder(tempFolderPath, "fin");
                    string s = "";
                    IniFile pdfQuery = new IniFile();
                    pdfQuery.SetString("Query", "Verb", "ConvertFile");
                    pdfQuery.SetString("Query", "OutFolder", workFolder);
                    Func.SetFileType(pdfQuery, "Query", "OutFormat", fileInfo, FileType.Pdf);
                    pdfQuery.SetInt("Query", "ExistingFileActions", 0);

                    // Passwords are copied so protected sources can be opened. Archive and
                    // attachment extraction are turned off, so only the document itself is
                    // converted.
                    pdfQuery.CopyEntryFrom(ini, "Query", "SrcPwd");
                    pdfQuery.SetString("Query", "Filepath", path);
                    pdfQuery.SetInt("Query", "RasterizationResolution", 54);
                    pdfQuery.SetBool("Query", "ExtractNestedArchives", false);
                    pdfQuery.SetBool("Query", "ExtractAttachments", false);

                    List<string> pdfFiles = new List<string>();
                    ERetcode rc = ConvertFile(pdfQuery, pdfFiles, ref s, out _);
                    if (rc != ERetcode.rc_Ok)
                    {
                        Func.DeleteFolder(workFolder);
                        return rc;
                    }

                    if (pdfFiles.IsNullOrEmpty())
                    {
                        Func.DeleteFolder(workFolder);
                        return ERetcode.rc_ItemNotFound;
                    }
                    // Only the first PDF produced is queried, and the type is changed to match.
                    path = pdfFiles[0];
                    fType = FileType.Pdf;
                }
            }

            var de = new FCTaskProc.ITaskProc.GetInfo_DataExchange(null) { nMode = verb };
            de.sFile = path;
            de.sPageRange = ini.GetString("Query", "PageRange", "all");
            de.jobIniFile = ini;
            de.saPassword.UnionWithCheckNull(ini.GetStringList("Query", "SrcPwd"));
            if (verb == FCTaskProc.ITaskProc.EGetInfoMode.eColorSaturation)
            {
                de.minColorPixelsQtyPercentThreshold = ini.GetFloat("Query", "MinColorPixelsQtyPercentThreshold");
                de.minColorChannelsDifferencePercentThreshold = ini.GetFloat("Query", "MinColorChannelsDifferencePercentThreshold");
            }

            con.Print($"Processing: {de.sFile}\n");
            ERetcode rc0 = ERetcode.rc_Error;
            try
            {
                rc0 = tpImpl.GetDocInfo(ref de);
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }
            finally
            {
                Func.DeleteFolder(workFolder);
            }

            if (rc0 == ERetcode.rc_Ok)
            {
                con.Ok($"Ok\n");

                // Read before Clear, because the reply reuses the same INI.
                var f_get_attachments_too = ini.GetBool("Query", "GetAttachmentsFileList");
                ini.Clear();

                ini.SetInt("Result", "Retcode", (int)rc0);
                ini.SetInt("Result", "PagesCount", de.nPages);
                ini.SetInt("Result", "ColorPagesCount", de.nColorPages);
                ini.SetInt("Result", "GrayPagesCount", de.nGrayPages);
                // AttachmentsCount is always written. Per-attachment F_i sections come only on
                // request: Path, Size, LastModifiedTime as a DateTime.ToBinary number, and
                // MailDeliveryTime only when it is not DateTime.MinValue.
                ini.SetInt("Result", "AttachmentsCount", de.saEmbeddedFilesList.Count);
                if (f_get_attachments_too)
                {
                    for (int i = 0; i < de.saEmbeddedFilesList.Count; i++)
                    {
                        var fd = de.saEmbeddedFilesList[i];
                        var prefix = $"F_{i}";
                        ini.SetString(prefix, "Path", fd.m_sFileName);
                        ini.SetString(prefix, "Size", $"{fd.m_nFileSize}");
                        ini.SetString(prefix, "LastModifiedTime", fd.m_nLastModifiedTime.ToBinary().ToString());
                        if (fd.m_MessageDeliveryTime != DateTime.MinValue)
                        {
                            ini.SetString(prefix, "MailDeliveryTime", fd.m_MessageDeliveryTime.ToBinary().ToString());
                        }
                    }
                }
                if ((verb == FCTaskProc.ITaskProc.EGetInfoMode.eDimensionPerPage) && (!de.pageSizesList.IsNullOrEmpty()))
                {
                    int i = 0;
                    foreach (var it in de.pageSizesList)
                    {
                        var entry_name = $"PageSize_{i++}";
                        // Each PageSize_i entry holds Item1 minus one in column 0, then width and
                        // height in columns 1 and 2. Item1 3 with 8.5 by 11 gives 2, 8.5 and 11.
                        ini.SetInt("Result", entry_name, it.Item1 - 1);
                        ini.SetFloat("Result", entry_name, (decimal)it.Item2.Width, 1);
                        ini.SetFloat("Result", entry_name, (decimal)it.Item2.Height, 2);
                    }
                }

                result = ini.ToString();
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc0)}\n");
            }

            ForceRefreshUI();
            return rc0;
        }
        /// <summary>
        /// Returns the number of embedded files, or -1 when the engine fails or throws.
        /// </summary>
        public int GetAttachmentsCount(string filepath, IniFile ini)
        {
            var de = new FCTaskProc.ITaskProc.GetInfo_DataExchange(null) { nMode = FCTaskProc.ITaskProc.EGetInfoMode.eAttachmentsCount };
            de.sFile = filepath;
            de.jobIniFile = ini;
            de.saPassword.UnionWithCheckNull(ini.GetStringList("Query", "SrcPwd"));

            int result = -1;
            try
            {
                if (tpImpl.GetDocInfo(ref de) == ERetcode.rc_Ok)
                {
                    result = de.saEmbeddedFilesList.Count;
                }
            }
            catch
            {
            }

            return result;
        }
        /// <summary>
        /// Returns -1 for an empty path or a failure. A type that is recognised and cannot be
        /// multipage returns 1 without calling the engine; any other file is asked about.
        /// </summary>
        public int GetPagesCount(string filepath)
        {
            if (filepath.IsNullOrEmpty())
                return -1;

            if ((fileInfo.GetFileType(filepath, out FileType fType) == ERetcode.rc_Ok) && (!FilesInfo.CanBeMultipage(fType)))
                return 1;

            int result = -1;
            try
            {
                var di = new FCTaskProc.ITaskProc.GetInfo_DataExchange(null) { nMode = FCTaskProc.ITaskProc.EGetInfoMode.ePagesCount };
                di.sFile = filepath;
                if (tpImpl.GetDocInfo(ref di) == ERetcode.rc_Ok)
                {
                    result = di.nPages;
                }
            }
            catch
            {
            }

            return result;
        }
        /// <summary>
        /// Base for the metadata overloads. ide is non-null whenever the path is present, even when
        /// the engine call fails or throws.
        /// </summary>
        internal ERetcode GetFileMetadata(IniFile ini, out FCTaskProc.ITaskProc.GetInfo_DataExchange ide, ref string errorDetails)
        {
            ide = null;

            string path = ini.GetString("Query", "Filepath");
            if (path.IsNullOrEmpty())
            {
                return ERetcode.rc_InvalidParameter;
            }

            ide = new FCTaskProc.ITaskProc.GetInfo_DataExchange(null) { nMode = FCTaskProc.ITaskProc.EGetInfoMode.eGetMetadata };
            ide.sFile = path;
            ide.jobIniFile = ini;

            con.Print($"Get metadata: {path}\n");

            ERetcode rc = ERetcode.rc_Error;
            try
            {
                rc = tpImpl.GetDocInfo(ref ide);
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }

            if (rc == ERetcode.rc_Ok)
            {
                con.Ok($"Ok\n");
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();

            return rc;
        }
        /// <summary>
        /// Returns the engine's metadata list on success and null otherwise.
        /// </summary>
        internal ERetcode GetFileMetadata(IniFile ini, out List<FileMetadataBase> result, ref string errorDetails)
        {
            result = null;
            ERetcode rc = GetFileMetadata(ini, out FCTaskProc.ITaskProc.GetInfo_DataExchange ide, ref errorDetails);
            if (rc == ERetcode.rc_Ok)
            {
                result = ide.metadataList;
            }
            return rc;
        }
        /// <summary>
        /// Verb reply: Result Count gives the number of metadata items. PDF and MSG custom metadata
        /// become key/value entries in PDF and MSG sections, with empty values skipped. Other items
        /// are stored as blobs under Result, keyed by type name, unless ExpandBinaryToReadable is
        /// set. In that case only Exif is kept, by loading its binary data as UTF-16 INI text into
        /// the reply, and other binary types are left out.
        /// </summary>
        private ERetcode GetFileMetadata(IniFile ini, ref string result, ref string errorDetails)
        {
            bool expandBinaryDataTypes = ini.GetBool("Query", "ExpandBinaryToReadable");
            ERetcode rc = GetFileMetadata(ini, out FCTaskProc.ITaskProc.GetInfo_DataExchange ide, ref errorDetails);
            if (rc == ERetcode.rc_Ok)
            {
                ini.Clear();

                ini.SetInt("Result", "Retcode", (int)rc);
                if (ide.metadataList.IsNullOrEmpty())
                {
                    ini.SetInt("Result", "Count", 0);
                }
                else
                {
                    ini.SetInt("Result", "Count", ide.metadataList.Count);
                    foreach (var it in ide.metadataList)
                    {
                        var mdt = ResolveMDT(it);
                        if (mdt == MetadataType.ePdfCustomMetadata)
                        {
                            foreach (var kv in (it as FCTaskProc.ITaskProc.FileMetadataPdf).info)
                            {
                                if (!kv.Value.IsNullOrEmpty())
                                {
                                    ini.SetString("PDF", kv.Key, kv.Value);
                                }
                            }
                            continue;
                        }
                        else if (mdt == MetadataType.eMsgCustomMetadata)
                        {
                            foreach (var kv in (it as FCTaskProc.ITaskProc.FileMetadataMSG).info)
                            {
                                if (!kv.Value.IsNullOrEmpty())
                                {
                                    ini.SetString("MSG", kv.Key, kv.Value);
                                }
                            }
                            continue;
                        }

                        if (expandBinaryDataTypes)
                        {
                            if (mdt == MetadataType.eExif)
                            {
                                // The Exif data is treated as UTF-16 INI text, and its sections
                                // are merged into the reply.
                                ini.LoadFromString(Encoding.Unicode.GetString(it.binaryData));
                            }
                        }
                        else
                        {
                            // Two items of the same type write the same key, so the later one
                            // replaces the earlier.
                            ini.SetBlob("Result", $"{mdt}", it.binaryData);
                        }
                    }
                }
                result = ini.ToString();
            }
            return rc;
        }
        /// <summary>
        /// Matches exact runtime types only, so a subclass of one of these maps to eUnknown.
        /// </summary>
        private MetadataType ResolveMDT(FCTaskProc.ITaskProc.FileMetadataBase obj)
        {
            if (obj.GetType() == typeof(FCTaskProc.ITaskProc.FileMetadataExif)) return MetadataType.eExif;
            if (obj.GetType() == typeof(FCTaskProc.ITaskProc.FileMetadataIptc)) return MetadataType.eIptc;
            if (obj.GetType() == typeof(FCTaskProc.ITaskProc.FileMetadataIcc)) return MetadataType.eIcc;
            if (obj.GetType() == typeof(FCTaskProc.ITaskProc.FileMetadataXmp)) return MetadataType.eXmp;
            if (obj.GetType() == typeof(FCTaskProc.ITaskProc.FileMetadataPdf)) return MetadataType.ePdfCustomMetadata;
            if (obj.GetType() == typeof(FCTaskProc.ITaskProc.FileMetadataMSG)) return MetadataType.eMsgCustomMetadata;
            return MetadataType.eUnknown;
        }

        private ERetcode GetFileType(IniFile ini, ref string result, ref string errorDetails)
        {
            var de = new FCTaskProc.ITaskProc.GetInfo_DataExchange(null);
            de.sFile = ini.GetString("Query", "Filepath");
            de.jobIniFile = ini;
            if (de.sFile.IsNullOrEmpty())
            {
                return ERetcode.rc_InvalidParameter;
            }
            // CheckBySign selects eGetFileTypeBySize; otherwise the type comes from the extension.
            // The reply gives the numeric FileType.
            de.nMode = ini.GetBool("Query", "CheckBySign") ? FCTaskProc.ITaskProc.EGetInfoMode.eGetFileTypeBySize : FCTaskProc.ITaskProc.EGetInfoMode.eGetFileTypeByExtension;

            con.Print($"Processing: {de.sFile}\n");
            ERetcode rc = ERetcode.rc_Error;
            try
            {
                rc = tpImpl.GetDocInfo(ref de);
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }


            if (rc == ERetcode.rc_Ok)
            {
                con.Ok($"Ok\n");
                ini.Clear();
                ini.SetInt("Result", "Retcode", (int)rc);
                ini.SetInt("Result", "FileType", (int)de.nFileType);
                result = ini.ToString();
            }
            else
            {
                con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
            }

            ForceRefreshUI();

            return rc;
        }
        /// <summary>
        /// Lists FTP items without TLS in passive mode, starting from the configured folder and
        /// optionally recursing. The reply holds only ItemsCount.
        /// </summary>
        private ERetcode GetFtpItemsList(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;
            List<CFTPItemData> fdl = null;
            try
            {
                Tp_FtpSettings ftps = Tp_FtpSettings.FromIni(ini);
                var req = new FTP_ItemsList_DataExchange()
                {
                    sHostName = ftps.hostName,
                    sUserName = ftps.userName,
                    sPassword = ftps.password,
                    ssl = SslMode.eNone,
                    bSslAcceptAllCertificates = false,
                    nTransferMode = EFtpTransferMode.ePassive,
                    sActualDir = ftps.startFolder,
                    bRecurseSubFolders = ftps.recurseSubFolders
                };
                rc = tpImpl.GetFTPItemsList(ref req);
                if (rc != ERetcode.rc_Ok)
                {
                    return rc;
                }

                // fdl is set only after success, so an exception leaves it null.
                fdl = req.itemsList;
                return rc;
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }
            finally
            {
                // Runs in finally so that every path, including the early return, reports to the
                // console. An empty listing counts as rc_ItemNotFound.
                if ((rc == ERetcode.rc_Ok) && (fdl.IsNullOrEmpty()))
                {
                    rc = ERetcode.rc_ItemNotFound;
                }

                if (rc == ERetcode.rc_Ok)
                {
                    con.Ok($"Ok\n");
                    ini.Clear();
                    ini.SetInt("Result", "Retcode", (int)rc);
                    ini.SetInt("Result", "ItemsCount", fdl.Count);

                    result = ini.ToString();
                }
                else
                {
                    con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
                }
                ForceRefreshUI();
            }
        }
        /// <summary>
        /// Downloads FTP files into OutFolder, replacing existing ones. Each include mask becomes
        /// one CFTPItem, and all items share the move or copy choice and the recursion mode. With
        /// no masks a single "*.*" item is used. The reply lists FilesCount and, in the Query
        /// section, the file names as F_ entries.
        /// </summary>
        private ERetcode GetFtpFiles(IniFile ini, ref string result, ref string errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;
            List<CFileData> fdl = null;
            try
            {
                Tp_FtpSettings ftps = Tp_FtpSettings.FromIni(ini);
                var de = new FTP_Items_DataExchange()
                {
                    sHostName = ftps.hostName,
                    sUserName = ftps.userName,
                    sPassword = ftps.password,
                    ssl = SslMode.eNone,
                    bSslAcceptAllCertificates = false,
                    nTransferMode = EFtpTransferMode.ePassive,
                    nOverwriteExistingFile = ExistingFileActions.eoReplaceExistingFile,
                    sOutFolder = ini.GetString("Query", "OutFolder"),
                    itemsList = new List<CFTPItem>()
                };
                var tm = ftps.recurseSubFolders ? ETraversalMode.eTraversalMode_RecurseSubFolders : ETraversalMode.eTraversalMode_NoRecurseSubFolders;
                var xfm = ftps.moveFiles ? ETransferMethod.eTransferMethod_Move : ETransferMethod.eTransferMethod_Copy;
                if (!ftps.includeMasks.IsNullOrEmpty())
                {
                    foreach (var it in ftps.includeMasks)
                    {
                        de.itemsList.Add(new CFTPItem()
                        {
                            sMaskToFindItems = it,
                            nTransferMethod = xfm,
                            nTraversalMode = tm
                        });
                    }
                }
                else
                {
                    de.itemsList = new List<CFTPItem>()
                        {
                            new CFTPItem()
                            {
                                sMaskToFindItems = "*.*",
                                nTransferMethod = xfm,
                                nTraversalMode = tm
                            }
                        };
                }
                rc = tpImpl.GetFTPItems(ref de);
                if (rc != ERetcode.rc_Ok)
                {
                    return rc;
                }

                fdl = de.saOutFilesList;
                return rc;
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex.Message;
                return ERetcode.rc_InternalError;
            }
            finally
            {
                // As in GetFtpItemsList, the finally block reports every exit, and an empty
                // download counts as rc_ItemNotFound.
                if ((rc == ERetcode.rc_Ok) && (fdl.IsNullOrEmpty()))
                {
                    rc = ERetcode.rc_ItemNotFound;
                }

                if (rc == ERetcode.rc_Ok)
                {
                    con.Ok($"Ok\n");
                    ini.Clear();
                    ini.SetInt("Result", "Retcode", (int)rc);
                    ini.SetInt("Result", "FilesCount", fdl.Count);
                    ini.SetStringEntriesList(fdl.Select(x => x.m_sFileName).ToList(), "Query", "F_");
                    result = ini.ToString();
                }
                else
                {
                    con.Error($"Error: {Func.GetErrorCodeString(rc)}\n");
                }
                ForceRefreshUI();
            }
        }
        /// <summary>
        /// Rotation for the pin button: -45 when the window is topmost, 0 when it is not. The
        /// setter notifies bindings.
        /// </summary>
        public double PinAngle
        {
            get { return pinAngle; }
            set { pinAngle = value; OnPropertyChanged("PinAngle"); }
        }
        private void Topmost_btn_Click(object sender, RoutedEventArgs e)
        {
            if (Topmost)
            {
                Topmost = false;
                PinAngle = 0;
            }
            else
            {
                Topmost = true;
                PinAngle = -45;
            }
        }
        private void Help_btn_Click(object sender, RoutedEventArgs e)
        {
            RunCmd("?");
        }
        /// <summary>
        /// Runs the first entry of the command history box, if any.
        /// </summary>
        private void RepeatLastCmd_btn_Click(object sender, RoutedEventArgs e)
        {
            if (Cmd_cbx.Items.Count > 0)
                RunCmd(Cmd_cbx.Items[0] as string);
        }
        /// <summary>
        /// Shows and restores the window. wasVisibleInTracingMode lets SaveSettings store geometry
        /// for a hosted run that was shown.
        /// </summary>
        private void ShowApp()
        {
            ShowInTaskbar = true;
            ShowActivated = true;
            Visibility = Visibility.Visible;
            wasVisibleInTracingMode = true;
            if (NativeMethods.IsIconic(this.GetWindowHandle()))
            {
                NativeMethods.ShowWindow(this.GetWindowHandle(), NativeMethods.SW_RESTORE);
            }
        }
        /// <summary>
        /// A window that is not Visible makes CallbackImpl send progress to the host instead of
        /// drawing it, and makes ForceRefreshUI do nothing.
        /// </summary>
        internal void HideApp()
        {
            ShowInTaskbar = false;
            ShowActivated = false;
            Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Applies an [Interface] section. The mere presence of SwitchVisibility toggles the
        /// window, RunCmd runs a console command line, and DbgDumpScript is read on every call.
        /// Exceptions are ignored so the job can go on.
        /// </summary>
        private void Interface(IniFile ini)
        {
            try
            {
                if (ini.EntryExists("Interface", "SwitchVisibility"))
                {
                    if (Visibility != Visibility.Visible)
                    {
                        ShowApp();
                        con.Print("Interface: Visible=true\n");
                    }
                    else
                    {
                        HideApp();
                    }
                }
                string cmd = ini.GetString("Interface", "RunCmd");
                if (!cmd.IsNullOrEmpty())
                {
                    RunCmd(cmd);
                }

                dbgDumpScript = ini.GetBool("Interface", "DbgDumpScript");
            }
            catch
            { ; }

            ForceRefreshUI();
        }

        /// <summary>
        /// Created on first access by Pwr.
        /// </summary>
        private PrintWrapper _pwr;
        internal PrintWrapper Pwr
        {
            get
            {
                if (_pwr == null)
                {
                    _pwr = new PrintWrapper();
                }
                return _pwr;
            }
        }
        /// <summary>
        /// Created on first access by Plwr.
        /// </summary>
        private PrintListWrapper _plwr;
        internal PrintListWrapper Plwr
        {
            get
            {
                if (_plwr == null)
                {
                    _plwr = new PrintListWrapper();
                }
                return _plwr;
            }
        }
        /// <summary>
        /// Backing field for Ecw.
        /// </summary>
        internal ExtractContentWrapper _ecw;
        private bool wasVisibleInTracingMode;
        /// <summary>
        /// Extender assembly, instance, type and methods, cached by InitExtender on first
        /// successful load.
        /// </summary>
        private Assembly tlExtender = null;
        private object instance = null;
        private Type theType = null;
        private MethodInfo method = null, tlMethod = null;
        /// <summary>
        /// The engine. It is null until the first job or Init_Standalone, and Call_TaskProcessor
        /// treats null as the sign that the job must initialize.
        /// </summary>
        internal FCTaskProc.ITaskProc tpImpl = null;
        /// <summary>
        /// Handles exchanged with the owner. Both stay zero in standalone mode.
        /// </summary>
        private IntPtr thisHWND = IntPtr.Zero, ownerHWND = IntPtr.Zero;
        /// <summary>
        /// Set when the window starts closing. CallbackImpl then returns false so running engine
        /// work stops.
        /// </summary>
        private bool terminating = false;
        internal string tempFolderPath = null;
        private bool standalone = false;
        /// <summary>
        /// Jobs handled since start, compared with restartAfterJobs.
        /// </summary>
        private int jobCount = 0;
        /// <summary>
        /// Private memory taken after engine initialization, the baseline for growth checks after
        /// each job.
        /// </summary>
        private long processMemory0 = 0;


        /// <summary>
        /// Extracts archive contents and document attachments into an output folder and returns
        /// them as one flat list. It takes the main window from Application.Current.MainWindow, so
        /// it must be created after that is set. ini and sortAttachments hold the settings of the
        /// current ExtractContent call for the recursive steps.
        /// </summary>
        public class ExtractContentWrapper
        {
            private MainWindow mw;
            private TPLog log;
            private IniFile ini;
            private SortAttachments sortAttachments;

            public ExtractContentWrapper()
            {
                mw = Application.Current.MainWindow as MainWindow;
                log = mw.log;
            }

            /// <summary>
            /// Validates the query, then either copies a document that can hold attachments into
            /// OutFolder and extracts from the copy, or extracts an archive by mask. The copy
            /// itself is not part of extractedFiles.
            /// </summary>
            public ERetcode ExtractContent(IniFile ini, ref List<Archive.Entry> extractedFiles)
            {
                this.ini = ini;
                string arcFilepath = ini.GetString("Query", "Filepath");
                if (arcFilepath.IsNullOrEmpty())
                {
                    return ERetcode.rc_InvalidParameter;
                }
                if (!Func.FileExists(arcFilepath))
                {
                    return ERetcode.rc_FileNotFound;
                }
                // Input that is neither an archive nor a type that can carry attachments returns
                // before OutFolder is read or created.
                mw.fileInfo.GetFileType(arcFilepath, out FileType dft);
                // rc_FileFormatNotSupported marks input that has nothing to extract. Callers treat it
                // as success.
                if ((dft == FileType.Unknown) || (!FilesInfo.IsArchive(dft) && !FilesInfo.CanHasAttachments(dft)))
                {
                    return ERetcode.rc_FileFormatNotSupported;
                }
                
                string outFolder = ini.GetString("Query", "OutFolder");
                if (outFolder.IsNullOrEmpty())
                {
                    return ERetcode.rc_InvalidParameter;
                }
                if (!Func.CreateFolder(outFolder))
                {
                    return ERetcode.rc_CantCreateOutputFolder;
                }
                // SortAttachments defaults to Size.
                sortAttachments = (SortAttachments)ini.GetInt("Query", "SortAttachments", (int)SortAttachments.Size);

                // The include mask defaults to "*.*". OnExtractFile is installed only when
                // ExtractAttachments is true, so each file taken out of an archive also has its
                // own attachments extracted. The main document is listed before its attachments by
                // default.
                Archive.ExtractFilesParam param = new Archive.ExtractFilesParam()
                {
                    extractIncludeMask = ini.GetStringList("Query", "ExtractIncludeMask", new List<string>(new string[] { "*.*" })),
                    extractExcludeMask = ini.GetStringList("Query", "ExtractExcludeMask"),
                    extractNestedArchives = ini.GetBool("Query", "ExtractNestedArchives", true),
                    srcPwd = ini.GetStringList("Query", "SrcPwd"),
                    OnExtractFile = ini.GetBool("Query", "ExtractAttachments", true) ? OnExtractFile : (Archive.OnExtractFile)null,
                    putMainDocFilenameBeforeItsAttachmentsInList = ini.GetBool("Query", "PutMainDocFilenameBeforeItsAttachmentsInList", true)
                };

                ERetcode rc;
                if (FilesInfo.CanHasAttachments(dft))
                {
                    // Extraction writes beside the file it works on, so the copy in OutFolder
                    // makes the attachments land there too.
                    string f = LongPath.Combine(outFolder, LongPath.GetFileName(arcFilepath));
                    if (!Func.CopyFile(arcFilepath, f, Func.CopyFileMode.eNoReadOnlyFile))
                    {
                        return ERetcode.rc_FileIOError;
                    }
                    Archive.Entry file = new Archive.Entry() { path = f };
                    rc = RecursiveExtractContent(file, param);
                    if (rc == ERetcode.rc_Ok)
                    {
                        extractedFiles = file.extra;
                    }
                }
                else
                {
                    rc = Archive.ExtractFilesByMaskTo(arcFilepath, outFolder, out extractedFiles, param);
                }

                // When nothing was extracted, the output folder is removed. A success with nothing
                // extracted is reported as rc_FileFormatNotSupported.
                if ((extractedFiles.IsNullOrEmpty()))
                {
                    Func.DeleteFolder(outFolder);
                    if (rc == ERetcode.rc_Ok)
                    {
                        rc = ERetcode.rc_FileFormatNotSupported;
                    }
                }

                return rc;
            }
            /// <summary>
            /// Extracts a file's attachments into the file's own folder and flattens them into
            /// file.extra. Archives among them are expanded in place, merged and deleted. Documents
            /// that can hold attachments are processed recursively. Container-only types are
            /// deleted after their children are merged and are not listed, while other documents
            /// are listed before or after their attachments depending on
            /// putMainDocFilenameBeforeItsAttachmentsInList. Take doc B, not a container, with
            /// attachment C, and archive D holding E: the list is B, C, E when the main doc comes
            /// first and C, B, E when it does not.
            /// </summary>
            private ERetcode RecursiveExtractContent(Archive.Entry file, Archive.ExtractFilesParam param)
            {
                ERetcode rc = ERetcode.rc_Ok;

                mw.fileInfo.GetFileType(file.path, out FileType dft);
                if (FilesInfo.CanHasAttachments(dft))
                {
                    rc = ExtractAttachments(file.path, LongPath.GetDirectoryName(file.path), dft, out List<Archive.Entry> filesList, param);
                    // A file with no attachments gives a null list, so rc_Ok comes back and
                    // file.extra stays null.
                    if ((rc != ERetcode.rc_Ok) || (filesList == null))
                    {
                        return rc;
                    }
                    filesList = Archive.SortBy(filesList, sortAttachments);

                    foreach (var it in filesList)
                    {
                        // extra is created lazily, on the first attachment.
                        if (file.extra == null)
                        { 
                            file.extra = new List<Archive.Entry>();
                        }

                        mw.fileInfo.GetFileType(it.path, out FileType dft2);
                        if (FilesInfo.IsArchive(dft2))
                        {
                            // The archive is expanded into its own folder, and the callback
                            // handles attachments inside its entries.
                            rc = Archive.ExtractFilesByMaskTo(it.path, LongPath.GetDirectoryName(it.path), out var filesList2, param);
                            if (rc != ERetcode.rc_Ok)
                            {
                                return rc;
                            }
                            filesList2 = Archive.SortBy(filesList2, sortAttachments);
                            MergeChildFilesList(file.extra, filesList2);
                            Func.DeleteFile(it.path);
                        }
                        else if (FilesInfo.CanHasAttachments(dft2))
                        {
                            bool isContainer = FilesInfo.ContainerButNotArchive(dft2);
                            if ((!isContainer) && (param.putMainDocFilenameBeforeItsAttachmentsInList))
                            {
                                file.extra.Add(it);
                            }

                            rc = RecursiveExtractContent(it, param);
                            if (rc != ERetcode.rc_Ok)
                            {
                                return rc;
                            }
                            if (it.extra != null)
                            {
                                it.extra = Archive.SortBy(it.extra, sortAttachments);
                                MergeChildFilesList(file.extra, it.extra);
                                // The child's list has been merged into the parent, so it is
                                // cleared to keep entries from appearing twice.
                                it.extra = null;
                            }

                            if (isContainer)
                            {
                                Func.DeleteFile(it.path);
                            }
                            else if (!param.putMainDocFilenameBeforeItsAttachmentsInList)
                            {
                                file.extra.Add(it);
                            }
                        }
                        else
                        {
                            file.extra.Add(it);
                        }
                    }

                }

                return rc;
            }
            /// <summary>
            /// Callback from Archive for each extracted file. The file always stays in the result,
            /// and its attachments are gathered into its extra list.
            /// </summary>
            private ERetcode OnExtractFile(Archive.Entry file, Archive.ExtractFilesParam param, out bool addToResultList)
            {
                addToResultList = true;
                return RecursiveExtractContent(file, param);
            }
            /// <summary>
            /// Depth-first flattening: each entry is followed by its descendants, and extra is
            /// cleared once merged. [A with extra [B with extra [C]], D] becomes A, B, C, D.
            /// </summary>
            private void MergeChildFilesList(List<Archive.Entry> mainList, List<Archive.Entry> subList)
            {
                foreach (var it in subList)
                {
                    mainList.Add(it);
                    if (it.extra != null)
                    {
                        MergeChildFilesList(mainList, it.extra);
                        it.extra = null;
                    }
                }
            }
            /// <summary>
            /// Picks the extraction helper for the source type. A type outside this switch returns
            /// rc_InvalidOperation, which ends the whole recursive extraction.
            /// </summary>
            private ERetcode ExtractAttachments(string filepath, string outFolder, FileType srcf, out List<Archive.Entry> filesList, Archive.ExtractFilesParam param)
            {
                filesList = null;
                ERetcode rc = ERetcode.rc_UndefinedError;
                try
                {
                    FCTaskProc.ITaskProc.EHelperID hid;
                    switch (srcf)
                    {
                        case FileType.Pdf:
                            hid = FCTaskProc.ITaskProc.EHelperID.eCollector;
                            break;
                        case FileType.Doc:
                        case FileType.DocX:
                            hid = FCTaskProc.ITaskProc.EHelperID.eSN_ExtractEmbeddedFilesFromWord;
                            break;
                        case FileType.Html:
                        case FileType.Mht:
                            hid = FCTaskProc.ITaskProc.EHelperID.eRW_ExtractEmbeddedFilesFromHtml;
                            break;
                        case FileType.Msg:
                            hid = FCTaskProc.ITaskProc.EHelperID.eRW_ExtractEmbeddedFilesFromMSG;
                            break;
                        default:
                            return ERetcode.rc_InvalidOperation;
                    }

                    var de = new FCTaskProc.ITaskProc.Extract_DataExchange(null);
                    de.sFile = filepath;
                    de.helperID = hid;
                    // Null mask lists become empty sets.
                    de.saAttachmentFilesIncludeMasks = param.extractIncludeMask?.ToHashSet() ?? new HashSet<string>();
                    de.saAttachmentFilesExcludeMasks = param.extractExcludeMask?.ToHashSet() ?? new HashSet<string>();
                    de.sOutFolder = outFolder;
                    // Uses the query saved by ExtractContent, so that method must run first.
                    de.jobIniFile = ini;
                    de.mw.srcFilepath = filepath;
                    de.mw.outFileNameTemplate = ini.GetString("Query", "OutFileNameTemplate", "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}");
                    de.saPassword.UnionWithCheckNull(param.srcPwd);

                    log.ClearTPHelperLog();
                    rc = mw.tpImpl.ExtractEmbeddedFiles(ref de);
                    log.AppendFromTPHelperLog(rc);

                    if (rc == ERetcode.rc_Ok)
                    {
                        // rc_Ok with nothing extracted leaves filesList null.
                        if (de.saExtractedFilesList.IsNullOrEmpty())
                        {
                            log.Info($"{filepath}: has no attachments\n");
                        }
                        else
                        {
                            log.Ok($"Succesfully extracted {de.saExtractedFilesList.Count} file(s)\n");
                            var filesList2 = new List<Archive.Entry>();
                            de.saExtractedFilesList.ForEach(x => filesList2.Add(new Archive.Entry() { path = x.m_sFileName, size = x.m_nFileSize }));
                            filesList = filesList2;
                        }
                    }
                    else
                    {
                        log.Error($"Extract error: {Func.GetErrorCodeString(rc)}\n");
                        return rc;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is reported as rc_BadDocumentFile.
                    log.Error($"Extract error: \"{ex}\"\n");
                    rc = ERetcode.rc_BadDocumentFile;
                }
                return rc;
            }

            /// <summary>
            /// Prints the nested entry tree with one tab per level, and the running total once back
            /// at level 0.
            /// </summary>
            private void DbgPrintExtractedFiles(List<Archive.Entry> filesList, ref int cnt, ref int level)
            {
                foreach (var it in filesList)
                {
                    if (level > 0) mw.con.Debug(new string('\t', level));
                    mw.con.Debug($"{it.path}\n");
                    cnt++;
                    if (it.extra != null)
                    {
                        level++;
                        DbgPrintExtractedFiles(it.extra, ref cnt, ref level);
                        level--;
                    }
                }
                if (level == 0)
                {
                    mw.con.Debug($"Total files={cnt}\n");
                }
            }
        }

        /// <summary>
        /// XML file log that appends to an existing file and also echoes every entry to the
        /// console, adding a trailing newline when it is missing. Setup binds the main window and
        /// opens TPPath, and Cleanup closes it. Helper output is merged from a separate XML file at
        /// HelperLogPath, which is deleted after each merge.
        /// </summary>
        internal class TPLog : XmlLogger
        {
            MainWindow mw = null;

            internal TPLog()
            {
                WriteMLFormatHeaders = false;
                Loc = FileLogger.Location.customFileLocation;
                DupFilenameMode = FileLogger.DuplicateFilenameMode.AppendToExistingLog;
            }
            internal bool Setup(out string errorDetails)
            {
                mw = Application.Current.MainWindow as MainWindow;
                return Open(TPPath, out errorDetails);
            }
            internal void Cleanup()
            {
                Close();
            }
            /// <summary>
            /// Below Verbose nothing is copied and true is returned.
            /// </summary>
            internal bool AppendFromTPHelperLog_IfVerbose(ERetcode rc)
            {
                if (VerbosityLevel < IXLogger.Verbosity.Verbose)
                {
                    return true;
                }
                return AppendFromTPHelperLog(rc);
            }
            /// <summary>
            /// Copies the helper's log body into a nested record tagged by whether rc is rc_Ok. In
            /// standalone mode the body is also printed without its tags, in light green on success
            /// and light red on failure. An unreadable log only logs a warning. The helper log is
            /// deleted at the end in every case, so the next call starts from an empty file.
            /// </summary>
            internal bool AppendFromTPHelperLog(ERetcode rc, string titleText = null)
            {
                bool result = false;
                if (IsOpened)
                {
                    if (result = XmlLogger.ReadXmlLogBody(HelperLogPath, out string body, out string hdrs))
                    {
                        string s = string.Concat(titleText, " From: \"", HelperLogPath.ShortenPathUsingMacros(), "\"");
                        var r = RedirectOutputTo(NewRec(s, (rc == ERetcode.rc_Ok) ? "exo" : "exe"));
                        r.AddRaw(body);
                        TryRestoreOutput(r, write: true);
                        if (mw?.standalone == true)
                        {
                            try
                            {
                                body = StringExtensions.ReplaceBetween(body, '<', '>', "");
                                if (rc == ERetcode.rc_Ok) mw?.con.Print(body + "\n", fore: 0xFFEEFFEE);
                                else mw?.con.Print(body + "\n", fore: 0xFFFFEEEE);
                            }
                            catch { ; }
                        }
                    }
                    else
                    {
                        Warning(hdrs);
                    }
                }

                ClearTPHelperLog();
                return result;
            }
            internal void ClearTPHelperLog()
            {
                Func.DeleteFile(HelperLogPath);
            }

            public override void Ok(string text)
            {
                base.Ok(text);
                mw?.con.Ok(LF(text));
            }
            public override void Warning(string text)
            {
                base.Warning(text);
                mw?.con.Warning(LF(text));
            }
            public override void Error(string text)
            {
                base.Error(text);
                mw?.con.Error(LF(text));
            }
            public override void Debug(string text)
            {
                base.Debug(text);
                mw?.con.Debug(LF(text));
            }
            public override void Info(string text)
            {
                base.Info(text);
                mw?.con.Info(LF(text));
            }
            private string LF(string txt)
            {
                if (!txt.EndsWith("\n"))
                {
                    return txt + "\n";
                }
                return txt;
            }

            /// <summary>
            /// Set by Init_TaskProc; when LogFilePath is missing, HelperLogPath is TPPath with
            /// ".2.xml" appended.
            /// </summary>
            internal string TPPath { get; set; }
            internal string HelperLogPath { get; set; }
        }

        /// <summary>
        /// The console is bound to the output box and the command combo box, with RunCmd handling
        /// entered lines. The constructor-exit time is kept for the startup trace.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            con = new WPFConsole(Console_txt, Cmd_cbx, RunCmd);

            app.ctorExitTime = DateTime.Now;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();

            // Hosted mode needs at least two arguments after the executable path; args[1] is the
            // owner window handle as an integer.
            if (args.Length >= 3)
            {
                thisHWND = this.GetWindowHandle();

                HwndSource source = HwndSource.FromHwnd(thisHWND);
                source.AddHook(WndProc);

                // A handle that does not parse leaves ownerHWND at zero.
                Int64.TryParse(args[1], out Int64 hwnd);
                ownerHWND = new IntPtr(hwnd);

                app.readySentTime = DateTime.Now;

                // Tells the owner this window's handle. SendMessage waits until the owner has
                // handled the message.
                NativeMethods.SendMessage(ownerHWND, WM_TL_READY, thisHWND, ownerHWND);
            }
            if (args.Length < 3)
            {
                Init_Standalone();
            }
            // Registered in both modes, after the hosted or standalone setup.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException_Handler);

            con.Print($"{DateTime.Now.ToShortTimeString()} Waiting for work\n" + $"\n");
            // Baseline for the growth check. Init_TaskProc takes it again after creating the
            // engine.
            processMemory0 = GetProcessMemory();
        }
        /// <summary>
        /// Handles only messages whose wParam is the owner's handle, and marks all of those
        /// handled. Every other message passes through with zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (wParam != ownerHWND)
            {
                return IntPtr.Zero;
            }
            handled = true;

            switch (msg)
            {
                case NativeMethods.WM_COPYDATA:
                    try
                    {
                        NativeMethods.COPYDATASTRUCT cds = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.COPYDATASTRUCT));
                        // cbData counts bytes and the text is UTF-16, so 200 bytes give 100
                        // characters. The text must be copied here because WM_COPYDATA data is
                        // valid only while the message is being handled.
                        string job = Marshal.PtrToStringUni(cds.lpData, cds.cbData / sizeof(char));

                        // The job is queued at ContextIdle, so the owner's SendMessage returns
                        // right away with 1 and the job runs afterwards.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            RunJob(job, out _);
                        }), DispatcherPriority.ContextIdle, null);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"TL.WM_COPYDATA recieve failed w/err {ex}\n");
                    }
                    return (IntPtr)1;
                case WM_TL_GET_BUILD:
                    // Fixed build number returned to the owner.
                    return (IntPtr)2018; // TL build
                case WM_TL_QUIT:
                    // Posting WM_CLOSE to itself lets Window_Closing release the engine and tell
                    // the owner.
                    NativeMethods.PostMessage(thisHWND, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    break;
            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets this handler run for corrupted-state
        /// exceptions as well. It writes a fatal record holding the helper log and the exception.
        /// Any failure inside the handler is swallowed.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void UnhandledException_Handler(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                var r = log.RedirectOutputTo(log.NewRec_Fatal("TL.An unhandled exception occurred. TaskLauncher crashed"));
                log.AppendFromTPHelperLog(ERetcode.rc_Error, "TP Crash log:");
                if (args.ExceptionObject is Exception e1)
                {
                    log?.Error(e1.ToString());
                }
                log.TryRestoreOutput(r, write:true);

                // Tries to give the host a final rc_InternalError reply before the process dies, so it does
                // not wait forever.
                if (!standalone)
                {
                    IniFile ini = new IniFile();
                    ini.SetInt("Result", "Retcode", (int)ERetcode.rc_InternalError);
                    SendResultToOwner(ini.ToString(), ERetcode.rc_InternalError, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs one job and, when hosted, always sends a final reply. A result left empty by the
        /// handler becomes a reply with Retcode and, when present, ErrorDetails and DebugMsg as
        /// UTF-16 blobs. The log is closed at the end.
        /// </summary>
        private ERetcode RunJob(string job, out string p_errorDetails)
        {
            ERetcode rc = ERetcode.rc_UndefinedError;
            string result = "";
            string errorDetails = "";
            string debugMsg = "";
            try
            {
                // Launches the debugger first when DbgStop is set, so the whole job can be stepped
                // through.
                DebugStop();
                rc = Call_TaskProcessor(job, ref result, ref errorDetails, ref debugMsg);
            }
            catch (Exception ex)
            {
                errorDetails += "\n" + ex;
                rc = ERetcode.rc_UndefinedError;
            }
            finally
            {
                if (!standalone)
                {
                    if (result.IsNullOrEmpty())
                    {
                        IniFile o = new IniFile();
                        o.SetInt("Result", "Retcode", (int)rc);
                        if (!errorDetails.IsNullOrEmpty())
                        {
                            o.SetBlob("Result", "ErrorDetails", errorDetails.ToUtf16ByteArray());
                        }
                        if (!debugMsg.IsNullOrEmpty())
                        {
                            o.SetBlob("Result", "DebugMsg", debugMsg.ToUtf16ByteArray());
                        }
                        result = o.ToString();
                    }
                    else if (rc != ERetcode.rc_Ok && !errorDetails.IsNullOrEmpty())
                    {
                        // On failure, errorDetails is added to any ErrorDetails already in the
                        // handler's reply, joined by a newline. "A" followed by "B" becomes
                        // "A\nB".
                        IniFile o = IniFile.FromString(result) ?? new IniFile();
                        if (o.EntryExists("Result", "ErrorDetails"))
                        {
                            var prev = o.GetBlob("Result", "ErrorDetails")?.ToUnicodeString("") ?? "";
                            o.SetBlob("Result", "ErrorDetails", StringExtensions.ToUtf16ByteArray(prev + "\n" + errorDetails));
                        }
                        else
                        {
                            o.SetBlob("Result", "ErrorDetails", errorDetails.ToUtf16ByteArray());
                        }
                        result = o.ToString();
                    }
                    SendResultToOwner(result, rc, true);
                }
                p_errorDetails = errorDetails;
                log.Cleanup();
            }

            return rc;
        }
        /// <summary>
        /// Copies the UTF-16 bytes into unmanaged memory and sends them as WM_COPYDATA, with dwData
        /// carrying the return code and cbData the byte count, so 10 characters send 20 bytes.
        /// SendMessage returns only after the owner has handled the message, so the buffer can be
        /// freed in finally. A final reply closes the log first.
        /// </summary>
        private void SendResultToOwner(string result, ERetcode resultRc, bool final)
        {
            IntPtr buf = IntPtr.Zero;
            try
            {
                if (final)
                {
                    log.Cleanup();
                }
                byte[] bytes = Encoding.Unicode.GetBytes(result);
                buf = Marshal.AllocHGlobal(bytes.Length * sizeof(byte));
                Marshal.Copy(bytes, 0, buf, bytes.Length);

                NativeMethods.COPYDATASTRUCT cds = new NativeMethods.COPYDATASTRUCT()
                {
                    dwData = (IntPtr)(uint)resultRc,
                    cbData = bytes.Length,
                    lpData = buf
                };
                var r = NativeMethods.SendMessage(ownerHWND, NativeMethods.WM_COPYDATA, thisHWND, ref cds);
                int errCode = Marshal.GetLastWin32Error();
                // A zero return from the owner only logs a warning, and a nonzero last error is
                // logged as an error.
                if (r == IntPtr.Zero)
                {
                    log.Warning($"TL.send data failed\n");
                }
                if (errCode != 0)
                {
                    log.Error($"TL.WM_COPYDATA send failed w/err 0x{errCode:X8}\n");
                }
            }
            catch (Exception ex)
            {
                log.Error($"TL.SendResultToOwner err={ex}\n");
            }
            finally
            {
                if (buf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buf);
                }
            }
        }
        /// <summary>
        /// Progress callback from the engine. Returning false asks the engine to abort, which
        /// happens once the window is closing. With the console visible, progress is drawn locally
        /// and the host is not notified. Otherwise, when hosted, a [Callback] block is sent as a
        /// non-final reply with rc_NoErr_CallbackData.
        /// </summary>
        private bool CallbackImpl(ref FCTaskProc.ITaskProc.CDataCallback cbData)
        {
            if (terminating)
            {
                return false;
            }

            if (Visibility == Visibility.Visible)
            {
                ConsoleCallback(cbData);
                return true;
            }

            if (!standalone)
            {
                IniFile ini = new IniFile();
                ini.SetBool("Callback", "Alive", true);
                int grain = cbData.nActualGrain;
                // A grain index outside the list, such as -1 before the first grain, is sent as 0.
                if ((grain < 0) || (grain >= cbData.grains.Count))
                {
                    grain = 0;
                }
                ini.SetInt("Callback", "Grain", grain);
                // Grain holds the current grain in column 0 and the grain count in column 1.
                ini.SetInt("Callback", "Grain", cbData.grains.Count, 1);
                switch (cbData.ps)
                {
                    case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eBegintDoc:
                        ini.SetBool("Callback", "BeginDoc", true);
                        break;
                    case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eEndDoc:
                        ini.SetBool("Callback", "EndDoc", true);
                        break;
                    case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eProgress:
                        if (!cbData.grains.IsNullOrEmpty())
                        {
                            FCTaskProc.ITaskProc.CDataCallback.CGrain g = cbData.grains[grain];
                            // A zero total becomes 1 so the division cannot fail. 3 of 12 gives
                            // Pos 0.25, and a grain without valid progress gives -1.
                            decimal total = (g.nTotal == 0) ? 1 : g.nTotal;
                            decimal pos = g.bProgressIsValid ? (decimal)g.nActual / total : -1m;
                            ini.SetFloat("Callback", "Pos", pos);
                            ini.SetInt("Callback", "Pid", (int)g.pid);
                        }
                        else
                        {
                            ini.SetFloat("Callback", "Pos", -1m);
                            ini.SetInt("Callback", "Pid", -1);
                        }
                        break;
                    case FCTaskProc.ITaskProc.CDataCallback.EProcStage.eSavingDoc:
                        // SavingDoc reports Pos 0.
                        ini.SetFloat("Callback", "Pos", 0m);
                        break;
                }
                SendResultToOwner(ini.ToString(), ERetcode.rc_NoErr_CallbackData, false);
            }

            // Checked again after the send, so a close that began meanwhile also stops the engine.
            return !terminating;
        }
        /// <summary>
        /// Creates and configures the engine once per process. Later calls return rc_Ok at once
        /// because tpImpl is already set. Settings come from the [Settings] section of the first
        /// job, or from the built-in string in standalone mode. `stage` records the step that
        /// failed, for errorDetails.
        /// </summary>
        private ERetcode Init_TaskProc(IniFile ini, ref string errorDetails, ref string debugMsg)
        {
            if (tpImpl == null)
            {
                string stage = "Get settings";
                try
                {
                    // LeaksLimitMb is in megabytes: 512 gives 536870912 bytes. A null ini uses
                    // 512.
                    leaksLimit = (long)(ini?.GetInt("Settings", "LeaksLimitMb", 512) ?? 512) * 1024 * 1024;
                    restartAfterJobs = ini?.GetInt("Settings", "RestartAfterJobs", 4096) ?? 4096;
                    if (restartAfterJobs < 1)
                    {
                        restartAfterJobs = 4096;
                    }
                    // With no TempFolderPath, a unique "TaskLauncher" folder under the system temp
                    // path is used; standalone mode deletes it when the window closes.
                    tempFolderPath = ini?.GetString("Settings", "TempFolderPath");
                    if (tempFolderPath.IsNullOrEmpty())
                    {
                        tempFolderPath = Func.GetUniqueFolder(LongPath.GetTempPath(), "TaskLauncher");
                    }
                    // With no LogFilePath, both logs go to the temp folder: tp_log.xml and
                    // tp_log.xml.2.xml. Otherwise the helper log path comes from LogFilePath_TP.
                    log.TPPath = ini?.GetString("Settings", "LogFilePath");
                    if (log.TPPath.IsNullOrEmpty())
                    {
                        log.TPPath = tempFolderPath + "\\tp_log.xml";
                        log.HelperLogPath = log.TPPath + ".2.xml";
                    }
                    else
                    {
                        log.HelperLogPath = ini?.GetString("Settings", "LogFilePath_TP");
                    }
                    log.VerbosityLevel = ini?.GetEnum<IXLogger.Verbosity>("Settings", "LogVerbosity", IXLogger.Verbosity.Regular) ?? IXLogger.Verbosity.Verbose;

                    // Timeout defaults to 300000. UseOCR sets m_bUseTesseract. The callback is
                    // attached unless EnableCallback is false.
                    CGlobalSettings gs = new CGlobalSettings()
                    {
                        Callback = null,
                        m_sTempFolderPath = tempFolderPath,
                        m_sLogFilePath = log.HelperLogPath,
                        nTimeoutInMilliseconds = (int)(ini?.GetLong("Settings", "Timeout", 300000L) ?? 300000L),
                        m_bUseABC = ini?.GetBool("Settings", "UseABC") ?? false,
                        m_bUseTesseract = ini?.GetBool("Settings", "UseOCR") ?? false,
                        m_bUseCopyOfTheSourceFile = ini?.GetBool("Settings", "UseCopyOfTheSourceFile") ?? false
                    };
                    if (ini?.GetBool("Settings", "EnableCallback", true) ?? true)
                    {
                        gs.Callback = CallbackImpl;
                    }

                    stage = "Create CTaskProc";
                    // stage names each step, so errorDetails shows which one threw.
                    tpImpl = new CTaskProc();
                    stage = "Init() CTaskProc";
                    tpImpl.Init(gs);
                    tpImpl.LoadingSettings.SetValue("PCL.GhostPCLPath", appInfo.GetAppInfo(AppId.GhostPCL)?.exePath);

                    stage = "Get settings part2";
                    // The font folders are the CAD folders found by appInfo plus any
                    // SHXFontFolders. An empty result is stored as null, and so is turning
                    // TryUseSHXFonts off.
                    if (ini?.GetBool("Settings", "TryUseSHXFonts", true) ?? true)
                    {
                        List<string> fontFolders = new List<string>();
                        List<string> cadFolders = appInfo.CollectCADFontFolders();
                        if (cadFolders != null)
                        {
                            fontFolders.AddRange(cadFolders);
                        }
                        List<string> shxFolders = ini?.GetStringList("Settings", "SHXFontFolders");
                        if (shxFolders != null)
                        {
                            fontFolders.AddRange(shxFolders);
                        }
                        tpImpl.LoadingSettings.SetValue("CAD.FontsFolders", fontFolders.IsNullOrEmpty() ? null : fontFolders.ToArray());
                    }
                    else
                    {
                        tpImpl.LoadingSettings.SetValue("CAD.FontsFolders", null);
                    }
                    // Helper executables are expected beside this program.
                    tpImpl.LoadingSettings.SetValue("CAD.IVHelperPath", LongPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\IVHelper.exe");
                    tpImpl.LoadingSettings.SetValue("KOMPAS.ExecutablePath", appInfo.GetAppInfo(AppId.KOMPAS)?.exePath);
                    tpImpl.LoadingSettings.SetValue("CAD.DRHelperPath", LongPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DRHelper.exe");

                    stage = "PostSetup";
                    // Reports 64-bit or 32-bit from IntPtr.Size, where 8 means 64-bit.
                    BuildInfo_txt.Text = $"Config: ABC={gs.m_bUseABC}, OCR={gs.m_bUseTesseract}" + (IntPtr.Size == 8 ? " (x64)" : " (x32)");
                    con.Ok("Init Ok\n");
                    // Taken after the engine is created, so memory used in loading it does not
                    // count as growth.
                    processMemory0 = GetProcessMemory();
                    // A log file that cannot be opened throws, and the catch reports it under
                    // stage "PostSetup".
                    if (!log.Setup(out string serr))
                    {
                        throw new Exception("TL.Can't create logfile\n" + serr);
                    }
                    log.Trace("TL.Started=" + app.startedTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\nTL.ctor-exit=" + app.ctorExitTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\nTL.SendMsg=" + app.readySentTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    log.AppendFromTPHelperLog(ERetcode.rc_Ok, "TL.TaskProc initialized! ");
                }
                catch (Exception ex)
                {
                    // errorDetails gets the failing stage, the exception and the startup
                    // timestamps, and the same text is printed.
                    errorDetails += "\n" + stage + ": " + ex.ToString() + "\n";
                    errorDetails += "TL.Started=" + app.startedTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\nTL.ctor-exit=" + app.ctorExitTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\nTL.SendMsg=" + app.readySentTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    con.Error(errorDetails + "\n");
                    return ERetcode.rc_InternalError;
                }
            }
            return ERetcode.rc_Ok;
        }
        /// <summary>
        /// Rounds half up for positive values: 11.695 inches gives 1169.5 + 0.5, which truncates to
        /// 1170.
        /// </summary>
        private int InchToHundredthsOfInchI(decimal inches)
        {
            return (int)(new decimal(100) * inches + 0.5m);
        }
        private decimal MMToHundredthsOfInch(decimal mm)
        {
            return new decimal(100) * Measurement.Convert(new decimal(96), Measurement.Unit.Inch, mm, Measurement.Unit.Millimeter);
        }
        /// <summary>
        /// 4 inches give 101.6 mm and 6 inches give 152.4 mm.
        /// </summary>
        private decimal Inch2MM(decimal inch)
        {
            return inch * 25.4m;
        }

        /// <summary>
        /// Copies the [LoadingSettings] entries into the engine under the same names, each with its
        /// default. It runs for every job that has the section, so an entry missing from a later
        /// job returns to its default rather than keeping an earlier value. DisabledHelpers and the
        /// AddExt_ map are rebuilt here as well.
        /// </summary>
        private void SetLoadingSettings(IniFile ini)
        {
            tpImpl.LoadingSettings.SetValue("DOC.UpdateFields", ini.GetBool("LoadingSettings", "DOC.UpdateFields"));
            tpImpl.LoadingSettings.SetValue("DOC.MarkupMode", ini.GetInt("LoadingSettings", "DOC.MarkupMode", -1));
            tpImpl.LoadingSettings.SetValue("DOC.HideRevisions", ini.GetBool("LoadingSettings", "DOC.HideRevisions", false));
            tpImpl.LoadingSettings.SetValue("DOC.SkipComments", ini.GetBool("LoadingSettings", "DOC.SkipComments", false));
            tpImpl.LoadingSettings.SetValue("DOC.ExportCreateBookmarks", ini.GetInt("LoadingSettings", "DOC.ExportCreateBookmarks", 2));

            tpImpl.LoadingSettings.SetValue("CAD.SkipModelView", ini.GetBool("LoadingSettings", "CAD.SkipModelView", false));
            tpImpl.LoadingSettings.SetValue("CAD.WorksheetName", ini.GetString("LoadingSettings", "CAD.WorksheetName", "*all*"));
            tpImpl.LoadingSettings.SetValue("CAD.SplitWorksheets", ini.GetBool("LoadingSettings", "CAD.SplitWorksheets", false));
            tpImpl.LoadingSettings.SetValue("CAD.DefaultLineWeight", ini.GetInt("LoadingSettings", "CAD.DefaultLineWeight", -1));
            Paper.PD pdf = Paper.PD.FromIni(ini, "LoadingSettings", "CAD.PaperSizeLimit", "A3");
            // The paper size limit defaults to A3 and is given in hundredths of an inch. Each
            // PaperSize gets a new GUID as its name.
            tpImpl.LoadingSettings.SetValue("CAD.PaperSizeLimit", new PaperSize(Guid.NewGuid().ToString(), InchToHundredthsOfInchI(pdf.inchX), InchToHundredthsOfInchI(pdf.inchY)));
            // Margins are read from one entry with columns 0 to 3 in the order left, top, right,
            // bottom, as FCUtils' Tp_Margins writes them. The defaults are 20, 25, 20, 25.
            decimal left = ini.GetFloat("LoadingSettings", "CAD.PageMargins", 20, 0);
            decimal top = ini.GetFloat("LoadingSettings", "CAD.PageMargins", 25, 1);
            decimal right = ini.GetFloat("LoadingSettings", "CAD.PageMargins", 20, 2);
            decimal bottom = ini.GetFloat("LoadingSettings", "CAD.PageMargins", 25, 3);
            // CPageMargins takes top, right, bottom, left, which is not the left, top, right,
            // bottom order of the entry's columns.
            tpImpl.LoadingSettings.SetValue("CAD.PageMargins", new CPageMargins(top, right, bottom, left));
            AppsInfo.AppItemInfo ai = appInfo.GetAppInfo(AppId.EDrawings);
            // When appInfo finds that application with a full name, the 64-bit helper path
            // includes the full name as a folder and the 32-bit path does not.
            if ((ai != null) && (!ai.fullname.IsNullOrEmpty()))
            {
                string s = (ai.x64) ? $"{LongPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\ed64\\{ai.fullname}\\eDrawingsX64Helper.exe" : $"{LongPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\ed32\\eDrawingsX32Helper.exe";
                tpImpl.LoadingSettings.SetValue("CAD.eDrawingsHelperPath", s);
            }

            tpImpl.LoadingSettings.SetValue("PCL.LinesPerPage", ini.GetInt("LoadingSettings", "PCL.LinesPerPage", -1));

            tpImpl.LoadingSettings.SetValue("PDF.DrawAnnotations", ini.GetBool("LoadingSettings", "PDF.DrawAnnotations", true));
            tpImpl.LoadingSettings.SetValue("PDF.PortfolioFilesSorting", ini.GetString("LoadingSettings", "PDF.PortfolioFilesSorting"));
            // Reads a paper entry, default "Default", as a page size in inches.
            CPageSize PageSize(string entryName)
            {
                var ps = Paper.PD.FromIni(ini, "LoadingSettings", entryName, "Default");
                return new CPageSize() { width = ps.inchX, height = ps.inchY };
            }
            tpImpl.LoadingSettings.SetValue("PDF.FromHtmlPageSize", PageSize("PDF.FromHtmlPageSize"));
            tpImpl.LoadingSettings.SetValue("PDF.FromMailPageSize", PageSize("PDF.FromMailPageSize"));

            tpImpl.LoadingSettings.SetValue("TEXT.CodePage", ini.GetInt("LoadingSettings", "TEXT.CodePage", -1));
            // TEXT.Font spreads over columns: 0 face name, 1 size (default 11), 2 weight, 3 italic
            // flag, 5 colour as an ARGB number.
            tpImpl.LoadingSettings.SetValue("TEXT.FontSize", (double)ini.GetFloat("LoadingSettings", "TEXT.Font", 11.0m, 1));
            tpImpl.LoadingSettings.SetValue("TEXT.Color", ini.GetUInt("LoadingSettings", "TEXT.Font", 0xFF000000, 5).ToSystemDrawingColor());
            tpImpl.LoadingSettings.SetValue("TEXT.LineSpacing", (double)ini.GetFloat("LoadingSettings", "TEXT.LineSpacing", 0.15m));
            CLogFont LogFont()
            {
                return new CLogFont()
                {
                    sFaceName = ini.GetString("LoadingSettings", "TEXT.Font", "Consolas"),
                    nWeight = (CLogFont.FontWeight)ini.GetInt("LoadingSettings", "TEXT.Font", (int)CLogFont.FontWeight.FW_NORMAL, 2),
                    nFlags = ini.GetBool("LoadingSettings", "TEXT.Font", false, 3) ? CLogFont.FontFlags.eItalic : CLogFont.FontFlags.eNormal
                };
            }
            tpImpl.LoadingSettings.SetValue("TEXT.LogFont", LogFont());
            Paper.PD outPs = Paper.PD.FromIni(ini, "LoadingSettings", "TEXT.PaperSize", "A4");
            // Plain-text pages default to A4 and use the same margin columns and defaults as CAD.
            tpImpl.LoadingSettings.SetValue("TEXT.PaperSize", new PaperSize(Guid.NewGuid().ToString(), InchToHundredthsOfInchI(outPs.inchX), InchToHundredthsOfInchI(outPs.inchY)));
            left = ini.GetFloat("LoadingSettings", "TEXT.PageMargins", 20, 0);
            top = ini.GetFloat("LoadingSettings", "TEXT.PageMargins", 25, 1);
            right = ini.GetFloat("LoadingSettings", "TEXT.PageMargins", 20, 2);
            bottom = ini.GetFloat("LoadingSettings", "TEXT.PageMargins", 25, 3);
            tpImpl.LoadingSettings.SetValue("TEXT.PageMargins", new CPageMargins(top, right, bottom, left));

            tpImpl.LoadingSettings.SetValue("XLS.WorksheetNames", ini.GetStringList("LoadingSettings", "XLS.WorksheetNames", new List<string>() { "*all*" }));
            tpImpl.LoadingSettings.SetValue("XLS.SplitWorksheets", ini.GetBool("LoadingSettings", "XLS.SplitWorksheets", false));
            tpImpl.LoadingSettings.SetValue("XLS.HideMainWnd", ini.GetBool("LoadingSettings", "XLS.HideMainWnd", true));
            tpImpl.LoadingSettings.SetValue("XLS.ExportScaleMode", (Utils.ScaleMode)ini.GetInt("LoadingSettings", "XLS.ExportScaleMode", (int)Utils.ScaleMode.Fit));
            tpImpl.LoadingSettings.SetValue("XLS.ExportZoomPercent", ini.GetInt("LoadingSettings", "XLS.ExportZoomPercent", 100));
            tpImpl.LoadingSettings.SetValue("XLS.PrintHeadings", ini.GetBool("LoadingSettings", "XLS.PrintHeadings", false));
            tpImpl.LoadingSettings.SetValue("XLS.PrintComments", (FCTaskProc.Constants.XlPrintLocation)ini.GetInt("LoadingSettings", "XLS.PrintComments", (int)FCTaskProc.Constants.XlPrintLocation.xlPrintSheetEnd));

            tpImpl.LoadingSettings.SetValue("ZPL.dpmm", ini.GetInt("LoadingSettings", "ZPL.dpmm", 8));
            // ZPL width and height are entered in inches and passed in millimetres: the defaults 4
            // and 6 give 101.6 and 152.4.
            tpImpl.LoadingSettings.SetValue("ZPL.Width", Inch2MM(ini.GetFloat("LoadingSettings", "ZPL.Width", 4)));
            tpImpl.LoadingSettings.SetValue("ZPL.Height", Inch2MM(ini.GetFloat("LoadingSettings", "ZPL.Height", 6)));
            tpImpl.LoadingSettings.SetValue("ZPL.ProxyHost", ini.GetString("LoadingSettings", "ZPL.ProxyHost"));
            tpImpl.LoadingSettings.SetValue("ZPL.ProxyPort", ini.GetInt("LoadingSettings", "ZPL.ProxyPort"));

            // HTML margins use the same column layout and defaults as the other margin entries.
            left = ini.GetFloat("LoadingSettings", "HTML.PageMargins", 20, 0);
            top = ini.GetFloat("LoadingSettings", "HTML.PageMargins", 25, 1);
            right = ini.GetFloat("LoadingSettings", "HTML.PageMargins", 20, 2);
            bottom = ini.GetFloat("LoadingSettings", "HTML.PageMargins", 25, 3);
            tpImpl.LoadingSettings.SetValue("HTML.PageMargins", new CPageMargins(top, right, bottom, left));
            tpImpl.LoadingSettings.SetValue("HTML.ZoomLevel", (double)ini.GetFloat("LoadingSettings", "HTML.ZoomLevel", 0));
            tpImpl.LoadingSettings.SetValue("HTML.AutoFitX", (FCTaskProc.ITaskProc.EHtmlToPdfAutoFitMode)ini.GetInt("LoadingSettings", "HTML.AutoFitX", (int)FCTaskProc.ITaskProc.EHtmlToPdfAutoFitMode.eShringContentWidth));
            tpImpl.LoadingSettings.SetValue("HTML.AutoFitY", (FCTaskProc.ITaskProc.EHtmlToPdfAutoFitMode)ini.GetInt("LoadingSettings", "HTML.AutoFitY", (int)FCTaskProc.ITaskProc.EHtmlToPdfAutoFitMode.eExpandContentHeight));

            tpImpl.LoadingSettings.SetValue("MSG.DateCulture", ini.GetString("LoadingSettings", "MSG.DateCulture"));

            tpImpl.LoadingSettings.SetValue("RasterImageHelperId", (RasterImageHelperId)ini.GetInt("LoadingSettings", "RasterImageHelperId", (int)RasterImageHelperId.GDIPlus));
            tpImpl.LoadingSettings.SetValue("RebexMHT2PDFHelper", (FCTaskProc.ITaskProc.EHelperID)ini.GetInt("LoadingSettings", "RebexMHT2PDFHelperId", (int)FCTaskProc.ITaskProc.EHelperID.eRebexMHT2PDF));

            enableCustomScripts = ini.GetBool("LoadingSettings", "EnableCustomScripts", true);

            // Cleared for each job with LoadingSettings, which also drops helpers disabled with
            // the "dh" command.
            disabledHelpers.Clear();
            ini.GetEnumList<FCTaskProc.ITaskProc.EHelperID>("LoadingSettings", "DisabledHelpers")?.ForEach(x => disabledHelpers.Add(x));

            additionalExts.Clear();
            // An entry named AddExt_ followed by an extension maps each listed extension to that
            // suffix, lowercased. AddExt_PDF listing dat maps "dat" to "pdf". A bare "AddExt_" is
            // ignored because its name is not longer than 7 characters.
            var lst = ini.EnumNames("LoadingSettings", "AddExt_");
            if (!lst.IsNullOrEmpty())
            {
                foreach (var k in lst)
                {
                    var lst1 = ini.GetStringList("LoadingSettings", k);
                    if ((!lst1.IsNullOrEmpty()) && (k.Length > 7))
                    {
                        string v = k.Substring(7).ToLowerInvariant();
                        foreach (var ext in lst1)
                        {
                            additionalExts[ext.ToLowerInvariant()] = v;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Parses one job and dispatches it. The first job only initializes the engine and returns,
        /// even if it also contains a Query. Sections are applied in this order: LoadingSettings,
        /// ConvertSettings, Interface, then Query. After the job, memory growth and the job count
        /// may turn the return code into rc_PluginRestartRequest, asking the host to restart this process.
        /// </summary>
        private ERetcode Call_TaskProcessor(string job, ref string result, ref string errorDetails, ref string debugMsg)
        {
            IniFile ini = new IniFile();
            // Text that does not parse as INI is rejected before anything else.
            if (!ini.LoadFromString(job))
            {
                return ERetcode.rc_InvalidParameter;
            }

            if (tpImpl == null)
            {
                // The first job only creates the engine, and any Query it holds is not run.
                return Init_TaskProc(ini, ref errorDetails, ref debugMsg);
            }

            if (dbgDumpScript)
            {
                try
                {
                    string fpath = Func.GetUniqueFilepath(tempFolderPath, "script", "tscript");
                    File.WriteAllText(fpath, job);
                    Process.Start("notepad.exe", fpath);
                }
                catch { ; }
            }

            // Counts the non-Query sections applied. A job with only settings or Interface then
            // succeeds instead of reporting rc_InvalidOperation for its empty Verb.
            int n2 = 0;
            // n2 counts the applied non-Query sections; the Verb switch's default branch uses it.
            if (ini.SectionExists("LoadingSettings"))
            {
                SetLoadingSettings(ini);
                n2++;
            }
            // A job with ConvertSettings and no Query ends here with that result, before the log
            // is opened or Interface is applied.
            if (ini.SectionExists("ConvertSettings"))
            {
                ERetcode r = SetConvertSettings(ini, ref result, ref errorDetails);
                if (!(ini.SectionExists("Query")))
                    return r;
            }

            string serr;
            // The log is opened for each job, because RunJob closes it after every job.
            if (!log.Setup(out serr))
            {
                errorDetails += serr;
                return ERetcode.rc_FileIOError;
            }
            if (ini.SectionExists("Interface"))
            {
                Interface(ini);
                n2++;
            }

            // For MultipageType 3, CombineFile is completed to a name with an extension. A missing
            // name becomes "Combined", and a missing extension comes from OutFormat, so "report"
            // with PDF output becomes "report.pdf". A name that already has both parts is left as
            // it is.
            if (ini.GetInt("Query", "MultipageType", 2) == 3)
            {
                string s1 = ini.GetString("Query", "CombineFile");
                bool combineFileExt = true;
                if (s1.IsNullOrEmpty())
                {
                    s1 = "Combined";
                    combineFileExt = false;
                }
                string cff = LongPath.GetFileNameWithoutExtension(s1);
                if (cff.IsNullOrEmpty())
                {
                    cff = "Combined";
                    combineFileExt = false;
                }
                string cfe = LongPath.GetExtension(s1);
                if (cfe.IsNullOrEmpty())
                {
                    FileType t = Func.GetFileType(ini, "Query", "OutFormat", fileInfo);
                    cfe = $".{fileInfo.GetFileExtensionByType(t, "ext")}";
                    combineFileExt = false;
                }
                if (!combineFileExt)
                {
                    ini.SetString("Query", "CombineFile", $"{cff}{cfe}");
                }
            }
            // Temp folders that the archive and extension steps create are collected here and
            // deleted after the verb has run.
            List<string> garbageFolders = null;
            void AddToGarbage(string folder)
            {
                if (garbageFolders == null) { garbageFolders = new List<string>(); }
                garbageFolders.Add(folder);
            }

            // An Archive entry replaces Filepath with a temp copy extracted from that archive.
            // Added extensions are applied to the path that results.
            ERetcode rc = TryExtractFileFromArchive();
            if (rc != ERetcode.rc_Ok)
            {
                return rc;
            }
            rc = HandleAdditionalExt();
            if (rc != ERetcode.rc_Ok)
            {
                return rc;
            }

            // Job lists the section names of a chain of steps. Each section is cloned as Query
            // with MacrosInfo added, and each step's outputs become the next step's inputs. Steps
            // before the last write to unique temp folders, and the last writes to the original
            // OutFolder.
            if (ini.EntryExists("Query", "Job"))
            {
                var jobs = ini.GetStringList("Query", "Job");
                var finalFolder = ini.GetString("Query", "OutFolder");

                var mainFiles = new List<string>() { ini.GetString("Query", "Filepath") };
                List<string> garbageFolders2 = new List<string>();

                List<Archive.Entry> extractedFilesList = null;
                foreach (var it in jobs)
                {
                    IniFile jobIni = ini.Clone(it);
                    jobIni.RenameSection(it, "Query");
                    jobIni.Add(ini, "MacrosInfo");
                    List<string> stepOutFiles = new List<string>();
                    foreach (var f in mainFiles)
                    {
                        jobIni.SetString("Query", "Filepath", f);
                        // ExistingFileActions comes from the main query at every step.
                        jobIni.CopyEntryFrom(ini, "Query", "ExistingFileActions");
                        string outFolder;
                        if (it != jobs.Last())
                        {
                            outFolder = Func.GetUniqueFolder(tempFolderPath, "job-" + it);
                            garbageFolders2.Add(outFolder);
                        }
                        else
                        {
                            outFolder = finalFolder;
                        }
                        jobIni.SetString("Query", "OutFolder", outFolder);
                        switch (jobIni.GetString("Query", "Verb"))
                        {
                            case "ConvertFile":
                                // Only the first step gets the EditOper_ and OutFormat_ sections.
                                if (it == jobs.First())
                                {
                                    jobIni.Add(ini.Clone("EditOper_"));
                                    jobIni.Add(ini.Clone("OutFormat_"));
                                }
                                // Each input's extracted files are added to those of the inputs before.
                                rc = ConvertFile(jobIni, stepOutFiles, ref errorDetails, out var stepExtracted);
                                // Extracted entries from every input and step are collected for
                                // the detailed reply.
                                if (!stepExtracted.IsNullOrEmpty())
                                    (extractedFilesList ??= new List<Archive.Entry>()).AddRange(stepExtracted);
                                break;
                            case "AddWatermark":
                                // A watermark step gets the Watermark_ sections and the main
                                // query's multipage, insert and combine entries, and the main INI
                                // is passed as the job INI.
                                jobIni.Add(ini.Clone("Watermark_"));
                                jobIni.CopyEntryFrom(ini, "Query", "MultipageType");
                                jobIni.CopyEntryFrom(ini, "Query", "InsertTo");
                                jobIni.CopyEntryFrom(ini, "Query", "CombineFile");
                                jobIni.Add(ini.Clone("OutFormat_"));
                                rc = AddWatermark(jobIni, ini, stepOutFiles, ref errorDetails);
                                break;
                            default:
                                // An unknown verb in a step stops the chain.
                                rc = ERetcode.rc_InvalidParameter;
                                con.Warning($"Illegal job item: {it}\n");
                                break;
                        }

                        if (rc != ERetcode.rc_Ok)
                        {
                            break;
                        }
                    }
                    // Every output of this step, from every input, becomes an input of the next
                    // step. One file can fan out into many.
                    mainFiles = stepOutFiles;
                    // A failing step stops the chain; the outputs of the steps before it are not
                    // returned.
                    if (rc != ERetcode.rc_Ok)
                    {
                        break;
                    }
                }

                if (rc == ERetcode.rc_Ok)
                {
                    // The reply lists the final outputs. GetDetailedInfo adds the extracted files
                    // as E_i entries, appended after the file list.
                    result = GetOutFilesAsString_IfSuccess(mainFiles);
                    if (ini.GetBool("Query", "GetDetailedInfo") && (!extractedFilesList.IsNullOrEmpty()))
                    {
                        IniFile iniDetailedInfo = new IniFile();
                        iniDetailedInfo.SetInt("Result", "ExtractedFiles", extractedFilesList.Count);
                        for (int i = 0; i < extractedFilesList.Count; i++)
                        {
                            iniDetailedInfo.SetString("Result", $"E_{i}", extractedFilesList[i].path);
                        }

                        result += "\n" + iniDetailedInfo.ToString().Substring(2);
                    }
                }
                // Intermediate folders are deleted whether or not the chain succeeded.
                foreach (var it in garbageFolders2)
                {
                    log.Trace("TL.Delete temp folder: \"" + it.ShortenPathUsingMacros() + "\"\n");
                    Func.DeleteFolder(it);
                }
            }
            else
            {
                switch (ini.GetString("Query", "Verb"))
                {
                    // get pages count
                    case "PagesCount":
                        rc = GetInfo(ini, FCTaskProc.ITaskProc.EGetInfoMode.ePagesCount, ref result, ref errorDetails);
                        break;
                    // get number of color/BW pages
                    case "ColorBWPagesCount":
                        rc = GetInfo(ini, FCTaskProc.ITaskProc.EGetInfoMode.eColorSaturation, ref result, ref errorDetails);
                        break;
                    case "PageSizes":
                        rc = GetInfo(ini, FCTaskProc.ITaskProc.EGetInfoMode.eDimensionPerPage, ref result, ref errorDetails);
                        break;
                    case "ConvertExcelToIniFile":
                        rc = ConvertExcelToIniFile(ini, ref result, ref errorDetails);
                        break;
                    case "AttachmentsCount":
                        rc = GetInfo(ini, FCTaskProc.ITaskProc.EGetInfoMode.eAttachmentsCount, ref result, ref errorDetails);
                        break;
                    case "ConvertFile":
                        rc = ConvertFile(ini, ref result, ref errorDetails);
                        break;
                    case "CombineFiles":
                        rc = CombineFiles(ini, ref result, ref errorDetails);
                        break;
                    case "CollageFiles":
                        rc = CollageFiles(ini, ref result, ref errorDetails);
                        break;
                    case "ExtractContent":
                        rc = ExtractContent(ini, ref result, ref errorDetails);
                        break;
                    case "GetConversionsForFormat":
                        rc = GetConversionsForFormat(ini, ref result, ref errorDetails);
                        break;
                    case "GetPrintFormats":
                        rc = Pwr.GetPrintFormats(ini, ref result, ref errorDetails);
                        break;
                    case "AddWatermark":
                        rc = AddWatermark(ini, ref result, ref errorDetails);
                        break;
                    case "GetWebFile":
                        rc = GetWebFile(ini, ref result, ref errorDetails);
                        break;
                    case "DoEMailMessagesAction":
                        rc = DoEMailMessagesAction(ini, ref result, ref errorDetails);
                        break;
                    case "GetFileMetadata":
                        rc = GetFileMetadata(ini, ref result, ref errorDetails);
                        break;
                    case "GetFileType":
                        rc = GetFileType(ini, ref result, ref errorDetails);
                        break;
                    case "GetEMailMessages":
                        rc = GetEMailMessages(ini, ref result, ref errorDetails);
                        break;
                    case "CheckMailBoxSettings":
                        rc = CheckMailBoxSettings(ini, ref result, ref errorDetails);
                        break;
                    case "GetFtpItemsList":
                        rc = GetFtpItemsList(ini, ref result, ref errorDetails);
                        break;
                    case "GetFtpFiles":
                        rc = GetFtpFiles(ini, ref result, ref errorDetails);
                        break;
                    case "PrintFile":
                        rc = Pwr.PrintFile(ini, ref result, ref errorDetails);
                        break;
                    case "PrintFileList":
                        rc = Plwr.PrintFileList(ini, ref result, ref errorDetails);
                        break;
                    case "PyScript":
                        rc = PyScript(ini, ref result, ref errorDetails);
                        break;
                    // Restart needs no work: it answers rc_PluginRestartRequest so the host
                    // restarts this process.
                    case "Restart":
                        rc = ERetcode.rc_PluginRestartRequest;
                        break;
                    default:
                        // With no known Verb, a job that applied LoadingSettings or Interface
                        // succeeds; anything else is rc_InvalidOperation.
                        rc = (n2 > 0) ? ERetcode.rc_Ok : ERetcode.rc_InvalidOperation;
                        break;
                }
            }

            garbageFolders?.ForEach(x => Func.DeleteFolder(x));

            // Resolves Query Archive to an extracted temp file. The folders of intermediate nested
            // archives are deleted in finally, while the folder of the final file goes to
            // garbageFolders so it lasts until the job is done. An exception becomes
            // rc_FileIOError.
            ERetcode TryExtractFileFromArchive()
            {
                var archiveFile = ini.GetString("Query", "Archive");
                if (archiveFile.IsNullOrEmpty())
                {
                    return ERetcode.rc_Ok;
                }

                ERetcode arcRc = ERetcode.rc_Ok;
                List<string> tempFolders = null;
                try
                {
                    var srcPwd = ini.GetStringList("Query", "SrcPwd");

                    List<string> tmpFilesList = null;
                    int pos;
                    // A "*" starts a path of nested archives, split on / or \.
                    // "outer.zip*inner.zip/deep.7z" extracts inner.zip from outer.zip, then
                    // deep.7z from inner.zip, and Filepath is then taken from deep.7z.
                    if ((pos = archiveFile.IndexOf('*')) != -1)
                    {
                        tmpFilesList = archiveFile.Substring(pos + 1).Split(new char[] { '/', '\\' }).ToList();
                        archiveFile = archiveFile.Remove(pos);
                    }

                    string outFile;
                    if (!tmpFilesList.IsNullOrEmpty())
                    {
                        string from = archiveFile, newEntry = "";
                        foreach (var it in tmpFilesList)
                        {
                            arcRc = Archive.ExtractFileToTemp(from, it, tempFolderPath, out newEntry, new Archive.ExtractFileParam() { srcPwd = srcPwd });
                            if (tempFolders == null)
                            { 
                                tempFolders = new List<string>(); 
                            }
                            tempFolders.Add(LongPath.GetDirectoryName(newEntry));
                            if (arcRc != ERetcode.rc_Ok)
                            {
                                return arcRc;
                            }
                            from = newEntry;
                        }
                        archiveFile = newEntry;
                    }
                    // Real archives use ExtractFileToTemp, with column 1 of the Archive entry as
                    // the duplicate index (default -1). Other containers use ExtractFile into a
                    // unique "a2f" folder.
                    arcRc = (FilesInfo.IsArchive(archiveFile)) ? Archive.ExtractFileToTemp(archiveFile, ini.GetString("Query", "Filepath"), tempFolderPath, out outFile, new Archive.ExtractFileParam() { srcPwd = srcPwd, duplicateIndex = ini.GetInt("Query", "Archive", -1, 1) }) :
                                                    ExtractFile(archiveFile, ini.GetString("Query", "Filepath"), Func.GetUniqueFolder(tempFolderPath, "a2f"), out outFile, srcPwd);
                    // A failed extraction leaves outFile empty, so no folder is added.
                    if (!outFile.IsNullOrEmpty())
                    {
                        AddToGarbage(LongPath.GetDirectoryName(outFile));
                    }
                    if (arcRc == ERetcode.rc_Ok)
                    {
                        ini.SetString("Query", "Filepath", outFile);
                    }
                }
                catch
                {
                    arcRc = ERetcode.rc_FileIOError;
                }
                finally
                {
                    tempFolders?.ForEach(x => Func.DeleteFolder(x));
                }
                return arcRc;
            }
            // Makes the engine see a file with an extension it recognises. Extensions mapped with
            // AddExt_ in LoadingSettings get the mapped extension appended to a temp copy.
            // Otherwise, if the extension is unknown but the content identifies the type, the
            // detected type's extension is appended. For example, "a.dat" with PDF content
            // becomes "a.dat.pdf".
            ERetcode HandleAdditionalExt()
            {
                // DisableAdditionalExts turns the renaming off.
                if (ini.GetBool("Query", "DisableAdditionalExts"))
                {
                    return ERetcode.rc_Ok;
                }
                var f = ini.GetString("Query", "Filepath");
                if (!f.IsNullOrEmpty())
                {
                    var ext = f.GetExtLower();
                    if (additionalExts.ContainsKey(ext))
                    {
                        var dt = Func.GetUniqueFolder(tempFolderPath, "addext");
                        AddToGarbage(dt);
                        dt = LongPath.Combine(dt, LongPath.GetFileName(f) + "." + additionalExts[ext]);
                        if (!Func.CopyFile(f, dt, Func.CopyFileMode.eNoReadOnlyFile))
                        {
                            return ERetcode.rc_FileIOError;
                        }
                        ini.SetString("Query", "Filepath", dt);
                    }
                    else
                    {
                        // The second lookup passes true, and its type is used only when the
                        // extension alone is not recognised.
                        if ((fileInfo.GetFileType(ext, out FileType ft) != ERetcode.rc_Ok) && (fileInfo.GetFileType(f, out ft, true) == ERetcode.rc_Ok))
                        {
                            var dt = Func.GetUniqueFolder(tempFolderPath, "defext");
                            AddToGarbage(dt);
                            dt = LongPath.Combine(dt, LongPath.GetFileName(f) + "." + fileInfo.GetFileExtensionByType(ft));
                            if (!Func.CopyFile(f, dt, Func.CopyFileMode.eNoReadOnlyFile))
                            {
                                return ERetcode.rc_FileIOError;
                            }
                            ini.SetString("Query", "Filepath", dt);
                        }
                    }
                }
                return ERetcode.rc_Ok;
            }

            // Collecting, running finalizers and collecting again also frees objects released by
            // finalizers, so the measurement leaves out garbage.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            long pm = GetProcessMemory() - processMemory0;
            // Growth beyond the limit makes the reply rc_PluginRestartRequest. The real code of this job is kept
            // in Result.Retcode, so the host gets the outcome and the restart request together.
            if (pm > leaksLimit)
            {
                // The reply keeps the job's own code in Result Retcode, and an empty result gets a
                // new INI holding just that.
                log.Warning($"TL.Memory leaks limit exceeded: {Func.ByteSize2ShortString(pm)} > {Func.ByteSize2ShortString(leaksLimit)}. TL will be reload\n");
                IniFile o = new IniFile();
                if (!result.IsNullOrEmpty())
                {
                    o.LoadFromString(result);
                }
                o.SetInt("Result", "Retcode", (int)rc);
                result = o.ToString();

                rc = ERetcode.rc_PluginRestartRequest;
            }
            else if (pm > 0)
            {
                log.Info("TL.Memory overhead " + Func.ByteSize2ShortString(pm) + "\n");
            }

            // jobCount grows with every job that gets this far. A job that carries LoadingSettings
            // does not trigger the restart, so with a limit of 3 and LoadingSettings in the third
            // job, the fourth job triggers it.
            if ((++jobCount >= restartAfterJobs) && (!ini.SectionExists("LoadingSettings")))
            {
                log.Warning($"TL.Maximum job count ({jobCount}) exceeded. TL will be reload\n");
                IniFile o = new IniFile();
                if (!result.IsNullOrEmpty())
                {
                    o.LoadFromString(result);
                }
                o.SetInt("Result", "Retcode", (int)rc);
                result = o.ToString();

                rc = ERetcode.rc_PluginRestartRequest;
            }

            return rc;
        }
        /// <summary>
        /// Private bytes of this process, used for the growth check.
        /// </summary>
        private long GetProcessMemory()
        {
            return Process.GetCurrentProcess().PrivateMemorySize64;
        }

        /// <summary>
        /// Builds a success reply from a list of paths: two files give Files=2, F_0 and F_1.
        /// </summary>
        internal string GetOutFilesAsString_IfSuccess(List<string> commonOutFilesList)
        {
            IniFile ini = new IniFile();
            ini.SetInt("Result", "Retcode", (int)ERetcode.rc_Ok);

            ini.SetInt("Result", "Files", commonOutFilesList.Count);
            for (int i = 0; i < commonOutFilesList.Count; i++)
            {
                ini.SetString("Result", $"F_{i}", commonOutFilesList[i]);
            }

            return ini.ToString();
        }

        internal bool DbgStop { get; set; } = false;

        /// <summary>
        /// Launches a debugger when DbgStop is set, and in standalone mode also breaks into it.
        /// </summary>
        internal void DebugStop()
        {
            if (DbgStop)
            {
                Debugger.Launch();
                if (standalone)
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// terminating is set first so callbacks during Release tell the engine to stop. The engine
        /// is released, the log closed and the settings saved. Standalone mode deletes its temp
        /// folder; hosted mode posts OFF to the owner without waiting.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            terminating = true;
            try
            {
                tpImpl?.Release();
                log?.Cleanup();
            }
            catch (Exception ex)
            {
                con.Error(ex.ToString());
            }
            SaveSettings();

            if (standalone)
            {
                Func.DeleteFolder(tempFolderPath);
            }
            else
            {
                NativeMethods.PostMessage(ownerHWND, WM_TL_OFF, thisHWND, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Downloads a fixed web page into a new temp folder and prints the text found between the
        /// JSON.parse('[ and ]' markers, with &lt;br&gt; turned into newlines and quotes removed.
        /// </summary>
        private void Dummy_btn_Click(object sender, RoutedEventArgs e)
        {
            string result = "";
            string errorDetails = "";

            string dt = Func.GetUniqueFolder(tempFolderPath, "joke");
            IniFile ini = new IniFile();
            ini.SetString("Query", "Url", "https://www.anekdot.ru/rss/randomu.html");
            ini.SetString("Query", "OutFolder", dt);

            ERetcode rc = GetWebFile(ini, ref result, ref errorDetails);
            if (rc == ERetcode.rc_Ok)
            {
                string xml = File.ReadAllText($@"{dt}/randomu.html");

                int pos = xml.IndexOf("JSON.parse('[");
                if (pos != -1)
                {
                    // The marker "JSON.parse('[" is 13 characters long, so adding 13 starts the
                    // text right after it.
                    xml = xml.Substring(pos + 13);
                }
                pos = xml.IndexOf("]'");
                if (pos != -1)
                {
                    xml = xml.Substring(0, pos);
                }
                xml = xml.Replace("<br>", "\n")
                         .Replace(@"\"",\""", "\n\n")
                         .Replace(@"\""", "");
                con.Print("\n" + xml + "\n", 0xFFFFFFFF, 0xFF0000FF);
            }
        }

        /// <summary>
        /// All helper ids except Unknown and those in disabledHelpers.
        /// </summary>
        internal List<FCTaskProc.ITaskProc.EHelperID> GetEnabledHelperIdList()
        {
            return ((FCTaskProc.ITaskProc.EHelperID[])Enum.GetValues(typeof(FCTaskProc.ITaskProc.EHelperID)))
                                    .Where(x => (x != FCTaskProc.ITaskProc.EHelperID.Unknown) && (!disabledHelpers.Contains(x))).ToList();
        }
    }
}
