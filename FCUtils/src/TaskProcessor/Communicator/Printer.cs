/*
 * Drives printing through a command channel inherited from TaskInvoker. Each request is built as
 * an IniFile with a "Query" section and sent with SendCommand, and the same IniFile is then read
 * back for its "Result" section. PrintFile prints one source. PrintFileList prints a prepared list
 * of sections as one job and sorts each entry into printed or failed StatisticPrnItem lists.
 * FillPrintFormatsList queries the supported formats once and caches them in three fields, which
 * the format properties and CanPrintFile read. The SetSettingsFor methods swap in tray and duplex
 * settings for extra pages and return a snapshot that RestoreSettings loads back.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using Utils;

namespace TaskProcessor.Communicator {
	/// <summary>
	/// One result entry of a file-list print job; PrintFileList fills it partly from the list it
	/// sent (srcFilepath, filepath) and partly from the positional fields of the matching Result
	/// entry.
	/// </summary>
	public class StatisticPrnItem {
		public string srcFilepath;          // source file "as is"
		public string filepath;             // source file
		public string pdfFilepath;          // ->>>> first!!!  Result of convert file
		public FileType srcf;               // ->>>> second!!!  Source file type
		public int printedPages;            // ->>> third!!!   Formatted pages
		public ERetcode rc;                 // ->>>  fourth!!!   Result code of formatting
		public int srcListIdx;              // ->> fifth!!!   Index in source file list
	}
	public class Printer : TaskInvoker {
		public List<string> additionalSrcPwd;
		public PrintSettings ps;

		public bool RememberPrinterNameAndSettings { get; set; } = true;
		public bool RestorePrinterPropertiesOnExit { get; set; } = true;

		/// <summary>
		/// Cache of print formats keyed by file type. A non-empty dictionary makes
		/// FillPrintFormatsList return at once, so the Unknown placeholder added after a failed
		/// query also stops later queries.
		/// </summary>
		private Dictionary<FileType, List<HelperId>> _availablePrintFormats = new Dictionary<FileType, List<HelperId>>();
		/// <summary>
		/// File types that become printable only once an app is installed or updated, each listed
		/// with the app and its current status; filled by FillPrintFormatsList.
		/// </summary>
		private Dictionary<FileType, List<Tuple<AppId, AppStatus>>> _needInstallApps = new Dictionary<FileType, List<Tuple<AppId, AppStatus>>>();
		private List<AppId> _allPossibleApps = new List<AppId>();

		public string CoverPageTemplate { get; set; } = "";
		public string FolderCoverPageTemplate { get; set; } = "";

		public Printer() {
			ps = new PrintSettings(this);
		}

		public class PrintFileParam {
			public IniFile additionalIni = null;
			public List<Tuple<string, FileType, int>> printedFiles = null; // filename, type, pages
		}

		/// <summary>
		/// Returns rc_ProcessBusy without sending anything while the executor is busy. The query
		/// carries the file, archive, rendering, printer and password settings, and
		/// pfp.additionalIni is merged after them. When pfp is given, its printedFiles receives one
		/// tuple per F_i section of the result.
		/// </summary>
		public virtual ERetcode PrintFile(FileSource fs, PrintFileParam pfp = null) {
			if (executorDoing)
				return ERetcode.rc_ProcessBusy;

			ERetcode rc = ERetcode.rc_UndefinedError;
			var r = log?.RedirectOutputTo(log?.NewRec("Print \"" + fs.filepath.ShortenPathUsingMacros() + "\" to \"" + ps.PrinterName + "\"", "?"));
			try {
				var ini = new IniFile();
				ini.SetString("Query", "Verb", "PrintFile");
				ini.SetString("Query", "Filepath", fs.filepath);
				if (!fs.archive.IsNullOrEmpty()) {
					ini.SetString("Query", "Archive", fs.archive);
					ini.SetInt("Query", "Archive", fs.archiveDuplicateIndex, 1);
				}
				ini.SetInt("Query", "RasterizationResolution", rasterizationResolution);
				ini.SetString("Query", "PageRange", pageRange);
				ini.SetBool("Query", "PrintCoverPage", PrintCoverPage);

				ps.SaveTo(ini, "Query", RememberPrinterNameAndSettings);

				ini.SetStringList("Query", "SrcPwd", srcPwd);
				// SrcPwd first gets the task's own passwords, then additionalSrcPwd is appended to
				// the same list.
				ini.AddStringList("Query", "SrcPwd", additionalSrcPwd);

				ini.SetStringList("Query", "ExtractIncludeMask", extractIncludeMask);
				ini.SetStringList("Query", "ExtractExcludeMask", extractExcludeMask);
				ini.SetInt("Query", "SortAttachments", (int)sortAttachments);

				if (pfp != null  &&  pfp.additionalIni != null)
					ini.Add(pfp.additionalIni);

				// A merged additionalIni can mark the request as an additional page; such a
				// request gets no text watermark and skips the service-pages flag and the edit
				// operations.
				var tpa = ini.GetBool("Query", "ThisIsAdditionalPage", false);
				if (tpa) {
					ini.SetBool("PrintTextWatermark", "Enabled", false);
				}
				else {
					ini.SetBool("Query", "PrintServicePagesOnly", PrintServicePagesOnly);

					// Edit operation sections (prefix EditOper_) are copied only when at least one
					// exists, and a null EditOperSettings skips this through the null-conditional
					// chain.
					List<string> l; if ((l = EditOperSettings?.EnumSections("EditOper_"))?.IsNullOrEmpty() == false) {
						ini.Add(EditOperSettings.Clone("EditOper_"));
					}
				}

				rc = SendCommand(ini);
				// The plugin's log file is attached to the record, then deleted at the end of the
				// try block on both success and failure.
				r?.AddRawXml(logTL_Filepath);
				if (rc == ERetcode.rc_Ok) {
					log?.Ok("Print Ok");
					if (pfp != null) {
						// n comes from Result/PrintedFiles, so with none reported pfp.printedFiles
						// stays null; a missing Type reads as -1 cast to FileType.
						for (int n = ini.GetInt("Result", "PrintedFiles", 0), i = 0; i < n; ++i) {
							var sectionName = "F_" + i;
							var filename = ini.GetString(sectionName, "Path");
							var type = (FileType)ini.GetInt(sectionName, "Type", -1);
							var pages = ini.GetInt(sectionName, "Pages", 0);
							if (pfp.printedFiles == null)
								pfp.printedFiles = new List<Tuple<string, FileType, int>>();
							pfp.printedFiles.Add(new Tuple<string, FileType, int>(filename, type, pages)); }
					}
				}
				else {
					// Only a crashed or timed-out plugin leaves a crash log worth attaching, and
					// it is removed once copied into the record.
					if (rc == ERetcode.rc_PluginTerminatedUnexpectedly  ||  rc == ERetcode.rc_PluginTimeout) {
						r?.AddRawXml(logTP_Filepath, "Crash log:");
						Func.DeleteFile(logTP_Filepath);
					}
					log?.Error("Error: \"" + Func.GetErrorCodeString(rc) + "\"");
				}
				Func.DeleteFile(logTL_Filepath);
			}
			finally {
				// The record gets the final rc even when an exception escapes, in which case rc
				// still holds rc_UndefinedError.
				log?.TryRestoreOutput(r?.SetJobRc(rc));
			}
			return rc;
		}

		/// <summary>
		/// Sends flist as one print job. Entries whose own rc is rc_Ok go to printedFiles and all
		/// others to failedFiles; either list may be null and is then skipped. The returned rc
		/// belongs to the job as a whole, so rc_Ok can come with failed items.
		/// </summary>
		public virtual ERetcode PrintFileList(IniFile flist, List<StatisticPrnItem> printedFiles, List<StatisticPrnItem> failedFiles) {
			if (executorDoing)
				return ERetcode.rc_ProcessBusy;

			ERetcode rc = ERetcode.rc_UndefinedError;
			var r = log?.RedirectOutputTo(log?.NewRec("Single-print-job: Print file list to \"" + ps.PrinterName + "\"", "?"));
			try {
				var ini = new IniFile();
				ini.SetString("Query", "Verb", "PrintFileList");
				ini.SetInt("Query", "RasterizationResolution", rasterizationResolution);
				ini.SetString("Query", "PrintJobName", ps.printJobName);
				ps.SaveTo(ini, "Query", RememberPrinterNameAndSettings);
				// flist is merged after the printer settings; its F_i sections are also read back
				// below for each item's source paths.
				ini.Add(flist);	// task file list

				rc = SendCommand(ini);
				r?.AddRawXml(logTL_Filepath);
				r?.Set(rc);
				Func.DeleteFile(logTL_Filepath);
				if (rc == ERetcode.rc_Ok) {
					// Each Result/F_i entry holds positional fields: 0 the output path, 1 the
					// source type, 2 the page count, 3 the item rc, 4 the index in the source
					// list. The third argument of each GetInt is the fallback for an absent field.
					for (int n = ini.GetInt("Result", "Files", 0), i = 0; i < n; ++i) {
						string sectionName = $"F_{i}";
						string outf = ini.GetString("Result", sectionName);
						FileType srcf = (FileType)ini.GetInt("Result", sectionName, 401, 1);
						int printedPages = ini.GetInt("Result", sectionName, 0, 2);
						ERetcode thisItrc = (ERetcode)ini.GetInt("Result", sectionName, 1349676613, 3);
						var srcListIdx = ini.GetInt("Result", sectionName, 0, 4);

						var item = new StatisticPrnItem {
							srcFilepath =  flist.GetString(sectionName, "SrcFilepath"),
							filepath =  flist.GetString(sectionName, "Path"),
							pdfFilepath = outf,
							srcf = srcf,
							printedPages = printedPages,
							rc = thisItrc,
							srcListIdx = srcListIdx
						};
						if (thisItrc == ERetcode.rc_Ok)
							printedFiles?.Add(item);
						else
							failedFiles?.Add(item);
					}
					// A partly failed job is flagged with the warning attribute "w" on its record
					// instead of being logged as Ok.
					if (failedFiles?.Count > 0) {
						log?.Warning($"{printedFiles?.Count ?? 0} file(s) printed sucessfully, {failedFiles.Count} failed");
						// r is null when no log is attached.
						if (r != null) r.attr = "w";
					}
					else
						log?.Ok("Ok");
				}
				else {
					log?.Error("Print file list error: " + Func.GetErrorCodeString(rc));
				}
			}
			finally {
				log?.TryRestoreOutput(r);
			}
			return rc;
		}

		public override void LoadCommunicatorSetting(IniFile ini, string section, bool iniFileReadenOk) {
			base.LoadCommunicatorSetting(ini, section, iniFileReadenOk);
		}

		public void LoadPrintSetting(IniFile ini, string section) {
			ps.Load(ini, section);
		}

		public void SavePrintSetting(IniFile ini, string section) {
			ps.SaveTo(ini, section, RememberPrinterNameAndSettings);
		}

		/// <summary>
		/// Reads the Interface options, each with a default; the two template names fall back to
		/// fixed template names.
		/// </summary>
		public override void LoadAdditionalSettings(IniFile ini) {
			base.LoadAdditionalSettings(ini);
			RememberPrinterNameAndSettings = ini.GetBool("Interface", "RememberPrinterNameAndSettings", true);
			RestorePrinterPropertiesOnExit = ini.GetBool("Interface", "RestorePrinterPropertiesOnExit", true);

			PrintCoverPage = ini.GetBool("Interface", "PrintCoverPage", false);
			CoverPageTemplate = ini.GetString("Interface", "CoverPageTemplate", "Filename with Print Conductor logo");
			PrintFolderCoverPage = ini.GetBool("Interface", "PrintFolderCoverPage", false);
			FolderCoverPageTemplate = ini.GetString("Interface", "FolderCoverPageTemplate", "Cover - filename, folder name");
			PrintReportPage = ini.GetBool("Interface", "PrintReportPage", false);
			PrintServicePagesOnly = ini.GetBool("Interface", "PrintServicePagesOnly", false);
		}

		/// <summary>
		/// Writes the same eight Interface keys that LoadAdditionalSettings reads, so a save
		/// followed by a load round-trips them.
		/// </summary>
		public override void SaveAdditionalSettings(IniFile ini) {
			base.SaveAdditionalSettings(ini);
			ini.SetBool("Interface", "RememberPrinterNameAndSettings", RememberPrinterNameAndSettings);
			ini.SetBool("Interface", "RestorePrinterPropertiesOnExit", RestorePrinterPropertiesOnExit);
			ini.SetBool("Interface", "PrintCoverPage", PrintCoverPage);
			ini.SetBool("Interface", "PrintFolderCoverPage", PrintFolderCoverPage);
			ini.SetString("Interface", "CoverPageTemplate", CoverPageTemplate);
			ini.SetString("Interface", "FolderCoverPageTemplate", FolderCoverPageTemplate);
			ini.SetBool("Interface", "PrintReportPage", PrintReportPage);
			ini.SetBool("Interface", "PrintServicePagesOnly", PrintServicePagesOnly);
		}

		/// <summary>
		/// Appends the SHX font options to the Settings section after the base class has filled it.
		/// </summary>
		protected override void OnFillGlobalSettings(IniFile ini) {
			base.OnFillGlobalSettings(ini);
			ini.SetBool("Settings", "TryUseSHXFonts", cad_tryUseSHXFonts);
			ini.SetStringList("Settings", "SHXFontFolders", cad_SHXFontFolders);
		}

		/// <summary>
		/// Each read calls FillPrintFormatsList first, so the caches are filled on first use. Both
		/// branches return the same field, so after a failed query the caller gets whatever the
		/// cache then holds, such as the Unknown placeholder.
		/// </summary>
		public Dictionary<FileType, List<HelperId>> AvailablePrintFormats => FillPrintFormatsList() != ERetcode.rc_Ok ? _availablePrintFormats : _availablePrintFormats;
		private Dictionary<FileType, List<Tuple<AppId, AppStatus>>> NeedInstallApps => FillPrintFormatsList() != ERetcode.rc_Ok ? _needInstallApps : _needInstallApps;
		public List<AppId> AllPossibleApps => FillPrintFormatsList() != ERetcode.rc_Ok ? _allPossibleApps : _allPossibleApps;

		/// <summary>
		/// Asks the command channel for GetPrintFormats only while the cache is empty. Each Result
		/// name F_&lt;type&gt; whose suffix parses as a FileType, ignoring case, maps to its
		/// HelperId list; a bare "F_" or an unparsable suffix is skipped. Then, for each extension
		/// it lists, every possible app whose status is not CanUsed registers the file type it
		/// would unlock in _needInstallApps.
		/// </summary>
		public ERetcode FillPrintFormatsList() {
			if (!_availablePrintFormats.IsNullOrEmpty())
				return ERetcode.rc_Ok;

			var ini = new IniFile();
			ini.SetString("Query", "Verb", "GetPrintFormats");

			var rc = SendCommand(ini);
			if (rc != ERetcode.rc_Ok) {
				log?.Error($"FillPrintFormatsList(): rc={Func.GetErrorCodeString(rc)}\n\n");
				_availablePrintFormats[FileType.Unknown] = new List<HelperId> { HelperId.Unknown };	// for usability
				return rc;
			}
			var formats = ini.EnumNames("Result", "F_");
			if (formats.IsNullOrEmpty()) {
				_availablePrintFormats[FileType.Unknown] = new List<HelperId> { HelperId.Unknown };
				// An empty result also leaves the placeholder, but reports rc_InternalError.
				return ERetcode.rc_InternalError;
			}
			foreach (var x in formats) {
				if (x.Length > 2  &&  Enum.TryParse($"{x.Substring(2)}", true, out FileType ft))
					_availablePrintFormats[ft] = ini.GetEnumList<HelperId>("Result", x);
			}

			// When GetEnumList yields null, _allPossibleApps becomes null, the loop is skipped and
			// AllPossibleApps returns null.
			_allPossibleApps = ini.GetEnumList<AppId>("Result", "AllPossibleApps")?.ToList();
			if (_allPossibleApps != null)
				foreach (var x in _allPossibleApps) {
					var ai = appInfo.GetAppInfo(x);
					if (ai != null  &&  ai.status != AppStatus.CanUsed)
						foreach (var z in ai.exts.Split(';')) {
							if (fileInfo.GetFileType(z, out var ft) == ERetcode.rc_Ok) {
								if (!_needInstallApps.ContainsKey(ft))
									_needInstallApps.Add(ft, new List<Tuple<AppId, AppStatus>>());
								_needInstallApps[ft].Add(new Tuple<AppId, AppStatus>(x, ai.status)); }
						}
				}
			return ERetcode.rc_Ok;
		}

		/// <summary>
		/// True only when the file type is recognised and has a print format. Otherwise needApp and
		/// rc come from the first app listed for that type in the install cache: WrongVersion maps
		/// to rc_CantPrint_NeedUpdApp and any other status to rc_CantPrint_NeedInstApp. With no app
		/// listed, rc stays rc_UnsupportedFileType.
		/// </summary>
		public bool CanPrintFile(string filepath, out FileType fileType, out AppId needApp, out ERetcode rc) {
			needApp = AppId.Unknown;
			rc = ERetcode.rc_UnsupportedFileType;
			if (GetFileType(filepath, fileInfo, out fileType) == ERetcode.rc_Ok) {
				if (AvailablePrintFormats.ContainsKey(fileType)) {
					rc = ERetcode.rc_Ok;
					return true; }
				if (NeedInstallApps.ContainsKey(fileType))
					foreach (var x in NeedInstallApps[fileType]) {
						needApp = x.Item1; rc = x.Item2 == AppStatus.WrongVersion ? ERetcode.rc_CantPrint_NeedUpdApp : ERetcode.rc_CantPrint_NeedInstApp; break;
					}
			}
			return false;
		}

		public bool PrintReportPage { get; set; }
		public bool PrintCoverPage { get; set; }
		public bool PrintFolderCoverPage { get; set; }
		public bool PrintServicePagesOnly { get; set; }

		#region Directives for the 'separated' mode

		/// <summary>
		/// Saves the current settings, then loads a reduced set for a report page. That set has the
		/// printer name, raw devmode and additional paper size from the saved copy, the report tray
		/// (or the document tray when set to AsInDocument) and forced simplex. tmpIni has no C_Save
		/// entries, so the communicator settings are reloaded from an empty section. Returns the
		/// snapshot for RestoreSettings.
		/// </summary>
		public IniFile SetSettingsForReportPage() {
			IniFile saveIni = new IniFile();
			SaveCommunicatorSetting(saveIni, "C_Save");
			SavePrintSetting(saveIni, "P_Save");
			IniFile tmpIni = new IniFile();
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "PrinterName");
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "PrinterRawDevmode");
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "AdditionalPaperSize");
			if (ps.paperSourceForReport == SourceTrayId.AsInDocument)
				tmpIni.SetInt("P_Save", "SourceTrayID", (int)ps.paperSourceForDocument);
			else
				tmpIni.SetInt("P_Save", "SourceTrayID", (int)ps.paperSourceForReport);

			tmpIni.SetInt("P_Save", "DuplexMode", (int)Duplex.Simplex);  // Force SimplexMode
			LoadCommunicatorSetting(tmpIni, "C_Save", true);
			LoadPrintSetting(tmpIni, "P_Save");
			return saveIni;
		}

		/// <summary>
		/// Same steps as SetSettingsForReportPage but with the cover tray, and DuplexMode is not
		/// written.
		/// </summary>
		public IniFile SetSettingsForCoverPage() {
			IniFile saveIni = new IniFile();
			SaveCommunicatorSetting(saveIni, "C_Save");
			SavePrintSetting(saveIni, "P_Save");
			IniFile tmpIni = new IniFile();
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "PrinterName");
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "PrinterRawDevmode");
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "AdditionalPaperSize");
			if (ps.paperSourceForCovers == SourceTrayId.AsInDocument)
				tmpIni.SetInt("P_Save", "SourceTrayID", (int)ps.paperSourceForDocument);
			else
				tmpIni.SetInt("P_Save", "SourceTrayID", (int)ps.paperSourceForCovers);

			LoadCommunicatorSetting(tmpIni, "C_Save", true);
			LoadPrintSetting(tmpIni, "P_Save");
			return saveIni;
		}


		/// <summary>
		/// Same steps with the folder cover tray; DuplexMode is not written here either.
		/// </summary>
		public IniFile SetSettingsForFolderCoverPage() {
			IniFile saveIni = new IniFile();
			SaveCommunicatorSetting(saveIni, "C_Save");
			SavePrintSetting(saveIni, "P_Save");
			IniFile tmpIni = new IniFile();
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "PrinterName");
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "PrinterRawDevmode");
			tmpIni.CopyEntryFrom(saveIni, "P_Save", "AdditionalPaperSize");
			if (ps.paperSourceForFolderCover == SourceTrayId.AsInDocument)
				tmpIni.SetInt("P_Save", "SourceTrayID", (int)ps.paperSourceForDocument);
			else
				tmpIni.SetInt("P_Save", "SourceTrayID", (int)ps.paperSourceForFolderCover);
			LoadCommunicatorSetting(tmpIni, "C_Save", true);
			LoadPrintSetting(tmpIni, "P_Save");
			return saveIni;
		}

		/// <summary>
		/// Takes a snapshot returned by one of the SetSettingsFor methods and reads the same C_Save
		/// and P_Save sections they wrote.
		/// </summary>
		public void RestoreSettings(IniFile from) {
			LoadCommunicatorSetting(from, "C_Save", true);
			LoadPrintSetting(from, "P_Save");
		}

		#endregion

		#region Cover pages
		/// <summary>
		/// Lists the files matching *.htm* directly in the coverpages folder beside the executing
		/// assembly, and returns their names without extension and with a capitalised first letter.
		/// Any failure, such as a missing folder, returns null.
		/// </summary>
		public string[] EnumCoverPages() {
			try {
				string[] files = LongDirectory.GetFiles(
					LongPath.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\coverpages", "*.htm*", SearchOption.TopDirectoryOnly);
				for (int i = 0; i < files.Length; i++)
					files[i] = LongPath.GetFileNameWithoutExtension(files[i]).CapitalizeFirstLetter();
				return files;
			} catch {
				// ignored
			}
			return null;
		}
		#endregion
	}
}
