/*
 * Builds one combined print job. AddFile converts each source to PDF in a private temporary folder
 * and appends F_i sections to a job IniFile, optionally each preceded by a generated cover page.
 * Print then hands the whole list to Printer.PrintFileList. fidx numbers the sections across all
 * AddFile calls and Print sends that count, so files must be added before Print. Cleanup deletes
 * the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Windows.Interop;
using Utils;
using System.Windows;

namespace TaskProcessor.Communicator {
	public class SinglePrintJob {
		private IniFile jobIni;
		private readonly string processingFolder;
		/// <summary>
		/// Next free F_ section number in jobIni; cover pages, documents, attachments and copy
		/// clones all take their numbers from it.
		/// </summary>
		private int fidx;
		private Printer tpp;

		public SinglePrintJob(Printer tpp) {
			this.tpp = tpp;
			processingFolder = Func.GetUniqueFolder(tpp.TempFolderPath, "SPJ", true);
			jobIni = new IniFile();
			fidx = 0;
		}

		public void Cleanup() {
			Func.DeleteFolder(processingFolder);
		}

		/// <summary>
		/// Sets tpp.convertAttachments from the attachment print mode for the conversion, then
		/// restores it. A page range from separateSettings goes to the conversion, which is why it
		/// is removed from each copied settings section. A failure returns at once and leaves the
		/// sections added so far in jobIni.
		/// </summary>
		public ERetcode AddFile(string filepath, string archive, string htmlTemplate, IniFile separateSettings, IniFile macrosInfo) {
			var rc = ERetcode.rc_UndefinedError;
		
			var onlyPrintEmbFiles = tpp.convertAttachments;
			if (tpp.ps.printAttachments == PrintAttachments.Ignore)
				tpp.convertAttachments = TreatAttachments.Ignore;
			else
				tpp.convertAttachments = TreatAttachments.Separate;

			var extraSettings = new IniFile();
			extraSettings.SetBool("Query", "GetDetailedInfo", true);
			var extractPages = separateSettings?.GetString("Query", "PageRange", null);
			if (extractPages != null) extraSettings.SetString("Query", "PageRange", extractPages);

			rc = tpp.ConvertFile(new FileSource(filepath, archive, -1), processingFolder, FileType.Pdf, out var resIni, extraSettings);
			tpp.convertAttachments = onlyPrintEmbFiles;

			if (rc == ERetcode.rc_Ok) {
				// F_ entries are the converted PDFs; E_ entries are attachment source names,
				// matched below by file name without extension.
				var lst = resIni.GetStringEntriesList("Result", "F_");
				if (lst.IsNullOrEmpty())
					return ERetcode.rc_FileListIsEmpty;
				var lstEmb = resIni.GetStringEntriesList("Result", "E_");
				int bPIdx = 0;
				// With attachments first, the main document (index 0) is moved to the end, the
				// attachments keeping their order, and bPIdx follows it so the cover and source
				// names still go to the main document.
				if (tpp.ps.printAttachments == PrintAttachments.BeforeMainDocument && lst.Count > 1) {
					lst.Add(lst[0]); lst.RemoveAt(0); bPIdx = lst.Count - 1; }
				for (int i = 0; i < lst.Count; i++) {
					if (tpp.PrintCoverPage) {
						// Only the main document's cover gets the source path; attachments pass
						// null, so CreateCoverPage falls back to the PDF path.
						rc = CreateCoverPage(lst[i], bPIdx == i ? filepath : null, htmlTemplate, separateSettings);
						if (rc != ERetcode.rc_Ok)
							return rc;
					}
					var currSection = $"F_{fidx++}";
					jobIni.SetString(currSection, "Path", lst[i]);
					if (bPIdx == i) {
						jobIni.SetString(currSection, "SrcFilepath", filepath);
						jobIni.SetString(currSection, "SrcFilename", LongPath.GetFileName(filepath));
					}
					else {
						var attachmentName = LongPath.GetFileNameWithoutExtension(lst[i]);
						// Matching ignores case, and when no E_ entry matches, no SrcFilename is
						// written.
						var srcFilename =  lstEmb?.Find(x => LongPath.GetFileNameWithoutExtension(x).Equals(attachmentName, StringComparison.InvariantCultureIgnoreCase));
						if (!srcFilename.IsNullOrEmpty())
							jobIni.SetString(currSection, "SrcFilename", LongPath.GetFileName(srcFilename));
					}
					// Each item gets its own copy of the settings, renamed to its section.
					if (separateSettings != null) {
						var ss = separateSettings.Clone();
						ss.RemoveEntry("Query", "PageRange");
						ss.RenameSection("Query", currSection);
						jobIni.Add(ss); }
					if (macrosInfo != null) {
						var mi = macrosInfo.Clone();
						mi.RenameSection("MacrosInfo", currSection);
						jobIni.Add(mi); }
					// A Copies value in the section's own settings overrides the printer default.
					var copies = jobIni.GetInt(currSection, "Copies", tpp.ps.copies);
					// With a cover for each copy, the item is set to one copy, then its cover
					// (F_{fidx-2}, written just before it) and the item are each cloned copies-1
					// times. Example: cover F_3, document F_4 and copies 3 give F_5 cover, F_6
					// document, F_7 cover, F_8 document, each document at one copy.
					if (tpp.PrintCoverPage  &&  copies > 1  &&  tpp.ps.coverPageMode == CoverPageMode.CoverForEachCopy) {
						jobIni.SetInt(currSection, "Copies", 1);
						var tpSection = $"F_{fidx-2}";
						for (int j = 0; j < copies-1; j++) {
							var s = jobIni.Clone(tpSection);
							s.RenameSection(tpSection, $"F_{fidx++}");
							jobIni.Add(s);
							s = jobIni.Clone(currSection);
							s.RenameSection(currSection, $"F_{fidx++}");
							jobIni.Add(s); }	}
				}
			}
			return rc;
		}

		/// <summary>
		/// Writes the expanded HTML template to a temp file, or uses the path after a leading * as
		/// it is. It converts that file to PDF at the additional paper size and adds it as an F_
		/// section marked ThisIsAdditionalPage. Exceptions are swallowed and the last rc is
		/// returned; the temp HTML is deleted unless it came from a * path.
		/// </summary>
		private ERetcode CreateCoverPage(string filepath, string srcFilepath, string coverPageTemplate, IniFile separateSettings) {
			var tpFilepath = (string)null;
			var rc = ERetcode.rc_UndefinedError;
			try {
				if (coverPageTemplate.StartsWith("*"))
					tpFilepath = coverPageTemplate.TrimStart('*');
				else {
					tpFilepath = LongPath.Combine(tpp.TempFolderPath, LongPath.GetFileNameWithoutExtension(filepath) + ".cover.html");

					// Macros see the source path when one is given, else the PDF's own path;
					// custom text and copies come from the item settings, with copies defaulting
					// to 1.
					var macrosWrapper = new MacrosWrapper { srcFilepath = srcFilepath ?? filepath };
					if (separateSettings != null) {
						macrosWrapper.customText = separateSettings.GetString("Query", "CustomText", "");
						macrosWrapper.copies = separateSettings.GetInt("Query", "Copies", 1);     }
					var content = macrosWrapper.Expand(coverPageTemplate);
					LongFile.WriteAllText(tpFilepath, content, Encoding.UTF8);
				}
				var ini = new IniFile();
				var pdf_SS = new Pdf_SaveSettings();
				pdf_SS.PageCreationWidth = tpp.ps.additionalPaperSize.inchX;
				pdf_SS.PageCreationHeight = tpp.ps.additionalPaperSize.inchY;
				pdf_SS.Set(ini, pdf_SS.SectionName);
				rc = tpp.ConvertFile(new FileSource(tpFilepath, null, -1), processingFolder, FileType.Pdf, out var resIni, ini);
				if (rc == ERetcode.rc_Ok) {
					var currSection = $"F_{fidx++}";
					jobIni.SetString(currSection, "Path", resIni.GetString("Result", "F_0"));
					jobIni.SetString(currSection, "SrcFilename", LongPath.GetFileName(tpFilepath));
					jobIni.SetBool(currSection, "ThisIsAdditionalPage", true);
					return ERetcode.rc_Ok;
				}
			} catch {
				// ignored
			}
			finally {
				if (!coverPageTemplate.StartsWith("*"))
					Func.DeleteFile(tpFilepath);
			}
			return rc;
		}

		/// <summary>
		/// Records the item count. A new print session is requested only when the flag is set, and
		/// the ref flag is then cleared, so a caller passing one variable through several jobs
		/// starts a session only with the first.
		/// </summary>
		public ERetcode Print(List<StatisticPrnItem> printedFiles, List<StatisticPrnItem> failedFiles, ref bool startPrintSession) {
			jobIni.SetInt("Query", "FileListItems", fidx);
			if (startPrintSession) {
				jobIni.SetBool("Query", "StartPrintSession", true);
				startPrintSession = false;
			}
			return tpp.PrintFileList(jobIni, printedFiles, failedFiles);
		}
	}
}
