using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Utils
{
	/// <summary>Windows API declarations used by FCUtils and TaskLauncher.</summary>
	public static class NativeMethods
	{
		/// <summary>Messages between the host and TaskLauncher.exe (WM_USER + 100 … 103, as TaskLauncher's WM_TL_*).</summary>
		public enum WorkerMsg
		{
			/// <summary>
			/// WM_COPYDATA is repeated here so the WorkerMsg overloads of SendMessage can send it
			/// without a cast.
			/// </summary>
			WM_COPYDATA = 0x4A,
			/// <summary>
			/// The host and TaskLauncher.exe must use the same numbers, e.g. MSG_I_AM_HERE is 0x400
			/// + 100 = 1124. Renumbering one side breaks the exchange.
			/// </summary>
			MSG_I_AM_HERE = WM_USER + 100,
			MSG_CLOSE_ME = WM_USER + 101,
			MSG_ARE_U_THERE = WM_USER + 102,
			MSG_CLOSE_YOUR_SELF = WM_USER + 103,
			MSG_DRAG_URLS = WM_USER + 104,
		}

		#region windows and messages
		/// <summary>
		/// WorkerMsg is built on this value, so changing it renumbers every worker message.
		/// </summary>
		public const int WM_USER = 0x0400;
		public const int WM_COPYDATA = 0x4A;
		public const int WM_CLOSE = 0x10;
		public const int SW_RESTORE = 9;
		/// <summary>
		/// This is an int, so convert it to IntPtr for the window-handle parameters. As a target it
		/// reaches every top-level window.
		/// </summary>
		public const int HWND_BROADCAST = 0xFFFF;
		public const uint WM_SETTINGCHANGE = 0x1A;

		/// <summary>
		/// dwData and lpData are IntPtr, so the layout matches the native struct in both 32-bit and
		/// 64-bit processes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			/// <summary>
			/// This is a byte count for the data at lpData, not a character count. A 5-character
			/// UTF-16 string plus its terminator is 12.
			/// </summary>
			public int cbData;
			public IntPtr lpData;
		}

		/// <summary>
		/// A delegate handed to native code as a window procedure must stay referenced while the
		/// window exists. Otherwise the GC can collect it and the next message calls freed code.
		/// </summary>
		public delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WNDCLASSEX
		{
			/// <summary>
			/// Set this to Marshal.SizeOf(typeof(WNDCLASSEX)) before RegisterClassEx, or
			/// registration fails.
			/// </summary>
			public int cbSize;
			public int style;
			public IntPtr lpfnWndProc;
			public int cbClsExtra;
			public int cbWndExtra;
			public IntPtr hInstance;
			public IntPtr hIcon;
			public IntPtr hCursor;
			public IntPtr hbrBackground;
			public string lpszMenuName;
			public string lpszClassName;
			public IntPtr hIconSm;
		}

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, WorkerMsg msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, WorkerMsg msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// The timeout keeps one unresponsive window from blocking a broadcast. The string is
		/// passed as a Unicode pointer that is valid only during the call.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, UIntPtr wParam, string lParam, uint flags, uint timeout, out UIntPtr result);
		[DllImport("user32.dll")]
		public static extern bool IsIconic(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height,
			IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool DestroyWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool UpdateWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern IntPtr LoadCursor(IntPtr hInstance, int cursorName);
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern ushort RegisterClassEx(ref WNDCLASSEX wcex);
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool UnregisterClass(string className, IntPtr instance);
		#endregion

		#region system
		/// <summary>
		/// Digit runs compare as numbers, so "file2" sorts before "file10". The result is negative,
		/// zero or positive.
		/// </summary>
		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		public static extern int StrCmpLogicalW(string a, string b);
		/// <summary>
		/// The return value is the required length in characters, including the terminator. A value
		/// larger than size means the StringBuilder was too small, and 0 means failure.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		public static extern int ExpandEnvironmentStrings(string src, StringBuilder dst, int size);

		/// <summary>
		/// This is a class, so it passes by reference with [In, Out]. dwLength must hold the struct
		/// size before the call: 2 uints plus 7 ulongs is 64 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class MEMORYSTATUSEX
		{
			public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
			public uint dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys;
			public ulong ullTotalPageFile;
			public ulong ullAvailPageFile;
			public ulong ullTotalVirtual;
			public ulong ullAvailVirtual;
			public ulong ullAvailExtendedVirtual;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX buffer);

		public const int VER_NT_WORKSTATION = 1;
		public const int OS_ANYSERVER = 29;

		/// <summary>
		/// szCSDVersion is 128 UTF-16 characters inline, so the whole struct is 20 + 256 + 6 + 2 =
		/// 284 bytes. Set dwOSVersionInfoSize to that size before either call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct OSVERSIONINFOEXW
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string szCSDVersion;
			public ushort wServicePackMajor;
			public ushort wServicePackMinor;
			public ushort wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

		/// <summary>
		/// GetVersionExW reports what the process manifest allows. RtlGetVersion does not depend on
		/// the manifest and returns NTSTATUS 0 on success.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		public static extern bool GetVersionExW(ref OSVERSIONINFOEXW info);
		[DllImport("ntdll.dll")]
		public static extern int RtlGetVersion(ref OSVERSIONINFOEXW info);
		/// <summary>
		/// IsOS is imported by ordinal, not by name.
		/// </summary>
		[DllImport("shlwapi.dll", EntryPoint = "#437")]
		public static extern bool IsOS(int os);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern int SHGetFolderPath(IntPtr hwnd, int csidl, IntPtr token, int flags, StringBuilder path);
		/// <summary>
		/// Any non-negative HRESULT counts as success, so both 0 and 1 pass and any negative value
		/// fails.
		/// </summary>
		public static bool SUCCEEDED(int hr) => hr >= 0;

		/// <summary>
		/// Memory from LocalAlloc must be released with LocalFree, which returns IntPtr.Zero on
		/// success. GlobalLock calls must be matched by GlobalUnlock before GlobalFree.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern IntPtr LocalAlloc(uint flags, IntPtr bytes);
		[DllImport("kernel32.dll")]
		public static extern IntPtr LocalFree(IntPtr mem);
		[DllImport("kernel32.dll")]
		public static extern IntPtr GlobalLock(IntPtr mem);
		[DllImport("kernel32.dll")]
		public static extern bool GlobalUnlock(IntPtr mem);
		[DllImport("kernel32.dll")]
		public static extern IntPtr GlobalFree(IntPtr mem);
		#endregion

		#region services
		public const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
		public const uint SERVICE_ALL_ACCESS = 0xF01FF;
		public const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
		public const uint SERVICE_ERROR_NORMAL = 1;
		public const uint SERVICE_QUERY_CONFIG = 1;
		public const uint SERVICE_CHANGE_CONFIG = 2;
		/// <summary>
		/// ChangeServiceConfig leaves a numeric setting unchanged when passed this value. A null
		/// string leaves a string setting unchanged.
		/// </summary>
		public const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
		public const uint GENERIC_READ = 0x80000000;
		public const uint SERVICE_CONFIG_DELAYED_AUTO_START_INFO = 3;
		public const int ERROR_INSUFFICIENT_BUFFER = 122;
		public const int ERROR_ACCESS_DENIED = 5;

		public enum SERVICE_INFO_TYPES { SERVICE_CONFIG_DESCRIPTION = 1 }

		/// <summary>
		/// This is a class so Marshal.PtrToStructure can fill it. Its strings point into the query
		/// buffer, so read them before freeing that buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public class QUERY_SERVICE_CONFIG
		{
			public uint dwServiceType;
			public uint dwStartType;
			public uint dwErrorControl;
			public string lpBinaryPathName;
			public string lpLoadOrderGroup;
			public uint dwTagId;
			public string lpDependencies;
			public string lpServiceStartName;
			public string lpDisplayName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SERVICE_DESCRIPTION
		{
			public string lpDescription;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SERVICE_DELAYED_AUTO_START_INFO
		{
			/// <summary>
			/// A bool marshals as a 4-byte Win32 BOOL by default, which matches the native field.
			/// </summary>
			public bool fDelayedAutostart;
		}

		/// <summary>
		/// Both calls return IntPtr.Zero on failure. A non-zero handle must be closed with
		/// CloseServiceHandle.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenSCManager(string machine, string database, uint access);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenService(IntPtr scManager, string name, uint access);
		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CloseServiceHandle(IntPtr handle);
		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool DeleteService(IntPtr service);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateService(IntPtr scManager, string name, string displayName, uint access, uint serviceType, uint startType,
			uint errorControl, string binaryPath, string loadOrderGroup, string tagId, string dependencies, string startName, string password);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl, string binaryPath,
			string loadOrderGroup, IntPtr tagId, string dependencies, string startName, string password, string displayName);
		/// <summary>
		/// Call first with size 0: it fails with ERROR_INSUFFICIENT_BUFFER and sets needed. Then
		/// allocate needed bytes and call again. QueryServiceConfig2 works the same way.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool QueryServiceConfig(IntPtr service, IntPtr buffer, uint size, out uint needed);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool QueryServiceConfig2(IntPtr service, uint infoLevel, IntPtr buffer, uint size, out uint needed);
		#endregion

		#region printing
		/// <summary>
		/// DocumentProperties with mode 0 returns the full DEVMODE size, including driver-private
		/// bytes. DM_OUT_BUFFER writes into the output buffer, and DM_IN_PROMPT returns IDOK when
		/// the dialog is accepted.
		/// </summary>
		public const int DM_IN_PROMPT = 4;
		public const int DM_OUT_BUFFER = 2;
		public const int IDOK = 1;
		public const int PRINTER_ALL_ACCESS = 0xF000C;
		public const uint PRINTER_DRIVER_XPS = 0x2;

		[Flags]
		public enum PrinterEnumFlags : uint { PRINTER_ENUM_LOCAL = 2, PRINTER_ENUM_CONNECTIONS = 4 }

		[StructLayout(LayoutKind.Sequential)]
		public struct PRINTER_DEFAULTS
		{
			public IntPtr pDatatype;
			public IntPtr pDevMode;
			public int DesiredAccess;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PRINTER_OPTIONS
		{
			public uint cbSize;
			public uint dwFlags;
		}

		/// <summary>
		/// The strings are pointers into the buffer filled by GetPrinter or EnumPrinters. They are
		/// only valid until that buffer is freed.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct PRINTER_INFO_2
		{
			public string pServerName;
			public string pPrinterName;
			public string pShareName;
			public string pPortName;
			public string pDriverName;
			public string pComment;
			public string pLocation;
			public IntPtr pDevMode;
			public string pSepFile;
			public string pPrintProcessor;
			public string pDatatype;
			public string pParameters;
			public IntPtr pSecurityDescriptor;
			public uint Attributes;
			public uint Priority;
			public uint DefaultPriority;
			public uint StartTime;
			public uint UntilTime;
			public uint Status;
			public uint cJobs;
			public uint AveragePPM;
		}

		/// <summary>
		/// This covers only the public fields. Driver-private data follows in memory, so size
		/// buffers from DocumentProperties, not from Marshal.SizeOf.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DEVMODE
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmDeviceName;
			public short dmSpecVersion;
			public short dmDriverVersion;
			public short dmSize;
			public short dmDriverExtra;
			public int dmFields;
			public short dmOrientation;
			public short dmPaperSize;
			public short dmPaperLength;
			public short dmPaperWidth;
			public short dmScale;
			public short dmCopies;
			public short dmDefaultSource;
			public short dmPrintQuality;
			public short dmColor;
			public short dmDuplex;
			public short dmYResolution;
			public short dmTTOption;
			public short dmCollate;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmFormName;
			public short dmLogPixels;
			public int dmBitsPerPel;
			public int dmPelsWidth;
			public int dmPelsHeight;
			public int dmDisplayFlags;
			public int dmDisplayFrequency;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public class DOC_INFO_1W
		{
			public string pDocName;
			public string pOutputFile;
			public string pDatatype;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DRIVER_INFO_8
		{
			public uint cVersion;
			public string pName;
			public string pEnvironment;
			public string pDriverPath;
			public string pDataFile;
			public string pConfigFile;
			public string pHelpFile;
			/// <summary>
			/// The pszz fields and pDependentFiles are double-null-terminated lists. These cannot
			/// marshal as a single string, so they stay IntPtr.
			/// </summary>
			public IntPtr pDependentFiles;
			public string pMonitorName;
			public string pDefaultDataType;
			public IntPtr pszzPreviousNames;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftDriverDate;
			public ulong dwlDriverVersion;
			public string pszMfgName;
			public string pszOEMUrl;
			public string pszHardwareID;
			public string pszProvider;
			public string pszPrintProcessor;
			public string pszVendorSetup;
			public IntPtr pszzColorProfiles;
			public string pszInfPath;
			public uint dwPrinterDriverAttributes;
			public IntPtr pszzCoreDriverDependencies;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftMinInboxDriverVerDate;
			public ulong dwlMinInboxDriverVerVersion;
		}

		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool SetDefaultPrinter(string name);
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int DocumentProperties(IntPtr hWnd, IntPtr hPrinter, string deviceName, IntPtr devModeOutput, IntPtr devModeInput, int mode);
		/// <summary>
		/// Uses the same two-call pattern: needed gives the buffer size and returned gives the
		/// number of structures. The strings follow the array in the same buffer.
		/// </summary>
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool EnumPrinters(PrinterEnumFlags flags, string name, uint level, IntPtr buffer, uint size, ref uint needed, ref uint returned);
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool OpenPrinter(string name, out IntPtr hPrinter, ref PRINTER_DEFAULTS defaults);
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool OpenPrinter2W(string name, out IntPtr hPrinter, ref PRINTER_DEFAULTS defaults, ref PRINTER_OPTIONS options);
		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool ClosePrinter(IntPtr hPrinter);
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool GetPrinter(IntPtr hPrinter, uint level, IntPtr buffer, uint size, out uint needed);
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool SetPrinter(IntPtr hPrinter, uint level, IntPtr buffer, uint command);
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool GetPrinterDriver(IntPtr hPrinter, string environment, uint level, IntPtr buffer, uint size, out uint needed);
		/// <summary>
		/// The order is StartDocPrinter, StartPagePrinter, WritePrinter, EndPagePrinter,
		/// EndDocPrinter. StartDocPrinter returns the job id, or 0 on failure.
		/// </summary>
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1W docInfo);
		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool StartPagePrinter(IntPtr hPrinter);
		/// <summary>
		/// written can be less than count, so compare the two.
		/// </summary>
		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool WritePrinter(IntPtr hPrinter, IntPtr buffer, uint count, out uint written);
		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool EndPagePrinter(IntPtr hPrinter);
		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool EndDocPrinter(IntPtr hPrinter);
		#endregion
	}
}
