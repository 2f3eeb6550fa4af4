/*
 * Runs a helper executable as a separate process and exchanges text with it through window
 * messages. Set creates a hidden message window whose handle is passed to the worker on its
 * command line. AttachProcess starts the worker and waits for its MSG_I_AM_HERE handshake, which
 * WndProc records as executorHWND. Execute pings the worker, sends the query as WM_COPYDATA, and
 * polls volatile flags that WndProc and the thread-pool exit callback set, until a final reply, a
 * timeout or a cancel. WaitProcessClosing asks the worker to quit and ForceCloseProcess kills it;
 * the next Execute then starts a new worker.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Utils;

namespace TaskProcessor.Communicator
{
    /// <summary>
    /// Holds at most one worker process at a time; Set must be called before Execute so that
    /// masterHWND and exeFile are known.
    /// </summary>
    public class DataTransfer : IDisposable
    {
        // Receive backdata via message, not dataUtils

        private const int QUANTUM = 10;

        // Answer of the executor to "Are U There"
        private const int ARE_U_THERE_ANSWER = 2018;

        // Settings from data
        private string exeFile;

        // Settings from this lib
        private FakeWindow msgQueueWindow;

        #region l'Work variables
        /// <summary>
        /// Handle of our message window. It is passed to the worker as the first command-line
        /// argument and sent as wParam of every message, so the worker knows the sender.
        /// </summary>
        protected volatile IntPtr masterHWND = IntPtr.Zero;
        /// <summary>
        /// Worker window handle, set only by the MSG_I_AM_HERE handshake in WndProc and cleared by
        /// ForceCloseProcess; WndProc ignores later messages whose wParam differs from it.
        /// </summary>
        private volatile IntPtr executorHWND = IntPtr.Zero;
        /// <summary>
        /// Set false by Execute before sending. It is set true by WndProc on a final reply, or by
        /// ForceCloseProcess, and either one ends Execute's wait loop.
        /// </summary>
        private volatile bool jobEnded = true;
        /// <summary>
        /// Shared by interim and final replies: each WM_COPYDATA overwrites it, so OnCallback sees
        /// the latest callback text.
        /// </summary>
        private string jobResult;

        /// <summary>
        /// Number of queries since the worker was last closed; WaitCallback reports an unexpected
        /// end only when it is above zero.
        /// </summary>
        private volatile int queryCount;
        private volatile bool attached;
        /// <summary>
        /// False only while WaitProcessClosing asks the worker to quit, so that this exit is not
        /// treated as a crash.
        /// </summary>
        private volatile bool unexpectedEnd = true;
        private volatile bool callbackDataRecieved;
        #endregion

        // worker's settings
        private long timeout_msec;
        private bool tlVisible;

        #region OUT Work variables
        /// <summary>
        /// Execute presets it to rc_PluginTerminatedUnexpectedly; it keeps that value if the worker
        /// dies before sending a final reply.
        /// </summary>
        private volatile ERetcode jobResultRc;
        #endregion

        #region OUT Links to own variables
        public bool ReadyForWork => attached && executorHWND != IntPtr.Zero;
        #endregion OUT Work variables

        #region worker handle
        private Process process;
        private RegisteredWaitHandle hWaitHandle;
        private ManualResetEvent waitObject;
        protected XmlLogger log;
        #endregion

        public string ErrorDetails { get; set; } = "";

        public DataTransfer() { }

        /// <summary>
        /// The finalizer only closes the worker; Dispose also releases the process object and the
        /// window.
        /// </summary>
        ~DataTransfer()
        {
            Clear();
        }

        public void Dispose()
        {
            Clear();
            process?.Dispose();
            msgQueueWindow?.Dispose();
        }

        /// <summary>
        /// Set initial data for com.
        /// </summary>
        /// <param name="exeFile"> Local dlls folder and name of app executor - required</param>
        /// <param name="pathIsAbsolute"> exe path got as absolute or as relative to our library
        /// (Data.ssettings.localDllsPath) </param>
        /// <param name="timeout_msec"> Total worker timeout. </param>
        /// <returns> If master window was created - then true is returned. </returns>
        public bool Set(XmlLogger log, string exeFile, bool pathIsAbsolute, long timeout_msec, bool tlVisible)
        {
            // The window object is created once and reused. Clear runs before a new handle is
            // taken, so a worker started with the previous handle is closed first.
            if (msgQueueWindow == null)
                msgQueueWindow = new FakeWindow();
            Clear();
            masterHWND = msgQueueWindow.Create();
            msgQueueWindow.Hook = WndProc;
            this.log = log;
            // A relative exe path is resolved against the folder of the executing assembly.
            this.exeFile = pathIsAbsolute ? exeFile : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + exeFile;
            this.timeout_msec = timeout_msec;
            this.tlVisible = tlVisible;
            return masterHWND != IntPtr.Zero;
        }

        public void Clear()
        {
            WaitProcessClosing();
            if (masterHWND != IntPtr.Zero)
            {
                masterHWND = IntPtr.Zero;
                msgQueueWindow?.Clear();
            }
        }

        // for restore process after being canceled
        public ERetcode Execute(string queryData, out string result)
        {
            // Attaches on demand, so the first call, or the first after the worker was closed or
            // killed, starts a new worker process.
            result = "";
            if (!attached)
            {
                ERetcode rc = AttachProcess();
                if (rc != ERetcode.rc_Ok)
                {
                    log?.Error("TLC.Loading err: \"" + Func.GetErrorCodeString(rc) + "\"");
                    return rc;
                }
                if (!attached)
                {
                    log?.Error("TLC.Loading fail");
                    return ERetcode.rc_ConnectFailed;
                }
            }
            if (!ReadyForWork)
            {
                log?.Error("TLC.No connection!");
                return ERetcode.rc_ConnectFailed;
            }
            int waitMs = 0;

            // send "Are U There" to executor
            var retIn = NativeMethods.SendMessage(executorHWND, NativeMethods.WorkerMsg.MSG_ARE_U_THERE, masterHWND, IntPtr.Zero);
            // The ping must return 2018. Anything else starts a retry loop that re-sends the ping
            // every 10 ms and gives up after just over 2000 ms, killing the worker so the next
            // call restarts it.
            if ((int)retIn != ARE_U_THERE_ANSWER)
            {
                log?.Warning("TLC.Plugin not responding");
                waitMs = 0;
                do
                {
                    Thread.Sleep(QUANTUM);
                    OnWaitForTL();
                    waitMs += QUANTUM;
                    if (waitMs > 2000)
                    {
                        log?.Warning("TLC.-> force to reload!");
                        ForceCloseProcess();
                        return ERetcode.rc_ConnectFailed;
                    }
                }
                // asks again until the worker answers
                while (!ReadyForWork || (int)NativeMethods.SendMessage(executorHWND, NativeMethods.WorkerMsg.MSG_ARE_U_THERE, masterHWND, IntPtr.Zero) != ARE_U_THERE_ANSWER);
                log?.Ok("TLC.Reload");
            }

            // prepare to new worker start
            ++queryCount;
            jobEnded = false;
            // Preset so that a worker which exits without replying yields
            // rc_PluginTerminatedUnexpectedly; in that case ForceCloseProcess ends the wait by
            // setting jobEnded.
            jobResultRc = ERetcode.rc_PluginTerminatedUnexpectedly;
            jobResult = null;
            callbackDataRecieved = false;
            ErrorDetails = "";

            // send data to executor
            var ptrBlob = IntPtr.Zero;
            try
            {
                // The query is sent as UTF-16 bytes without a terminator; the receiver takes its
                // length from cbData.
                byte[] jb = Encoding.Unicode.GetBytes(queryData);
                ptrBlob = Marshal.AllocHGlobal(jb.Length);
                Marshal.Copy(jb, 0, ptrBlob, jb.Length);
                var cds = new NativeMethods.COPYDATASTRUCT()
                {
                    dwData = IntPtr.Zero,
                    cbData = jb.Length,
                    lpData = ptrBlob
                };
                // SendMessage returns after the worker has handled the message, so the buffer can
                // be freed in the finally block. Send failures are only logged, and the wait below
                // still runs until a reply, a timeout or a cancel.
                var retCD = NativeMethods.SendMessage(executorHWND, NativeMethods.WorkerMsg.WM_COPYDATA, masterHWND, ref cds);
                int err = Marshal.GetLastWin32Error();
                if (retCD == IntPtr.Zero)
                {
                    log?.Warning("TLC.send data failed");
                }
                if (err != 0)
                {
                    log?.Error($"TLC.WM_COPYDATA send failed w/err 0x{err:X8}; bufsize={jb.Length}");
                }

            } catch (Exception e) {
                log?.Error($"TLC.send data failed w/err {e}");
            }
            finally
            {
                if (ptrBlob != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrBlob);
            }

            // wait result
            var timeStart = DateTime.Now.Ticks;
            // Polls every 10 ms. Each tick calls OnWaitForTL, then checks the timeout, the cancel
            // state and new callback data, in that order.
            while (!jobEnded)
            {
                Thread.Sleep(QUANTUM);
                OnWaitForTL();

                // check timeout
                if (TimeSpan.FromTicks(DateTime.Now.Ticks - timeStart).TotalMilliseconds > timeout_msec)
                {
                    ForceCloseProcess();
                    log?.Warning("TLC.Plugin timed out after " + TimeSpan.FromMilliseconds(timeout_msec));
                    return ERetcode.rc_PluginTimeout;
                }
                if (IsCancelling())
                {
                    ForceCloseProcess();
                    log?.Warning("TLC.Plugin canceled");
                    return ERetcode.rc_Cancel;
                }
                // Each callback restarts the timer, so timeout_msec limits the gap between
                // messages rather than the whole job. Example: with 30000 ms and a callback every
                // 20 s, the job never times out.
                if (callbackDataRecieved)
                {
                    callbackDataRecieved = false;
                    // reset timeout for each callback
                    timeStart = DateTime.Now.Ticks;
                    // send callback
                    OnCallback(jobResult);
                }
            }
            // get result
            var errorDetails = ERetcode.rc_UndefinedError;
            // The reply text is parsed as ini. Result/Retcode is kept for the restart case, and
            // the DebugMsg and ErrorDetails blobs are logged; ErrorDetails is also exposed through
            // the property.
            if (!jobResult.IsNullOrEmpty())
            {
                IniFile ini = new IniFile();
                if (ini.LoadFromString(jobResult))
                {
                    errorDetails = (ERetcode)ini.GetInt("Result", "Retcode", (int)ERetcode.rc_UndefinedError);
                    string debugMsg = ini.GetBlob("Result", "DebugMsg")?.ToUnicodeString("");
                    if (debugMsg == null)
                        debugMsg = "";
                    if (!debugMsg.IsNullOrEmpty())
                    {
                        log?.Error("TLC.Debug message: " + debugMsg);
                    }
                    string details = ini.GetBlob("Result", "ErrorDetails")?.ToUnicodeString("");
                    if (details == null)
                        details = "";
                    if (!details.IsNullOrEmpty())
                    {
                        ErrorDetails = details;
                        log?.Error("TLC.Error details: " + details);
                    }
                }
            }
            // priority to result rc
            result = jobResult;
            // The code from the message header takes priority over Retcode in the text. A dead or
            // damaged worker is closed, so the next Execute starts a fresh one.
            if (jobResultRc == ERetcode.rc_PluginTerminatedUnexpectedly || jobResultRc == ERetcode.rc_PluginMayBeDamaged)
            {
                log?.Error("TLC.Failed: " + Func.GetErrorCodeString(jobResultRc));
                WaitProcessClosing();
            }
            else if (jobResultRc == ERetcode.rc_PluginRestartRequest)
            {
                log?.Warning("TLC.Plugin restart request");
                // On a restart request, the text's Retcode replaces the header code when present;
                // for example, a Retcode of rc_Cancel makes Execute return rc_Cancel, and the
                // worker is closed either way.
                if(errorDetails != ERetcode.rc_UndefinedError)
                {
                    jobResultRc = errorDetails;
                }
                WaitProcessClosing();
            }
            else if (jobResultRc == ERetcode.rc_Ok && result.IsNullOrEmpty())
            {
                // An Ok reply that carries no text is turned into rc_InternalError.
                log?.Warning("TLC.Result is empty");
                jobResultRc = ERetcode.rc_InternalError;
            }
            return jobResultRc;
        }

        /// <summary>
        /// Asks the worker to quit and waits about 1 s for attached to drop. That happens only
        /// through ForceCloseProcess, for example when the worker sends MSG_CLOSE_ME. The process
        /// is then killed regardless, and the query count is reset.
        /// </summary>
        private void WaitProcessClosing()
        {
            if (!attached)
                return;
            log?.Warning("TLC.Wait closing");
            // "Close Yourself"
            unexpectedEnd = false;
            NativeMethods.SendMessage(executorHWND, NativeMethods.WorkerMsg.MSG_CLOSE_YOUR_SELF, masterHWND, IntPtr.Zero);
            int waitTime = 0;
            while (attached)
            {
                Thread.Sleep(QUANTUM);
                OnWaitForTL();
                waitTime += QUANTUM;
                if (waitTime > 1000)
                {
                    break;
                }
            }
            ForceCloseProcess();
            unexpectedEnd = true;
            queryCount = 0;
        }

        /// <summary>
        /// The exit wait is unregistered before the kill. jobEnded is set so that any waiting
        /// Execute loop stops.
        /// </summary>
        public void ForceCloseProcess()
        {
            if (attached || process != null)
            {
                log?.Warning("TLC.Force close");
                if (hWaitHandle != null)
                {
                    hWaitHandle.Unregister(waitObject);
                    hWaitHandle = null;
                    waitObject = null;
                }
                Win32.KillProcess(process, false);
                process = null;
                executorHWND = IntPtr.Zero;
                attached = false;
                jobEnded = true;
            }
        }

        /// <summary>
        /// NOTE: We have to attach to the plugin when we discover that it terminated unexpectedly because (at least)
        /// the timeout parameter might have changed and also (because we could have just been canceled) we need a new
        /// plugin instance.
        /// </summary>
        private ERetcode AttachProcess()
        {
            // Returns Ok at once if already attached. Log output during the attach is redirected
            // into one error record, whose result is set to the final rc in the finally block.
            if (attached)
                return ERetcode.rc_Ok;

            // To reduce output
            var wrec = log?.RedirectOutputTo(log?.NewRec_Error($"TLC.Load TaskProc \"{exeFile}\""));
            var rc = ERetcode.rc_UndefinedError;
            try
            {
                // Start worker process
                process = null;
                try
                {
                    // The arguments are the master window handle and 1 or 0 for visibility; a
                    // start failure returns rc_PluginNotFound.
                    process = Process.Start(exeFile, $"{ masterHWND } { (tlVisible ? 1 : 0) }");
                }
                catch (Exception e)
                {
                    log?.Error($"TLC.\"{exeFile}\" can't create process");
                    log?.Error(e.Message.ToString());
                    return rc = ERetcode.rc_PluginNotFound;
                }
                log?.Info("TLC.TL Started");

                // handle its lifetime
                waitObject = new ManualResetEvent(true);
                // The event's handle is replaced by the process handle, which it does not own, so
                // the registered wait fires WaitCallback once when the process exits.
                waitObject.SafeWaitHandle = new SafeWaitHandle(process.Handle, false);
                hWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                    waitObject,   // The object from which returns qwaiting complete.
                    WaitCallback, // The callback method to execute
                    this,         // called object
                    -1,           // The time-out interval in milliseconds. If 0 method times out immediately
                    true          // The Worker thread need callback only if timeout once. 
                );

                log?.Info("TLC.TL Wait connection");
                var timeStart = DateTime.Now;

                // wait start worker
                int waitTime = 0;
                // Waits in 4 ms steps for the handshake. If the worker exits first, WaitCallback's
                // ForceCloseProcess nulls process and rc_PluginNotFound is returned. After 40000
                // ms (10000 steps), the worker is killed and rc_PluginNotResponding is returned.
                while (executorHWND == IntPtr.Zero)
                {
                    Thread.Sleep(4);
                    OnWaitForTL();
                    if (process == null)
                    {
                        log?.Error($"TLC.Severe error loading \"{exeFile}\"");
                        return rc = ERetcode.rc_PluginNotFound;
                    }
                    if ((waitTime += 4) > 40000)
                    {
                        log?.Error($"TLC. <-> TL 1-st connection timeout: {40000 /* total waitConnectionTimeout */} msec");
                        ForceCloseProcess();
                        return rc = ERetcode.rc_PluginNotResponding;
                    }
                }
                attached = true;
                var eta = DateTime.Now - timeStart;

                log?.Ok($"TLC.Attached. Connection: {eta.TotalSeconds} sec");
                // OnLoad's result becomes the attach result; an exception anywhere after the start
                // leaves rc_UndefinedError.
                rc = OnLoad();
            }
            catch (Exception e)
            {
                log?.Error(e.ToString());
            }
            finally
            {
                log?.TryRestoreOutput(wrec?.Set(rc));
            }
            return rc;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the worker exits. An exit during WaitProcessClosing is
        /// expected and only logged. Any other exit kills what is left and, if a query was sent,
        /// calls OnExecutorUnexpectedEnd and resets the count.
        /// </summary>
        private void WaitCallback(object state, bool timedOut)
        {
            log?.Warning("TLC.Process ended");
            if (unexpectedEnd)
            {
                ForceCloseProcess();
                if (queryCount > 0)
                {
                    OnExecutorUnexpectedEnd();
                    queryCount = 0;
                }
            }
        }

        /// <summary>
        /// Called from the thread-pool exit callback, not from Execute's thread.
        /// </summary>
        protected virtual void OnExecutorUnexpectedEnd()
        { }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Handshake: accepted only when lParam is our own window handle; wParam carries the
            // worker's window.
            if (msg == (int)NativeMethods.WorkerMsg.MSG_I_AM_HERE && lParam == masterHWND)
            {
                handled = true;
                executorHWND = wParam;
                return IntPtr.Zero;
            }
            // Messages whose wParam is not the known worker window are left unhandled.
            if (wParam != executorHWND)
                return IntPtr.Zero;

            handled = true;

            switch ((NativeMethods.WorkerMsg)msg)
            {
                case NativeMethods.WorkerMsg.MSG_DRAG_URLS:
                    break;

                case NativeMethods.WorkerMsg.WM_COPYDATA:
                    try
                    {
                        var rStruct = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.COPYDATASTRUCT));
                        // dwData carries the return code. rc_NoErr_CallbackData marks interim data
                        // and keeps the job running; any other value ends the job with that code.
                        var rc = (ERetcode)(int)rStruct.dwData;
                        if (rc == ERetcode.rc_NoErr_CallbackData)
                        {
                            callbackDataRecieved = true;
                        }
                        else
                        {
                            jobEnded = true;
                            jobResultRc = rc;
                        }
                        // cbData is in bytes, so halving it gives the UTF-16 character count.
                        jobResult = Marshal.PtrToStringUni(rStruct.lpData, rStruct.cbData / 2);
                    }
                    catch (Exception e)
                    {
                        log?.Error($"TLC.WM_COPYDATA recieve failed w/err {e}");
                    }
                    // A nonzero return acknowledges the data to the sender.
                    return (IntPtr)1;

                // The worker asks to be closed; this is also what lets WaitProcessClosing see
                // attached turn false.
                case NativeMethods.WorkerMsg.MSG_CLOSE_ME:
                    ForceCloseProcess();
                    break;

                case NativeMethods.WorkerMsg.MSG_ARE_U_THERE:
                    break;
            }
            return IntPtr.Zero;
        }

        // redefined (may be)
        protected virtual bool IsCancelling()
        {
            // Polled every 10 ms by Execute's wait loop; returning true kills the worker and makes
            // Execute return rc_Cancel.
            return false;
        }

        /// <summary>
        /// Called once per attach, after the handshake; a non-Ok result is returned by
        /// AttachProcess and passed on by Execute.
        /// </summary>
        protected virtual ERetcode OnLoad()
        {
            return ERetcode.rc_Ok;
        }

        /// <summary>
        /// Receives the latest callback text on Execute's thread, after the timeout has been reset.
        /// </summary>
        protected virtual void OnCallback(string clbData)
        {
        }

        /// <summary>
        /// Called on every wait tick in AttachProcess, Execute and WaitProcessClosing.
        /// </summary>
        protected virtual void OnWaitForTL()
        {
        }
    }
}
