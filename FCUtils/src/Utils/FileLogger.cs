/*
 * Defines a logging contract and a file-backed base implementation of it. IXLogger declares the
 * per-level write methods, header and footer hooks, and position and part queries. FileLogger does
 * the file work. Open builds the target path from Loc, Subfolders and Filename, applies
 * DupFilenameMode when that file already exists, and opens a stream. Each write goes through
 * ThreadSafeFileIOAction under _writeLock, with hooks before and after it that can roll over to a
 * new file once a day has passed or the size limit is reached. Close releases the stream, can
 * delete the file, and passes the folder to a history cleanup; writes made while closed are
 * dropped.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Utils
{
    public abstract class IXLogger
    {
        /// <summary>
        /// The finalizer runs the concrete Close, so a logger that was never closed still releases
        /// what Close releases once it is collected.
        /// </summary>
        ~IXLogger() => this.Close();

        /// <summary>
        /// The values rise with detail, from 1 for Laconic to 3 for Verbose.
        /// </summary>
        public enum Verbosity
        {
            Laconic = 1,
            Regular = 2,
            Verbose = 3,
        }

#pragma warning disable format
        public Verbosity VerbosityLevel { get; set; } = Verbosity.Verbose;
#pragma warning restore format

        /// <summary>
        /// Does nothing by default; FileLogger calls PrintFooter before it closes a full log and
        /// PrintHeader after it opens the next one.
        /// </summary>
        public virtual void PrintHeader(string? extra = null)
        {
        }

        public virtual void PrintFooter()
        {
        }

        public abstract bool IsOpened { get; }

        public abstract void Close();

        /// <summary>
        /// Encodes the text as UTF-8 and forwards it to the byte overload; while closed nothing is
        /// encoded.
        /// </summary>
        protected virtual void RawPrint(string text)
        {
            if (IsOpened)
                this.RawPrint(text.ToUtf8ByteArray());
        }

        protected abstract void RawPrint(byte[] rawtext);

        public abstract void Info(string text);

        public abstract void Ok(string text);

        public abstract void Trace(string text);

        public abstract void Warning(string text);

        public abstract void Error(string text);

        public abstract void Fatal(string text);

        public abstract void Debug(string text);

        /////////////////////////////////////////////////////////////////////////////////////////

        public abstract bool AppendFrom(string filepath);

        /// <summary>
        /// Returns pos = position in logfile, and ftime = logfile's creation date/time.
        /// </summary>
        public abstract bool GetPos(ref long pos, ref long logfile_ftime);

        public abstract ERetcode GetPart(long pos0, long pos1, long ftime, string targetFilepath);
    }

    public abstract class FileLogger : IXLogger
    {
        /// <summary>
        /// A null stream means closed; IsOpened tests this field, and Close resets it to null under
        /// the write lock.
        /// </summary>
        protected FileStream? _file = null;
        /// <summary>
        /// Set on each successful Open and reset at each daily rollover; BeforeWriteText measures
        /// elapsed time from it.
        /// </summary>
        protected DateTime startTime;

        /// <summary>
        /// 24 × 60 × 60 seconds, used as the Everyday rollover interval.
        /// </summary>
        private const double SecondsPerDay = 86400d;

        public bool RemoveAtExit { get; set; } = false;

        public Location Loc { get; set; } = Location.tempFolder;

        /// <summary>
        /// The path argument exactly as passed to Open, kept so that CreateNextLog can reopen with
        /// the same argument.
        /// </summary>
        private string? _path_param;

        /// <summary>
        /// The full path of the file actually opened, which may differ from the requested one after
        /// a uniqueness rename; Close empties it.
        /// </summary>
        public string Path { get; protected set; }

        public string? Subfolders { get; set; } = null;

        /// <summary>
        /// When null or empty, Open generates a name and stores it here, for example prefix "Log ",
        /// the time in fileDateFrm, "." and "xml". Later Opens reuse it until it is cleared again.
        /// </summary>
        public string? Filename { get; set; } = null;

#pragma warning disable format
        public DuplicateFilenameMode DupFilenameMode { get; set; } = DuplicateFilenameMode.MakeNewLogUnique;
#pragma warning restore format

        public bool EnableIndentation { get; set; } = false;

        /// <summary>
        /// The time part uses hyphens instead of colons because colons are not allowed in Windows
        /// file names.
        /// </summary>
        private const string fileDateFrm = @"yyyy-MM-dd HH-mm-ss";
        public const string dateFrm = @"yyyy-MM-dd HH:mm:ss";
        public const string dateFrmMs = @"yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Default = 8. If 0 - unlimited. Applies only to user locations (support only in certain locations).
        /// </summary>
        public int HistorySize { get; set; } = 8;

        public string DefaultFilenamePrefix { get; set; } = "Log ";
        public string DefaultExt { get; set; } = "xml";

        public override bool IsOpened { get => _file != null; }

        /// <summary>
        /// 16 × 1024 × 1024 = 16,777,216 bytes, checked after each RawPrint when ClearLogEvent is
        /// FileSizeLimitExceed.
        /// </summary>
        public long SizeLimit { get; set; } = 16 * 1024 * 1024;  // 16MB
        /// <summary>
        /// None (-1) is set only temporarily by CreateNextLog, to stop rollover checks during its
        /// own writes.
        /// </summary>
        public enum ClearLogfileEvent
        {
            FileSizeLimitExceed,
            Everyday,
            None = -1
        }
        /// <summary>
        /// Has no initializer, so it starts at 0, which is FileSizeLimitExceed.
        /// </summary>
        public ClearLogfileEvent ClearLogEvent { get; set; }

        /// <summary>
        /// Guards _file across threads; ThreadSafeFileIOAction and Close both take it. C# lock is
        /// reentrant, so Close can be reached from inside a locked write on the same thread during
        /// rollover.
        /// </summary>
        private object _writeLock = new();

        public bool WriteMLFormatHeaders { get; set; } = true;

        protected FileLogger() { }

        /// <summary>
        /// Consulted by Open only when the resolved path already exists.
        /// </summary>
        public enum DuplicateFilenameMode
        {
            OverwriteExistingLog,
            AppendToExistingLog,
            MakeNewLogUnique,
            RenameExistingLog,
        }

        /// <summary>
        /// The first five members replace the path argument with a system or application folder;
        /// the two custom members use the argument as a folder or as a full file path.
        /// </summary>
        public enum Location
        {
            appFolder,
            tempFolder,
            commonDocuments,
            commonAppData,
            appData,
            customFolderLocation,
            customFileLocation,
        }

        /// <summary>
        /// Returns false with the exception text in errorDetails if any step throws. Any previous
        /// file is closed first, so calling it again switches files.
        /// </summary>
        public virtual bool Open(string path, out string errorDetails)
        {
            errorDetails = "";
            _path_param = path;
            Close();

            try
            {
                // A local function that reassigns the captured path parameter, so the code after
                // it sees the resolved path.
                void GeneratePath()
                {
                    switch (Loc)
                    {
                        case Location.appFolder:
                            path = LongPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            break;
                        case Location.tempFolder:
                            path = LongPath.GetTempPath();
                            break;
                        case Location.commonDocuments:
                            path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                            break;
                        case Location.commonAppData:
                            path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            break;
                        case Location.appData:
                            path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            break;
                        // The argument is a folder; Subfolders and Filename are appended below,
                        // exactly as for the system folders.
                        case Location.customFolderLocation:
                            Func.CreateFolder(path);
                            break;
                        // The argument is the full file path; only its parent folder is created,
                        // and neither Subfolders nor Filename is applied.
                        case Location.customFileLocation:
                            Func.CreateFolder(LongPath.GetDirectoryName(path));
                            break;
                        default:
                            throw new NotImplementedException();
                    }

                    if (Loc != Location.customFileLocation)
                    {
                        // Example: temp folder, then Subfolders if set, then Filename, combined in
                        // that order.
                        if (!Subfolders.IsNullOrEmpty())
                            path = LongPath.Combine(path, Subfolders);

                        Func.CreateFolder(path);

                        if (Filename.IsNullOrEmpty())
                            Filename = DefaultFilenamePrefix + DateTime.Now.ToString(fileDateFrm, CultureInfo.InvariantCulture) + "." + DefaultExt;

                        path = LongPath.Combine(path, Filename);
                    }
                }

                GeneratePath();

                // OpenOrCreate covers a new path, the overwrite case after deletion, the rename
                // case once the old file has moved, and the unique-name case.
                var mode = FileMode.OpenOrCreate;

                if (LongFile.Exists(path))
                {
                    switch (DupFilenameMode)
                    {
                        case DuplicateFilenameMode.AppendToExistingLog:
                            mode = FileMode.Open;
                            break;
                        case DuplicateFilenameMode.OverwriteExistingLog:
                            Func.DeleteFile(path);
                            break;
                        case DuplicateFilenameMode.RenameExistingLog:
                            {
                                // The existing log moves to a unique name, which frees the
                                // original path for the new log.
                                string newname = Func.MakeFilenameUnique(path);
                                Func.RenameFile(path, newname, ExistingFileMode.Overwrite);
                                break;
                            }
                        default:
                            // MakeNewLogUnique and any unlisted mode leave the existing file alone
                            // and give the new log a different, unique name.
                            path = Func.MakeFilenameUnique(path);
                            break;
                    }
                }

                // FileShare.Read lets other readers open the log while it is held, but blocks
                // other writers.
                this._file = new FileStream(path, mode, FileAccess.ReadWrite, FileShare.Read);
                // Appending writes after the existing entries.
                if (mode == FileMode.Open)
                    this._file.Seek(0, SeekOrigin.End);
                // Path and startTime change only after the stream is created; a failure skips them
                // and returns false.
                this.Path = path;
                this.startTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                errorDetails = ex.ToString();
                return false;
            }

            return true;
        }

        public override void Close()
        {
            if (this.IsOpened)
            {
                // Captured before Path is cleared, because deletion and the history cleanup still
                // need it.
                string path = this.Path;

                // Under the write lock, so a write in progress on another thread ends first.
                lock (this._writeLock)
                {
                    // Any exception from closing is swallowed, so _file is always reset to null.
                    try { this._file!.Close(); } catch { }

                    this._file = null;
                }
                this.Path = "";

                if (this.RemoveAtExit)
                    Func.DeleteFile(path);

                // Hands the log's folder, prefix, extension and HistorySize to the cleanup; it is
                // skipped when HistorySize is 0 or the location is a custom file path.
                if (this.HistorySize > 0 && Loc != Location.customFileLocation)
                    Func.FilesGarbageCollector(LongPath.GetDirectoryName(path)!, this.DefaultFilenamePrefix, this.DefaultExt, this.HistorySize);
            }
        }

        /// <summary>
        /// Does nothing while closed and swallows every exception from the routine, so callers
        /// cannot tell whether the write happened.
        /// </summary>
        protected void ThreadSafeFileIOAction(Action routine)
        {
            if (!this.IsOpened)
                return;

            lock (this._writeLock)
            {
                try
                {
                    routine();
                }
                catch { }
            }
        }

        /// <summary>
        /// The order matters: the daily check runs before the bytes are written, and the size check
        /// runs after them. Flushing updates the file length that AfterWriteText reads.
        /// </summary>
        protected override void RawPrint(byte[] rawtext)
        {
            this.ThreadSafeFileIOAction(() =>
            {
                BeforeWriteText();

                _file!.Write(rawtext, 0, rawtext.Length);
                _file.Flush();

                AfterWriteText();
            });
        }

        /// <summary>
        /// The same locked write and flush as RawPrint, but without the rollover hooks, so it never
        /// triggers CreateNextLog.
        /// </summary>
        protected void WriteToFile(byte[] rawtext) =>
            this.ThreadSafeFileIOAction(() =>
            {
                _file!.Write(rawtext, 0, rawtext.Length);
                _file.Flush();
            });

        /// <summary>
        /// Elapsed time counts from the last Open or rollover, not from midnight. A log opened at
        /// 10:00 rolls over on the first write at or after 10:00 the next day.
        /// </summary>
        protected virtual void BeforeWriteText()
        {
            if (this.ClearLogEvent == ClearLogfileEvent.Everyday)
            {
                if ((DateTime.Now - this.startTime).TotalSeconds >= SecondsPerDay)
                {
                    this.startTime = DateTime.Now;
                    this.CreateNextLog("Logfile has been closed at 23:59:59. Please find new \"everyday\" log in the same folder.");
                }
            }
        }

        /// <summary>
        /// Example: with the default limit, a write that leaves the file at 16,777,300 bytes
        /// triggers rollover; that write stays in the old file.
        /// </summary>
        protected virtual void AfterWriteText()
        {
            if (this.ClearLogEvent == ClearLogfileEvent.FileSizeLimitExceed
                && _file!.Length >= this.SizeLimit)
            {
                string msg = $"Logfile size limit was exceeded! ({_file.Length} > {this.SizeLimit}). Please find new log in the same folder.";
                this.CreateNextLog(msg);
            }
        }

        /// <summary>
        /// Switching ClearLogEvent to None keeps the Warning, footer and header writes from
        /// starting another rollover, and finally restores it. With RemoveAtExit the log is only
        /// closed, which deletes it, and no new file is opened. Otherwise Filename is cleared so
        /// Open generates a fresh timestamped name, and any error from Open is discarded.
        /// </summary>
        private void CreateNextLog(string reason)
        {
            var bck = ClearLogEvent;
            ClearLogEvent = ClearLogfileEvent.None;

            try
            {
                if (RemoveAtExit)
                {
                    Close();
                }
                else
                {
                    Warning(reason);
                    PrintFooter();
                    Close();
                    Filename = "";
                    Open(_path_param!, out _);
                    PrintHeader();
                }
            }
            finally
            {
                ClearLogEvent = bck;
            }
        }

        /// <summary>
        /// Runs under the write lock, so no write interleaves with the copy. It returns false when
        /// the logger is closed or the copy throws.
        /// </summary>
        public bool CopyTo(string filepath)
        {
            bool res = false;

            this.ThreadSafeFileIOAction(() =>
            {
                res = CopyLogFile(filepath);
            });

            return res;

            bool CopyLogFile(string filepath)
            {
                long savedPos = -1;

                try
                {
                    savedPos = _file!.Position;

                    // CreateNew makes the copy fail, and return false, when the target file
                    // already exists.
                    using (FileStream fstream = new(filepath, FileMode.CreateNew, FileAccess.Write))
                    {
                        _file.Position = 0;
                        _file.CopyTo(fstream);
                    }

                    return true;
                }
                catch { }
                finally
                {
                    // The position is restored only if it was read, so later writes continue where
                    // they stopped instead of at the end of the copy.
                    if (savedPos != -1)
                        _file!.Position = savedPos;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the whole source file into memory and writes it through RawPrint, so rollover
        /// checks apply. True means the read succeeded, since RawPrint swallows its own write
        /// errors.
        /// </summary>
        public override bool AppendFrom(string filepath)
        {
            if (IsOpened)
                try
                {
                    var s = LongFile.ReadAllBytes(filepath);

                    RawPrint(s);

                    return true;
                }
                catch
                { }

            return false;
        }

        /// <summary>
        /// Returns pos = position in logfile, and ftime = logfile's creation date/time.
        /// </summary>
        public override bool GetPos(ref long pos, ref long logfile_ftime)
        {
            // Not taken under the write lock. If the creation time cannot be read, logfile_ftime
            // keeps its incoming value and the result is still true.
            if (IsOpened)
                try
                {
                    pos = _file!.Position;

                    if (LongFile.TryGetCreationTime(Path, out var time))
                        logfile_ftime = time.ToFileTime();

                    return true;
                }
                catch { }

            return false;
        }
    }
}
