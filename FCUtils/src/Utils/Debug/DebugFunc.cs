/*
 * Probes for the Word application in several independent ways and logs each outcome to an
 * IXLogger, and separately tests whether a type can be pinned in memory. Go runs the probes in a
 * fixed order: the AppsInfo lookup, the OLE automation helper, and the App Paths registry key in
 * the default view. In 64-bit processes it also reads the 32-bit view, and it ends by attaching to
 * or creating a COM instance. Every path found is checked on disk and handed to GetFileVer to log
 * its version. A probe that finds nothing logs an error line, and the later probes still run.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Utils;

namespace Utils.Debug
{
    public static class DetectMsWord
    {
        private const string filename = "Winword.exe";
        private const string progId   = "Word.Application";

        /// <summary>
        /// Each path variable carries only one probe's result into that probe's own existence and
        /// version check. Returns true whenever it runs to the end, however many probes found Word.
        /// </summary>
        public static bool Go(IXLogger log)
        {
            log.Info("Detect MsWord\n\n");
            var appsInfo = new AppsInfo();
            string pathMethod_ole, pathMethod_appPaths, pathMethod_appPaths32;

            var info = appsInfo.GetAppInfo(AppId.Word);
            if(info == null)
            {
                log.Error("TaskProc method: Word not found\n");
            }
            else
            {
                log.Ok($"TaskProc method: found. Path={info.exePath}, Status={info.status}\n");
            }

            log.Info("\n");
            log.Info("1-st method with OLE:\n");
            var oleHelper = new Win32.OLEAutomationHelper(progId, null);
            if(oleHelper.GetApplicationPath())
            {
                pathMethod_ole = oleHelper.applicationPath;
                log.Ok("\"" + pathMethod_ole + "\"\n");
                if(Func.FileExists(pathMethod_ole))
                {
                    log.Info("File exists\n");
                    GetFileVer(pathMethod_ole, log);
                }
                else
                {
                    log.Error("Not exists\n");
                }
            }
            else
            {
                log.Error("Get app path failed\n");
            }

            log.Info("\n2-nd method:\n");
            log.Info("Try get from \"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Winword.exe\"\n");
            pathMethod_appPaths = TryGetFromAppPaths(filename, RegistryView.Default);
            log.Ok("\"" + pathMethod_appPaths + "\"\n");
            if(Func.FileExists(pathMethod_appPaths))
            {
                log.Info("File exists\n");
                GetFileVer(pathMethod_appPaths, log);
            }
            else
            {
                log.Error("Not exists\n");
            }

            log.Info("\n"); //this and below have inconsistent results - look as reg keys mistakenly not created at winword install
            // IntPtr.Size is 8 only in a 64-bit process, where the default registry view is the
            // 64-bit one, so the 32-bit view is a separate place to read; a 32-bit process skips
            // this block.
            if(IntPtr.Size == 8)
            {
                log.Info("Try get from 32-bit registry \"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Winword.exe\"\n");
                pathMethod_appPaths32 = TryGetFromAppPaths(filename, RegistryView.Registry32);
                log.Ok("\"" + pathMethod_appPaths32 + "\"\n");
                if(Func.FileExists(pathMethod_appPaths32))
                {
                    log.Info("File exists\n");
                    GetFileVer(pathMethod_appPaths32, log);
                }
                else
                {
                    log.Error("Not exists\n");
                }
            }

            log.Info("\n3-nd method with CreateInstance():\n");
            try
            {
                // GetActiveObject attaches to a running instance registered under the ProgID and
                // throws COMException when there is none; only then is a new instance created.
                // Other exception types from this call are not caught here.
                Marshal.GetActiveObject(progId);
                log.Ok("GetInstance Ok\n");
            }
            catch(COMException)
            {
                try
                {
                    // GetTypeFromProgID returns null for an unregistered ProgID, CreateInstance
                    // then throws, and that exception is logged by the catch below.
                    Activator.CreateInstance(Type.GetTypeFromProgID(progId));
                    log.Ok("CreateInstance Ok\n");
                }
                catch(Exception e)
                {
                    log.Error(e.ToString() + "\n");
                }
            }
            log.Info("\nDone\n");
            return true;
        }

        private static bool GetFileVer(string exePath, IXLogger log)
        {
            try
            {
                FileVersionInfo fi = FileVersionInfo.GetVersionInfo(@exePath);
                log.Info("Get version OK.");
                decimal ver = 1.0m;
                Version v = null;
                if(fi.FileMajorPart != 0 || fi.FileMinorPart != 0)
                {
                    var divisor = (decimal)Math.Pow(10, $"{fi.FileMinorPart}".Length);
                    ver = (decimal)fi.FileMajorPart + ((decimal)fi.FileMinorPart / divisor);
                    v = new Version(fi.FileMajorPart, fi.FileMinorPart); //unknown formatting..
                }
                else
                {
                    // When both major and minor parts are zero, the default 1.0 is used: (int)1.0
                    // gives 1 and (1.0 - 1) * 10 gives 0, so Version 1.0 is logged.
                    v = new Version((int)ver, (int)((ver - (int)ver) * 10));
                }
                log.Info($" Version={v}\n");
                return true;
            }
            catch(Exception e)
            {
                log.Error(e.ToString() + "\n");
            }
            return false;
        }

        /// <summary>
        /// Get value from registry SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe\
        /// </summary>
        /// <param name="exename">Example: Winword.exe</param>
        /// <returns></returns>
        private static string TryGetFromAppPaths(string exename, RegistryView rw /*= RegistryView.Registry64 or RegistryView.Registry32 or RegistryView.Default*/)
        {
            // Any exception from the registry read is swallowed, and a value that is not a string
            // falls through too, so callers see either the stored text or an empty string.
            try
            {
                if(Win32.RegGetValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + exename, "", "",
                                     rw)

                   is string str)
                {
                    return str;
                }
            }
            catch
            {
            }
            return "";
        }
    }

    public static class BlittableHelper
    {
        /// <summary>
        /// Returns false for decimal and for arrays whose element is not a blittable value type.
        /// Any other type is tested by building an uninitialized instance and pinning it: GCHandle
        /// refuses a pinned handle for objects holding references, and that throw becomes false.
        /// The handle is freed at once.
        /// </summary>
        public static bool IsBlittable(this Type type)
        {
            if(type == typeof(decimal))
            {
                return false;
            }

            if(type.IsArray)
            {
                var elt = type.GetElementType();
                return elt.IsValueType && elt.IsBlittable();
            }
            try
            {
                var obj = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                GCHandle.Alloc(obj, GCHandleType.Pinned).Free();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsBlittable<T>()
        {
            return IsBlittableCache<T>.Value;
        }

        /// <summary>
        /// A static field in a generic class is initialized once per closed type T, so the
        /// reflection and pinning test runs at most once for each T.
        /// </summary>
        private static class IsBlittableCache<T>
        {
            public static readonly bool Value = IsBlittable(typeof(T));
        }
    }
}
