/*
 * Logs msg as an error, adding the system message for the last Win32 error code when that code is
 * nonzero.
 */
using System.Runtime.InteropServices;

namespace Utils
{
	public static class IXLoggerExtension
	{
		public static void LogWin32Error(this IXLogger log, string msg) {
			var err = Marshal.GetLastWin32Error();
			log.Error((err!=0) ? ( msg + "\nWin32Err: " + Win32.SysErrorMessage(err) + "\n" ) : msg);
		}
	}
}
