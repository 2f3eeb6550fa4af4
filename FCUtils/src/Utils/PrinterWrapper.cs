using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Utils
{
	/// <summary>
	/// Static helpers over System.Drawing.Printing and the Win32 spooler. Most members catch every
	/// exception and report failure through the return value or errorDetails instead of throwing.
	/// </summary>
	public static class PrinterWrapper
	{
		public static bool HasInstalledPrinters()
		{
			// Enumerating printers throws when the spooler is unavailable, so any failure counts
			// as no printers.
			try { return PrinterSettings.InstalledPrinters.Count > 0; } catch { }
			return false;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Returns a list of printers installed on the system, or NULL on error.
		public static List<string> GetInstalledPrinters()
		{
			try
			{
				List<string> ls = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
				// The list is sorted by ordinal-insensitive default string order so callers get a
				// stable order regardless of spooler enumeration order.
				ls.Sort();
				return ls;
			}
			catch { }
			return null;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Returns the system default printer, or an empty string if none is found.
		public static string GetDefaultPrinter()
		{
			try
			{
				// One PrinterSettings instance is reused; assigning PrinterName re-targets it so
				// IsDefaultPrinter can be asked for each installed name in turn.
				PrinterSettings ps = new PrinterSettings();
				foreach (string pname in PrinterSettings.InstalledPrinters)
				{
					ps.PrinterName = pname;
					if (ps.IsDefaultPrinter)
						return pname;
				}
			}
			catch { }
			return (string)"";
		}

		//////////////////////////////////////////////////////////////////////////////
		////Sets default printer. True or False is returned.
		public static bool SetDefaultPrinter(string name)
		{
			bool ret = NativeMethods.SetDefaultPrinter(name);
			return ret;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Retrieves the printer properties.
		////Opens the printer properties dialog, blocks until the user makes a choice and returns TRUE in the OK case.
		public static bool PrinterPropertiesDialog(IntPtr hWnd, string printerName)
		{
			// With no input or output buffer only the dialog is shown; the user's changes are not
			// returned to the caller.
			int ret = NativeMethods.DocumentProperties(hWnd, IntPtr.Zero, printerName, IntPtr.Zero, IntPtr.Zero, NativeMethods.DM_IN_PROMPT);
			return (ret == NativeMethods.IDOK);
		}

		//////////////////////////////////////////////////////////////////////////////
		////Retrieves the printer properties.
		////Calls the printer properties dialog, blocks until the user makes a choice and returns TRUE in the OK case.
		////On error 'printerError' is true and 'errorDetails' contains information.
		////On success 'outDevmode' contains the devmode structure of the selected printer (based on the template printer or the user changed settings of this dialog).
		public static bool PrinterPropertiesDialog(IntPtr hWnd, string printerName, out bool printerError, out string errorDetails, out byte[] outDevmode)
		{
			// printerError starts true and is cleared only after the size query succeeds, so an
			// early return still reports an error.
			printerError = true;
			errorDetails = "";
			outDevmode = null;

			IntPtr pDM = IntPtr.Zero;
			try
			{
				// A zero mode with no buffers returns the DEVMODE size in bytes, including the
				// driver-private part, not a status code.
				int nBytesDM = NativeMethods.DocumentProperties(hWnd, IntPtr.Zero, printerName, IntPtr.Zero, IntPtr.Zero, 0);
				if (nBytesDM <= 0) { errorDetails = "Error DocumentProperties(): get DEVMODE size"; return false; }
				pDM = Marshal.AllocHGlobal(nBytesDM);
				// The buffer receives the driver's current settings merged with the user's edits,
				// and its size matches the earlier query.
				int ret = NativeMethods.DocumentProperties(hWnd, IntPtr.Zero, printerName, pDM, IntPtr.Zero, NativeMethods.DM_IN_PROMPT | NativeMethods.DM_OUT_BUFFER);
				// From here a Cancel is not an error: the method returns false with printerError
				// left false. A negative result is a failure of the call itself.
				printerError = ret < 0;
				if (ret == NativeMethods.IDOK)
				{
					outDevmode = new byte[nBytesDM]; Marshal.Copy(pDM, outDevmode, 0, nBytesDM);
					return true;
				}
			}
			catch { }
			finally { if (pDM != IntPtr.Zero) Marshal.FreeHGlobal(pDM); }
			return false;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Returns false if the spooler is not running.
		public static bool IsPrinterSpoolerRunning()
		{
			uint nPrinters = 0, nBytes = 0;
			// Only the size probe is done; with a zero-length buffer the call fails with
			// ERROR_INSUFFICIENT_BUFFER when printers exist, which also means the spooler answered.
			return NativeMethods.EnumPrinters(NativeMethods.PrinterEnumFlags.PRINTER_ENUM_LOCAL | NativeMethods.PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, null, (uint)4 /*PRINTER_INFO_4*/, IntPtr.Zero, 0, ref nBytes, ref nPrinters)
				|| Marshal.GetLastWin32Error() == 122 /*ERROR_INSUFFICIENT_BUFFER*/;
		}

		//////////////////////////////////////////////////////////////////////////////
		////hPrinter is IntPtr.Zero on error, it contains details in errorDetails.
		////MUST BE CLOSED BY CALLER.
		public static IntPtr OpenPrinter(string printerName, out string errorDetails)
		{
			errorDetails = "";

			// Full access is asked for first so SetPrinter can change defaults; a plain user is
			// then downgraded to use-only access.
			NativeMethods.PRINTER_DEFAULTS pd = new NativeMethods.PRINTER_DEFAULTS() { DesiredAccess = NativeMethods.PRINTER_ALL_ACCESS };
			// Version numbers of 11 and above take the OpenPrinter2W path, which needs Windows 8
			// or later.
			if ((int)OSVersionInfo.VersionNumber >= 11)
			{
				//Requires Win 8+.
				NativeMethods.PRINTER_OPTIONS pOptions = new NativeMethods.PRINTER_OPTIONS() { cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.PRINTER_OPTIONS)), dwFlags = 1 /*PRINTER_OPTION_NO_CACHE*/ };
				IntPtr hPrinter;
				// The no-cache option makes the handle talk to the server instead of a cached
				// copy, so changed defaults are seen at once.
				if (NativeMethods.OpenPrinter2W(printerName, out hPrinter, ref pd, ref pOptions)) return hPrinter;
				//If it fails with e.g. ERROR_ACCESS_DENIED, try again with lesser desired access right.
				if ((uint)Marshal.GetLastWin32Error() == NativeMethods.ERROR_ACCESS_DENIED)
				{
					// Use-only access still allows printing and reading, but SetPrinter on this
					// handle will fail.
					pd.DesiredAccess = 8 /*PRINTER_ACCESS_USE*/;
					if (NativeMethods.OpenPrinter2W(printerName, out hPrinter, ref pd, ref pOptions)) return hPrinter;
				}
				errorDetails = "Can't OpenPrinter2W() \"" + printerName + "\": " + Win32.SysErrorMessage(Marshal.GetLastWin32Error());
				return IntPtr.Zero;
			}
			else // < Win 8
			{
				IntPtr hPrinter;
				if (NativeMethods.OpenPrinter(printerName, out hPrinter, ref pd)) return hPrinter;
				if (Marshal.GetLastWin32Error() == NativeMethods.ERROR_ACCESS_DENIED)
				{
					pd.DesiredAccess = 8 /*PRINTER_ACCESS_USE*/;
					if (NativeMethods.OpenPrinter(printerName, out hPrinter, ref pd)) return hPrinter;
				}
				errorDetails = "Can't OpenPrinter() \"" + printerName + "\": " + Win32.SysErrorMessage(Marshal.GetLastWin32Error());
				return IntPtr.Zero;
			}
		}

		//////////////////////////////////////////////////////////////////////////////
		////Sets the devmode temporarily into the printerSettings.
		////If 'setAsPrinterDefault' is true, the settings are also changed as printer default (and so are shown in Control Panel/Devices and Printers).
		////TRUE or FALSE is returned, depending on success.
		public static bool SetDevmode(PrinterSettings printerSettings, byte[] inDevmode, bool setAsPrinterDefault, out string errorDetails)
		{
			errorDetails = "";

			IntPtr hMem = IntPtr.Zero;
			try
			{
				// The incoming block must match the driver's current full DEVMODE size; a block
				// from another driver or version is rejected instead of applied.
				int nBytes = NativeMethods.DocumentProperties(IntPtr.Zero, IntPtr.Zero, printerSettings.PrinterName, IntPtr.Zero, IntPtr.Zero, 0);
				if (nBytes <= 0) return false;
				if (nBytes != inDevmode.Length) return false;
				hMem = Marshal.AllocHGlobal(nBytes);
				Marshal.Copy(inDevmode, 0, hMem, nBytes);
				// Both the printer and its default page settings copy the block, so the local
				// buffer can be freed afterwards in the finally.
				printerSettings.SetHdevmode(hMem);
				printerSettings.DefaultPageSettings.SetHdevmode(hMem);
				// The unlocked HGlobal pointer is passed straight on; AllocHGlobal memory is
				// fixed, so it can be read as a DEVMODE directly.
				if (setAsPrinterDefault) return SetSettingsAsDefault(printerSettings.PrinterName, hMem, out errorDetails);
				return true;
			}
			catch { }
			finally
			{
				if (hMem != IntPtr.Zero) Marshal.FreeHGlobal(hMem);
			}
			return false;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Sets the settings as printer default (and so are shown in Control Panel/Devices and Printers), TRUE or FALSE is returned.
		public static bool SetSettingsAsDefault(string printerName, byte[] inDevmode, out string errorDetails)
		{
			errorDetails = "";

			IntPtr hGlobal = IntPtr.Zero;
			IntPtr hDevmode = IntPtr.Zero;
			try
			{
				int nBytes = NativeMethods.DocumentProperties(IntPtr.Zero, IntPtr.Zero, printerName, IntPtr.Zero, IntPtr.Zero, 0);
				if (nBytes <= 0 || nBytes != inDevmode.Length) { errorDetails = string.Format("DEVMODE size mismatch: {0} vs {1}", inDevmode.Length, nBytes); return false; }
				hGlobal = Marshal.AllocHGlobal(nBytes);
				Marshal.Copy(inDevmode, 0, hGlobal, nBytes);
				// GlobalLock on fixed memory returns the same address; it is unlocked before the
				// free in the finally.
				hDevmode = NativeMethods.GlobalLock(hGlobal);
				return SetSettingsAsDefault(printerName, hDevmode, out errorDetails);
			}
			catch { }
			finally
			{
				if (hDevmode != IntPtr.Zero) NativeMethods.GlobalUnlock(hDevmode);
				if (hGlobal != IntPtr.Zero) Marshal.FreeHGlobal(hGlobal);
			}
			return false;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Sets the settings as printer default (and so are shown in Control Panel/Devices and Printers), TRUE or FALSE is returned.
		public static bool SetSettingsAsDefault(string printerName, IntPtr hDevMode, out string errorDetails)
		{
			errorDetails = "";

			IntPtr hPrinter = IntPtr.Zero;
			IntPtr ptrPrinterInfo = IntPtr.Zero;
			try
			{
				hPrinter = OpenPrinter(printerName, out errorDetails);
				if (hPrinter == IntPtr.Zero)
					return false;

				//Get the size of the printer info struct, so the unmanaged call allocates the right amount of memory.
				uint uNeeded = 0;
				// The first call is a size probe and fails on purpose; only uNeeded is used from
				// it.
				NativeMethods.GetPrinter(hPrinter, (uint)2 /*PRINTER_INFO_2*/, IntPtr.Zero, 0, out uNeeded);
				if (uNeeded == 0) { errorDetails = "Error GetPrinter() \"" + printerName + "\": size=0"; return false; }
				ptrPrinterInfo = Marshal.AllocHGlobal((int)uNeeded);

				//Now call again to get the printer information.
				uint uNeeded2 = uNeeded;
				if (!NativeMethods.GetPrinter(hPrinter, (uint)2 /*PRINTER_INFO_2*/, ptrPrinterInfo, uNeeded, out uNeeded2))
				{ errorDetails = "Error GetPrinter() \"" + printerName + "\": " + Win32.SysErrorMessage(Marshal.GetLastWin32Error()); return false; }

				//Convert the pointer to a managed structure.
				NativeMethods.PRINTER_INFO_2 pinfo = (NativeMethods.PRINTER_INFO_2)Marshal.PtrToStructure(ptrPrinterInfo, typeof(NativeMethods.PRINTER_INFO_2));

				//Get device modes.
				NativeMethods.DEVMODE oldMode = (NativeMethods.DEVMODE)Marshal.PtrToStructure(pinfo.pDevMode, typeof(NativeMethods.DEVMODE));
				NativeMethods.DEVMODE newMode = (NativeMethods.DEVMODE)Marshal.PtrToStructure(hDevMode, typeof(NativeMethods.DEVMODE));

				//Caculate the size, different printers have different values.
				int lenMin = Math.Min(oldMode.dmSize + oldMode.dmDriverExtra, newMode.dmSize + newMode.dmDriverExtra);

				//Compare old and new mode with each other, to avoid unnecessary operations.
				if (Func.MemEquals(pinfo.pDevMode, hDevMode, lenMin))
					return true;

				//Assign the new device mode to print info.
				pinfo.pDevMode = hDevMode;

				Marshal.StructureToPtr(pinfo, ptrPrinterInfo, false);

				// Tell the spooler the printer info has changed.
				if (!NativeMethods.SetPrinter(hPrinter, (uint)2 /*PRINTER_INFO_2*/, ptrPrinterInfo, 0))
				{ errorDetails = "Error SetPrinter() \"" + printerName + "\": " + Win32.SysErrorMessage(Marshal.GetLastWin32Error()); return false; }

				return true;
			}
			catch { }
			finally
			{
				if (hPrinter != IntPtr.Zero) NativeMethods.ClosePrinter(hPrinter);
				if (ptrPrinterInfo != IntPtr.Zero) Marshal.FreeHGlobal(ptrPrinterInfo);
			}
			return false;
		}


		////Retrieves the devmode from the specified printer.
		//////////////////////////////////////////////////////////////////////////////
		////Returns null on error.
		public static byte[] GetDevmode(string printerName)
		{
			try { return GetDevmode(new PrinterSettings() { PrinterName = printerName }); } catch { }
			return null;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Retrieves the devmode of the target printer.
		////Returns null on error.
		public static byte[] GetDevmode(PrinterSettings printerSettings)
		{
			IntPtr hDevmodePS = IntPtr.Zero;
			IntPtr hDevmode = IntPtr.Zero;
			byte[] outDevmode = null;
			try
			{
				// GetHdevmode returns a new global handle owned here, so it is freed in the
				// finally.
				hDevmodePS = printerSettings.GetHdevmode(printerSettings.DefaultPageSettings);
				hDevmode = NativeMethods.GlobalLock(hDevmodePS);

				// Passing the settings block as input still yields only the size; the copy takes
				// that many bytes, public plus driver-private.
				int nBytesDM = NativeMethods.DocumentProperties(IntPtr.Zero, IntPtr.Zero, printerSettings.PrinterName, IntPtr.Zero, hDevmode, 0);
				if (nBytesDM <= 0) return null;

				outDevmode = new byte[nBytesDM];
				Marshal.Copy(hDevmode, outDevmode, 0, nBytesDM);
			}
			catch { }
			finally
			{
				if (hDevmode != IntPtr.Zero) NativeMethods.GlobalUnlock(hDevmode);
				if (hDevmodePS != IntPtr.Zero) NativeMethods.GlobalFree(hDevmodePS);
			}
			return outDevmode;
		}

		////Checks if the Devmode(s) are equal.
		//////////////////////////////////////////////////////////////////////////////
		////The Devmode(s) hold all user information about the printer (e.g. page size, print density, orientation, collate, duplex), but not the monochrome/color option.
		////TRUE is returned if they are equal.
		public static bool AreDevmodesEqual(IntPtr dm1, IntPtr dm2)
		{
			if (dm1 == dm2) return true;
			if (dm1 == IntPtr.Zero || dm2 == IntPtr.Zero) return false;
			try
			{
				// Offsets 68 and 70 are dmSize and dmDriverExtra in the Unicode DEVMODE, so each
				// sum is the whole block length.
				int len1 = Marshal.ReadInt16(dm1, 68) + Marshal.ReadInt16(dm1, 70);
				int len2 = Marshal.ReadInt16(dm2, 68) + Marshal.ReadInt16(dm2, 70);
				if (len1 != len2) return false;
				return Func.MemEquals(dm1, dm2, len1);
			}
			catch { }
			return false;
		}

		////Checks if the Devmode(s) are equal.
		//////////////////////////////////////////////////////////////////////////////
		////The Devmode(s) hold all user information about the printer (e.g. page size, print density, orientation, collate, duplex), but not the monochrome/color option.
		////TRUE is returned if they are equal.
		////This function tests dm1.dmDriverExtra :)
		public static bool AreDevmodesDriverExtraEqual(IntPtr dm1, IntPtr dm2)
		{
			if (dm1 == dm2) return true;
			if (dm1 == IntPtr.Zero || dm2 == IntPtr.Zero) return false;
			try
			{
				int len1 = Marshal.ReadInt16(dm1, 68) + Marshal.ReadInt16(dm1, 70);
				int len2 = Marshal.ReadInt16(dm2, 68) + Marshal.ReadInt16(dm2, 70);
				if (len1 != len2) return false;
				// The compare starts after the public dmSize bytes and covers only the
				// driver-private tail.
				int driverStart = Marshal.ReadInt16(dm1, 68);
				return Func.MemEquals(dm1, dm2, driverStart, len1 - driverStart);
			}
			catch { }
			return false;
		}

		////Converts a global memory handle containing DEVMODE to a C# DEVMODE structure.
		//////////////////////////////////////////////////////////////////////////////
		////Returns null on error.
		public static NativeMethods.DEVMODE? GetDevmode(IntPtr hDevmode)
		{
			if (hDevmode == IntPtr.Zero) return null;
			IntPtr ptrDevmode = IntPtr.Zero;
			try
			{
				// The handle is locked only while the struct is copied into managed memory; the
				// returned value does not depend on the handle.
				ptrDevmode = NativeMethods.GlobalLock(hDevmode);
				return (NativeMethods.DEVMODE)Marshal.PtrToStructure(ptrDevmode, typeof(NativeMethods.DEVMODE));
			}
			catch { }
			finally
			{
				if (ptrDevmode != IntPtr.Zero) NativeMethods.GlobalUnlock(hDevmode);
			}
			return null;
		}

		//////////////////////////////////////////////////////////////////////////////
		////Sends the data of the document file to the printer in raw mode, for pass-through it uses the appropriate format.
		////Returns false and sets details in errorDetails on error, e.g. when access is denied.
		public static bool PrintRawData(string printerName, string docFilepath, int copies, out string errorDetails)
		{
			errorDetails = "";
			NativeMethods.DOC_INFO_1W di;
			IntPtr hPrinter = IntPtr.Zero, ubuf = IntPtr.Zero;
			// Each call writes one full copy as its own spool job, so copies becomes that many
			// separate jobs.
			bool Print(uint size)
			{
				//Start a document.
				if (NativeMethods.StartDocPrinter(hPrinter, 1 /*Level*/, di) == 0) return false;
				//Start a Page.
				if (!NativeMethods.StartPagePrinter(hPrinter)) { NativeMethods.EndDocPrinter(hPrinter); return false; }
				//Write your bytes.
				uint swritten;
				// On failure the page and document are still closed so no half-open job is left on
				// the handle.
				if (!NativeMethods.WritePrinter(hPrinter, ubuf, size, out swritten)) { NativeMethods.EndPagePrinter(hPrinter); NativeMethods.EndDocPrinter(hPrinter); return false; }
				//End the page.
				if (!NativeMethods.EndPagePrinter(hPrinter)) { NativeMethods.EndDocPrinter(hPrinter); return false; }
				//Inform the spooler that the document is ending.
				if (!NativeMethods.EndDocPrinter(hPrinter)) return false;
				// A short write counts as failure even when every spooler call succeeded.
				return swritten == size;
			}
			string GetPrinterRawSign()
			{
				IntPtr pBuffer = IntPtr.Zero;
				try
				{
					uint dwNeeded;
					// The first call only learns the buffer size for DRIVER_INFO_8 and is expected
					// to fail.
					NativeMethods.GetPrinterDriver(hPrinter, "", 8, IntPtr.Zero, 0, out dwNeeded);
					pBuffer = Marshal.AllocHGlobal((int)dwNeeded);
					if (NativeMethods.GetPrinterDriver(hPrinter, "", 8, pBuffer, dwNeeded, out dwNeeded))
					{
						NativeMethods.DRIVER_INFO_8 di8 = (NativeMethods.DRIVER_INFO_8)Marshal.PtrToStructure(pBuffer, typeof(NativeMethods.DRIVER_INFO_8));
						// XPS-based drivers need the XPS_PASS datatype to take document bytes
						// unchanged; others get RAW.
						return (di8.dwPrinterDriverAttributes & NativeMethods.PRINTER_DRIVER_XPS) == 0 ? "RAW" : "XPS_PASS";
					}
				}
				catch { }
				finally
				{
					if (pBuffer != IntPtr.Zero) Marshal.FreeHGlobal(pBuffer);
				}
				// Any failure reading the driver info falls back to RAW.
				return "RAW";
			}
			try
			{
				// The whole file is loaded into memory and copied once into unmanaged memory
				// reused for every copy.
				byte[] ba = LongFile.ReadAllBytes(docFilepath);
				ubuf = Marshal.AllocHGlobal(ba.Length);
				Marshal.Copy(ba, 0, ubuf, ba.Length);

				hPrinter = OpenPrinter(printerName, out errorDetails);
				if (hPrinter == IntPtr.Zero) return false;

				di = new NativeMethods.DOC_INFO_1W() { pDocName = LongPath.GetFileName(docFilepath), pOutputFile = null, pDatatype = GetPrinterRawSign() };
				// A copies value of zero or less prints nothing and still returns true.
				for (int i = 0; i < copies; i++)
					if (!Print((uint)ba.Length)) return false;
				return true;
			}
			catch (Exception ex) { errorDetails += ex.ToString() + "\n"; }
			finally
			{
				if (ubuf != IntPtr.Zero) Marshal.FreeHGlobal(ubuf);
				if (hPrinter != IntPtr.Zero) NativeMethods.ClosePrinter(hPrinter);
			}
			return false;
		}

	}
}
