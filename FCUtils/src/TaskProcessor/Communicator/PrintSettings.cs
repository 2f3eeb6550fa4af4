/*
 * Holds one printing profile as public fields with defaults. It moves that profile between the
 * fields and an IniFile, and it fills PropertyItemList grids with items bound to ini section and
 * key pairs. Load reads the fields from a chosen section, SaveTo writes them back under the same
 * keys, and Clone yields a separate copy. The tray and paper-size pickers draw on caches built
 * lazily from the System.Drawing.Printing settings of the selected printer. Those caches are
 * emptied, together with the cached raw DEVMODE, whenever that printer changes. The Printer given
 * to the constructor supplies the print formats with their engines, the file-type lookup and the
 * cover page templates.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Utils.Controls;
using Utils;
using Localization = Utils.Localization;

namespace TaskProcessor.Communicator
{
    /// <summary>
    /// The field initializers are the values in force before any Load. For most keys whose fallback
    /// is written out, Load uses the same value when the key is missing.
    /// </summary>
    public class PrintSettings
    {
        public PrintAttachments printAttachments = PrintAttachments.AfterMainDocument;
        public PrinterColorMode colorMode = PrinterColorMode.AsInPrinter;
        public int copies = 1;
        /// <summary>
        /// Saved under MaxCopiesPerJob. In the grid it is edited through a custom dialog rather
        /// than a plain number field.
        /// </summary>
        public int maxCopiesPerJob = -1;
        /// <summary>
        /// How many times the file list is printed. It is saved under PrintListTimes and shown in
        /// the grid as "Print the file list".
        /// </summary>
        public int printListTimes = 1;
        public AutoRotation autoRotate = AutoRotation.Clockwise;
        public bool overprint = false;
        public bool printAsImage = false;
        public bool vectorizeText = false;
        public bool printCutMarks = false;
        public CollationMode collate = CollationMode.ByDocuments;
        public DuplexMode duplexMode = DuplexMode.AsInPrinter;
        public SourceTrayId paperSourceForDocument = SourceTrayId.PageSizeBased;
        public SourceTrayId paperSourceForCovers = SourceTrayId.AsInDocument;
        public SourceTrayId paperSourceForFolderCover = SourceTrayId.AsInDocument;
        public SourceTrayId paperSourceForReport = SourceTrayId.AsInDocument;
        public PageRangeSelection pageRangeSelection = PageRangeSelection.All;
        public PageOrientation pageOrientation = PageOrientation.AsInDocument;
        public PaperSizeId paperSizeID = PaperSizeId.AsInPrinter;
        public ReversePrintOrderMode reversePrintOrderMode = ReversePrintOrderMode.NoReverse;
        public Utils.PrinterResolution printerResolution = Utils.PrinterResolution.AsInPrinter;
        public ScaleMode scaleMode = ScaleMode.Shrink;
        public int zoomPercent = 100;
        public Position horAlign = Position.center;
        public Position verAlign = Position.center;
        public int horOffset = 0;
        public int verOffset = 0;
        /// <summary>
        /// Paper size for service pages. It has its own GetFromIni/SetToIni pair under the
        /// AdditionalPaperSize key, and Clone copies it through its Clone method.
        /// </summary>
        public Paper.PD additionalPaperSize = new Paper.PD();
        public bool singlePrintJob = false;
        public bool printExtraEmptyEvenPageInDuplex = true;
        /// <summary>
        /// Used as the job name when the ini has no PrintJobName entry, and by Set_Print_PIL when
        /// the caller passes null.
        /// </summary>
        public const string Def_SinglePrintJobName = "Solid print job";
        public string printJobName = Def_SinglePrintJobName;
        /// <summary>
        /// Maps page-range text to a paper source id. The values are tray ids of the current
        /// printer, so the PrinterName setter empties this map when the printer changes.
        /// </summary>
        public Dictionary<string, int> trayIdForPages = new Dictionary<string, int>();
        /// <summary>
        /// Per file type: the chosen print engine plus a flag that is stored as the second value
        /// (index 1) of the SetHelper_ key. Load keeps an entry only when the flag is false or the
        /// engine differs from the first available one.
        /// </summary>
        public Dictionary<FileType, Tuple<HelperId, bool>> helperPreferences = new Dictionary<FileType, Tuple<HelperId, bool>>();
        public CoverPageMode coverPageMode = CoverPageMode.AllPages;
        public Tp_PagesCollage pagesCollage = new Tp_PagesCollage();
        public Tp_TextWatermark printTextWatermark = new Tp_TextWatermark();
        /// <summary>
        /// These two live in the fixed EXCEL section, not in the section passed to Load or SaveTo.
        /// </summary>
        public ScaleMode excel_scaleMode = ScaleMode.AsIs;
        public int excel_zoomPercent = 100;

        /// <summary>
        /// Shared with every clone. It provides AvailablePrintFormats, fileInfo and EnumCoverPages.
        /// </summary>
        readonly Printer tpp;
        /// <summary>
        /// Caches keyed by PaperSource/PaperSize RawKind or by the special id values; an empty map
        /// means not built yet. FillOutAllSettingsCollections fills them and ClearCachedSettings
        /// empties them.
        /// </summary>
        Dictionary<int, string> _paperSources = new Dictionary<int, string>();
        Dictionary<int, string> _paperSizes = new Dictionary<int, string>();

        internal PrintSettings(Printer tpp)
        {
            this.tpp = tpp;
        }

        /// <summary>
        /// Copies each option field. The collage, watermark and additional paper size are copied
        /// through their own Clone methods, and both dictionaries are rebuilt so later edits to one
        /// object's maps do not show in the other. The Printer reference is shared.
        /// selectedPrinterSettings, Devmode and the paper caches are not carried over, so the clone
        /// starts with its own new PrinterSettings and empty caches.
        /// </summary>
        internal PrintSettings Clone()
        {
            return new PrintSettings(tpp)
            {
                printAttachments = printAttachments,
                colorMode = colorMode,
                copies = copies,
                maxCopiesPerJob = maxCopiesPerJob,
                printListTimes = printListTimes,
                autoRotate = autoRotate,
                overprint = overprint,
                printAsImage = printAsImage,
                vectorizeText = vectorizeText,
                printCutMarks = printCutMarks,
                collate = collate,
                duplexMode = duplexMode,
                paperSourceForDocument = paperSourceForDocument,
                paperSourceForCovers = paperSourceForCovers,
                paperSourceForFolderCover = paperSourceForFolderCover,
                paperSourceForReport = paperSourceForReport,
                pageRangeSelection = pageRangeSelection,
                pageOrientation = pageOrientation,
                paperSizeID = paperSizeID,
                reversePrintOrderMode = reversePrintOrderMode,
                printerResolution = printerResolution,
                scaleMode = scaleMode,
                zoomPercent = zoomPercent,
                horAlign = horAlign,
                verAlign = verAlign,
                horOffset = horOffset,
                verOffset = verOffset,
                pagesCollage = pagesCollage.Clone(),
                additionalPaperSize = additionalPaperSize.Clone(),
                singlePrintJob = singlePrintJob,
                printExtraEmptyEvenPageInDuplex = printExtraEmptyEvenPageInDuplex,
                printJobName = printJobName,
                coverPageMode = coverPageMode,
                printTextWatermark = printTextWatermark.Clone(),
                excel_scaleMode = excel_scaleMode,
                excel_zoomPercent = excel_zoomPercent,
                trayIdForPages = new Dictionary<string, int>(trayIdForPages),
                helperPreferences = new Dictionary<FileType, Tuple<HelperId, bool>>(helperPreferences)
            };
        }

        /// <summary>
        /// Builds the full print-settings grid in a fixed group order: document printing, list of
        /// documents, page layout, single print job, attachments, paper sources. A null job name
        /// falls back to Def_SinglePrintJobName before being handed on.
        /// </summary>
        public void Set_Print_PIL(PropertyItemList lst, in IniFile from, string defSinglePrintJobName)
        {
            Set_DocumentPrintingSettings_PIL(lst, from);
            // The first argument of each Add call is a localized group caption. The ini section
            // and key strings that follow stay fixed, so stored files do not depend on the
            // interface language.
            var sectionName_printAndFiles = Localization.T._("List of Documents settings");
            lst.AddLongUpDown(sectionName_printAndFiles, "Print", "PrintListTimes", Localization.T._("Print the file list"), from.GetInt("Print", "PrintListTimes", 1), 1, 1, int.MaxValue, 1, "{0} time(s)");
            Set_PageLayout_PIL(lst, from);
            Set_SinglePrintJob_PIL(lst, from, defSinglePrintJobName ?? Def_SinglePrintJobName);
            Set_PrintAttachments_PIL(lst, from);
            Set_PaperSources_PIL(lst, from);
        }

        /// <summary>
        /// Adds page range, range selection, copies, max copies per job, collation, duplex and page
        /// order items. The current values are read from the "Print" and "General" sections of the
        /// given IniFile.
        /// </summary>
        public void Set_DocumentPrintingSettings_PIL(PropertyItemList lst, in IniFile from)
        {
            var sectionName_print = Localization.T._("Document printing settings");
            // The page range is kept as text in the General section, unlike the other items here,
            // with "all" as its fallback and default.
            lst.AddPageRangePicker(sectionName_print, "General", "PageRange", Localization.T._("Page range"), from.GetString("General", "PageRange", "all"), "all");
            lst.AddEnum(sectionName_print, "Print", "PageRangeSelection", Localization.T._("Page range selection"), (PageRangeSelection)from.GetInt("Print", "PageRangeSelection"), PageRangeSelection.All);
            lst.AddLongUpDown(sectionName_print, "Print", "Copies", Localization.T._("Copies"), from.GetInt("Print", "Copies", 1), 1, 1, int.MaxValue, 1);
            // The key argument is empty; the dialog data object receives the IniFile and reads its
            // own values from it.
            lst.AddCustomDialogPicker(sectionName_print, "Print", "", Localization.T._("Max copies per job"), new MaxCopiesPerJob_CustomDialogData(from));
            // The list boxes store the integer value of each entry, and their choices are built
            // from the localized names of the matching enum.
            lst.AddListBox(sectionName_print, "Print", "Collate", Localization.T._("Collate"), from.GetInt("Print", "Collate", 1), 1, LocalizedEnums.NamesOf<CollationMode>(LocalizedEnums.GetNameOf_CollationMode));
            lst.AddListBox(sectionName_print, "Print", "DuplexMode", Localization.T._("Duplex mode"), from.GetInt("Print", "DuplexMode", -1), -1, LocalizedEnums.NamesOf<DuplexMode>(LocalizedEnums.GetNameOf_DuplexMode));
            lst.AddListBox(sectionName_print, "Print", "ReverseOrder", Localization.T._("Page print order"), from.GetInt("Print", "ReverseOrder"), 0, LocalizedEnums.NamesOf<ReversePrintOrderMode>(LocalizedEnums.GetNameOf_ReversePrintOrderMode));
        }

        /// <summary>
        /// Adds the paper, orientation, rotation, color, resolution, scaling, rasterization, crop
        /// mark, text and alignment/offset items for the "Page layout" group.
        /// </summary>
        public void Set_PageLayout_PIL(PropertyItemList lst, in IniFile from)
        {
            var sectionName_pageLayout = Localization.T._("Page layout");
            // Reading PaperSizes builds both paper caches from the selected printer on first use.
            // If that fails, the list holds a single error entry at key 0.
            var paperSizes = Utils.Controls.Tp_DataStructExtender.Dict2IniUIList(PaperSizes);
            lst.AddListBox(sectionName_pageLayout, "Print", "PaperSizeID", Localization.T._("Paper size"), from.GetInt("Print", "PaperSizeID", -1), -1, paperSizes);
            lst.AddListBox(sectionName_pageLayout, "Print", "PageOrientation", Localization.T._("Page orientation"), from.GetInt("Print", "PageOrientation", 3), 3, LocalizedEnums.NamesOf<PageOrientation>(LocalizedEnums.GetNameOf_PageOrientation));
            lst.AddEnum(sectionName_pageLayout, "Print", "AutoRotate", Localization.T._("Auto rotate"), (AutoRotation)from.GetInt("Print", "AutoRotate", 1), AutoRotation.Clockwise);
            lst.AddListBox(sectionName_pageLayout, "Print", "ColorMode", Localization.T._("Color mode"), from.GetInt("Print", "ColorMode", -1), -1, LocalizedEnums.NamesOf<PrinterColorMode>(LocalizedEnums.GetNameOf_PrinterColorMode));
            lst.AddListBox(sectionName_pageLayout, "Print", "ResolutionID", Localization.T._("Printer resolution"), from.GetInt("Print", "ResolutionID", -999), -999, LocalizedEnums.NamesOf<Utils.PrinterResolution>(LocalizedEnums.GetNameOf_PrinterResolution));
            // Scale mode and zoom level are edited together in one dialog that reads the ScaleMode
            // and ZoomLevel keys of the Print section, with Shrink as the fallback mode.
            lst.AddCustomDialogPicker(sectionName_pageLayout, "Print", "", Localization.T._("Scale mode"), new ScaleMode_CustomDialogData(from, "Print", "ScaleMode", "ZoomLevel", ScaleMode.Shrink));
            lst.AddBool(sectionName_pageLayout, "Print", "PrintAsImage", Localization.T._("Print as image"), from.GetBool("Print", "PrintAsImage"), false);
            // Rasterization resolution is stored in the General section and shown with a "dpi"
            // suffix.
            lst.AddLongUpDown(sectionName_pageLayout, "General", "RasterizationResolution", Localization.T._("Rasterization resolution"), from.GetInt("General", "RasterizationResolution", 300), 300, 70, 2048, 150, "{0} dpi");
            lst.AddBool(sectionName_pageLayout, "Print", "PrintCutMarks", Localization.T._("Print crop marks"), from.GetBool("Print", "PrintCutMarks"), false);
            lst.AddBool(sectionName_pageLayout, "Print", "VectorizeText", Localization.T._("Vectorize text"), from.GetBool("Print", "VectorizeText"), false);
            lst.AddListBox(sectionName_pageLayout, "Print", "HorAlign", Localization.T._("Horizontal alignment"), from.GetInt("Print", "HorAlign"), 0, LocalizedEnums.GetNamesOf_HorizontalPosition());
            lst.AddListBox(sectionName_pageLayout, "Print", "VerAlign", Localization.T._("Vertical alignment"), from.GetInt("Print", "VerAlign"), 0, LocalizedEnums.GetNamesOf_VerticalPosition());
            // Offsets are shown in points, and the range given to the control is the whole Int64
            // span, so no bound is applied here.
            lst.AddLongUpDown(sectionName_pageLayout, "Print", "HorOffset", Localization.T._("Horizontal offset"), from.GetInt("Print", "HorOffset"), 0, Int64.MinValue, Int64.MaxValue, 1, "{0} points");
            lst.AddLongUpDown(sectionName_pageLayout, "Print", "VerOffset", Localization.T._("Vertical offset"), from.GetInt("Print", "VerOffset"), 0, Int64.MinValue, Int64.MaxValue, 1, "{0} points");
        }

        /// <summary>
        /// Adds the switch for one combined print job and two items that depend on it: the extra
        /// blank even page in duplex, and the job name.
        /// </summary>
        public void Set_SinglePrintJob_PIL(PropertyItemList lst, in IniFile from, string jobName)
        {
            var sectionName = Localization.T._("Single print job");
            var addItem_singlePrintJob = lst.AddBool(sectionName, "Print", "SinglePrintJob", Localization.T._("Enabled"), from.GetBool("Print", "SinglePrintJob"), false);
            lst.AddBool(sectionName, "Print", "PrintExtraEmptyEvenPageInDuplex", Localization.T._("Print extra blank even page in duplex mode"), from.GetBool("Print", "PrintExtraEmptyEvenPageInDuplex", true), true);
            // lst.Last() picks the item added just before. Each AddDependencyItem call therefore
            // has to come right after the Add it refers to; moving it would tie the switch to the
            // wrong item.
            addItem_singlePrintJob.AddDependencyItem(lst.Last());
            lst.AddString(sectionName, "Print", "PrintJobName", Localization.T._("Single print job name"), from.GetString("Print", "PrintJobName", jobName), jobName);
            addItem_singlePrintJob.AddDependencyItem(lst.Last());
        }

        /// <summary>
        /// Adds attachment printing and sorting choices plus the include and exclude extraction
        /// masks. Sorting and the masks are kept in the General section.
        /// </summary>
        public void Set_PrintAttachments_PIL(PropertyItemList lst, in IniFile from)
        {
            var sectionName = Localization.T._("Attachments");
            lst.AddListBox(sectionName, "Print", "PrintAttachments", Localization.T._("Print attachments"), from.GetInt("Print", "PrintAttachments", 1), 1, LocalizedEnums.NamesOf<PrintAttachments>(LocalizedEnums.GetNameOf_PrintAttachments));
            lst.AddListBox(sectionName, "General", "SortAttachments", Localization.T._("Sort attachments"), from.GetInt("General", "SortAttachments", 1), 1, LocalizedEnums.NamesOf<SortAttachments>(LocalizedEnums.GetNameOf_SortAttachments));
            // Masks are edited as a list of strings. The include list falls back to a single "*.*"
            // entry; the exclude list has an empty default.
            lst.AddTextEditorPicker(sectionName, "General", "ExtractIncludeMask", Localization.T._("Extract by include mask"), from.GetStringList("General", "ExtractIncludeMask", new List<string> { "*.*" }), "*.*");
            lst.AddTextEditorPicker(sectionName, "General", "ExtractExcludeMask", Localization.T._("Extract by exclude mask"), from.GetStringList("General", "ExtractExcludeMask"), "");
        }

        /// <summary>
        /// Adds tray choices for the document, for page ranges, for covers, folder covers and the
        /// report. All of them come from the PaperSources cache of the selected printer.
        /// </summary>
        public void Set_PaperSources_PIL(PropertyItemList lst, in IniFile from)
        {
            var sectionName_paperSources = Localization.T._("Paper sources");
            var paperSources = Utils.Controls.Tp_DataStructExtender.Dict2IniUIList(PaperSources);
            // The document tray list is built with the extra argument SourceTrayId.AsInDocument.
            // Every other picker in this group gets the list built without it.
            var paperSources2 = Utils.Controls.Tp_DataStructExtender.Dict2IniUIList(PaperSources, (int)SourceTrayId.AsInDocument);
            lst.AddListBox(sectionName_paperSources, "Print", "SourceTrayID", Localization.T._("Paper source for document"), from.GetInt("Print", "SourceTrayID", -2), -2, paperSources2);
            // An editor for page-range and tray pairs stored under TrayIdForPages. Its combo box
            // offers the same paper sources as the cover pickers and it starts from an empty list
            // by default.
            lst.AddStringListMixedWithComboBox(sectionName_paperSources, "Print", "TrayIdForPages", Localization.T._("Paper source for selected pages"), Localization.T._("Page range"), Localization.T._("Paper source"), from.Get_StringIntPairsList("Print", "TrayIdForPages"), new List<Tuple<string, int>>(), paperSources);
            lst.AddListBox(sectionName_paperSources, "Print", "CoversTrayID", Localization.T._("Paper source for covers"), from.GetInt("Print", "CoversTrayID", -3), -3, paperSources);
            lst.AddListBox(sectionName_paperSources, "Print", "FolderCoverTrayID", Localization.T._("Paper source for folder cover"), from.GetInt("Print", "FolderCoverTrayID", -3), -3, paperSources);
            lst.AddListBox(sectionName_paperSources, "Print", "ReportTrayID", Localization.T._("Paper source for report"), from.GetInt("Print", "ReportTrayID", -3), -3, paperSources);
        }

        /// <summary>
        /// Adds source-file options. The folder pickers get ExpandDownloadsFolder to expand folder
        /// strings, and the exclude mask default comes from the caller.
        /// </summary>
        public void Set_PrintingFilesAndFolders_PIL(PropertyItemList lst, in IniFile from, string downloadsFolderDef, Func<string, string> ExpandDownloadsFolder, string default_excludeFilesByMask)
        {
            var sectionName_filesAndFolders = Localization.T._("Files and folders");
            // RecurseSubfolders and SubfolderExcludeMasks come from the Convert section and are
            // edited together in one picker.
            var defRecurseSubfolders = from.GetBool("Convert", "RecurseSubfolders", true);
            var defSubfolderExcludeMasks = from.GetStringList("Convert", "SubfolderExcludeMasks");
            lst.AddRecurseSubfoldersPicker(sectionName_filesAndFolders, "Convert", "RecurseSubfolders", Localization.T._("Recurse subfolders"), defRecurseSubfolders, "SubfolderExcludeMasks", defSubfolderExcludeMasks, new Tp_RecurseSubfolders());
            // The downloads folder item is added only when the caller supplies a default path; a
            // null default leaves it out.
            if (downloadsFolderDef != null)
            {
                lst.AddFolderPicker(sectionName_filesAndFolders, "Interface", "DownloadsFolder", Localization.T._("Downloads folder"), from.GetString("Interface", "DownloadsFolder", downloadsFolderDef), downloadsFolderDef, ExpandDownloadsFolder);
            }
            lst.AddPasswordListPicker(sectionName_filesAndFolders, "General", "SrcPwd", Localization.T._("Password list"), from.GetStringList("General", "SrcPwd"), new List<string>());
            lst.AddTextEditorPicker(sectionName_filesAndFolders, "Interface", "SkipFilesMask", Localization.T._("Exclude files by mask"), from.GetStringList("Interface", "SkipFilesMask"), default_excludeFilesByMask);
            lst.AddBool(sectionName_filesAndFolders, "General", "UseCopyOfTheSourceFile", Localization.T._("Keep source files available for editing"), from.GetBool("General", "UseCopyOfTheSourceFile"), false);
            // The temp folder is kept in the General section with "%TEMP%" as fallback and
            // default, and it reuses the same expansion callback.
            lst.AddFolderPicker(sectionName_filesAndFolders, "General", "TempFolderPath", Localization.T._("Temp folder"), from.GetString("General", "TempFolderPath", "%TEMP%"), "%TEMP%", ExpandDownloadsFolder);
        }

        /// <summary>
        /// Adds two post-processing dialogs. The true/false argument selects the action set for
        /// files that printed and for files that failed; each reads its own values from the given
        /// IniFile.
        /// </summary>
        public void Set_PrintingPostProcessing_PIL(PropertyItemList lst, in IniFile from)
        {
            string sectionName = Localization.T._("Post processing");
            lst.AddCustomDialogPicker(sectionName, "PostProcessing", "", Localization.T._("Successfully printed files"), new SrcFilesPostProcessAction(true, from));
            lst.AddCustomDialogPicker(sectionName, "PostProcessing", "", Localization.T._("Files that failed to print"), new SrcFilesPostProcessAction(false, from));
        }

        /// <summary>
        /// Adds cover, folder cover and report page switches, the service page paper size, the
        /// cover page mode and the two template pickers. The report switch item is handed back
        /// through printReportPage so the caller can work with it.
        /// </summary>
        public void Set_ServicePages_PIL(PropertyItemList lst, in IniFile from, out BoolItem printReportPage, string defaultCoverPageTemplate, string defaultFolderCoverPageTemplate)
        {
            var sectionName_servicePages = Localization.T._("Service pages");
            lst.AddBool(sectionName_servicePages, "Interface", "PrintCoverPage", Localization.T._("Print cover page"), from.GetBool("Interface", "PrintCoverPage"), false);
            lst.AddBool(sectionName_servicePages, "Interface", "PrintFolderCoverPage", Localization.T._("Print folder cover page"), from.GetBool("Interface", "PrintFolderCoverPage"), false);
            printReportPage = lst.AddBool(sectionName_servicePages, "Interface", "PrintReportPage", Localization.T._("Print report page"), from.GetBool("Interface", "PrintReportPage"), false);
            lst.AddBool(sectionName_servicePages, "Interface", "PrintServicePagesOnly", Localization.T._("Print service pages only"), from.GetBool("Interface", "PrintServicePagesOnly"), false);
            lst.AddSeparator(sectionName_servicePages);
            // The current size is parsed by Paper.PD.FromIni with "Default" as its fallback, and
            // the picker works in inches.
            lst.AddPaperSizePicker(sectionName_servicePages, "Print", "AdditionalPaperSize", Localization.T._("Service pages paper size"), Paper.PD.FromIni(from, "Print", "AdditionalPaperSize", "Default"), new Utils.Paper.PD(), Measurement.Unit.Inch, true);
            lst.AddListBox(sectionName_servicePages, "Print", "CoverPageMode", Localization.T._("Cover page mode"), from.GetInt("Print", "CoverPageMode", (int)CoverPageMode.AllPages), (int)CoverPageMode.AllPages, LocalizedEnums.NamesOf<CoverPageMode>(LocalizedEnums.GetNameOf_CoverPageMode));
            lst.AddSeparator(sectionName_servicePages);
            // Cover templates come from the Printer. The null-conditional call passes null instead
            // of a list when EnumCoverPages returns null, and the list is enumerated once for each
            // picker.
            lst.AddCoverPageTemplate(sectionName_servicePages, "Interface", "CoverPageTemplate", Localization.T._("Cover page template"), from.GetString("Interface", "CoverPageTemplate", defaultCoverPageTemplate), defaultCoverPageTemplate, tpp.EnumCoverPages()?.ToList());
            lst.AddCoverPageTemplate(sectionName_servicePages, "Interface", "FolderCoverPageTemplate", Localization.T._("Folder cover page template"), from.GetString("Interface", "FolderCoverPageTemplate", defaultFolderCoverPageTemplate), defaultFolderCoverPageTemplate, tpp.EnumCoverPages()?.ToList());
        }

        /// <summary>
        /// Optionally adds the printer name, then a sub grid with one engine selector per print
        /// format that has a choice of engines. The group caption is the localized form of the
        /// section argument.
        /// </summary>
        public void Set_PrinterAndEnginesSubGrid_PIL(PropertyItemList lst, in IniFile from, string section = "Printer", bool addPrinterName = true)
        {
            var sectionName_printer = Localization.T._(section);
            if (addPrinterName)
            {
                lst.AddString(sectionName_printer, "Print", "PrinterName", Localization.T._("Printer name"), from.GetString("Print", "PrinterName"));
                // The raw DEVMODE item only appears when the ini already holds one. It shows fixed
                // placeholder text and is disabled, so the blob itself is never edited here.
                if (from.EntryExists("Print", "PrinterRawDevmode"))
                {
                    lst.AddString(sectionName_printer, "Print", "PrinterRawDevmode", Localization.T._("Printer raw DEVMODE"), "Non editable item");
                    lst.Last().Enabled = false;
                }
            }
            // A separate item list that becomes the content of the sub grid added below.
            PropertyItemList itemNameItemValueChoicesList = new PropertyItemList();
            foreach (var kvNamePairs in tpp.AvailablePrintFormats)
            {
                // Formats with fewer than two engines get no selector, since there is nothing to
                // choose.
                if (kvNamePairs.Value.Count >= 2)
                {
                    List<HelperId> helpers = kvNamePairs.Value;

                    if (helperPreferences.ContainsKey(kvNamePairs.Key))
                    {
                        var prefIdx = helpers.IndexOf(helperPreferences[kvNamePairs.Key].Item1);

                        // A stored preference that is already first, or that is not among the
                        // available engines, leaves the order as is. Example: engines [A, B, C]
                        // with preference C give [C, B, A], so C becomes the shown value while A
                        // stays the default.
                        if (prefIdx != -1 && prefIdx != 0)
                        {
                            // Swapping a copy leaves the list owned by the Printer in its original
                            // order.
                            helpers = helpers.ToList();
                            helpers.Swap(0, prefIdx);
                        }
                    }

                    var choices = new List<Tuple<string, int>>();

                    helpers.ForEach(x => choices.Add(new Tuple<string, int>(x.ToString(), (int)x)));
                    // The shown value is the reordered first engine and the default is the
                    // Printer's first engine. The checkbox is read from the second value (index 1)
                    // of Print/SetHelper_<type>, falling back to true.
                    itemNameItemValueChoicesList.AddListBoxWithCheckBox(null, "Formats", "F_" + kvNamePairs.Key.ToString(), kvNamePairs.Key.ToString().ToUpperInvariant(), (int)helpers[0], (int)kvNamePairs.Value[0], choices, Localization.T._("Auto-select most suitable engine"), from.GetBool("Print", "SetHelper_" + kvNamePairs.Key.ToString(), true, 1), true);
                }
            }
            // The sub grid starts from an empty IniFile. The lambda turns its contents into the
            // one-line summary shown for the item.
            lst.AddSubGrid(sectionName_printer, "Print", "SetHelpers", Localization.T._("Print engine"), itemNameItemValueChoicesList, new IniFile(),
            iniData =>
            {
                var s = "";
                var itemNames = iniData.EnumNames("Formats", "F_");
                if (itemNames != null)
                {
                    foreach (var itemName in itemNames)
                    {
                        // A missing value reads as -1 and is then cast to HelperId.
                        var pref = (HelperId)iniData.GetInt("Formats", itemName, -1);
                        // Substring(2) drops the "F_" prefix; for example the entry "F_xyz" adds
                        // "XYZ=" followed by the engine name.
                        s += itemName.Substring(2).ToUpperInvariant() + "=" + pref.ToString();
                        if (itemName != itemNames.Last()) { s += ", "; }
                        // The length is checked after each pair is appended, so the summary can go
                        // somewhat past 300 characters before "..." is added and the loop stops.
                        if (s.Length > 300)
                        {
                            s += "...";

                            break;
                        }
                    }
                }
                return s;
            });
        }

        /// <summary>
        /// Built on first read. A failed fill stores an error text at key 0, which makes the map
        /// non-empty, so later reads return that entry without retrying until ClearCachedSettings
        /// runs.
        /// </summary>
        public Dictionary<int, String> PaperSources
        {
            get
            {
                if (_paperSources.IsEmpty() && !FillOutAllSettingsCollections())
                { _paperSources[0] = Localization.T._("Error during getting printer settings"); }
                return _paperSources;
            }
        }

        /// <summary>
        /// Same lazy pattern as PaperSources. Either getter fills both caches, because
        /// FillOutAllSettingsCollections handles both.
        /// </summary>
        public Dictionary<int, String> PaperSizes
        {
            get
            {
                if (_paperSizes.IsEmpty() && !FillOutAllSettingsCollections())
                { _paperSizes[0] = Localization.T._("Error during getting printer settings"); }
                return _paperSizes;
            }
        }

        /// <summary>
        /// A new PrinterSettings starts on the system default printer. The PrinterName setter and
        /// Load change which printer it describes, and the paper caches are read from it.
        /// </summary>
        public PrinterSettings selectedPrinterSettings = new PrinterSettings();

        /// <summary>
        /// Fills whichever cache is empty and leaves a non-empty one untouched. It returns false if
        /// anything throws, which can leave a cache partly filled.
        /// </summary>
        public bool FillOutAllSettingsCollections()
        {
            try
            {
                if (_paperSources.IsEmpty())
                {
                    // The special choices go in first, then one entry per printer source keyed by
                    // RawKind. A printer RawKind equal to one of the special ids would replace
                    // that entry's label.
                    _paperSources[(int)SourceTrayId.AsInPrinter] = LocalizedEnums.GetNameOf_NL_SourceTrayId(SourceTrayId.AsInPrinter);
                    _paperSources[(int)SourceTrayId.PageSizeBased] = LocalizedEnums.GetNameOf_NL_SourceTrayId(SourceTrayId.PageSizeBased);
                    _paperSources[(int)SourceTrayId.AsInDocument] = LocalizedEnums.GetNameOf_NL_SourceTrayId(SourceTrayId.AsInDocument);
                    foreach (PaperSource ps in selectedPrinterSettings.PaperSources)
                    { _paperSources[ps.RawKind] = ps.SourceName; }
                }

                if (_paperSizes.IsEmpty())
                {
                    _paperSizes[(int)PaperSizeId.AsInPrinter] = LocalizedEnums.GetNameOf_NL_PaperSizeId(PaperSizeId.AsInPrinter);
                    _paperSizes[(int)PaperSizeId.PageSizeBased] = LocalizedEnums.GetNameOf_NL_PaperSizeId(PaperSizeId.PageSizeBased);
                    // Paper sizes use the same scheme: the AsInPrinter and PageSizeBased entries
                    // first, then each printer size by RawKind.
                    foreach (PaperSize ps in selectedPrinterSettings.PaperSizes)
                    { _paperSizes[ps.RawKind] = ps.PaperName; }
                }

                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Setting the same name again does nothing beyond assigning it. A different name resets
        /// every choice that was tied to the old printer.
        /// </summary>
        public string PrinterName
        {
            get
            {
                return selectedPrinterSettings.PrinterName;
            }

            set
            {
                bool clearCache = selectedPrinterSettings.PrinterName != value;
                selectedPrinterSettings.PrinterName = value;

                if (clearCache)
                {
                    // The caches must be cleared before the PaperSizes check below. Otherwise that
                    // check would consult the old printer's paper list instead of rebuilding it
                    // for the new one.
                    ClearCachedSettings();

                    // Duplex falls back to the printer's own setting when the new printer cannot
                    // print on both sides.
                    if (!selectedPrinterSettings.CanDuplex)
                    { duplexMode = DuplexMode.AsInPrinter; }
                    // Positive tray ids are RawKind values of the old printer, so they are
                    // dropped. For example, a document tray of 259 becomes PageSizeBased, and
                    // positive cover, folder cover and report trays become AsInDocument.
                    if (paperSourceForDocument > 0)
                    { paperSourceForDocument = SourceTrayId.PageSizeBased; }
                    if (paperSourceForCovers > 0)
                    { paperSourceForCovers = SourceTrayId.AsInDocument; }
                    if (paperSourceForFolderCover > 0)
                    { paperSourceForFolderCover = SourceTrayId.AsInDocument; }
                    if (paperSourceForReport > 0)
                    { paperSourceForReport = SourceTrayId.AsInDocument; }
                    // A positive paper size survives only when the new printer reports the same
                    // RawKind.
                    if (paperSizeID > 0 && !PaperSizes.ContainsKey((int)paperSizeID))
                    { paperSizeID = PaperSizeId.AsInPrinter; }

                    // The per-page trays refer to the old printer's trays, so all of them are
                    // removed.
                    trayIdForPages.Clear();
                }
            }
        }

        /// <summary>
        /// Raw DEVMODE bytes for the selected printer; null means none is cached. Load, SaveTo and
        /// ClearCachedSettings set it.
        /// </summary>
        public byte[] Devmode { get; set; }

        /// <summary>
        /// Empties everything derived from the current printer, so the next read of PaperSources or
        /// PaperSizes queries the printer again.
        /// </summary>
        void ClearCachedSettings()
        {
            Devmode = null;
            _paperSources.Clear();
            _paperSizes.Clear();
        }

        /// <summary>
        /// Reads every option from the given section. Missing keys take the written fallbacks. The
        /// collage, watermark and Excel options come from their own fixed sections.
        /// </summary>
        internal void Load(IniFile ini, string section)
        {
            autoRotate = (AutoRotation)ini.GetInt(section, "AutoRotate", (int)AutoRotation.Clockwise);
            collate = (CollationMode)ini.GetInt(section, "Collate", (int)CollationMode.ByDocuments);
            printAttachments = (PrintAttachments)ini.GetInt(section, "PrintAttachments", (int)PrintAttachments.AfterMainDocument);
            copies = ini.GetInt(section, "Copies", 1);
            maxCopiesPerJob = ini.GetInt(section, "MaxCopiesPerJob", -1);
            printListTimes = ini.GetInt(section, "PrintListTimes", 1);
            duplexMode = (DuplexMode)ini.GetInt(section, "DuplexMode", -1 /* DuplexMode.AsInPrinter */);
            colorMode = (PrinterColorMode)ini.GetInt(section, "ColorMode", (int)PrinterColorMode.AsInPrinter);
            overprint = ini.GetBool(section, "Overprint", false);
            pageRangeSelection = (PageRangeSelection)ini.GetInt(section, "PageRangeSelection", (int)PageRangeSelection.All);
            pageOrientation = (PageOrientation)ini.GetInt(section, "PageOrientation", (int)PageOrientation.AsInDocument);
            paperSizeID = (PaperSizeId)ini.GetInt(section, "PaperSizeID", (int)PaperSizeId.AsInPrinter);
            printAsImage = ini.GetBool(section, "PrintAsImage");
            printCutMarks = ini.GetBool(section, "PrintCutMarks");
            // Some keys differ from the field names: ReverseOrder, ResolutionID and ZoomLevel
            // here, and SourceTrayID, CoversTrayID, FolderCoverTrayID and ReportTrayID for the
            // trays below. SaveTo writes the same keys.
            reversePrintOrderMode = (ReversePrintOrderMode)ini.GetInt(section, "ReverseOrder", (int)ReversePrintOrderMode.NoReverse);
            printerResolution = (Utils.PrinterResolution)ini.GetInt(section, "ResolutionID", (int)Utils.PrinterResolution.AsInPrinter);
            scaleMode = (ScaleMode)ini.GetInt(section, "ScaleMode", (int)ScaleMode.Shrink);
            zoomPercent = ini.GetInt(section, "ZoomLevel", 100);
            coverPageMode = (CoverPageMode)ini.GetInt(section, "CoverPageMode", (int)CoverPageMode.AllPages);
            paperSourceForDocument = (SourceTrayId)ini.GetInt(section, "SourceTrayID", (int)SourceTrayId.PageSizeBased);
            paperSourceForCovers = (SourceTrayId)ini.GetInt(section, "CoversTrayID", (int)SourceTrayId.AsInDocument);
            paperSourceForFolderCover = (SourceTrayId)ini.GetInt(section, "FolderCoverTrayID", (int)SourceTrayId.AsInDocument);
            paperSourceForReport = (SourceTrayId)ini.GetInt(section, "ReportTrayID", (int)SourceTrayId.AsInDocument);
            vectorizeText = ini.GetBool(section, "VectorizeText");
            horAlign = (Position)ini.GetInt(section, "HorAlign", (int)Position.center);
            verAlign = (Position)ini.GetInt(section, "VerAlign", (int)Position.center);
            horOffset = ini.GetInt(section, "HorOffset");
            verOffset = ini.GetInt(section, "VerOffset");
            additionalPaperSize.GetFromIni(ini, section, "AdditionalPaperSize", "Default");
            singlePrintJob = ini.GetBool(section, "SinglePrintJob");
            printExtraEmptyEvenPageInDuplex = ini.GetBool(section, "PrintExtraEmptyEvenPageInDuplex", true);
            printJobName = ini.GetString(section, "PrintJobName", Def_SinglePrintJobName);
            // The pairs are read into the existing trayIdForPages instance rather than a new
            // dictionary.
            ini.Get_StringIntPairsDict(section, "TrayIdForPages", trayIdForPages);
            var prName = ini.GetString(section, "PrinterName");
            // The printer is switched directly rather than through the PrinterName setter, so only
            // the caches are cleared. The tray and paper choices just loaded stay as they are.
            if (selectedPrinterSettings.PrinterName != prName)
            {
                selectedPrinterSettings.PrinterName = prName;
                ClearCachedSettings();
            }
            // This has to come after ClearCachedSettings, which sets Devmode to null. With no
            // printer name, no DEVMODE is loaded.
            Devmode = prName.IsNullOrEmpty() ? null : ini.GetBlob(section, "PrinterRawDevmode");

            // Preferences are rebuilt from scratch: first from the SetHelpers blob, then from the
            // flat SetHelper_ entries.
            helperPreferences.Clear();
            byte[] setHelperBlob;
            if ((setHelperBlob = ini.GetBlob(section, "SetHelpers")) != null)
            {
                IniFile subIni;
                // The blob is decoded as UTF-16 text and parsed as a nested ini whose Formats
                // section holds one F_<type> entry per format.
                if ((subIni = IniFile.FromString(System.Text.Encoding.Unicode.GetString(setHelperBlob))) != null)
                {
                    subIni.EnumNames("Formats", "F_")?.ForEach(
                        name =>
                        {
                            FileType ft;
                            // The type name after "F_" is parsed case-insensitively, and only
                            // formats the Printer can print are kept.
                            if (name.Length > 2 && Enum.TryParse(name.Substring(2), true, out ft) && tpp.AvailablePrintFormats.ContainsKey(ft))
                            {
                                var helper = (HelperId)subIni.GetInt("Formats", name, -1);
                                var writeToRegistry = subIni.GetBool("Formats", name, true, 1);
                                var availableHelpers = tpp.AvailablePrintFormats[ft];

                                // Read as: flag false, or (engines known and engine not the first
                                // one). With engines [A, B]: A with flag true is skipped, B with
                                // flag true is kept, and A with flag false is kept.
                                if (!writeToRegistry || !availableHelpers.IsNullOrEmpty() && helper != availableHelpers[0])
                                {
                                    helperPreferences.Add(ft, new Tuple<HelperId, bool>(helper, writeToRegistry));
                                }
                            }
                        });
                }
            }
            // Flat per-type entries are read after the blob, using the section passed in, and
            // override its entry for the same type.
            ini.EnumNames(section, "SetHelper_")?.ForEach(
                name =>
                {
                    FileType ft;
                    // "SetHelper_" is 10 characters, so at least 12 leaves a suffix of two or more
                    // characters. That suffix is resolved by asking fileInfo for the type of the
                    // file name "A.<suffix>".
                    if (name.Length >= 12 && tpp.fileInfo.GetFileType("A." + name.Substring(10), out ft, false) == ERetcode.rc_Ok && tpp.AvailablePrintFormats.ContainsKey(ft))
                    {
                        var helper = ini.GetEnum(section, name, HelperId.Unknown);
                        var writeToRegistry = ini.GetBool(section, name, true, 1);

                        // An unreadable engine value becomes HelperId.Unknown and is kept only
                        // when the flag is false. A known engine is stored only if it differs from
                        // the first available one or the flag is false.
                        if (!writeToRegistry || helper != HelperId.Unknown)
                        {
                            var availableHelpers = tpp.AvailablePrintFormats[ft];

                            if (!availableHelpers.IsNullOrEmpty())
                            {
                                if (helper != availableHelpers[0] || !writeToRegistry)
                                {
                                    helperPreferences[ft] = new Tuple<HelperId, bool>(helper, writeToRegistry);
                                }
                            }
                        }
                    }
                });
            // The collage and watermark read from their own fixed sections, not from the section
            // argument.
            pagesCollage.Get(ini, "PagesCollage");
            printTextWatermark.Get(ini, "PrintTextWatermark");
            // The Excel scale mode falls back to the raw value 2 when the key is missing.
            excel_scaleMode = (ScaleMode)ini.GetInt("EXCEL", "ScaleMode", 2);
            excel_zoomPercent = ini.GetInt("EXCEL", "ZoomLevel", 100);
        }

        /// <summary>
        /// Writes every option back under the keys Load reads. rememberPrinterNameAndSettings only
        /// controls whether the DEVMODE blob is stored.
        /// </summary>
        internal void SaveTo(IniFile ini, string section, bool rememberPrinterNameAndSettings)
        {
            // The printer name is written even when printer settings are not remembered.
            ini.SetString(section, "PrinterName", PrinterName);
            if (rememberPrinterNameAndSettings)
            {
                if (Devmode == null)
                {
                    // A missing DEVMODE is fetched from the printer and kept in Devmode, so later
                    // saves reuse it. It is written only when one was obtained.
                    Devmode = PrinterWrapper.GetDevmode(PrinterName);
                }
                if(Devmode != null)
                {
                    ini.SetBlob(section, "PrinterRawDevmode", Devmode);
                }
                
            }
            ini.SetInt(section, "AutoRotate", (int)autoRotate);
            ini.SetInt(section, "PrintAttachments", (int)printAttachments);
            ini.SetInt(section, "Collate", (int)collate);
            ini.SetInt(section, "Copies", copies);
            ini.SetInt(section, "MaxCopiesPerJob", maxCopiesPerJob);
            ini.SetInt(section, "PrintListTimes", printListTimes);
            ini.SetInt(section, "DuplexMode", (int)duplexMode);
            ini.SetInt(section, "ColorMode", (int)colorMode);
            ini.SetInt(section, "PageRangeSelection", (int)pageRangeSelection);
            ini.SetInt(section, "PageOrientation", (int)pageOrientation);
            ini.SetInt(section, "ReverseOrder", (int)reversePrintOrderMode);
            ini.SetInt(section, "ResolutionID", (int)printerResolution);
            ini.SetInt(section, "ScaleMode", (int)scaleMode);
            ini.SetInt(section, "ZoomLevel", zoomPercent);
            ini.SetInt(section, "CoverPageMode", (int)coverPageMode);
            ini.SetInt(section, "HorAlign", (int)horAlign);
            ini.SetInt(section, "VerAlign", (int)verAlign);
            ini.SetInt(section, "SourceTrayID", (int)paperSourceForDocument);
            ini.SetInt(section, "CoversTrayID", (int)paperSourceForCovers);
            ini.SetInt(section, "FolderCoverTrayID", (int)paperSourceForFolderCover);
            ini.SetInt(section, "ReportTrayID", (int)paperSourceForReport);
            ini.SetInt(section, "PaperSizeID", (int)paperSizeID);
            additionalPaperSize.SetToIni(ini, section, "AdditionalPaperSize");
            ini.SetBool(section, "Overprint", overprint);
            ini.SetBool(section, "PrintAsImage", printAsImage);
            ini.SetBool(section, "PrintCutMarks", printCutMarks);
            ini.SetBool(section, "VectorizeText", vectorizeText);
            ini.SetInt(section, "HorOffset", horOffset);
            ini.SetInt(section, "VerOffset", verOffset);
            ini.SetBool(section, "SinglePrintJob", singlePrintJob);
            ini.SetBool(section, "PrintExtraEmptyEvenPageInDuplex", printExtraEmptyEvenPageInDuplex);
            ini.SetString(section, "PrintJobName", printJobName);
            ini.Set_StringIntPairsDict(section, "TrayIdForPages", trayIdForPages);

            // Preferences are written only as flat SetHelper_<type> entries, with no SetHelpers
            // blob. The engine name is the key's first value and the flag goes into value index 1,
            // matching how Load reads them.
            foreach (var helper in helperPreferences)
            {
                ini.SetString(section, string.Format("SetHelper_{0}", helper.Key), helper.Value.Item1.ToString());
                ini.SetBool(section, string.Format("SetHelper_{0}", helper.Key), helper.Value.Item2, 1);
            }
            
            // The collage, watermark and Excel options go to their fixed sections, mirroring the
            // end of Load.
            pagesCollage.Set(ini, "PagesCollage");
            printTextWatermark.Set(ini, "PrintTextWatermark");
            ini.SetInt("EXCEL", "ScaleMode", (int)excel_scaleMode);
            ini.SetInt("EXCEL", "ZoomLevel", excel_zoomPercent);
        }
    }
}
