/*
 * Prints one file described by the "Query" section of an ini, optionally with cover pages and with
 * the attachments of that file, and writes a "Result" ini that lists each printed file with its
 * type and page count. PrintFile runs first for each request and stores the copy count, cover-page
 * mode, cover template and a clone of the request ini in fields. PrintCoverPage,
 * TryPrintAttachments, PrintFile1 and Tp_Print then read those fields. PrintFile1 gets an ordered
 * helper chain from the cached FormatsAndHelpers map, filtered by GetPrintHelpersForFormat, and
 * tries each helper until one prints. The IF_PdfConverter and IF_PrintTextWatermark entries first
 * convert the file to PDF or TIFF in temporary folders and print the outputs with a second chain;
 * those folders are deleted when PrintFile1 ends.
 */
using FCTaskProc;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Windows;
using TaskProcessor;
using Utils;

using HelperList = System.Collections.Generic.List<Utils.HelperId>;

namespace TaskLauncher
{
	/// <summary>
	/// The copies, cpm, printCoverPage, coverPageTemplate and originalIni fields hold the settings
	/// of the request that last entered PrintFile, so an instance serves one print request at a
	/// time.
	/// </summary>
	internal class PrintWrapper
	{
		MainWindow mw;
		MainWindow.TPLog log;

		/// <summary>
		/// Snapshot of the request ini taken before attachments are printed, because attachment
		/// printing rewrites Filepath and Copies in the working ini; it is also the source for
		/// printer name, devmode, trays, custom text, macro info and MaxCopiesPerJob.
		/// </summary>
		IniFile originalIni;
		int copies;
		/// <summary>
		/// May be lowered from CoverForEachCopy to OneCoverForAllCopies in PrintFile when a
		/// per-copy cover would make no difference.
		/// </summary>
		CoverPageMode cpm;
		bool printCoverPage;
		string coverPageTemplate;
        /// <summary>
        /// PrinterName is updated per request; GetPrintHelpersForFormat compares the requested
        /// duplex and tray with this printer's Duplex and default paper source.
        /// </summary>
        PrinterSettings printerSettings = new PrinterSettings();

        /// <summary>
        /// Needs the application's main window to be a MainWindow; otherwise mw is null and reading
        /// mw.log throws.
        /// </summary>
        internal PrintWrapper()
		{
			mw = Application.Current.MainWindow as MainWindow;
			log = mw.log;
		}

		/// <summary>
		/// Built on the first read and cached, so helpers enabled or disabled later are not
		/// reflected. The build has three passes: native print formats of each enabled helper, then
		/// IF_PdfConverter appended for every non-PDF type that can be converted to PDF, then
		/// reordering per type.
		/// </summary>
		internal Dictionary<FileType, HelperList> FormatsAndHelpers
		{
			get
			{
				if (_formatsAndHelpers == null)
				{
					_formatsAndHelpers = new Dictionary<FileType, HelperList>();

					foreach (var hid in mw.GetEnabledHelperIdList())
					{
						// checkInstalledApps is set, so a helper whose external application is
						// missing lists fewer source formats or none.
						var hi = new ITaskProc.CHelperInfo
						{
							procedureID = ITaskProc.EProcID.PRINT,
							checkInstalledApps = true,
						};

						if (mw.tpImpl.GetHelperInfo(hid, ref hi) == ERetCode.eOK)
						{
							foreach (FileType ft in Enum.GetValues(typeof(FileType)))
							{
								if (hi.srcFilesList?.Contains(ft) == true)
								{
									if (!_formatsAndHelpers.ContainsKey(ft))
										_formatsAndHelpers[ft] = new HelperList();

									_formatsAndHelpers[ft].Add((HelperId)hid);
								}
							}
						}
					}

					// Add dstFormat PDF for all other formats
					foreach (FileType ft in Enum.GetValues(typeof(FileType)))
					{
						// Because this pass runs after the native helpers are added,
						// IF_PdfConverter sits last in each list until the ordering pass moves it.
						if (ft != FileType.Pdf &&
							mw.CanConvert(ft, FileType.Pdf))
						{
							if (!_formatsAndHelpers.ContainsKey(ft))
								_formatsAndHelpers[ft] = new HelperList();

							_formatsAndHelpers[ft].Add(HelperId.IF_PdfConverter);
						}
					}

					// Order
					foreach (var kvpFilesAndHelpers in _formatsAndHelpers)
					{
						// Lists with a single helper need no order. For longer lists,
						// OrderByPriority moves the named helpers that are present to the front in
						// the given order.
						var helpers = kvpFilesAndHelpers.Value;
						if (helpers.Count > 1)
						{
							var ft = kvpFilesAndHelpers.Key;
							switch (ft)
							{
								case FileType.Text:
								case FileType.Log:
								case FileType.Rtf:
								case FileType.Odt:
									OrderByPriority(helpers,
										HelperId.A_Notepad,
										HelperId.Fcsm,
										HelperId.Oss,
										HelperId.IF_PdfConverter,
										HelperId.IF_PrintTextWatermark);
									break;
								case FileType.Xls:
								case FileType.Xlsx:
								case FileType.Ods:
									OrderByPriority(helpers,
										HelperId.Tf3V2,
										HelperId.Fcsm,
										HelperId.Oss,
										HelperId.Ole,
										HelperId.Excel);
									break;
								case FileType.Doc:
								case FileType.DocX:
                                    OrderByPriority(helpers,
                                        HelperId.Tf3V2,
                                        HelperId.Fcsm,
                                        HelperId.Oss,
										HelperId.Ole,
                                        HelperId.IF_PdfConverter);
                                    break;
								case FileType.Pdf:
									OrderByPriority(helpers,
										HelperId.IF_PrintTextWatermark,
										HelperId.Fcsm,
										HelperId.Oss,
										HelperId.IF_PdfConverter,
										HelperId.A_Notepad);
									break;
								case FileType.Vsd:
								case FileType.Vsdx:
									OrderByPriority(helpers,
										HelperId.Fcsm,
										HelperId.Oss,
										HelperId.Visio);
									break;
								case FileType.Mpp:
								case FileType.Mpt:
									OrderByPriority(helpers,
										HelperId.Fcsm,
										HelperId.Oss,
										HelperId.MSProject);
									break;
								default:
									// Raster types get their own order; every other type keeps the
									// order in which helpers were added.
									if (Utils.FilesInfo.IsRaster(kvpFilesAndHelpers.Key))
									{
										OrderByPriority(helpers,
											HelperId.IF_PrintTextWatermark,
											HelperId.Fcsm,
											HelperId.IF_PdfConverter,
											HelperId.Ole);
									}
									break;
							}
						}
					}
				}

				return _formatsAndHelpers;
			}
		}

		Dictionary<FileType, HelperList> _formatsAndHelpers = null;

		/// <summary>
		/// Steps run in a fixed order: attachments first (if requested), cover page and main
		/// document, attachments last (if requested), then the result. The first failing step
		/// returns its code at once and leaves result unchanged. On success the caller's ini is
		/// cleared and refilled with the result, and result receives its text.
		/// </summary>
		internal Utils.ERetcode PrintFile(Utils.IniFile ini, ref string result, ref string errorDetails)
		{
			string prnName = ini.GetString("Query", "PrinterName", "");
			// PrinterName is assigned only when the name changes.
			if (printerSettings.PrinterName != prnName)
				printerSettings.PrinterName = prnName;

            printCoverPage = ini.GetBool("Query", "PrintCoverPage", false);
			// When cover pages are off the template is null, and PrintCoverPage then prints
			// nothing.
			coverPageTemplate = printCoverPage ? ini.GetBlob("Query", "CoverPageTemplate")?.ToUnicodeString("") : null;

			var printAttachments = (Utils.PrintAttachments)ini.GetInt("Query", "PrintAttachments", (int)Utils.PrintAttachments.AfterMainDocument);
			// Service pages only means that cover pages are printed while the main document and
			// every attachment are skipped.
			bool bPrintServicePagesOnly = ini.GetBool("Query", "PrintServicePagesOnly", false);
			if (bPrintServicePagesOnly) // bPrintServicePagesOnly --> no print attachments
				printAttachments = PrintAttachments.Ignore;

			copies = ini.GetInt("Query", "Copies", 1);
			cpm = (CoverPageMode)ini.GetInt("Query", "CoverPageMode", 0);
			// A cover for each copy only matters with several copies and a usable template.
			// Example: Copies=3 with a template prints cover, document, cover, document, cover,
			// document, each document with Copies=1.
			if (cpm == CoverPageMode.CoverForEachCopy)
			{
				if (copies == 1 || !printCoverPage || coverPageTemplate.IsNullOrEmpty())
					cpm = CoverPageMode.OneCoverForAllCopies;
			}

			string filepath = ini.GetString("Query", "Filepath", "");

			originalIni = ini.Clone();
			// Each successful print, covers included, adds (printed path, file type, pages); the
			// list becomes the result sections.
			var stat = new List<Tuple<string, FileType, int>>();
			int attCount = 0;
			Utils.ERetcode rc = Utils.ERetcode.rc_Error;

			if (printAttachments == Utils.PrintAttachments.BeforeMainDocument ||
				printAttachments == Utils.PrintAttachments.PrintOnlyAttachments)
			{
				// attCount reports how many attachments the file has; PrintOnlyAttachments uses it
				// below to detect an empty list.
				rc = TryPrintAttachments(ini, stat, ref errorDetails, out attCount);

				if (rc != Utils.ERetcode.rc_Ok)
					return rc;

				ini = originalIni.Clone();
			}

			if (printAttachments == Utils.PrintAttachments.PrintOnlyAttachments)
			{	
				// With PrintOnlyAttachments the cover and the main document are skipped, and a
				// file without attachments fails with rc_FileListIsEmpty.
				if (attCount == 0)
					return Utils.ERetcode.rc_FileListIsEmpty;
			}
			else if (printCoverPage && cpm == CoverPageMode.CoverForEachCopy)
			{
				// Copies is forced to 1 so each pass prints one copy after its own cover; the real
				// count is restored after the loop for the attachments that may follow.
				ini.SetInt("Query", "Copies", 1);
				for (int i = 0; i < copies; i++)
				{
					rc = PrintCoverPage(filepath, stat, ref errorDetails);
					if (rc != Utils.ERetcode.rc_Ok)
						return rc;
					if (!bPrintServicePagesOnly)
					{
						rc = PrintFile1(ini, stat, ref errorDetails);
						if (rc != Utils.ERetcode.rc_Ok)
							return rc;
					}
				}
				ini.SetInt("Query", "Copies", copies);
			}
			else
			{
				if (printCoverPage)
				{
					rc = PrintCoverPage(filepath, stat, ref errorDetails);
					if (rc != Utils.ERetcode.rc_Ok)
						return rc;
				}
				if (!bPrintServicePagesOnly)
				{
					rc = PrintFile1(ini, stat, ref errorDetails);
					if (rc != Utils.ERetcode.rc_Ok)
						return rc;
				}
			}

			if (printAttachments == Utils.PrintAttachments.AfterMainDocument)
			{
				// ini still holds the main document's Filepath here, because PrintFile1 only reads
				// it.
				rc = TryPrintAttachments(ini, stat, ref errorDetails, out attCount);

				if (rc != Utils.ERetcode.rc_Ok)
					return rc;
			}

			// Making result
			ini.Clear();
			ini.SetInt("Result", "Retcode", (int)rc);
			ini.SetInt("Result", "PrintedFiles", stat.Count);
			int i_ = 0;
			foreach (var tuple in stat)
			{
				// Sections are F_0, F_1, … in print order, matching PrintedFiles.
				string sectionName = string.Format("F_{0}", i_++);
				// A path other than the request's (a cover page, an extracted attachment or a
				// converted output) is reported as its file name inside the source file's folder,
				// e.g. request C:\in\a.msg and printed temp\x\b.pdf give C:\in\b.pdf.
				if (filepath == tuple.Item1)
					ini.SetString(sectionName, "Path", tuple.Item1);
				else
					ini.SetString(sectionName, "Path", Utils.LongPath.Combine(Utils.LongPath.GetDirectoryName(filepath), Utils.LongPath.GetFileName(tuple.Item1)));
				ini.SetInt(sectionName, "Type", (int)tuple.Item2);
				ini.SetInt(sectionName, "Pages", tuple.Item3);
			}

			result = ini.ToString();
			return Utils.ERetcode.rc_Ok;
		}

		/// <summary>
		/// Returns rc_Ok without printing when covers are off or the template is empty. A template
		/// starting with "*" names an existing file, printed as is; any other template is expanded
		/// by MacrosWrapper, written as UTF-8 HTML into the temp folder, printed and deleted. Only
		/// page 1 is printed, and no Copies key is set, so each call prints one cover. An exception
		/// is appended to errorDetails and gives rc_InternalError.
		/// </summary>
		private Utils.ERetcode PrintCoverPage(string filepath, List<Tuple<string, FileType, int>> stat, ref string errorDetails)
		{
			if (!printCoverPage || coverPageTemplate.IsNullOrEmpty())
				return Utils.ERetcode.rc_Ok;

			var rc = Utils.ERetcode.rc_InternalError;
			string tmpcp_filepath = null;

			try
			{
				#region MyRegion

				
				if (coverPageTemplate.StartsWith("*"))
				{
					tmpcp_filepath = coverPageTemplate.TrimStart(new char[] { '*' });
				}
				else
				{
					// The cover file is named after the file it precedes, e.g. report.docx gives
					// report.cover.html, so attachment covers get their own names.
					tmpcp_filepath = Utils.LongPath.Combine(mw.tempFolderPath, Utils.LongPath.GetFileNameWithoutExtension(filepath) + ".cover.html");

					string tmpText = new MacrosWrapper() 
					{
						srcFilepath = filepath,
						customText = originalIni.GetString("Query", "CustomText", ""),
						copies = copies
					}.Expand(coverPageTemplate);
					
					
					Utils.LongFile.WriteAllText(tmpcp_filepath, tmpText, Encoding.UTF8);
				}


				// A fresh ini is used so no page range, copy count or edit of the main document
				// applies to the cover.
				var ini = new IniFile();
				ini.SetString("Query", "Filepath", tmpcp_filepath);
				// ThisIsAdditionalPage makes ConvertFileToFileTypeInOwnTempFolder size converted
				// pages from AdditionalPaperSize.
				ini.SetBool("Query", "ThisIsAdditionalPage", true);
				ini.SetString("Query", "PageRange", "1");
				ini.CopyEntryFrom(originalIni, "Query", "PrinterName");
				ini.CopyEntryFrom(originalIni, "Query", "PrinterRawDevmode");
				// CoversTrayID AsInDocument means the cover uses the document's SourceTrayID
				// (default PageSizeBased); any other value is a separate cover tray.
				var coversTrayID = (SourceTrayId)originalIni.GetInt("Query", "CoversTrayID", (int)SourceTrayId.AsInDocument);
				if (coversTrayID == SourceTrayId.AsInDocument) // default --> belongs to settings
					ini.SetInt("Query", "SourceTrayID", originalIni.GetInt("Query", "SourceTrayID", (int)SourceTrayId.PageSizeBased));
				else // stored separate
					ini.SetInt("Query", "SourceTrayID", (int)coversTrayID);
				ini.CopyEntryFrom(originalIni, "Query", "AdditionalPaperSize");
				// The return inside try still runs the finally block, so the generated file is
				// deleted after printing.
				return PrintFile1(ini, stat, ref errorDetails);
				#endregion
			}
			catch (Exception ex)
			{
				errorDetails += ex.ToString() + "\n";
			}
			finally
			{
				// Only a generated cover is deleted; a file named with "*" belongs to whoever
				// supplied it.
				if (!coverPageTemplate.StartsWith("*"))
					Utils.Func.DeleteFile(tmpcp_filepath);
			}

			return rc;
		}

		/// <summary>
		/// Reads PrintAttachments from the ini itself, so Ignore returns rc_Ok with attCount 0.
		/// Only files that can carry attachments are opened; they are extracted into a temp folder,
		/// which is deleted in finally. Each entry is printed with the same cover logic as the main
		/// document. Filepath and Copies in ini are left changed, so the caller must restore ini.
		/// Exceptions are logged and give rc_InternalError.
		/// </summary>
		private Utils.ERetcode TryPrintAttachments(IniFile ini, List<Tuple<string, FileType, int>> stat, ref string errorDetails, out int attCount)
		{
			attCount = 0;

			var printAttachments = (Utils.PrintAttachments)ini.GetInt("Query", "PrintAttachments", (int)Utils.PrintAttachments.AfterMainDocument);
			if (printAttachments == Utils.PrintAttachments.Ignore)
				return Utils.ERetcode.rc_Ok;

			string tempFolder = null;
			var retcode = Utils.ERetcode.rc_Ok;

			try
			{
				string srcFilePath = ini.GetString("Query", "Filepath", "");

				if (FilesInfo.CanHasAttachments(srcFilePath))
				{
					// attCount comes from this count, so it can be positive even when extraction
					// later yields no entries.
					attCount = mw.GetAttachmentsCount(srcFilePath, ini);
					if (attCount > 0)
					{
						List<Utils.Archive.Entry> srcEntries = null;

						// putMainDocFilenameBeforeItsAttachmentsInList is false only when
						// attachments are printed before the main document.
						retcode = mw.ExtractContentToTempFolder(
							srcFilePath,
							ini.GetStringList("Query", "SrcPwd"),
							out tempFolder,
							out srcEntries,
							ini.GetStringList("Query", "ExtractIncludeMask"),
							ini.GetStringList("Query", "ExtractExcludeMask"),
							sortAttachments: (Utils.SortAttachments)ini.GetInt("Query", "SortAttachments", (int)Utils.SortAttachments.Name),
							putMainDocFilenameBeforeItsAttachmentsInList: printAttachments != Utils.PrintAttachments.BeforeMainDocument);
						// An extraction error returns its code; an empty entry list returns rc_Ok
						// with nothing printed.
						if (retcode != Utils.ERetcode.rc_Ok || srcEntries.IsNullOrEmpty())
							return retcode;

						foreach (var e in srcEntries)
						{
							// Same per-copy cover scheme as in PrintFile, applied to each
							// attachment separately.
							if (printCoverPage && cpm == CoverPageMode.CoverForEachCopy)
							{
								ini.SetInt("Query", "Copies", 1);
								for (int i = 0; i < copies; i++)
								{
									retcode = PrintCoverPage(e.path, stat, ref errorDetails);
									if (retcode != Utils.ERetcode.rc_Ok)
										return retcode;
									ini.SetString("Query", "Filepath", e.path);
									retcode = PrintFile1(ini, stat, ref errorDetails);
									if (retcode != Utils.ERetcode.rc_Ok)
										return retcode;
								}
								ini.SetInt("Query", "Copies", copies);
							}
							else
							{
								if (printCoverPage)
								{
									retcode = PrintCoverPage(e.path, stat, ref errorDetails);
									if (retcode != Utils.ERetcode.rc_Ok)
										return retcode;
								}
								ini.SetString("Query", "Filepath", e.path);
								retcode = PrintFile1(ini, stat, ref errorDetails);
								if (retcode != Utils.ERetcode.rc_Ok)
									return retcode;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error(ex.ToString() + "\n");
				retcode = Utils.ERetcode.rc_InternalError;
			}
			finally
			{
				Utils.Func.DeleteFolder(tempFolder);
			}

			return retcode;
		}

		/// <summary>
		/// Prints one file with its helper chain and returns the last helper's code. The chain
		/// stops on success, a wrong password, a helper that forbids trying another, or the last
		/// helper. Temp folders created by conversions are deleted in finally whatever the outcome.
		/// Early returns and exceptions skip the console report and UI refresh at the end.
		/// </summary>
		private Utils.ERetcode PrintFile1(IniFile ini, List<Tuple<string, FileType, int>> stat, ref string errorDetails)
		{
			var tStart = System.DateTime.Now;
			var rc = Utils.ERetcode.rc_Error;
			var tempFolders = new List<string>();

			try
			{
				string filepath = ini.GetString("Query", "Filepath", "");
				// An empty Filepath gives rc_InvalidParameter before any helper lookup.
				if (filepath.IsNullOrEmpty())
					return Utils.ERetcode.rc_InvalidParameter;

				mw.fileInfo.GetFileType(filepath, out FileType sft, false);

				// Get and check helpers
				HelperList hlpList;
				// The empty suffix marks this as the first chain in the log; chains for converted
				// outputs use "2".
				rc = GetHelpersListAccordingToSettings(sft, out hlpList, "", ref stat, ini, ref tempFolders);
				if (rc != Utils.ERetcode.rc_Ok)
				{
					log.Warning("TL.\"" + Utils.LongPath.GetFileName(filepath) + "\" can't detect print engine\n");
					return rc;
				}
				if (hlpList.IsNullOrEmpty())
				{
					return Utils.ERetcode.rc_UnsupportedFileType;
				}

				log.Info(string.Format("TL.Print \"{0}\" on \"{1}\", Helper={2}\n",
					Utils.PathExtensions.ShortenPathUsingMacros(filepath),
					ini.GetString("Query", "PrinterName", "?"),
					hlpList[0]));

				ITaskProc.Print_DataExchange pde =
					new ITaskProc.Print_DataExchange
					{
						sFile = filepath,
						jobIniFile = null,

						bStartNewPrintSession = ini.GetBool("Query", "StartPrintSession", false),
						
						PrintSettings = GetPrintSettingsFromIni(ini),
						
					};

				// Password
				pde.saPassword.UnionWithCheckNull(
					ini.GetStringList("Query", "SrcPwd")
					);

				// Macros wrapper
				var srcArchive = ini.GetString("Query", "Archive", "");
				// For a file taken from an archive, macros see the path as the archive path joined
				// with the file name.
				pde.mw.srcFilepath = srcArchive.IsNullOrEmpty() ? filepath : Utils.LongPath.Combine(srcArchive, Utils.LongPath.GetFileName(filepath));
                pde.mw.customText = ini.GetString("Query", "CustomText", "");
                pde.mw.copies = copies;
				// The macro list number and set number come from the request snapshot, with
				// defaults -1 and 1.
				pde.mw.listItemNo = originalIni.GetInt("MacrosInfo", "ListItemNo", -1);
                pde.mw.setNo = originalIni.GetInt("MacrosInfo", "SetNo", 1);

				// TrayIdForPages
				var trayIdForPages = ini.Get_StringIntPairsDict("Query", "TrayIdForPages", null);
				// Per-page trays override the settings only when the key holds at least one pair.
				if (!trayIdForPages.IsNullOrEmpty())
                    pde.PrintSettings.TrayIDForPages = trayIdForPages;

				// Defines
				if (pde.PrintSettings.sPrinterName.IsNullOrEmpty())
					return Utils.ERetcode.rc_InvalidParameter;

				// Edit and print
				var editOpers = ini.EnumSections("EditOper_");
				// EditOper_ sections need the watermark helper, so it is moved to the front or
				// inserted there. hlpList is always a new list at this point, so the cached
				// FormatsAndHelpers lists are not changed.
				if (!editOpers.IsNullOrEmpty())
				{
					if (hlpList.Contains(HelperId.IF_PrintTextWatermark))
					{
						OrderByPriority(hlpList, HelperId.IF_PrintTextWatermark);
					}
					else
					{
						hlpList.Insert(0, HelperId.IF_PrintTextWatermark);
					}
				}

				// Main cycle
				var helperIndex = 0;
				foreach (var hid in hlpList)
				{
					++helperIndex;
					// Conversion helpers add their own stat entries per output file; on failure
					// the next helper is tried, on success the loop ends.
					if (hid == HelperId.IF_PdfConverter || hid == HelperId.IF_PrintTextWatermark)
					{
						log.Info(string.Format("({0})Try print using {1}\n", helperIndex, hid));
						rc = CreateRasterPrintAndPrint(filepath, pde, sft, hid, ref stat, ini, ref tempFolders);
						if (rc != Utils.ERetcode.rc_Ok)
							continue;
						else // success
							break;
					}

					// HelperId is cast by its numeric value to the engine's helper ID.
					pde.helperID = (ITaskProc.EHelperID)hid;

					// XL2 takes scale and zoom from the EXCEL section with default
					// FitSheetOnOnePage; every other helper uses Query with default NoScale; zoom
					// defaults to 100 in both.
					if (pde.helperID == ITaskProc.EHelperID.XL2)
					{
						pde.PrintSettings.nScaleMode = (ITaskProc.EScaleMode)ini.GetInt("EXCEL", "ScaleMode", (int)ITaskProc.EScaleMode.FitSheetOnOnePage);
						pde.PrintSettings.nZoomPercent = ini.GetInt("EXCEL", "ZoomLevel", 100);
					}
					else
					{
						pde.PrintSettings.nScaleMode = (ITaskProc.EScaleMode)ini.GetInt("Query", "ScaleMode", (int)ITaskProc.EScaleMode.NoScale);
						pde.PrintSettings.nZoomPercent = ini.GetInt("Query", "ZoomLevel", 100);
					}

					log.Info(string.Format("({0})Try print with {1}\n", helperIndex, hid));
					// Clearing before and appending after keeps only this attempt's helper output
					// in the log.
					log.ClearTPHelperLog();
					rc = Tp_Print(ref pde);
					log.AppendFromTPHelperLog(rc);

					if (rc == Utils.ERetcode.rc_Ok)
					{
						// The entry keeps the original path and detected type with the page count
						// the helper reported.
						stat.Add(new Tuple<string, Utils.FileType, int>(filepath, sft, pde.nPrintedPages));

						break;
					}
					else if (rc == Utils.ERetcode.rc_IncorrectPassword ||
						rc == Utils.ERetcode.rc_IncorrectPassword ||
						!pde.bCanTryAnotherHelper ||
						hid == hlpList.Last())
					{
						break;
					}

					log.Warning("TL.Error: " + Utils.Func.GetErrorCodeString(rc) + "\nTry another helper\n");
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is kept; the result is rc_InternalError.
				errorDetails += "\n" + ex.Message;
				return Utils.ERetcode.rc_InternalError;
			}
			finally
			{
				// Runs after both success and failure, so conversion outputs never outlive this
				// call.
				tempFolders.ForEach(x => Utils.Func.DeleteFolder(x));
			}

			if (rc == Utils.ERetcode.rc_Ok)
			{
				mw.con.Ok(" Ok \n");
				log.Info(string.Format("TL.Time spent: {0:hh\\:mm\\:ss\\.fff}\n", DateTime.Now - tStart));
			}
			else
			{
				mw.con.Error("TL.Error: " + errorDetails + "\n" + Utils.Func.GetErrorCodeString(rc) + "\n");
			}

			mw.ForceRefreshUI();

			return rc;
		}



		/// <summary>
		/// Returns rc_UnsupportedFileType with a null result for a type no helper handles. With
		/// auto-select, each helper is tested against the requested settings; one that lacks a
		/// needed feature is postponed, that is kept but placed after all accepted helpers, and
		/// only its first failing test is logged. Without auto-select the cached order is used
		/// unchanged. In both cases userSelect is then moved to the front if present.
		/// </summary>
		internal Utils.ERetcode GetPrintHelpersForFormat(IniFile ini, Utils.FileType fileType, out List<Utils.HelperId> result, string suffix, bool autoSelectMostSuitableEngine, HelperId userSelect)
		{
			result = null;

			if (!FormatsAndHelpers.ContainsKey(fileType))
				return Utils.ERetcode.rc_UnsupportedFileType;

			result = new List<HelperId>();

			if (autoSelectMostSuitableEngine)
			{
				List<HelperId> postponedHelpers = new List<HelperId>();

				// Filter line by features
				foreach (var hid in FormatsAndHelpers[fileType])
				{
					// IF_PdfConverter skips the feature tests; the settings are checked again on
					// the chain built for its PDF output.
					if (hid == HelperId.IF_PdfConverter) 
					{
						log.Info(string.Format("PrintHelper{0} \"{1}\" accepted\n", suffix, hid));
						result.Add(hid);
						continue;
					}
					
					FCTaskProc.ITaskProc.EDuplexMode eDM
						= (FCTaskProc.ITaskProc.EDuplexMode)ini.GetInt("Query", "DuplexMode", -1);
					// Duplex matters only when a mode is set and differs from the printer's
					// current duplex setting, compared as integers.
					if (eDM != FCTaskProc.ITaskProc.EDuplexMode.NotSet &&
						(int)printerSettings.Duplex != (int)eDM &&
						!HasFeatureForFormat(hid, ITaskProc.EProcID.DUPLEX, fileType))
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: Duplex\n", suffix, hid));
						continue;
					}

					else if (
						ini.GetBool("Query", "PrintAsImage", false) &&
						!HasFeatureForFormat(hid, ITaskProc.EProcID.PRINT_AS_IMAGE, fileType))
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: PrintAsImage\n", suffix, hid));
						continue;
					}

					else if (
						(ini.GetInt("Query", "PaperSizeID", (int)PaperSizeId.AsInPrinter)) is int paperSizeId &&
						paperSizeId != (int)PaperSizeId.AsInPrinter && // user action --> is not default
						paperSizeId != (int)PaperSizeId.PageSizeBased &&// user action --> delegation for print service
						!HasFeatureForFormat(hid, ITaskProc.EProcID.PAPER_SIZE, fileType))
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: PaperSizeID\n", suffix, hid));
						continue;
					}

					else if (
						(ini.GetInt("Query", "SourceTrayID", (int)SourceTrayId.PageSizeBased) is int srcTrayId) &&
						((srcTrayId == (int)SourceTrayId.PageSizeBased && 
							!HasFeatureForFormat(hid, ITaskProc.EProcID.SELECT_SRCTRAY_BY_PAPER_SIZE, fileType)) ||
						(srcTrayId != (int)SourceTrayId.PageSizeBased && // user action --> is not default
							srcTrayId != (int)SourceTrayId.AsInPrinter &&// user action --> delegation for print service
							srcTrayId != printerSettings.DefaultPageSettings.PaperSource.RawKind && 
							!HasFeatureForFormat(hid, ITaskProc.EProcID.SELECT_SRCTRAY, fileType))))
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: SelectSrcTray\n", suffix, hid));
						continue;
					}

					else if (ini.EntryExists("Query", "TrayIdForPages", -1) &&
						!HasFeatureForFormat(hid, ITaskProc.EProcID.PRINT_ON_SEVERAL_SRC_TRAYS, fileType)) 
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: PrintOnSeveralSrcTrays\n", suffix, hid));
						continue;
					}


					else if (
						(ini.GetInt("Query", "ColorMode", -1) == (int)ITaskProc.EPrinterColorMode.GRAYSCALE) &&
						!HasFeatureForFormat(hid, ITaskProc.EProcID.PRINT_IN_GRAYSCALE, fileType))
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: PrintInGrayscale\n", suffix, hid));
						continue;
					}

					else if (
						global::TaskProcessor.Communicator.Tp_PagesCollage.FromIni(ini, "PagesCollage", "").enabled &&
						!HasFeatureForFormat(hid, ITaskProc.EProcID.PDF_PAGE_COLLAGE, fileType))
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: PagesCollage\n", suffix, hid));
						continue;
					}

					else if (
						ini.GetInt("Query", "ScaleMode", (int)ITaskProc.EScaleMode.NoScale) is int px &&
						px == (int)ITaskProc.EScaleMode.ZoomLevel &&
						!HasFeatureForFormat(hid, ITaskProc.EProcID.PRINT_ZOOMLEVEL, fileType))
					{
						postponedHelpers.Add(hid);
						log.Warning(string.Format("PrintHelper{0} \"{1}\" postponed due to: PrintZoomLevel\n", suffix, hid));
						continue;
					}

					result.Add(hid);
					log.Info(string.Format("PrintHelper{0} \"{1}\" accepted\n", suffix, hid));
				}

				// Postponed helpers keep their relative order, e.g. [Tf3V2, Fcsm, Oss] where only
				// Tf3V2 lacks duplex becomes [Fcsm, Oss, Tf3V2].
				result.AddRange(postponedHelpers);
			}
			else
			{
				// A copy, so that OrderByPriority below leaves the cached list in its order.
				result = FormatsAndHelpers[fileType].ToList();
				log.Info("Auto select helpers is disabled");
			}

			// The user's helper goes first even if it was postponed.
			if (result.Contains(userSelect))
				OrderByPriority(result, userSelect);

			{
				string helpers = string.Format("Helpers{0} chain: ", suffix);
				foreach (var hid in result)
					helpers += string.Format("\"{0}\" ", hid);

				log.Info(helpers);
			}

			return Utils.ERetcode.rc_Ok;
		}

		/// <summary>
		/// Queries the engine on every call; true only when the query succeeds and the format is in
		/// the helper's source list for that procedure.
		/// </summary>
		private bool HasFeatureForFormat(HelperId hid, ITaskProc.EProcID pid, FileType ft)
		{
			var hi = new ITaskProc.CHelperInfo
			{
				procedureID = pid,
				checkInstalledApps = true,
			};
			
			return (mw.tpImpl.GetHelperInfo((ITaskProc.EHelperID)hid, ref hi) == ERetCode.eOK) ?
					(hi.srcFilesList?.Contains(ft) == true) : 
					false;
		}

		/// <summary>
		/// Works in place: helpers from order that are in hids are removed and reinserted at the
		/// front in order's sequence, and the rest keep their relative order. Example: hids [Oss,
		/// A_Notepad, Ole, IF_PdfConverter] with order (A_Notepad, Fcsm, Oss, IF_PdfConverter)
		/// gives [A_Notepad, Oss, IF_PdfConverter, Ole]. Names absent from hids are skipped.
		/// </summary>
		private void OrderByPriority(List<HelperId> hids, params HelperId[] order)
		{
			var temp = new List<HelperId>();
			foreach (var h in order)
			{
				if(hids.Contains(h))
				{
					temp.Add(h);
					hids.Remove(h);
				}
			}

			hids.InsertRange(0, temp);
		}

		/// <summary>
		/// Reports the cached FormatsAndHelpers map as F_&lt;type&gt; lists plus every external
		/// application any helper could use, whether installed or not. Success depends only on the
		/// map being non-empty; an empty map gives rc_InvalidParameter and no result text.
		/// </summary>
		internal Utils.ERetcode GetPrintFormats(IniFile ini, ref string result, ref string errorDetails)
		{
			Utils.ERetcode rc;

			// Collect info
			HashSet<Utils.AppId> allPossibleApps = new HashSet<Utils.AppId>();
			ITaskProc.CHelperInfo hi = new ITaskProc.CHelperInfo
			{
				procedureID = ITaskProc.EProcID.PRINT,
				checkInstalledApps = false,
			};
			foreach (var hid in Enum.GetValues(typeof(ITaskProc.EHelperID)))
			{
				if (hid is ITaskProc.EHelperID hid_)
				{
					if (hid_ != ITaskProc.EHelperID.Unknown)
					{
						try
						{
							rc = (Utils.ERetcode)mw.tpImpl.GetHelperInfo(hid_, ref hi);

							if (rc == 0)
							{
								if (hi.externalAppsIDs != null)
									foreach (var appid in hi.externalAppsIDs)
										allPossibleApps.Add(appid);
							}
							else if (rc == Utils.ERetcode.rc_InvalidOperation) // CM
							{
								// A helper that refuses the PRINT query still counts when its
								// CONVERT info lists PDF as an output, as non-PDF formats can be
								// printed through PDF conversion.
								var hi1 = new ITaskProc.CHelperInfo
								{
									procedureID = ITaskProc.EProcID.CONVERT,
									checkInstalledApps = false,
								};
								rc = (Utils.ERetcode)mw.tpImpl.GetHelperInfo(hid_, ref hi1);

								if (rc == 0 && hi1.dstFilesList.Contains(ITaskProc.EFileType.ERF_PDF) && hi1.externalAppsIDs != null)
								{
									foreach (var appid in hi1.externalAppsIDs)
										allPossibleApps.Add(appid);
								}
							}
						}
						catch (Exception ex)
						{
							// A failing helper is logged and skipped so the scan continues.
							log?.Error(ex.ToString());
						}
					}
				}
			}

			if (!FormatsAndHelpers.IsEmpty())
				rc = Utils.ERetcode.rc_Ok;
			else
				rc = Utils.ERetcode.rc_InvalidParameter;

			// Result
			if (rc == Utils.ERetcode.rc_Ok)
			{
				mw.con.Ok(" Ok \n");

				ini.Clear();
				ini.SetInt("Result", "Retcode", (int)rc);
				foreach (var kvpHelpers in FormatsAndHelpers)
					ini.SetEnumList("Result", "F_" + kvpHelpers.Key.ToString(), kvpHelpers.Value);

				if (!allPossibleApps.IsNullOrEmpty())
					ini.SetEnumList("Result", "AllPossibleApps", allPossibleApps.ToList());

				result = ini.ToString();
			}
			else
			{
				mw.con.Error("GetConversionsForFormat: \"" + Utils.Func.GetErrorCodeString(rc) + "\"\n");
			}

			mw.ForceRefreshUI();

			return rc;
		}

		/// <summary>
		/// Maps Query keys to engine print settings with defaults for every missing key. Collage
		/// and text-watermark settings are copied only when their sections are enabled.
		/// </summary>
		internal static FCTaskProc.ITaskProc.CPrintSettings GetPrintSettingsFromIni(Utils.IniFile ini)
		{
			var settings = new ITaskProc.CPrintSettings(null)
			{
				sPrinterName = ini.GetString("Query", "PrinterName", ""),
				nColorMode = (ITaskProc.EPrinterColorMode)ini.GetInt("Query", "ColorMode", (int)ITaskProc.EPrinterColorMode.AUTO),
				bPrintAsImage = ini.GetBool("Query", "PrintAsImage", false),
				bVectorizeText = ini.GetBool("Query", "VectorizeText", false),
				sPageRange = ini.GetString("Query", "PageRange", "all"), // e.g. "ALL", also "EVEN", "ODD"
				nPageRangeSelection = (ITaskProc.EPageRangeSelection)(ini.GetInt("Query", "PageRangeSelection", (int)ITaskProc.EPageRangeSelection.All)),
				nReverseOrder = (ITaskProc.EPrintOrder)ini.GetInt("Query", "ReverseOrder", (int)ITaskProc.EPrintOrder.FROMFIRSTTOLAST),
				nCollate = (ITaskProc.ECollationMode)ini.GetInt("Query", "Collate", (int)ITaskProc.ECollationMode.CollationByPages),
				nCopies = ini.GetInt("Query", "Copies", 1),
				nPageOrientation = (ITaskProc.EPageOrientation)ini.GetInt("Query", "PageOrientation", (int)ITaskProc.EPageOrientation.DO_NOT_CHANGE),
				nDuplexMode = (ITaskProc.EDuplexMode)ini.GetInt("Query", "DuplexMode", (int)ITaskProc.EDuplexMode.NotSet),
				nPaperSizeID = ini.GetInt("Query", "PaperSizeID", (int)PaperSizeId.AsInPrinter),
				nSourceTrayID = ini.GetInt("Query", "SourceTrayID", (int)SourceTrayId.PageSizeBased),
				nResolutionID = ini.GetInt("Query", "ResolutionID", -999),
				nAutoRotate = (ITaskProc.EAutoRotation)ini.GetInt("Query", "AutoRotate", (int)ITaskProc.EAutoRotation.AROT_BOTH),
				nHorAlign = (ITaskProc.EHAlign)ini.GetInt("Query", "HorAlign", (int)ITaskProc.EHAlign.MIDDLE),
				nVerAlign = (ITaskProc.EVAlign)ini.GetInt("Query", "VerAlign", (int)ITaskProc.EVAlign.MIDDLE),
				nScaleMode = (ITaskProc.EScaleMode)ini.GetInt("Query", "ScaleMode", (int)ITaskProc.EScaleMode.NoScale),
				nZoomPercent = ini.GetInt("Query", "ZoomLevel", 100),
				nHorOffset = ini.GetInt("Query", "HorOffset", 0),
				nVerOffset = ini.GetInt("Query", "VerOffset", 0),
				bPrintCutMarks = ini.GetBool("Query", "PrintCutMarks", false),
				bOverprint = ini.GetBool("Query", "Overprint", false),
			};

			// Collage values are copied field by field; the frame colour becomes a new SolidBrush.
			var tplPagesCollage = global::TaskProcessor.Communicator.Tp_PagesCollage.FromIni(ini, "PagesCollage", "");
			if (tplPagesCollage.enabled)
			{
				settings.PagesCollage.nHorPagesOnTheSheet = tplPagesCollage.horPagesOnTheSheet;
				settings.PagesCollage.nVerPagesOnTheSheet = tplPagesCollage.verPagesOnTheSheet;
				settings.PagesCollage.horSpace = tplPagesCollage.horSpace;
				settings.PagesCollage.verSpace = tplPagesCollage.verSpace;
				settings.PagesCollage.bDrawFrameRect = tplPagesCollage.drawFrameRect;
				settings.PagesCollage.sbFrameRectBrush = new System.Drawing.SolidBrush(Utils.Func.ToSystemDrawingColor(tplPagesCollage.frameRectColor));

				if (tplPagesCollage.printTextWatermark.enabled)
				{
					var ptw = tplPagesCollage.printTextWatermark;
					TaskProcessor.Communicator.Tp_Data_Extensions.To_CPrintTextWatermark(ptw, settings.PagesCollage.printTextWatermark);
				}
			}

			var tplPrintTextWatermark = global::TaskProcessor.Communicator.Tp_TextWatermark.FromIni(ini, "PrintTextWatermark", "");
			if (tplPrintTextWatermark.enabled)
			{
				TaskProcessor.Communicator.Tp_Data_Extensions.To_CPrintTextWatermark(tplPrintTextWatermark, settings.printTextWatermark);
			}

			return settings;
		}

		/// <summary>
		/// Splits a large copy count into jobs of at most MaxCopiesPerJob. Example: 7 copies with
		/// limit 3 gives 3 jobs of 3, 3 and 1. Page counts are summed and nCopies is set back to
		/// the requested number. The first failing job stops the loop and its code is returned;
		/// pages from earlier jobs stay in the total. A limit below 1 or a single copy sends one
		/// job.
		/// </summary>
		private Utils.ERetcode Tp_Print(ref ITaskProc.Print_DataExchange pde)
		{
			int jobLimit = originalIni.GetInt("Query", "MaxCopiesPerJob", -1);
			int realCopies = pde.PrintSettings.nCopies;

			if (jobLimit >= 1 && realCopies > 1 && realCopies > jobLimit)
			{
				var cyclesNum = realCopies / jobLimit;
				var restCopies = realCopies % jobLimit;
				if (restCopies != 0)
					++cyclesNum;

				var totalPrintedPages = 0;
				Utils.ERetcode rc = Utils.ERetcode.rc_Error;
				for (int i = 0; i < cyclesNum; ++i)
				{
					if (restCopies != 0 && i == cyclesNum - 1)
						pde.PrintSettings.nCopies = restCopies;
					else
						pde.PrintSettings.nCopies = jobLimit;

					// Reset before each job so only that job's pages are added.
					pde.nPrintedPages = 0;
					rc = mw.tpImpl.PrintFile(ref pde);

					if (rc != Utils.ERetcode.rc_Ok)
						break;

					totalPrintedPages += pde.nPrintedPages;
				}

				pde.PrintSettings.nCopies = realCopies; // keep origianl copies count here
				pde.nPrintedPages = totalPrintedPages; // Total

				return rc;
			}
			else
			{
				return mw.tpImpl.PrintFile(ref pde);
			}
		}


		/// <summary>
		/// Converts the file to PDF or to TIFF (for the watermark helper) and prints every output
		/// file with its own helper chain. The first file that no helper prints ends the loop, and
		/// its result is returned.
		/// </summary>
		private Utils.ERetcode CreateRasterPrintAndPrint(string filepath, ITaskProc.Print_DataExchange pde, FileType srcf, 
			Utils.HelperId cnvHelper, ref List<Tuple<string, FileType, int>> stat, IniFile ini, ref List<string> tempFolders)
		{
			// Any helper other than IF_PdfConverter, here the watermark helper, converts to TIFF.
			FileType dstf = cnvHelper == HelperId.IF_PdfConverter ? FileType.Pdf : FileType.Tiff;
            Utils.ERetcode rc;
			
			List<string> outFiles;
			rc = ConvertFileToFileTypeInOwnTempFolder(pde.sFile, dstf, out outFiles, ini, ref tempFolders);
			if (rc != Utils.ERetcode.rc_Ok)
				return rc;

			List <HelperId>hlpList;
			// The chain for the output type is chosen by the same rules as for the source, logged
			// with suffix "2".
			rc = GetHelpersListAccordingToSettings(dstf, out hlpList, "2", ref stat, ini, ref tempFolders);
			if (rc != Utils.ERetcode.rc_Ok)
			{
				log.Warning("TL.\"" + Utils.LongPath.GetFileName(filepath) + "\" can't detect print engine-PDF-TIFF\n");
				return rc;
			}

			foreach (var file in outFiles)
			{
				foreach (var hid in hlpList)
				{
					pde.helperID = (ITaskProc.EHelperID)hid;
					pde.sFile = file;
					log.ClearTPHelperLog();
					rc = Tp_Print(ref pde);
					log.AppendFromTPHelperLog(rc);
					if (rc == Utils.ERetcode.rc_Ok)
					{
						// Each output is recorded with its own path but the source's type, so
						// PrintFile reports it under the source folder with the output's name.
						stat.Add(new Tuple<string, Utils.FileType, int>(pde.sFile, srcf, pde.nPrintedPages));
						break;
					}
					else
					if (hid == hlpList.Last())
					{
						break;
					}
					log.Warning("TL.Error: " + Utils.Func.GetErrorCodeString(rc) + "\nTry another helper\n");
				} // for helpers
				if (rc != Utils.ERetcode.rc_Ok)
					break;
			} // for files
			pde.sFile = filepath; // revert
			return rc;
		}
		// ConvertFileToFileTypeInOwnTempFolder
		private Utils.ERetcode ConvertFileToFileTypeInOwnTempFolder(string filepath, FileType dstf, out List<string> outFiles, IniFile ini, ref List<string> tempFolders)
		{
			outFiles = null;
			string outFolder = Utils.Func.GetUniqueFolder(mw.tempFolderPath, "prn", true);
			tempFolders.Add(outFolder);

			string statistics = "";
			IniFile convertSettingsIni = new IniFile();
			convertSettingsIni.SetString("Query", "Verb", "ConvertFile");
			convertSettingsIni.SetString("Query", "OutFolder", outFolder);


			Utils.Func.SetFileType(convertSettingsIni, "Query", "OutFormat", mw.fileInfo, dstf);
			
			convertSettingsIni.SetInt("Query", "ExistingFileActions", 0);

			// EMF raster option
			convertSettingsIni.CopyEntryFrom(ini, "Query", "RasterizationResolution");

			// Password
			convertSettingsIni.CopyEntryFrom(ini, "Query", "SrcPwd");

			// Extract
			convertSettingsIni.CopyEntryFrom(ini, "Query", "ExtractIncludeMask");
			convertSettingsIni.CopyEntryFrom(ini, "Query", "ExtractExcludeMask");
			convertSettingsIni.CopyEntryFrom(ini, "Query", "SortAttachments");
			convertSettingsIni.SetInt("Query", "ConvertAttachments", 0);

			// Filepath
			convertSettingsIni.SetString("Query", "Filepath", filepath);

			// Grayscale printing also converts to grayscale, so the raster or PDF printed already
			// carries no colour.
			convertSettingsIni.SetBool("Query", "Grayscale", ini.GetInt("Query", "ColorMode", -1) == (int)ITaskProc.EPrinterColorMode.GRAYSCALE);

			// For cover pages the page size comes from AdditionalPaperSize; Default falls back to
			// a copy of the regional default paper, given in inches as the PDF page creation size.
			if (ini.GetBool("Query", "ThisIsAdditionalPage", false))
			{
				// For CoverPage
				var p = Utils.Paper.PD.FromIni(ini, "Query", "AdditionalPaperSize", "Default");
				if (p.format == Paper.Format.Default)
					p = Utils.Paper.GetDefaultPaperForRegion().Clone();

				var pdfso = new global::TaskProcessor.Communicator.Pdf_SaveSettings();
				pdfso.PageCreationWidth = p.inchX;
				pdfso.PageCreationHeight = p.inchY;
				pdfso.Set(convertSettingsIni, pdfso.SectionName);
			}

			// Edit sections are copied so edits such as watermarks are applied during conversion.
			convertSettingsIni.Add(ini.Clone("EditOper_"), true); // e.g. added watermarks

			outFiles = new List<string>();

			log.Info("Print-Convert2" + dstf.ToString() + " \"" + Utils.PathExtensions.ShortenPathUsingMacros(filepath) + "\", out folder: \"" + Utils.PathExtensions.ShortenPathUsingMacros(outFolder) + "\"\n");

			var rc = mw.ConvertFile(convertSettingsIni, outFiles, ref statistics, out var outAttachments);

			if (rc != Utils.ERetcode.rc_Ok)
				return rc;

			if (outFiles.IsNullOrEmpty())
				return Utils.ERetcode.rc_Error;

			return Utils.ERetcode.rc_Ok;
		}

		/// <summary>
		/// A non-PDF file with PrintTextWatermark enabled always gets the chain [IF_PdfConverter],
		/// so the watermark is applied on the PDF. Otherwise a Query key SetHelper_&lt;type&gt; may
		/// name the user's helper and turn auto-select off. Without a matching key, auto-select is
		/// on and no helper is preferred.
		/// </summary>
		private Utils.ERetcode GetHelpersListAccordingToSettings(FileType srcf, out List<HelperId> hlpList, string suffix, ref List<Tuple<string, FileType, int>> stat, IniFile ini, ref List<string> tempFolders)
		{
			hlpList = null;

			if (srcf != FileType.Pdf &&
				ini.GetBool("PrintTextWatermark", "Enabled", false)) 
			{
				hlpList = new List<HelperId> { HelperId.IF_PdfConverter };
				return Utils.ERetcode.rc_Ok;
			}

			HelperId userSelect = HelperId.Unknown;
			bool autoSelectMostSuitableEngine = true;

			var List_SetHelpers = ini.EnumNames("Query", "SetHelper_");
			if (List_SetHelpers != null)
			{
				foreach (var keyWPrefix in List_SetHelpers)
				{
					// Substring(10) drops the "SetHelper_" prefix, e.g. "SetHelper_Pdf" gives
					// "Pdf", compared with the type name ignoring case.
					if (srcf.ToString().Equals(keyWPrefix.Substring(10), StringComparison.InvariantCultureIgnoreCase))
					{
						userSelect = ini.GetEnum<HelperId>("Query", keyWPrefix, HelperId.Unknown);
						// Auto-select is read from the entry at index 1 of the same key,
						// defaulting to true.
						autoSelectMostSuitableEngine = ini.GetBool("Query", keyWPrefix, true, 1);
						break;
					}
				}
			}

			// Get helpers according to settings
			return GetPrintHelpersForFormat(ini, srcf, out hlpList, suffix, autoSelectMostSuitableEngine, userSelect);
		}
	}
}
