/*
 * Controls Windows services and prepares the machine for running one. Start, stop and restart go
 * through ServiceController and block until the wanted status or the timeout; exceptions reach the
 * caller. Install, uninstall, start-mode changes and configuration queries call the service
 * control manager API directly: _Open gets a manager handle and a service handle, the operation
 * runs, and a finally block hands both to _Close, with failures reported as false plus a system
 * error text. SetServiceInitials recreates missing profile folders and repairs TEMP and TMP in the
 * machine and user environment keys, then sets the Office DCOM RunAs value and a default printer
 * if none is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Utils
{
    using System.ServiceProcess;
    #region Service State

    public static partial class ServiceHelper
    {
        /// <summary>
        /// Starts the named service and blocks until it reports Running. The using declaration
        /// disposes the controller on every exit. Exceptions from Start or WaitForStatus propagate
        /// to the caller.
        /// </summary>
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
            using ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                // WaitForStatus throws System.ServiceProcess.TimeoutException if Running is not
                // reached within the timeout.
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Stops the service and waits for Stopped, with the same steps and exception behaviour as
        /// StopService.
        /// </summary>
        public static void ShutdownService(string serviceName, int timeoutMilliseconds)
        {
            using ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);


                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Stops the service and waits up to the timeout for Stopped; a timeout or a refused stop
        /// surfaces as an exception to the caller.
        /// </summary>
        public static void StopService(string serviceName, int timeoutMilliseconds)
        {
            using ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Stops and then starts the service within one shared time budget, so the whole restart
        /// takes at most about timeoutMilliseconds of waiting.
        /// </summary>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        {
            using ServiceController service = new ServiceController(serviceName);
            try
            {
                // Environment.TickCount is in milliseconds, so the difference taken after the stop
                // is the time spent stopping.
                int millisec1 = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                // count the rest of the timeout
                int millisec2 = Environment.TickCount;
                // Example: with a budget of 10000 ms and a stop that took 3000 ticks, the start
                // phase may wait 7000 ms.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Names are compared ignoring case, as the service control manager does.
        /// </summary>
        public static bool IsServiceInstalled(string serviceName)
        {
            // get list of Windows services
            ServiceController[] services = ServiceController.GetServices();

            // try to find service name
            foreach (ServiceController service in services)
                if (string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                    return true;

            // Reached when no installed service matched; a null serviceName also ends here, since
            // string.Equals with a null and a non-null string is false.
            return false;
        }

    }

    #endregion

    #region Install / Uninstall

    public static partial class ServiceHelper
    {
        /// <summary>
        /// Registers a new service that runs in its own process and starts on demand. Returns true
        /// only when CreateService returned a handle. An exception is swallowed and yields false,
        /// possibly with errorDetails still null.
        /// </summary>
        public static bool Install(string name, string displayName, string path, out string errorDetails)
        {
            const uint SERVICE_DEMAND_START = 0x00000003;

            errorDetails = null;
            IntPtr sc_handle = IntPtr.Zero;
            IntPtr sv_handle = IntPtr.Zero;
            bool bOk = false;

            try
            {
                sc_handle = NativeMethods.OpenSCManager(null, null, NativeMethods.SC_MANAGER_ALL_ACCESS);
                if (sc_handle == IntPtr.Zero)
                {
                    // Win32.SysErrorMessage is called before anything else so the last Win32 error
                    // still belongs to OpenSCManager.
                    errorDetails = Win32.SysErrorMessage();
                    return false;
                }

                // A path containing spaces is wrapped in quotes, so the service control manager
                // reads it as one image path; a path that is already quoted is left as is.
                // Example: C:\Program Files\App\svc.exe becomes "C:\Program Files\App\svc.exe".
                if (path.Contains(" "))
                {
                    if (!path.StartsWith("\"") || !path.EndsWith("\""))
                    {
                        path = "\"" + path + "\"";
                    }
                }
                // The five trailing nulls leave load order group, tag, dependencies, account and
                // password unset; with no account the service control manager runs the service as
                // LocalSystem.
                sv_handle = NativeMethods.CreateService(
                    sc_handle,
                    name,
                    displayName,
                    NativeMethods.SERVICE_ALL_ACCESS,
                    NativeMethods.SERVICE_WIN32_OWN_PROCESS,
                    SERVICE_DEMAND_START,
                    NativeMethods.SERVICE_ERROR_NORMAL,
                    path, null, null, null, null, null);

                if (sv_handle == IntPtr.Zero)
                    errorDetails = Win32.SysErrorMessage();
                else
                    bOk = true;
            }
            catch
            {
            }
            finally
            {
                // _Close skips zero handles, so it works whichever step failed, including when
                // OpenSCManager itself failed.
                _Close(sc_handle, sv_handle);
            }

            return bOk;
        }
        /// <summary>
        /// Deletes the named service's registration. DeleteService marks the service for deletion;
        /// the control manager removes it once it is stopped and all handles to it are closed.
        /// Returns false with errorDetails when opening or deleting fails.
        /// </summary>
        public static bool Uninstall(string name, out string errorDetails)
        {
            errorDetails = null;
            IntPtr sc_handle = IntPtr.Zero;
            IntPtr sv_handle = IntPtr.Zero;
            bool bOk = false;
            try
            {
                // On failure _Open may already have opened the manager handle; it stays in
                // sc_handle so the finally block closes it.
                if (!_Open(name, NativeMethods.SC_MANAGER_ALL_ACCESS, NativeMethods.SERVICE_ALL_ACCESS, out sc_handle, out sv_handle, out errorDetails))
                {
                    return false;
                }
                bOk = NativeMethods.DeleteService(sv_handle);
                if (!bOk)
                {
                    errorDetails = Win32.SysErrorMessage();
                }
            }
            catch
            {
            }
            finally
            {
                _Close(sc_handle, sv_handle);
            }

            return bOk;
        }

        /// <summary>
        /// Sets only the start type of an existing service. The ServiceStartMode values match the
        /// control manager's start-type codes (Automatic 2, Manual 3, Disabled 4), so the cast
        /// passes them through unchanged.
        /// </summary>
        public static bool ChangeStartMode(string name, ServiceStartMode mode, out string errorDetails)
        {
            errorDetails = null;
            IntPtr sc_handle = IntPtr.Zero;
            IntPtr sv_handle = IntPtr.Zero;
            bool bOk = false;
            try
            {
                if (!_Open(name, NativeMethods.SC_MANAGER_ALL_ACCESS, NativeMethods.SERVICE_QUERY_CONFIG | NativeMethods.SERVICE_CHANGE_CONFIG, out sc_handle, out sv_handle, out errorDetails))
                {
                    return false;
                }
                // SERVICE_NO_CHANGE for service type and error control, and nulls for every path,
                // group, dependency, account and name, keep those settings as they are.
                bOk = NativeMethods.ChangeServiceConfig(
                    sv_handle,
                    NativeMethods.SERVICE_NO_CHANGE,
                    (uint)mode,
                    NativeMethods.SERVICE_NO_CHANGE,
                    null, null, IntPtr.Zero, null, null, null, null);
                if (!bOk)
                {
                    errorDetails = Win32.SysErrorMessage();
                }
            }
            catch
            {
            }
            finally
            {
                _Close(sc_handle, sv_handle);
            }

            return bOk;
        }
        /// <summary>
        /// Makes the service start automatically at system start.
        /// </summary>
        public static bool SetStartOnWindows(string name, out string errorDetails)
        {
            return ChangeStartMode(name, ServiceStartMode.Automatic, out errorDetails);
        }
        /// <summary>
        /// Makes the service start only when requested.
        /// </summary>
        public static bool SetStartOnDemand(string name, out string errorDetails)
        {
            return ChangeStartMode(name, ServiceStartMode.Manual, out errorDetails);
        }

        /// <summary>
        /// Reads the service's main configuration and its description text. Each value is fetched
        /// with the two-call pattern: a first call with no buffer only reports the size needed,
        /// then a buffer of that size is allocated and the call is repeated. Any failure returns
        /// false and errorDetails holds the system message.
        /// </summary>
        public static bool GetServiceInfo(string name, out string errorDetails, out NativeMethods.QUERY_SERVICE_CONFIG queryServiceConfig, out string serviceDescription)
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms685992(v=vs.85).aspx

            errorDetails = null;
            queryServiceConfig = null;
            serviceDescription = null;

            IntPtr sc_handle = IntPtr.Zero;
            IntPtr sv_handle = IntPtr.Zero;
            IntPtr buffer1 = IntPtr.Zero;
            IntPtr buffer2 = IntPtr.Zero;
            bool bOk = false;
            try
            {
                if (!_Open(name, NativeMethods.SC_MANAGER_ALL_ACCESS, NativeMethods.SERVICE_QUERY_CONFIG, out sc_handle, out sv_handle, out errorDetails))
                {
                    return false;
                }

                uint dwBytesNeeded;
                Int32 errCode;

                // 1. get dwBytesNeeded

                if (!NativeMethods.QueryServiceConfig(sv_handle, IntPtr.Zero, 0, out dwBytesNeeded))
                {
                    // The error is read right after the failing call, before any other API call
                    // can overwrite it.
                    errCode = Marshal.GetLastWin32Error();
                    if (errCode == NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    {
                        // ERROR_INSUFFICIENT_BUFFER is the expected answer to the size query;
                        // dwBytesNeeded then holds the full size, including the strings stored
                        // after the fixed structure.
                        buffer1 = NativeMethods.LocalAlloc(0, (IntPtr)(uint)dwBytesNeeded);
                    }
                    else
                    {
                        // Any other error means the service cannot be queried, so the method stops
                        // here; the finally block still releases handles.
                        errorDetails = Win32.SysErrorMessage(errCode);
                        return false;
                    }
                }

                // 2. we already have dwBytesNeeded

                if (!NativeMethods.QueryServiceConfig(sv_handle, buffer1, dwBytesNeeded, out dwBytesNeeded))
                {
                    errorDetails = Win32.SysErrorMessage();
                    return false;
                }
                queryServiceConfig = (NativeMethods.QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(buffer1, typeof(NativeMethods.QUERY_SERVICE_CONFIG));

                // 1. get dwBytesNeeded

                if (!NativeMethods.QueryServiceConfig2(sv_handle, (uint)NativeMethods.SERVICE_INFO_TYPES.SERVICE_CONFIG_DESCRIPTION, IntPtr.Zero, 0, out dwBytesNeeded))
                {
                    errCode = Marshal.GetLastWin32Error();
                    if (errCode == NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    {
                        buffer2 = NativeMethods.LocalAlloc(0, (IntPtr)(uint)dwBytesNeeded);
                    }
                    else
                    {
                        errorDetails = Win32.SysErrorMessage(errCode);
                        return false;
                    }
                }

                // 2. we already have dwBytesNeeded

                if (!NativeMethods.QueryServiceConfig2(sv_handle, (uint)NativeMethods.SERVICE_INFO_TYPES.SERVICE_CONFIG_DESCRIPTION, buffer2, dwBytesNeeded, out dwBytesNeeded))
                {
                    errorDetails = Win32.SysErrorMessage();
                    return false;
                }
                NativeMethods.SERVICE_DESCRIPTION sdescription = (NativeMethods.SERVICE_DESCRIPTION)Marshal.PtrToStructure(buffer2, typeof(NativeMethods.SERVICE_DESCRIPTION));
                serviceDescription = sdescription.lpDescription;

                bOk = true;
            }
            catch
            {
            }
            finally
            {
                // Both LocalAlloc buffers are freed on every path, including the early returns
                // inside the try block.
                if (buffer1 != IntPtr.Zero)
                    NativeMethods.LocalFree(buffer1);

                if (buffer2 != IntPtr.Zero)
                    NativeMethods.LocalFree(buffer2);

                _Close(sc_handle, sv_handle);
            }
            return bOk;
        }

        /// <summary>
        /// Returns the service's start type as the integer code from QUERY_SERVICE_CONFIG, or -1
        /// when the service cannot be opened or queried or an exception occurs.
        /// </summary>
        public static int GetStartType(string name)
        {
            IntPtr sc_handle = IntPtr.Zero;
            IntPtr sv_handle = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            int result = -1;

            try
            {
                string errorDetails;

                if (!_Open(name, NativeMethods.GENERIC_READ, NativeMethods.SERVICE_QUERY_CONFIG, out sc_handle, out sv_handle, out errorDetails))
                {
                    return -1;
                }

                int size = Marshal.SizeOf(typeof(NativeMethods.QUERY_SERVICE_CONFIG));
                // The first attempt uses a buffer the size of the fixed structure only; the
                // strings in the configuration usually need more, which triggers the retry below.
                buffer = NativeMethods.LocalAlloc(0, (IntPtr)size);

                uint dwBytesNeeded;
                if (!NativeMethods.QueryServiceConfig(sv_handle, buffer, (uint)size, out dwBytesNeeded))
                {
                    // That failure asks again with a buffer of the size the call reported.
                    if (Marshal.GetLastWin32Error() != NativeMethods.ERROR_INSUFFICIENT_BUFFER || dwBytesNeeded == 0)
                    {
                        errorDetails = Win32.SysErrorMessage(Marshal.GetLastWin32Error());
                        return -1;
                    }
                    // The first buffer is freed before replacing it, and buffer then holds the new
                    // block so the finally block frees that one.
                    NativeMethods.LocalFree(buffer);
                    buffer = NativeMethods.LocalAlloc(0, (IntPtr)dwBytesNeeded);
                    if (!NativeMethods.QueryServiceConfig(sv_handle, buffer, dwBytesNeeded, out dwBytesNeeded))
                        return -1;
                }
                var serviceConfig = Marshal.PtrToStructure(buffer, typeof(NativeMethods.QUERY_SERVICE_CONFIG));
                NativeMethods.QUERY_SERVICE_CONFIG c = (NativeMethods.QUERY_SERVICE_CONFIG)serviceConfig;
                // Returning from inside try still runs the finally block, which frees the buffer
                // and closes both handles.
                return (int)c.dwStartType;
            }
            catch
            {
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    NativeMethods.LocalFree(buffer);

                _Close(sc_handle, sv_handle);
            }
            return result;
        }

        /// <summary>
        /// Reports whether an automatic-start service is set to a delayed start. False is returned
        /// both for "not delayed" and for every failure, so callers cannot tell the two apart.
        /// </summary>
        public static bool IsDelayedAutoStart(string name)
        {
            IntPtr sc_handle = IntPtr.Zero;
            IntPtr sv_handle = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                string errorDetails;

                if (!_Open(name, NativeMethods.GENERIC_READ, NativeMethods.SERVICE_QUERY_CONFIG, out sc_handle, out sv_handle, out errorDetails))
                {
                    return false;
                }

                // The delayed-start information holds a single flag, so a buffer the size of the
                // structure is the whole answer.
                int size = Marshal.SizeOf(typeof(NativeMethods.SERVICE_DELAYED_AUTO_START_INFO));
                buffer = NativeMethods.LocalAlloc(0, (IntPtr)size);

                uint dwBytesNeeded;
                if (!NativeMethods.QueryServiceConfig2(sv_handle, NativeMethods.SERVICE_CONFIG_DELAYED_AUTO_START_INFO, buffer, (uint)size, out dwBytesNeeded))
                {
                    if (Marshal.GetLastWin32Error() != NativeMethods.ERROR_INSUFFICIENT_BUFFER || dwBytesNeeded == 0)
                    {
                        errorDetails = Win32.SysErrorMessage(Marshal.GetLastWin32Error());
                        return false;
                    }
                }
                var serviceConfig = Marshal.PtrToStructure(buffer, typeof(NativeMethods.SERVICE_DELAYED_AUTO_START_INFO));
                NativeMethods.SERVICE_DELAYED_AUTO_START_INFO c = (NativeMethods.SERVICE_DELAYED_AUTO_START_INFO)serviceConfig;
                return c.fDelayedAutostart;
            }
            catch
            {
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    NativeMethods.LocalFree(buffer);

                _Close(sc_handle, sv_handle);
            }
            return false;
        }

        #region Helper Functions

        /// <summary>
        /// Opens the service control manager with manFlg rights and then the named service with
        /// srvFlg rights. On failure it returns false with the system error text, and any handle
        /// already opened stays in its out parameter so the caller's _Close releases it. Example:
        /// the manager opens but the service name is unknown, so hSCManager is nonzero and hService
        /// is zero.
        /// </summary>
        static bool _Open(string name, uint manFlg, uint srvFlg, out IntPtr hSCManager, out IntPtr hService, out string errorDetails)
        {
            hSCManager = IntPtr.Zero;
            hService = IntPtr.Zero;
            errorDetails = null;

            hSCManager = NativeMethods.OpenSCManager(null, null, manFlg);
            if (hSCManager == IntPtr.Zero)
            {
                errorDetails = Win32.SysErrorMessage();
                return false;
            }

            hService = NativeMethods.OpenService(hSCManager, name, srvFlg);
            if (hService == IntPtr.Zero)
            {
                errorDetails = Win32.SysErrorMessage();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Closes the service handle before the manager handle; zero handles are skipped, so it can
        /// be called with handles from a partly failed _Open.
        /// </summary>
        static void _Close(IntPtr hSCManager, IntPtr hService)
        {
            if (hService != IntPtr.Zero)
                NativeMethods.CloseServiceHandle(hService);
            if (hSCManager != IntPtr.Zero)
                NativeMethods.CloseServiceHandle(hSCManager);
        }

        #endregion
    }

    #endregion


    public static partial class ServiceHelper
    {

        /// <summary>
        /// Environment.UserInteractive is false for a process without an interactive desktop, so
        /// any non-interactive process counts here, not only services.
        /// </summary>
        public static bool IsRunningAsService()
        {
            return !Environment.UserInteractive;
        }

        /// <summary>
        /// Runs the start-up preparation in a fixed order: folder and environment repair, then DCOM
        /// RunAs, then the default printer. Log output is redirected into a "Service initial
        /// settings" record for the duration and restored with the result code. Only
        /// SetServiceInitials2 decides the returned code; the DCOM and printer steps report only
        /// through the log.
        /// </summary>
        public static ERetcode SetServiceInitials(XmlLogger log)
        {
            // When printers exist but none is the default, the first printer in the installed list
            // becomes the default; with no printers only an info line is logged.
            void TrySetDefaultPrinterIfNotSet()
            {
                if (PrinterSettings.InstalledPrinters.Count == 0)
                {
                    log?.Info("There are no installed printers found!");
                    return;
                }
                if (PrinterWrapper.GetDefaultPrinter().IsNullOrEmpty())
                {
                    if (PrinterWrapper.SetDefaultPrinter(PrinterSettings.InstalledPrinters[0]))
                    {
                        log?.Info("There was no default printer. Now Default printer is: \"" + PrinterSettings.InstalledPrinters[0] + "\"");
                    }
                    else
                        log?.Error("There is no default printer. Attempt to set default printer failed!");
                }
            }
            // For each listed AppID key that exists under HKEY_LOCAL_MACHINE, sets the RunAs value
            // to "Interactive User"; keys that are missing are skipped. An exception ends the
            // loop, so later keys in the list are not written.
            void ConfigMsOfficeDCOMAsInteractiveUser()
            {
                // Task: MS Office DCOM - for Interactive User
                // Edit RegKeys for:
                //  Word
                //  Excel
                //  Power Point
                //  Access
                //  PDF
                // Change RunAs to - "RunAs"="Interactive User"
                string[] AppIDDCOMKeyNames = new string[]
                {
                    @"SOFTWARE\Classes\AppID\{00020812-0000-0000-C000-000000000046}", //	4: Word
                    @"SOFTWARE\Classes\AppID\{00020812-0000-0000-C000-000000000046}", //	4: Excel
                    @"SOFTWARE\Classes\AppID\{048EB43E-2059-422F-95E0-557DA96038AF}", //	7:	PowerPoint
                    @"SOFTWARE\Classes\AppID\{0006F04A-0000-0000-C000-000000000046}", //	4:	Access
                    @"SOFTWARE\Classes\AppID\{0002123D-0000-0000-C000-000000000046}" //	5:	PDF
                };
                try
                {
                    foreach (string kname in AppIDDCOMKeyNames)
                    {
                        using (RegistryKey sk = Registry.LocalMachine.OpenSubKey(kname))
                        {
                            if (sk != null)
                            {
                                // The key was opened read-only, so the write goes through
                                // Registry.SetValue with the key's full name, which
                                // RegistryKey.ToString returns, e.g.
                                // HKEY_LOCAL_MACHINE\SOFTWARE\Classes\AppID\{...}.
                                Registry.SetValue(sk.ToString(), "RunAs", "Interactive User");
                            }
                        }
                    }
                    log.Ok("DCOM configured succesfully");
                }
                catch (Exception ex)
                {
                    log?.Error("Edit DCOM config failed:\n" + ex.ToString());
                }
            }

            // rc starts as an undefined error, so an exception thrown before SetServiceInitials2
            // returns leaves this code as the result.
            var rc = ERetcode.rc_UndefinedError;
            var rlog = log?.RedirectOutputTo(log?.NewRec("Service initial settings"));

            try
            {
                // Task: Systemstart stellt einen Folder+SubFolder wieder her, wenn dieser nicht vorhanden ist
                rc = SetServiceInitials2(log);

                ConfigMsOfficeDCOMAsInteractiveUser();
                TrySetDefaultPrinterIfNotSet();
            }
            catch (Exception ex)
            {
                log?.Error(ex.ToString());
            }
            finally
            {
                // Restores the log output and stamps the redirected record with the final return
                // code, also when an exception was caught.
                log?.TryRestoreOutput(rlog?.Set(rc), true);
            }
            return rc;
        }

        /// <summary>
        /// Recreates missing special and profile folders and repairs the TEMP and TMP environment
        /// variables, first in the machine hive and then in the user hive. The local functions
        /// share the method's locals: rootKey selects which hive they read and write, EVNames is
        /// the ordered fallback list, system32Folder and system32RedirectFolder drive the mirrored
        /// folder creation, and valueChanged records any change to a process variable. Returns
        /// rc_Ok only if every checked variable ends up pointing at an existing or created folder.
        /// </summary>
        static ERetcode SetServiceInitials2(XmlLogger log)
        {
            string system32RedirectFolder;
            string system32Folder;
            RegistryHive rootKey;
            List<string> EVNames;
            bool valueChanged;

            string TryGetSpecialFolder(Environment.SpecialFolder fid)
            {
                try
                {
                    // DoNotVerify returns the path even when the folder does not exist, which is
                    // what allows it to be created; a failure is logged and yields null.
                    return Environment.GetFolderPath(fid, Environment.SpecialFolderOption.DoNotVerify);
                }
                catch (Exception ex)
                {
                    log?.Error(ex.ToString());
                }
                return null;
            }
            void CreateFolderIfNotExistsByFid(Environment.SpecialFolder fid)
            {
                var folder = TryGetSpecialFolder(fid);
                if (folder != null)
                {
                    CreateFolderIfNotExists(folder);
                }
            }
            // Creates the folder if missing and, when it lies under system32 and a redirected
            // system path is known, also creates the same relative folder under that redirected
            // path. Returns true only if both steps succeed or had nothing to do.
            bool CreateFolderIfNotExists(string folder)
            {
                bool res1 = true;
                bool res2 = true;

                if (Func.FolderExists(folder))
                {
                    log?.Info($"Folder \"{folder}\" already exists");
                }
                else
                    res1 = Func.CreateFolder_Logged(folder, log);

                if (system32RedirectFolder != null)
                {
                    if (folder.StartsWith(system32Folder, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Requires at least two characters after the system32 prefix and its
                        // separator, so system32 itself is never mirrored. Example: system32Folder
                        // C:\Windows\system32 and folder
                        // C:\Windows\system32\config\systemprofile\Desktop give the relative part
                        // config\systemprofile\Desktop, which is combined with the redirected
                        // path.
                        if (folder.Length > system32Folder.Length + 2)
                        {
                            var redfolder = LongPath.Combine(system32RedirectFolder, folder.Substring(system32Folder.Length + 1));

                            if (Func.FolderExists(redfolder))
                            {
                                log?.Info($"Folder \"{redfolder}\" already exists");
                            }
                            else
                                res2 = Func.CreateFolder_Logged(redfolder, log);
                        }
                    }
                }
                return res1 && res2;
            }
            // Reads the variable's value from the current rootKey hive. An empty or missing value
            // returns false without repair; an existing folder returns true; otherwise the folder
            // is created, and if that fails an alternate TEMP folder is chosen and written back.
            bool CheckEnvironmentVariable(string keyPath, string strEnvCheck)
            {
                var tempdir = Win32.RegGetStringOrExpandString(rootKey, keyPath, strEnvCheck, "").Trim();

                if (tempdir.IsNullOrEmpty())
                    return false;

                var ok = Func.FolderExists(tempdir);
                if (!ok)
                {
                    ok = CreateFolderIfNotExists(tempdir);
                    if (!ok)
                    {
                        ok = SetAlternateTemp(keyPath, strEnvCheck);
                    }
                }
                return ok;
            }

            // Tries each entry of EVNames in order and stops at the first that works. An entry
            // starting with * names an environment variable whose value is used; any other entry
            // is a literal path. "TEMP" is appended, the folder is found or created, and the path
            // is written back under the same value kind (ExpandString stays ExpandString, anything
            // else becomes String) and into the process environment. Example: *SystemRoot with
            // SystemRoot set to C:\Windows gives C:\Windows\TEMP. The appended folder name is TEMP
            // even when the variable being repaired is TMP.
            bool SetAlternateTemp(string keyPath, string sEnvCheck)
            {
                string tempdir = "";
                bool ok = false;
                for (int i = 0; !ok && i < EVNames.Count; i++)
                {
                    if (EVNames[i].StartsWith("*"))
                        tempdir = GetEnvVariable(EVNames[i].Substring(1));
                    else
                        tempdir = EVNames[i];

                    if (!tempdir.IsNullOrEmpty())
                    {
                        tempdir = LongPath.Combine(tempdir, "TEMP");

                        ok = Func.FolderExists(tempdir);
                        if (!ok)
                            ok = CreateFolderIfNotExists(tempdir);

                        if (ok)
                        {
                            if (Win32.RegGetValueKind(rootKey, keyPath, sEnvCheck) == RegistryValueKind.ExpandString)
                            {
                                Win32.RegSetValue(rootKey, keyPath, sEnvCheck, tempdir, RegistryValueKind.ExpandString);
                            }
                            else
                            {
                                Win32.RegSetValue(rootKey, keyPath, sEnvCheck, tempdir, RegistryValueKind.String);
                            }
                            SetEnvVariable(sEnvCheck, tempdir);
                        }
                    }
                }
                return ok;
            }

            // Environment.GetEnvironmentVariable returns null for an unset variable; an exception
            // yields an empty string instead. Callers test both with IsNullOrEmpty.
            string GetEnvVariable(string name)
            {
                try
                {
                    return Environment.GetEnvironmentVariable(name);
                }
                catch (Exception ex)
                {
                    log?.Info(ex.ToString());
                }
                return "";
            }
            // Without a target argument SetEnvironmentVariable changes only the current process's
            // variable; valueChanged is set only when that succeeded and later triggers the
            // setting-change broadcast.
            void SetEnvVariable(string name, string value)
            {
                try
                {
                    Environment.SetEnvironmentVariable(name, value);
                    valueChanged = true;
                    log?.Info($"SetEnvVar: name={name} value=\"{value}\"");
                }
                catch (Exception ex)
                {
                    log?.Error($"SetEnvVar: name={name} value=\"{value}\":\n {ex}");
                }
            }

            // SYSTEMROOT is preferred, and WINDIR is used only when it is empty or unset.
            var envroot = GetEnvVariable("SYSTEMROOT");
            if (envroot.IsNullOrEmpty())
                envroot = GetEnvVariable("WINDIR");
            log?.Info("EnvRoot=\"" + envroot + "\"");

            system32Folder = LongPath.Combine(envroot, "system32");
            // system32Folder must be assigned before this point, because CreateFolderIfNotExists
            // reads it; mirroring happens only when this call produced a non-null redirected path.
            Win32.TryGetSysWow64RedirectedPath(out system32RedirectFolder);

            CreateFolderIfNotExistsByFid(Environment.SpecialFolder.Desktop);
            CreateFolderIfNotExistsByFid(Environment.SpecialFolder.DesktopDirectory);

            // The pattern match binds the result and the null test skips the step when the folder
            // path could not be obtained.
            if (TryGetSpecialFolder(Environment.SpecialFolder.Personal) is var personalFolder1 && personalFolder1 != null)
            {
                CreateFolderIfNotExists(LongPath.Combine(personalFolder1, "My Shapes"));
            }

            // Each system folder tree is handled only if its base folder exists, so machines
            // without SYSWOW64 skip that pair.
            if (Func.FolderExists(LongPath.Combine(envroot, "SYSWOW64")))
            {
                CreateFolderIfNotExists(LongPath.Combine(envroot, "SYSWOW64", @"config\systemprofile\Desktop"));
                CreateFolderIfNotExists(LongPath.Combine(envroot, "SYSWOW64", @"config\systemprofile\My Documents", "My Shapes"));
            }
            if (Func.FolderExists(system32Folder))
            {
                CreateFolderIfNotExists(LongPath.Combine(envroot, "system32", @"config\systemprofile\Desktop"));
                CreateFolderIfNotExists(LongPath.Combine(envroot, "system32", @"config\systemprofile\My Documents", "My Shapes"));
            }

            // Values are read from the current user's Shell Folders key; the "is string" test
            // already excludes null and non-string values.
            if (Win32.RegGetValue(RegistryHive.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "Desktop", null) is string currenDesktop && currenDesktop != null)
            {
                CreateFolderIfNotExists(currenDesktop);
            }

            if (Win32.RegGetValue(RegistryHive.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "Personal", null) is string currenPersonal && currenPersonal != null)
            {
                CreateFolderIfNotExists(currenPersonal);
            }

            // Both variable names are checked in this order, in each hive.
            var astr = new string[] { "TEMP", "TMP" };

            // Entries marked with * are environment variable names resolved when SetAlternateTemp
            // uses them; the entries added below are literal paths.
            EVNames = new List<string>() { "*SystemRoot", "*APPDATA", "*USERPROFILE", "*Systemdrive" };

            const int CSIDL_LOCAL_APPDATA = 0x001c;
            const int CSIDL_INTERNET_CACHE = 0x0020;
            const int CSIDL_HISTORY = 0x0022;

            // One buffer is reused for all three folder queries; each successful call overwrites
            // its contents.
            var buf = new StringBuilder(2048);

            // INTERNET_CACHE
            if (NativeMethods.SUCCEEDED(NativeMethods.SHGetFolderPath(IntPtr.Zero, CSIDL_INTERNET_CACHE, IntPtr.Zero, 0, buf)) ||
                NativeMethods.SUCCEEDED(NativeMethods.SHGetFolderPath(IntPtr.Zero, CSIDL_INTERNET_CACHE, IntPtr.Zero, 1, buf)))
            {
                string s = buf.ToString().Trim();
                if (s != null && !s.IsNullOrEmpty())
                {
                    // The value Func.GetPrevLevelFolder returns for the cache path joins the
                    // fallback list as a literal path.
                    EVNames.Add(Func.GetPrevLevelFolder(s));
                }
            }

            // LOCALAPPDATA
            if (NativeMethods.SUCCEEDED(NativeMethods.SHGetFolderPath(IntPtr.Zero, CSIDL_LOCAL_APPDATA, IntPtr.Zero, 0, buf)) ||
                NativeMethods.SUCCEEDED(NativeMethods.SHGetFolderPath(IntPtr.Zero, CSIDL_LOCAL_APPDATA, IntPtr.Zero, 1, buf)))
            {
                string s = buf.ToString().Trim();
                if (s != null && !s.IsNullOrEmpty())
                {
                    EVNames.Add(Func.GetPrevLevelFolder(s));
                }
            }

            // HISTORY
            if (NativeMethods.SUCCEEDED(NativeMethods.SHGetFolderPath(IntPtr.Zero, CSIDL_HISTORY, IntPtr.Zero, 0, buf)) ||
                NativeMethods.SUCCEEDED(NativeMethods.SHGetFolderPath(IntPtr.Zero, CSIDL_HISTORY, IntPtr.Zero, 1, buf)))
            {
                string s = buf.ToString().Trim();
                if (s != null && !s.IsNullOrEmpty())
                {
                    EVNames.Add(Func.GetPrevLevelFolder(s));
                }
            }

            // rootKey must be set before CheckEnvironmentVariable runs, because it and
            // SetAlternateTemp read and write this hive.
            rootKey = RegistryHive.LocalMachine;
            bool ok = true;
            valueChanged = false;

            // If they are missing or not pointing to an existing local folder, new working folders will be created by name TEMP, TMP
            if (Win32.RegKeyExists(rootKey, @"System\CurrentControlSet\Control\Session Manager\Environment"))
            {
                log?.Ok("SK2 open ok");
                for (int i = 0; i < astr.Length; i++)
                {
                    // Every variable is checked and repaired, even after an earlier one failed.
                    ok = CheckEnvironmentVariable(@"System\CurrentControlSet\Control\Session Manager\Environment", astr[i]) && ok;
                }
            }
            else
            {
                ok = false;
                log?.Error("Can't open System Environment key");
            }
            log?.Info($"Result1={ok}");

            // The user hive is checked next; ok carries over from the machine phase, so a failure
            // there still makes the whole result rc_Error.
            rootKey = RegistryHive.CurrentUser;
            if (Win32.RegKeyExists(rootKey, @"Environment"))
            {

                log?.Ok("Env open ok");
                for (int i = 0; i < astr.Length; i++)
                {
                    ok = CheckEnvironmentVariable(@"Environment", astr[i]) && ok;
                }
            }
            else
            {
                log?.Info("!Env");

                // Wenn die System Environ-Variable nicht vorhanden sind, soll versucht werden diese von der CurrentUser Environ-Variable zu holen oder einen lokalen working Folder auszuwaehlen.
                for (int i = 0; i < astr.Length; i++)
                {
                    // With no user Environment key, each variable's process value is kept if its
                    // folder exists or can be created; setting the same value again marks
                    // valueChanged so the broadcast below is sent.
                    var val = GetEnvVariable(astr[i]);
                    if (!val.IsNullOrEmpty())
                    {
                        if (CreateFolderIfNotExists(val))
                            SetEnvVariable(astr[i], val);
                    }
                }
            }
            log?.Info($"Result2={ok}");

            if (valueChanged)
            {
                // SMTO_ABORTIFHUNG lets the broadcast skip windows that are not responding, and
                // 5000 is the millisecond timeout for each window, so top-level windows are told
                // to reload the "Environment" settings without blocking for long.
                const uint SMTO_ABORTIFHUNG = 0x0002;
                NativeMethods.SendMessageTimeout((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SETTINGCHANGE, UIntPtr.Zero, "Environment"
                    , SMTO_ABORTIFHUNG, 5000, out var _);
            }
            // Only the TEMP and TMP checks decide the result; folder creation for profile paths is
            // logged but does not change it.
            return ok ? ERetcode.rc_Ok : ERetcode.rc_Error;
        }

    }
}
