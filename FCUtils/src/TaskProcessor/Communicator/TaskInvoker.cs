using System;
using System.Collections.Generic;
using System.Linq;

using Utils;
using Utils.Controls;
using Utils.Localization;
using static Utils.Paper;

using static Utils.Func;
using static Utils.Localization.T;
using static Utils.StringExtensions;

namespace TaskProcessor.Communicator
{
	/// <summary>
	/// Communicator subclass whose public and internal fields start at the same defaults that the
	/// loaders fall back to when an INI entry is absent, so a fresh instance behaves like an empty
	/// INI file.
	/// </summary>
	public class TaskInvoker: Communicator
	{
		public AppsInfo appInfo = new AppsInfo();
		/// <summary>
		/// Used to turn file types into INI values and extensions into FileType values, both when
		/// OutFormats lists are read and written and when SetHelper_ entry names are parsed.
		/// </summary>
		public FilesInfo fileInfo = new FilesInfo();

		/// <summary>
		/// Dots per inch. The editor in Set_Convert_PIL limits it to 70–2048 in steps of 150.
		/// </summary>
		public int rasterizationResolution = 300;

		public bool useAntialiasing = true;

		/// <summary>
		/// Page-range text passed unchanged as Query/PageRange. "all" is the default in every place
		/// that reads it.
		/// </summary>
		public string pageRange = "all";

		/// <summary>
		/// Stays null until LoadCommunicatorSetting runs. It is written as a string list, so a null
		/// or empty list is handed to SetStringList as is.
		/// </summary>
		public List<string> srcPwd;

		/// <summary>
		/// Attachment name masks. The include list defaults to a single "*.*" entry; the exclude
		/// list has no default and stays null until loaded.
		/// </summary>
		internal List<string> extractIncludeMask = new List<string> { "*.*" };
		internal List<string> extractExcludeMask;

		internal SortAttachments sortAttachments = SortAttachments.Name;

		public string processedFolder;
		public bool killHangingProcesses = true;

		public string unableToProcessFolder;
		public PostProcessFilesAction succeedFilesAction = PostProcessFilesAction.None;
		public PostProcessFilesAction failedFilesAction = PostProcessFilesAction.None;

		/// <summary>
		/// Keyed by (source type, destination type). The value is the ordered list of helpers
		/// parsed from SetHelper_&lt;src&gt;_&lt;dst&gt; entries, and list order matches the
		/// indexed INI values.
		/// </summary>
		internal Dictionary<Tuple<FileType, FileType>, List<HelperId>> userPreferences = new Dictionary<Tuple<FileType, FileType>, List<HelperId>>();

		/// <summary>
		/// Macro template for output file names. The identical default string is repeated in
		/// Set_Convert_PIL and LoadConvertSetting, so all three must be changed together.
		/// </summary>
		public string outFileNameTemplate = "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}";

		public TreatAttachments convertAttachments = TreatAttachments.Separate;

		public bool grayscale;
		public bool saveMetadata;
		public bool keepOriginalDateTime;

		public string dstPwd = "";
		public bool keepOutputFilesOnAnyError = true;

		/// <summary>
		/// Stored as the integer value of the enum under "ExistingFileActions".
		/// </summary>
		public ExistingFileMode existingFileActions = ExistingFileMode.RewritePreviousFile;

		public bool recurseSubfolders;
		public List<string> subfolderExcludeMasks;

		/// <summary>
		/// Read and written by LoadConvertSetting and SaveConvertSetting, and defaults to true both
		/// here and there.
		/// </summary>
		public bool restoreSubfolders = true;

		public List<string> cad_SHXFontFolders;

		public bool cad_tryUseSHXFonts = true;

		/// <summary>
		/// CAD limits default to A3 paper. A line weight of -1 and the worksheet mask "*all*" are
		/// also the loader defaults.
		/// </summary>
		public Paper.PD cad_paperSizeLimit = new Paper.PD(Paper.Format.A3);
		public int cad_defaultLineWeight = -1;
		public bool cad_splitWorksheets;
		public string cad_worksheetName = "*all*";
		public bool cad_skipModelView;

		/// <summary>
		/// Page margins for CAD output. The region comments in the load and save code give them in
		/// millimetres.
		/// </summary>
		public Tp_Margins cad_PageMargins = new Tp_Margins();

		/// <summary>
		/// Word options are internal. They are loaded from the "WORD" section and sent under DOC.*
		/// keys in LoadingSettings.
		/// </summary>
		internal bool doc_updateFields;
		internal DOCMarkupMode doc_markupMode = DOCMarkupMode.AsIs;
		internal DOCExportCreateBookmarks doc_exportCreateBookmarks = DOCExportCreateBookmarks.ExportCreateWordBookmarks;
		internal bool doc_hideRevisions;
		internal bool doc_skipComments;

		/// <summary>
		/// Written into each query as a list of integers and refilled or cleared by
		/// LoadConvertSetting.
		/// </summary>
		public List<OCRLanguage> ocrLanguages = new List<OCRLanguage>();

		public bool excel_splitWorksheets;

		/// <summary>
		/// Worksheet selection mask. The single "*all*" entry is the default in the field, the
		/// editor and the loader.
		/// </summary>
		public List<string> excel_worksheetNames = new List<string> { "*all*" };

		public bool excel_hideMainWnd = true;
		public bool excel_PrintHeadings;
		public ScaleMode excel_exportScaleMode = ScaleMode.AsIs;
		public int excel_exportZoomPercent = 100;

		public XlsPrintCommentsLocation excel_PrintComments = XlsPrintCommentsLocation.PrintSheetEnd;

		public int zpl_dpmm = 8;
		public decimal zpl_Width = 4;
		public decimal zpl_Height = 6;

		public string zpl_ProxyHost = "";
		public int zpl_ProxyPort;

		public Tp_Font txt_Font = new Tp_Font();
		/// <summary>
		/// Code page -1 is also the default in the editor and the loader. Line spacing 0.15 matches
		/// the editor's default as well.
		/// </summary>
		public int txt_CodePage = -1;
		public decimal txt_LineSpacing = 0.15M;
		public Paper.PD txt_PaperSize = new Paper.PD(Paper.Format.A4);
		/// <summary>
		/// Text-render margins in the file's left, top, right, bottom order. The values 10, 8, 10,
		/// 8 repeat in the editor defaults and in LoadAdditionalSettings.
		/// </summary>
		public Tp_Margins txt_PageMargins = new Tp_Margins
		{
			left = 10M,
			top = 8M,
			right = 10M,
			bottom = 8M
		};

		public bool pdf_DrawAnnotations = true;
		public string pdf_PortfolioFilesSorting;
		/// <summary>
		/// A PD made with no arguments is the value that FromIni produces from the "Default"
		/// fallback used for both page sizes.
		/// </summary>
		public Paper.PD pdf_FromHtmlPageSize = new Paper.PD();
		public Paper.PD pdf_FromMailPageSize = new Paper.PD();

		public decimal html_ZoomLevel;
		public Tp_Margins html_PageMargins = new Tp_Margins();
		public HtmlToPdfAutoFitMode html_AutoFitX = HtmlToPdfAutoFitMode.ShrinkToFit;
		/// <summary>
		/// No initializer, so this keeps the enum's default value until LoadAdditionalSettings
		/// replaces it with the stored value, or NoAutoFit if none is stored.
		/// </summary>
		public HtmlToPdfAutoFitMode html_AutoFitY;
		/// <summary>
		/// Chosen output formats. LoadConvertSetting replaces an empty list with five types, Jpeg,
		/// Pdf, Png, Text and Tiff.
		/// </summary>
		public List<FileType> outFormats = new List<FileType>();

		/// <summary>
		/// One save-settings object per supported output type, eight in all. ConvertFile refuses
		/// any type missing here, Set_OutFormats_PIL offers exactly these keys, and the S_*
		/// accessors index into it.
		/// </summary>
		public Dictionary<FileType, FormatSaveSettings> ofms = new Dictionary<FileType, FormatSaveSettings> {
			[FileType.DocX] = new DocX_SaveSettings(),
			[FileType.Gif] = new Gif_SaveSettings(),
			[FileType.Jpeg] = new Jpeg_SaveSettings(),
			[FileType.Pdf] = new Pdf_SaveSettings(),
			[FileType.Png] = new Png_SaveSettings(),
			[FileType.Text] = new Text_SaveSettings(),
			[FileType.Tiff] = new Tiff_SaveSettings(),
			[FileType.Xps] = new Xps_SaveSettings()
		};

		/// <summary>
		/// Adds the general, page-layout, attachment, document, engine and files-and-folders
		/// editors. Each shows the current INI value and a default equal to the matching field
		/// default. strTP is reassigned before each block to set the group heading.
		/// </summary>
		public void Set_Convert_PIL(PropertyItemList lst, in IniFile from)
		{
			string strTP = _("Task processor");

			HashSet<HelperId> disabledHelpers = new HashSet<HelperId>();

			// GetEnumList may return null, so the null-conditional skips the copy and the editor
			// opens with nothing selected.
			from.GetEnumList<HelperId>("General", "DisabledHelpers")?.ForEach((HelperId x) => { disabledHelpers.Add(x); });

			lst.AddEnumMultiSelect(strTP,
				"General",
				"DisabledHelpers",
				_("Disabled helpers"),
				disabledHelpers.ToList(),
				new List<HelperId>()
				);

			lst.AddBool(strTP,
				"General",
				"KillHangingProcesses",
				_("Kill hanging processes"),
				from.GetBool("General", "KillHangingProcesses", true),
				true
				);

			/////////////////////////////////////////////////////////////////////////

			strTP = _("Page layout");

			// Resolution spinner: 300 dpi by default, clamped to 70–2048 and stepped by 150.
			lst.AddLongUpDown(strTP,
					"General",
					"RasterizationResolution",
					_("Rasterization resolution"),
					from.GetInt("General", "RasterizationResolution", 300),
					defValue: 300,
					min: 70,
					max: 2048,
					step: 150,
					format: "{0} dpi"
					);

			lst.AddBool(strTP,
				"General",
				"UseAntialiasing",
				_("Use rasterization anti-aliasing"),
				from.GetBool("General", "UseAntialiasing", true),
				true
				);

			/////////////////////////////////////////////////////////////////////////

			strTP = _("Attachments");

			lst.AddListBox(strTP,
				"Convert",
				"ConvertAttachments",
				_("Convert attachments"),
				from.GetInt("Convert", "ConvertAttachments", (int)TreatAttachments.Separate),
				(int)TreatAttachments.Separate,
				LocalizedEnums.NamesOf<TreatAttachments>(LocalizedEnums.GetNameOf_TreatAttachments)
				);

			lst.AddListBox(strTP,
				"General",
				"SortAttachments",
				_("Sort attachments"),
				from.GetInt("General", "SortAttachments", (int)SortAttachments.Name),
				(int)SortAttachments.Name,
				LocalizedEnums.NamesOf<SortAttachments>(LocalizedEnums.GetNameOf_SortAttachments)
				);

			lst.AddTextEditorPicker(strTP,
				"General",
				"ExtractIncludeMask",
				_("Extract by include mask"),
				from.GetStringList("General", "ExtractIncludeMask", new List<string> { "*.*" }),
				"*.*"
				);

			lst.AddTextEditorPicker(strTP,
				"General",
				"ExtractExcludeMask",
				_("Extract by exclude mask"),
				from.GetStringList("General", "ExtractExcludeMask", null),
				""
				);

			/////////////////////////////////////////////////////////////////////////

			strTP = _("Document converting settings");

			lst.AddPageRangePicker(strTP,
				"General",
				"PageRange",
				_("Page range"),
				from.GetString("General", "PageRange", "all"),
				"all"
				);

			lst.AddBool(strTP,
				"Convert",
				"SaveMetadata",
				_("Save metadata"),
				from.GetBool("Convert", "SaveMetadata", false),
				false
				);

			lst.AddBool(strTP,
				"Convert",
				"Grayscale",
				_("Grayscale"),
				from.GetBool("Convert", "Grayscale", false),
				false
				);

			// Rebuilds every SetHelper_ entry as one text line for editing. For example, entry
			// SetHelper_Pdf_Png with values a and b becomes SetHelper_Pdf_Png="a","b".
			// LoadConvertSetting parses these lines back out of Internal_Cnv_Eng.
			List<string> preferences = new List<string>();

			List<string> names = from.EnumNames("Convert", "SetHelper_");

			if (names != null)
			{
				foreach (string name in names)
				{
					List<string> values = from.GetStringList("Convert", name);
					// Each value is wrapped in double quotes and the values are joined with commas
					// to form the right-hand side of an INI line.
					string v = name + "=" + string.Join(",", values.Select(e => '\"' + e + '\"'));
					preferences.Add(v);
				}
			}

			// Stored under the key Internal_Cnv_Eng instead of the SetHelper_ keys. The
			// compatibility region in LoadConvertSetting turns this list back into separate
			// entries.
			lst.AddTextEditorPicker(strTP,
				"Convert",
				"Internal_Cnv_Eng",
				_("Convert engine(s)"),
				preferences,
				""
				);

			/////////////////////////////////////////////////////////////////////////

			strTP = _("Files and folders");

			lst.AddPasswordListPicker(strTP,
				"General",
				"SrcPwd",
				_("Password list"),
				from.GetStringList("General", "SrcPwd"),
				new List<string>()
				);

			lst.AddBool(strTP,
				"Convert",
				"RestoreSubfolders",
				_("Restore subfolders"),
				from.GetBool("Convert", "RestoreSubfolders", true),
				true
				);

			// A single picker edits both RecurseSubfolders and its companion SubfolderExcludeMasks
			// list.
			lst.AddRecurseSubfoldersPicker(strTP,
				"Convert",
				"RecurseSubfolders",
				_("Recurse subfolders"),
				from.GetBool("Convert", "RecurseSubfolders"),
				"SubfolderExcludeMasks",
				from.GetStringList("Convert", "SubfolderExcludeMasks"),
				new Tp_RecurseSubfolders()
				);

			lst.AddListBox(strTP,
				"Convert",
				"ExistingFileActions",
				_("Existing file action"),
				from.GetInt("Convert", "ExistingFileActions", (int)ExistingFileMode.RewritePreviousFile),
				(int)ExistingFileMode.RewritePreviousFile,
				LocalizedEnums.NamesOf<ExistingFileMode>(LocalizedEnums.GetNameOf_ExistingFileMode)
				);

			lst.AddPasswordEdit(strTP,
				"Convert",
				"DstPwd",
				_("Destination file password"),
				from.GetString("Convert", "DstPwd", ""),
				""
				);

			lst.AddBool(strTP,
				"Convert",
				"KeepOutputFilesOnAnyError",
				_("Keep output files on any error"),
				from.GetBool("Convert", "KeepOutputFilesOnAnyError", true),
				true
				);

			lst.AddMacrosPicker(strTP,
				"Convert",
				"OutFileNameTemplate",
				_("Output filename template"),
				from.GetString("Convert", "OutFileNameTemplate", "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}"),
				"{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}",
				MacrosWrapper.Get_OutFilepathTemplate_MacrosList()
				);

			lst.AddBool(strTP,
				"Convert",
				"KeepOriginalDateTime",
				_("Keep source files' original date/time"),
				from.GetBool("Convert", "KeepOriginalDateTime", false),
				false
				);
		}

		/// <summary>
		/// Both pickers open the same dialog type. The boolean argument selects whether it edits
		/// the succeeded-files or the failed-files action, and each reads its current state from
		/// the given IniFile.
		/// </summary>
		public void Set_ConvertPostProcessing_PIL(PropertyItemList lst, in IniFile from)
		{
			string strTP = _("Post processing");

			lst.AddCustomDialogPicker(strTP,
					"PostProcessing",
					"",
					_("Successfully processed files"),
					new SrcFilesPostProcessAction(true, from));

			lst.AddCustomDialogPicker(strTP,
					"PostProcessing",
					"",
					_("Files that failed to process"),
					new SrcFilesPostProcessAction(false, from));
		}

		public void Set_ConvertOCR_PIL(PropertyItemList lst, in IniFile from)
		{
			string strTP = _("OCR");

			// Stored languages are plain integers. A missing entry gives an empty selection rather
			// than null.
			List<int> values = from.GetIntList("Convert", "OcrLanguages") ?? new List<int>();

			OCRLanguage[] langs =
			{
				OCRLanguage.English,
				OCRLanguage.French,
				OCRLanguage.German,
				OCRLanguage.Hebrew,
				OCRLanguage.Japanese,
				OCRLanguage.Portuguese,
				OCRLanguage.Russian,
				OCRLanguage.Spanish,
				OCRLanguage.Polish
			};

			// The default selection is stored as a raw integer value, not an OCRLanguage member,
			// so it is compared as a number.
			List<int> defaultValues = new List<int>() { 24 };

			var displayValues = new List<Tuple<int, string>>();

			// Each option pairs the enum's integer value, which is saved, with its identifier
			// text, which is displayed.
			foreach (var lang in langs) displayValues.Add(new Tuple<int, string>((int)lang, lang.ToString()));

			lst.AddListBoxMultiSelect(strTP,
					"Convert",
					"OcrLanguages",
					_("OCR languages"),
					values,
					defaultValues,
					displayValues);
		}

		public void Set_OutFormats_PIL(PropertyItemList lst, in IniFile from)
		{
			// Output formats

			string strTP = _("Output formats");

			List<FileType> available = new List<FileType>();

			// Every format that has save settings is offered, so adding an entry to ofms
			// automatically adds it here.
			foreach (FileType ft in ofms.Keys) available.Add(ft);

			// When the INI has no OutFormats list, all available formats start out selected. The
			// editor's reset default is a narrower set of five.
			List<FileType> initial = GetFileTypesList(from, "Convert", "OutFormats", fileInfo) ?? available;

			lst.AddEnumMultiSelect(strTP,
					"Convert",
					"OutFormats",
					_("Available output formats"),
					initial,
					new List<FileType>() { FileType.Pdf, FileType.Text, FileType.Jpeg, FileType.Png, FileType.Tiff },
					available
					);

			// Each format's settings go into their own subgroup under its upper-cased name,
			// written to that format's own section name.
			foreach (FormatSaveSettings fs in ofms.Values)
			{
				lst.Begin_SubGroup(strTP, fs.Name.ToUpperInvariant());

				fs.Set_Format_PIL(lst, from, section: fs.SectionName);

				lst.End_SubGroup();
			}
		}

		/// <summary>
		/// Builds per-format loading editors in CAD, mail, Excel, HTML, PDF, Text, Word and ZPL
		/// subgroups. Every Begin_SubGroup must be paired with End_SubGroup. When forPrinting is
		/// true, two extra items appear: Excel scale mode and PDF overprint.
		/// </summary>
		public void Set_FormatLoadingSettings_PIL(PropertyItemList lst, in IniFile from, bool forPrinting)
		{
			// The group heading is a literal string and is not passed through the localizer.
			string strTP = "File loading settings";

			// CAD
			lst.Begin_SubGroup(strTP, "CAD");

			lst.AddString(null,
					"CADLib",
					"WorksheetName",
					_("Worksheet name"),
					from.GetString("CADLib", "WorksheetName", "*all*"),
					"*all*"
					);

			lst.AddBool(null,
					"CADLib",
					"SplitWorksheets",
					_("Split worksheets"),
					from.GetBool("CADLib", "SplitWorksheets", false),
					false
					);

			lst.AddBool(null,
					"CADLib",
					"SkipModelView",
					_("Skip model view"),
					from.GetBool("CADLib", "SkipModelView", false),
					false
					);

			lst.AddInt(null,
					"CADLib",
					"DefaultLineWeight",
					_("Default line weight"),
					from.GetInt("CADLib", "DefaultLineWeight", -1),
					-1
					);

			lst.AddPaperSizePicker(null,
				"CADLib",
				"PaperSizeLimit",
				_("Paper size limit"),
				Paper.PD.FromIni(from, "CADLib", "PaperSizeLimit", "A3"),
				new Paper.PD(Paper.Format.A3));

			lst.AddBool(null,
					"CADLib",
					"TryUseSHXFonts",
					_("Try to use SHX fonts"),
					from.GetBool("CADLib", "TryUseSHXFonts", true),
					true
					);

			lst.AddFolderListPicker(null,
					"CADLib",
					"SHXFontFolders",
					_("SHX font folders"),
					from.GetStringList("CADLib", "SHXFontFolders") ?? new List<string> { "" },
					""
					);

			// Margins are four indexed values of a single PageMargins entry, indices 0 to 3, in
			// the file's left, top, right, bottom order. The same p1–p4 variables are reused for
			// the HTML and Text margins below.
			decimal p1, p2, p3, p4;

			p1 = from.GetFloat("CADLib", "PageMargins", 0M, 0);
			p2 = from.GetFloat("CADLib", "PageMargins", 0M, 1);
			p3 = from.GetFloat("CADLib", "PageMargins", 0M, 2);
			p4 = from.GetFloat("CADLib", "PageMargins", 0M, 3);

			lst.AddMarginsPicker(null,
				"CADLib",
				"PageMargins",
				_("Page margins"),
				p1, p2,
				p3, p4,
				new Tp_Margins());

			lst.End_SubGroup();

			// E-mail message format
			lst.Begin_SubGroup(strTP, "E-mail message format");

			Paper.PD psz = Paper.PD.FromIni(from, "Format.PDF", "FromMailPageSize", "Default");

			lst.AddPaperSizePicker(null,
				"Format.PDF",
				"FromMailPageSize",
				_("Page size"),
				psz,
				new Paper.PD(),
				unit: Measurement.Unit.Inch,
				showRadioBtn_Defalut: true);

			lst.End_SubGroup();

			// EXCEL
			lst.Begin_SubGroup(strTP, "Excel");

			lst.AddBool(null,
					"EXCEL",
					"SplitWorksheets",
					_("Split worksheets"),
					from.GetBool("EXCEL", "SplitWorksheets", false),
					false
					);

			lst.AddBool(null,
					"EXCEL",
					"HideMainWnd",
					_("Hide main window"),
					from.GetBool("EXCEL", "HideMainWnd", true),
					true
					);

			// Only the printing variant shows this dialog, which saves scale mode and zoom level
			// under two separate keys.
			if (forPrinting)
			{
				lst.AddCustomDialogPicker(null,
				"EXCEL",
				"",
				_("Scale mode"),
				new ScaleMode_2PlacesToSave_CustomDialogData(from, "EXCEL", "ScaleMode", "ZoomLevel", ScaleMode.AsIs));
			}

			// The export list pairs display names with the fixed integers 2 and 1, which become
			// the stored ExportScaleMode value.
			var zoomTypes = new List<Tuple<string, int>>() {
				new Tuple<string, int>(LocalizedEnums.GetNameOf_ScaleMode(ScaleMode.AsIs), 2),
				new Tuple<string, int>(LocalizedEnums.GetNameOf_ScaleMode(ScaleMode.Fit), 1) };

			lst.AddListBox(
				null,
				"EXCEL",
				"ExportScaleMode",
				_("Export scale mode"),
				from.GetInt("EXCEL", "ExportScaleMode", (int)ScaleMode.AsIs),
				(int)ScaleMode.AsIs,
				zoomTypes
				);

			lst.AddTextEditorPicker(null,
					"EXCEL",
					"WorksheetNames",
					_("Worksheet names"),
					from.GetStringList("EXCEL", "WorksheetNames", new List<string> { "*all*" }),
					"*all*"
					);

			lst.AddBool(null,
					"EXCEL",
					"PrintHeadings",
					_("Keep headings"),
					from.GetBool("EXCEL", "PrintHeadings", false),
					false
					);

			lst.AddListBox(null,
					"EXCEL",
					"PrintComments",
					_("Keep comments"),
					from.GetInt("EXCEL", "PrintComments", (int)XlsPrintCommentsLocation.PrintSheetEnd),
					(int)XlsPrintCommentsLocation.PrintSheetEnd,
					LocalizedEnums.NamesOf<XlsPrintCommentsLocation>(LocalizedEnums.GetNameOf_NL_XlsPrintCommentsLocation)
					);

			lst.End_SubGroup();

			// HTML
			lst.Begin_SubGroup(strTP, "HTML");

			// Mail and HTML page sizes live in the Format.PDF section and fall back to "Default".
			// The pickers show inches and offer a default option.
			Paper.PD psz1 = Paper.PD.FromIni(from, "Format.PDF", "FromHtmlPageSize", "Default");

			lst.AddPaperSizePicker(null,
				"Format.PDF",
				"FromHtmlPageSize",
				_("Page size"),
				psz1,
				new Paper.PD(),
				unit: Measurement.Unit.Inch,
				showRadioBtn_Defalut: true);

			p1 = from.GetFloat("Format.HTML", "PageMargins", 0M, 0);
			p2 = from.GetFloat("Format.HTML", "PageMargins", 0M, 1);
			p3 = from.GetFloat("Format.HTML", "PageMargins", 0M, 2);
			p4 = from.GetFloat("Format.HTML", "PageMargins", 0M, 3);

			lst.AddMarginsPicker(null,
				"Format.HTML",
				"PageMargins",
				_("Page margins"),
				p1, p2,
				p3, p4,
				new Tp_Margins());

			lst.AddFloat(null,
					"Format.HTML",
					"ZoomLevel",
					_("Zoom level"),
					from.GetFloat("Format.HTML", "ZoomLevel", 0M),
					0);

			lst.AddListBox(null,
				"Format.HTML",
				"AutoFitX",
				_("Auto fit X"),
				from.GetInt("Format.HTML", "AutoFitX", (int)HtmlToPdfAutoFitMode.ShrinkToFit),
				(int)HtmlToPdfAutoFitMode.ShrinkToFit,
				LocalizedEnums.NamesOf<HtmlToPdfAutoFitMode>(LocalizedEnums.GetNameOf_NL_HtmlToPdfAutoFitMode)
				);

			lst.AddListBox(null,
				"Format.HTML",
				"AutoFitY",
				_("Auto fit Y"),
				from.GetInt("Format.HTML", "AutoFitY", (int)HtmlToPdfAutoFitMode.NoAutoFit),
				(int)HtmlToPdfAutoFitMode.NoAutoFit,
				LocalizedEnums.NamesOf<HtmlToPdfAutoFitMode>(LocalizedEnums.GetNameOf_NL_HtmlToPdfAutoFitMode)
				);

			lst.End_SubGroup();

			// PDF
			lst.Begin_SubGroup(strTP, "PDF");

			lst.AddBool(null,
				"Format.PDF",
				"DrawAnnotations",
				_("Draw annotations"),
				from.GetBool("Format.PDF", "DrawAnnotations", true),
				true
				);

			// Overprint is written to the "Print" section and is offered only when editing
			// printing settings.
			if (forPrinting)
			{
				lst.AddBool(null,
					"Print",
					"Overprint",
					_("Overprint"),
					from.GetBool("Print", "Overprint", false),
					false
					);
			}

			// Value "" means unsorted and "index" means sort by index. A missing entry is read as
			// null.
			lst.AddListBox(null,
					"Format.PDF",
					"PortfolioFilesSorting",
					_("Portfolio files pre-sorting"),
					from.GetString("Format.PDF", "PortfolioFilesSorting", null),
					"",
					new List<Tuple<string, string>>
					{
						new Tuple<string, string>("Unsorted", ""),
						new Tuple<string, string>("By index", "index")
					});

			lst.End_SubGroup();

			// TEXT
			lst.Begin_SubGroup(strTP, "Text");

			lst.AddListBox(null,
					"TextRender",
					"CodePage",
					_("Code page"),
					from.GetInt("TextRender", "CodePage", -1),
					-1,
					Tp_DataStructExtender.GetCodepagesList()
					);

			// Adds the Text font editors under TextRender, with no key prefix and a fresh Tp_Font
			// as the default.
			Tp_DataStructExtender.Set(
					Tp_Font.FromIni(from, "TextRender"),
					lst,
					null,
					"TextRender",
					"",
					null,
					new Tp_Font());

			lst.AddFloat(null,
					"TextRender",
					"LineSpacing",
					_("Line spacing"),
					from.GetFloat("TextRender", "LineSpacing", 0.15M),
					0.15M
					);

			Paper.PD ps = Paper.PD.FromIni(from, "TextRender", "PaperSize", "A4");

			lst.AddPaperSizePicker(null,
				"TextRender",
				"PaperSize",
				_("Paper size"),
				ps,
				new Paper.PD(Paper.Format.A4));

			// Text margins fall back to 10, 8, 10, 8 per index, which matches txt_PageMargins.
			p1 = from.GetFloat("TextRender", "PageMargins", 10M, 0);
			p2 = from.GetFloat("TextRender", "PageMargins", 8M, 1);
			p3 = from.GetFloat("TextRender", "PageMargins", 10M, 2);
			p4 = from.GetFloat("TextRender", "PageMargins", 8M, 3);

			lst.AddMarginsPicker(null,
				"TextRender",
				"PageMargins",
				_("Page margins"),
				p1, p2,
				p3, p4,
				new Tp_Margins
				{
					left = 10M,
					top = 8M,
					right = 10M,
					bottom = 8M
				});

			lst.End_SubGroup();

			// WORD
			lst.Begin_SubGroup(strTP, "Word");

			lst.AddBool(null,
				"WORD",
				"UpdateFields",
				_("Update fields"),
				from.GetBool("WORD", "UpdateFields", false),
				false
				);

			lst.AddBool(null,
				"WORD",
				"HideRevisions",
				_("Hide revisions"),
				from.GetBool("WORD", "HideRevisions", false),
				false
				);

			lst.AddBool(null,
					"WORD",
					"SkipComments",
					_("Skip comments"),
					from.GetBool("WORD", "SkipComments", false),
					false
					);

			lst.AddListBox(null,
				"WORD",
				"MarkupMode",
				_("Markup mode"),
				from.GetInt("WORD", "MarkupMode", (int)DOCMarkupMode.AsIs),
				(int)DOCMarkupMode.AsIs,
				LocalizedEnums.NamesOf<DOCMarkupMode>(LocalizedEnums.GetNameOf_NL_DOCMarkupMode)
				);

			lst.AddListBox(null,
									"WORD",
									"ExportCreateBookmarks",
									_("Keep bookmarks"),
									from.GetInt("WORD", "ExportCreateBookmarks", (int)DOCExportCreateBookmarks.ExportCreateWordBookmarks),
									(int)DOCExportCreateBookmarks.ExportCreateWordBookmarks,
									LocalizedEnums.NamesOf<DOCExportCreateBookmarks>(LocalizedEnums.GetNameOf_NL_DOCExportCreateBookmarks)
									);

			lst.End_SubGroup();

			// ZPL
			lst.Begin_SubGroup(strTP, "ZPL");

			lst.AddInt(null,
				"ZPL",
				"Dpmm",
				_("Dpmm"),
				from.GetInt("ZPL", "Dpmm", 8),
				8);

			lst.AddSeparator(null);

			lst.AddFloat(null,
					"ZPL",
					"Width",
					_("Width"),
					from.GetFloat("ZPL", "Width", 4M),
					4M
					);

			lst.AddFloat(null,
					"ZPL",
					"Height",
					_("Height"),
					from.GetFloat("ZPL", "Height", 6M),
					6M
					);

			lst.AddSeparator(null);

			lst.AddString(null,
					"ZPL",
					"ProxyHost",
					_("Proxy host"),
					from.GetString("ZPL", "ProxyHost", ""),
					""
					);

			lst.AddInt(null,
					"ZPL",
					"ProxyPort",
					_("Proxy port"),
					from.GetInt("ZPL", "ProxyPort", 0),
					0
					);

			lst.End_SubGroup();
		}

		public void Set_FileInfo_PIL(PropertyItemList lst, in IniFile from)
		{
			// Both color thresholds are percentages limited to 0–100 in whole steps, with 0 as the
			// default. They are stored in the FileInfo section.
			lst.AddFloatUpDown(null,
					"FileInfo",
					"MinColorPixelsQtyPercentThreshold",
					_("Min pixels quantity threshold"),
					from.GetFloat("FileInfo", "MinColorPixelsQtyPercentThreshold", 0M),
					defValue: 0M,
					min: 0M,
					max: 100M,
					step: 1M,
					format: "{0}%"
					);

			lst.AddFloatUpDown(null,
					"FileInfo",
					"MinColorChannelsDifferencePercentThreshold",
					_("Min channels difference threshold"),
					from.GetFloat("FileInfo", "MinColorChannelsDifferencePercentThreshold", 0M),
					defValue: 0M,
					min: 0M,
					max: 100M,
					step: 1M,
					format: "{0}%"
					);
		}

		/// <summary>
		/// When non-empty, ConvertFile stamps a text watermark with this text, and uses
		/// DemoVersionLink as its URL or "" when no link is set.
		/// </summary>
		public string DemoVersionText { get; set; } = null;

		public string DemoVersionLink { get; set; } = null;

		/// <summary>
		/// Only sections whose names start with "EditOper_" are copied into each conversion query.
		/// </summary>
		public IniFile EditOperSettings { get; set; } = null;

		/// <summary>
		/// Typed views of the ofms entries. The dictionary indexer throws if a key has been
		/// removed, and `as` returns null if the entry was replaced by another settings type.
		/// </summary>
		public Gif_SaveSettings S_Gif { get { return ofms[FileType.Gif] as Gif_SaveSettings; } }

		public Jpeg_SaveSettings S_Jpeg { get { return ofms[FileType.Jpeg] as Jpeg_SaveSettings; } }

		public Pdf_SaveSettings S_Pdf { get { return ofms[FileType.Pdf] as Pdf_SaveSettings; } }

		public Png_SaveSettings S_Png { get { return ofms[FileType.Png] as Png_SaveSettings; } }

		public Text_SaveSettings S_Text { get { return ofms[FileType.Text] as Text_SaveSettings; } }

		public Tiff_SaveSettings S_Tiff { get { return ofms[FileType.Tiff] as Tiff_SaveSettings; } }

		/// <summary>
		/// Converts one source to one output type in a single call. It builds a Query INI from the
		/// current fields, sends it, logs the outcome and returns the return code. result stays
		/// null on an early exit and otherwise receives the IniFile that was sent.
		/// </summary>
		public ERetcode ConvertFile(FileSource fs, string outFolder, FileType outFileType, out IniFile result, IniFile additionalIni = null)
		{
			result = null;

			// A busy executor makes the method return at once, before any log record is opened.
			if (executorDoing) return ERetcode.rc_ProcessBusy;

			// rc starts as an undefined error, so the finally block records that code if something
			// throws before a real result arrives.
			ERetcode rc = ERetcode.rc_UndefinedError;

			// Opens a log record for this job and redirects output to it. The finally block
			// restores output and stamps the record with rc.
			var rec = log?.RedirectOutputTo(
				log?.NewRec(
					$"Convert \"{PathExtensions.ShortenPathUsingMacros(fs.filepath)}\" "
					+ $"to {outFileType}, out folder: \"{PathExtensions.ShortenPathUsingMacros(outFolder)}\"", "?"));

			try
			{
				IniFile info = new IniFile();

				info.SetString("Query", "Job", "Query");
				info.SetString("Query", "Verb", "ConvertFile");
				info.SetString("Query", "Filepath", fs.filepath);
				// For a file inside an archive, the archive name goes at index 0 of the Archive
				// key and the duplicate index at index 1.
				if (!fs.archive.IsNullOrEmpty())
				{
					info.SetString("Query", "Archive", fs.archive);
					info.SetInt("Query", "Archive", fs.archiveDuplicateIndex, 1);
				}
				info.SetString("Query", "PageRange", pageRange);
				info.SetStringList("Query", "SrcPwd", srcPwd);
				info.SetString("Query", "DstPwd", dstPwd);
				info.SetBool("Query", "KeepOutputFilesOnAnyError", keepOutputFilesOnAnyError);

				// The original timestamp is passed only when the option is on and the time can be
				// read. The flag and the time share one key, at indexes 0 and 1.
				if (keepOriginalDateTime && LongFile.TryGetLastWriteTime(fs.filepath, out DateTime dateTime))
				{
					info.SetBool("Query", "KeepOriginalDateTime", keepOriginalDateTime);
					info.SetDateTime("Query", "KeepOriginalDateTime", dateTime, 1);
				}

				info.SetStringList("Query", "ExtractIncludeMask", extractIncludeMask);
				info.SetStringList("Query", "ExtractExcludeMask", extractExcludeMask);
				info.SetInt("Query", "SortAttachments", (int)sortAttachments);
				info.SetString("Query", "OutFolder", NormalizePath(outFolder));
				info.SetInt("Query", "RasterizationResolution", rasterizationResolution);
				info.SetBool("Query", "UseAntialiasing", useAntialiasing);
				info.SetInt("Query", "ConvertAttachments", (int)convertAttachments);
				info.SetBool("Query", "Grayscale", grayscale);
				info.SetString("Query", "OutFileNameTemplate", outFileNameTemplate);
				info.SetInt("Query", "ExistingFileActions", (int)existingFileActions);
				info.SetBool("Query", "SaveMetadata", saveMetadata);

				// The watermark has fixed font, colour, rotation and placement, and is limited to
				// pages "1,last" and not printing. It is written as its own EditOper_ section in
				// the query.
				if (!DemoVersionText.IsNullOrEmpty())
				{
					Tp_TextWatermark tw = new Tp_TextWatermark
					{
						enabled = true,
						forPrinting = false,
						pageRange = "1,last",
						template = DemoVersionText,
						font = new Tp_Font
						{
							family = "Arial",
							size = 1.75M,
							color = 0xFF081040,
							sizeUnit = Measurement.Unit.Percent
						},
						horPos = Position.super,
						verPos = Position.super,
						horOffset = -0.25M,
						verOffset = -60,
						rotationAngle = 90,
						rotationClockwise = false,
						backgroundColor = 0x30FFFFFF,
						url = DemoVersionLink ?? ""
					};
					tw.Set(info, "EditOper_666_AddDemoLabel", "");
				}

				// The target type is written through fileInfo rather than as an enum integer.
				SetFileType(info, "Query", "OutFormat", fileInfo, outFileType);
				info.SetIntList("Query", "OcrLanguages", ocrLanguages.Cast<int>().ToList());

				// The target format's save settings are added under their own section. A type
				// missing from ofms ends the job here.
				if (ofms.TryGetValue(outFileType, out FormatSaveSettings fmt_ss))
				{
					fmt_ss.Set(info, fmt_ss.SectionName);
				}
				else
				{
					log?.Error($"{outFileType} doesn't support for saving\n");
					// Assigning rc inside the return makes the finally block stamp the log record
					// with the unsupported-type code, not the undefined error.
					return rc = ERetcode.rc_UnsupportedFileType;
				}

				// PDF save settings are included for every non-PDF target too, so the query always
				// holds a PDF section.
				if (outFileType != FileType.Pdf)
				{
					S_Pdf?.Set(info, S_Pdf.SectionName);
				}

				// Edit-operation sections are cloned before merging so that the shared
				// EditOperSettings object is left unchanged.
				if (EditOperSettings?.EnumSections("EditOper_")?.IsNullOrEmpty() == false)
				{
					info.Add(EditOperSettings.Clone("EditOper_"), true);
				}

				// The caller's extra INI is merged last, after all generated sections.
				if (additionalIni != null)
				{
					info.Add(additionalIni, true);
				}

				rc = SendCommand(info);

				result = info;

				// Each command's log file is attached to the record and then deleted after the
				// result has been logged.
				rec?.AddRawXml(logTL_Filepath);

				if (rc == ERetcode.rc_Ok) log?.Ok("Convert Ok");
				else
				{
					// Only a crash or a timeout pulls in the crash log, which is attached under a
					// heading and then deleted.
					if (rc == ERetcode.rc_PluginTerminatedUnexpectedly || rc == ERetcode.rc_PluginTimeout)
					{
						rec?.AddRawXml(logTP_Filepath, "Crash log:");
						DeleteFile(logTP_Filepath);
					}

					log?.Error("Error: \"" + GetErrorCodeString(rc) + "\"");
				}

				// delete temporary file
				DeleteFile(logTL_Filepath);
			}
			finally
			{
				// Runs on success, early return and exception alike, so the log redirection is
				// always undone.
				log?.TryRestoreOutput(rec?.SetJobRc(rc));
			}

			return rc;
		}

		/// <summary>
		/// Loads the convert-job fields from one section, then moves any helper lines edited in
		/// Internal_Cnv_Eng back into SetHelper_ entries, and finally rebuilds userPreferences from
		/// those entries. The INI object passed in is modified by this method.
		/// </summary>
		public void LoadConvertSetting(IniFile ini, string section)
		{
			restoreSubfolders = ini.GetBool(section, "RestoreSubfolders", true);
			recurseSubfolders = ini.GetBool(section, "RecurseSubfolders", false);
			subfolderExcludeMasks = ini.GetStringList(section, "SubfolderExcludeMasks");
			convertAttachments = (TreatAttachments)ini.GetInt(section, "ConvertAttachments", (int)TreatAttachments.Separate);
			grayscale = ini.GetBool(section, "Grayscale", false);
			existingFileActions = (ExistingFileMode)ini.GetInt(section, "ExistingFileActions", (int)ExistingFileMode.RewritePreviousFile);
			saveMetadata = ini.GetBool(section, "SaveMetadata", false);
			dstPwd = ini.GetString(section, "DstPwd", "");
			keepOutputFilesOnAnyError = ini.GetBool(section, "KeepOutputFilesOnAnyError", true);
			keepOriginalDateTime = ini.GetBool(section, "KeepOriginalDateTime", false);
			// A missing or empty OutFormats list is replaced with five default formats, so
			// outFormats is never empty after loading.
			outFormats = GetFileTypesList(ini, section, "OutFormats", fileInfo);
			if (outFormats.IsNullOrEmpty())
			{
				outFormats = new List<FileType> { FileType.Jpeg, FileType.Pdf, FileType.Png, FileType.Text, FileType.Tiff };
			}
			outFileNameTemplate = ini.GetString(section, "OutFileNameTemplate", "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}");

			// Without an OcrLanguages entry the current list is emptied rather than replaced, so
			// stale languages do not carry over.
			List<int> values = ini.GetIntList(section, "OcrLanguages");
			if (values != null)
			{
				ocrLanguages = values.Cast<OCRLanguage>().ToList();
			}
			else
			{
				ocrLanguages.Clear();
			}
			#region *.ini compatibility

			// Converts the text lines from the Set_Convert_PIL engine editor into real entries.
			// The lines are wrapped under a "[section]" header, parsed as INI text, merged back
			// in, and the editor key is then removed.
			if (ini.EntryExists(section, "Internal_Cnv_Eng", -1))
			{
				var preferences = ini.GetStringList(section, "Internal_Cnv_Eng");
				// The text starts with a byte order mark followed by the section header, and each
				// stored line is appended on its own line.
				var v = "\uFEFF[" + section + "]\n";
				foreach (var e in preferences)
				{
					v += e + '\n';
				}
				IniFile iniHelpersSettings = new IniFile();
				if (iniHelpersSettings.LoadFromString(v))
				{
					ini.Add(iniHelpersSettings, true);
				}
				ini.RemoveEntry(section, "Internal_Cnv_Eng");
			}
			#endregion

			// The preference map is rebuilt from scratch, so entries that are no longer in the INI
			// disappear.
			userPreferences.Clear();

			List<string> names = ini.EnumNames(section, "SetHelper_");

			if (names != null)
			{
				foreach (string name in names)
				{
					// "SetHelper_" has 10 characters, so this requires at least 4 more. For
					// example, "SetHelper_Pdf_Png" (17 characters) gives "Pdf_Png" after
					// Substring(10), which splits into "Pdf" and "Png". Only the first two parts
					// are used.
					if (name.Length > 13)
					{
						string[] tmp = name.Substring(10).Split('_');
						if (tmp.Length >= 2)
						{
							// Each part is treated as a file extension of the dummy name
							// "A.<part>". If either part is not recognised, the entry is skipped.
							if (fileInfo.GetFileType("A." + tmp[0], out FileType ft1, false) == ERetcode.rc_Ok)
							{
								if (fileInfo.GetFileType("A." + tmp[1], out FileType ft2, false) == ERetcode.rc_Ok)
								{
									var list = new List<HelperId>();
									int i = 0;
									// Reads indexed values 0, 1, 2 and so on until an empty one
									// appears. Names that do not parse to a known HelperId are
									// dropped without stopping the loop.
									while (true)
									{
										string hs = ini.GetString(section, name, "", i);
										if (string.IsNullOrEmpty(hs)) break;
										HelperId h = hs.TryEnumParse(HelperId.Unknown);
										if (h != HelperId.Unknown)
											list.Add(h);
										i++;
									}
									// An entry with no valid helpers adds nothing. If two entries
									// map to the same type pair, the first one read is kept.
									if (list.Count > 0)
									{
										var key = new Tuple<FileType, FileType>(ft1, ft2);
										if (!userPreferences.ContainsKey(key))
											userPreferences.Add(key, list);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the convert-job fields that LoadConvertSetting reads, plus one indexed
		/// SetHelper_&lt;src&gt;_&lt;dst&gt; entry per preference, using the FileType names.
		/// </summary>
		public void SaveConvertSetting(IniFile ini, string section)
		{
			ini.SetInt(section, "ConvertAttachments", (int)convertAttachments);
			ini.SetInt(section, "ExistingFileActions", (int)existingFileActions);
			ini.SetString(section, "DstPwd", dstPwd);
			ini.SetBool(section, "KeepOutputFilesOnAnyError", keepOutputFilesOnAnyError);
			ini.SetBool(section, "KeepOriginalDateTime", keepOriginalDateTime);
			ini.SetBool(section, "RecurseSubfolders", recurseSubfolders);
			ini.SetStringList(section, "SubfolderExcludeMasks", subfolderExcludeMasks);
			ini.SetBool(section, "RestoreSubfolders", restoreSubfolders);
			ini.SetBool(section, "Grayscale", grayscale);
			ini.SetBool(section, "SaveMetadata", saveMetadata);

			SetFileTypesList(ini, section, "OutFormats", fileInfo, outFormats);
			ini.SetString(section, "OutFileNameTemplate", outFileNameTemplate);

			ini.SetIntList(section, "OcrLanguages", ocrLanguages.Cast<int>().ToList());

			// Helper names are written as indexed values of a single key, so LoadConvertSetting's
			// loop can read them back in the same order.
			foreach (var et in userPreferences)
			{
				for (int i = 0; i < et.Value.Count; i++)
				{
					ini.SetString(section, $"SetHelper_{et.Key.Item1}_{et.Key.Item2}", Enum.GetName(typeof(HelperId), et.Value[i]), i);
				}
			}
		}

		/// <summary>
		/// Copies the helper preferences into the "ConvertSettings" section with the same indexed
		/// SetHelper_ layout that SaveConvertSetting uses.
		/// </summary>
		protected void OnFillConvertSettings(IniFile ini)
		{
			if (!userPreferences.IsNullOrEmpty())
			{
				foreach (var et in userPreferences)
				{
					for (int i = 0; i < et.Value.Count; i++)
					{
						ini.SetString("ConvertSettings", $"SetHelper_{et.Key.Item1}_{et.Key.Item2}", Enum.GetName(typeof(HelperId), et.Value[i]), i);
					}
				}
			}
		}

		/// <summary>
		/// Adds this class's format-loading fields to the "LoadingSettings" section that the base
		/// fills. Keys are prefixed CAD., DOC., XLS., PDF., TEXT., ZPL. and HTML., and the helper
		/// preferences are appended at the end.
		/// </summary>
		protected override void OnFillLoadingSettings(IniFile ini)
		{
			base.OnFillLoadingSettings(ini);

			// CAD

			ini.SetString("LoadingSettings", "CAD.WorksheetName", cad_worksheetName);
			ini.SetBool("LoadingSettings", "CAD.SplitWorksheets", cad_splitWorksheets);
			ini.SetBool("LoadingSettings", "CAD.SkipModelView", cad_skipModelView);

			cad_paperSizeLimit.SetToIni(ini, "LoadingSettings", "CAD.PaperSizeLimit");

			ini.SetInt("LoadingSettings", "CAD.DefaultLineWeight", cad_defaultLineWeight);

			#region CAD converter margins (Millimeter)
			// Margin values are written by the margins object itself under the "CAD.Page" key
			// prefix.
			cad_PageMargins.Set(ini, "LoadingSettings", "CAD.Page");
			#endregion

			// Word

			ini.SetBool("LoadingSettings", "DOC.UpdateFields", doc_updateFields);

			ini.SetInt("LoadingSettings", "DOC.MarkupMode", (int)doc_markupMode);

			ini.SetInt("LoadingSettings", "DOC.ExportCreateBookmarks", (int)doc_exportCreateBookmarks);

			ini.SetBool("LoadingSettings", "DOC.HideRevisions", doc_hideRevisions);

			ini.SetBool("LoadingSettings", "DOC.SkipComments", doc_skipComments);

			// EXCEL

			ini.SetStringList("LoadingSettings", "XLS.WorksheetNames", excel_worksheetNames);
			ini.SetBool("LoadingSettings", "XLS.SplitWorksheets", excel_splitWorksheets);
			ini.SetBool("LoadingSettings", "XLS.HideMainWnd", excel_hideMainWnd);
			ini.SetInt("LoadingSettings", "XLS.ExportScaleMode", (int)excel_exportScaleMode);
			ini.SetInt("LoadingSettings", "XLS.ExportZoomPercent", excel_exportZoomPercent);

			ini.SetBool("LoadingSettings", "XLS.PrintHeadings", excel_PrintHeadings);

			ini.SetInt("LoadingSettings", "XLS.PrintComments", (int)excel_PrintComments);

			// PDF

			ini.SetBool("LoadingSettings", "PDF.DrawAnnotations", pdf_DrawAnnotations);

			ini.SetString("LoadingSettings", "PDF.PortfolioFilesSorting", pdf_PortfolioFilesSorting);

			pdf_FromHtmlPageSize.SetToIni(ini, "LoadingSettings", "PDF.FromHtmlPageSize");

			pdf_FromMailPageSize.SetToIni(ini, "LoadingSettings", "PDF.FromMailPageSize");

			// TEXT

			txt_Font.Set(ini, "LoadingSettings", "TEXT.");

			ini.SetInt("LoadingSettings", "TEXT.CodePage", txt_CodePage);

			ini.SetFloat("LoadingSettings", "TEXT.LineSpacing", txt_LineSpacing);

			txt_PaperSize.SetToIni(ini, "LoadingSettings", "TEXT.PaperSize");

			#region TEXT converter margins (Millimeter)

			// left, top, right, bottom

			txt_PageMargins.Set(ini, "LoadingSettings", "TEXT.Page");

			#endregion

			// ZPL

			ini.SetInt("LoadingSettings", "ZPL.dpmm", zpl_dpmm);
			ini.SetFloat("LoadingSettings", "ZPL.Width", zpl_Width);
			ini.SetFloat("LoadingSettings", "ZPL.Height", zpl_Height);

			ini.SetString("LoadingSettings", "ZPL.ProxyHost", zpl_ProxyHost);
			ini.SetInt("LoadingSettings", "ZPL.ProxyPort", zpl_ProxyPort);

			// HTML

			// left, top, right, bottom

			html_PageMargins.Set(ini, "LoadingSettings", "HTML.Page");

			ini.SetFloat("LoadingSettings", "HTML.ZoomLevel", html_ZoomLevel);

			ini.SetInt("LoadingSettings", "HTML.AutoFitX", (int)html_AutoFitX);

			ini.SetInt("LoadingSettings", "HTML.AutoFitY", (int)html_AutoFitY);

			// Runs after all LoadingSettings keys so that the helper preferences are included in
			// the same fill.
			OnFillConvertSettings(ini);
		}

		/// <summary>
		/// Base settings are loaded first, then the rasterization, page-range, password,
		/// attachment-mask and process-kill fields, each with its field default as the fallback.
		/// </summary>
		public override void LoadCommunicatorSetting(IniFile ini, string section, bool iniFileReadenOk)
		{
			base.LoadCommunicatorSetting(ini, section, iniFileReadenOk);

			rasterizationResolution = ini.GetInt(section, "RasterizationResolution", 300);
			useAntialiasing = ini.GetBool(section, "UseAntialiasing", true);

			pageRange = ini.GetString(section, "PageRange", "all");

			// No fallback is given, so srcPwd can become null when the entry is missing.
			srcPwd = ini.GetStringList(section, "SrcPwd");

			extractIncludeMask = ini.GetStringList(section, "ExtractIncludeMask", new List<string> { "*.*" });
			extractExcludeMask = ini.GetStringList(section, "ExtractExcludeMask");
			sortAttachments = (SortAttachments)ini.GetInt(section, "SortAttachments", (int)SortAttachments.Name);

			killHangingProcesses = ini.GetBool(section, "KillHangingProcesses", true);
		}

		/// <summary>
		/// The mirror of LoadCommunicatorSetting: it writes the same keys in the same section after
		/// the base settings.
		/// </summary>
		public override void SaveCommunicatorSetting(IniFile ini, string section)
		{
			base.SaveCommunicatorSetting(ini, section);

			ini.SetInt(section, "RasterizationResolution", rasterizationResolution);
			ini.SetBool(section, "UseAntialiasing", useAntialiasing);

			ini.SetString(section, "PageRange", pageRange);

			ini.SetStringList(section, "SrcPwd", srcPwd);

			ini.SetStringList(section, "ExtractIncludeMask", extractIncludeMask);
			ini.SetStringList(section, "ExtractExcludeMask", extractExcludeMask);
			ini.SetInt(section, "SortAttachments", (int)sortAttachments);

			ini.SetBool(section, "KillHangingProcesses", killHangingProcesses);
		}

		/// <summary>
		/// Reads the format-loading and post-processing fields from fixed sections (CADLib, WORD,
		/// EXCEL, Format.PDF, TextRender, ZPL, Format.HTML, PostProcessing), ignoring any section
		/// argument. The defaults match the editors in Set_FormatLoadingSettings_PIL.
		/// </summary>
		public virtual void LoadAdditionalSettings(IniFile ini)
		{
			// CAD

			cad_worksheetName = ini.GetString("CADLib", "WorksheetName", "*all*");
			cad_splitWorksheets = ini.GetBool("CADLib", "SplitWorksheets", false);
			cad_skipModelView = ini.GetBool("CADLib", "SkipModelView", false);

			cad_tryUseSHXFonts = ini.GetBool("CADLib", "TryUseSHXFonts", true);

			cad_SHXFontFolders = ini.GetStringList("CADLib", "SHXFontFolders");

			cad_paperSizeLimit = Paper.PD.FromIni(ini, "CADLib", "PaperSizeLimit", "A3");

			cad_defaultLineWeight = ini.GetInt("CADLib", "DefaultLineWeight", -1);

			#region CAD converter margins (Millimeter)
			// CAD margins default to zero on every side, in the file's left, top, right, bottom
			// order.
			cad_PageMargins.Get(ini, "CADLib", "Page", 0M, 0M, 0M, 0M);
			#endregion

			// DOC

			doc_updateFields = ini.GetBool("WORD", "UpdateFields", false);

			doc_markupMode = (DOCMarkupMode)ini.GetInt("WORD", "MarkupMode", (int)DOCMarkupMode.AsIs);

			doc_exportCreateBookmarks = (DOCExportCreateBookmarks)ini.GetInt("WORD", "ExportCreateBookmarks", (int)DOCExportCreateBookmarks.ExportCreateWordBookmarks);

			doc_hideRevisions = ini.GetBool("WORD", "HideRevisions", false);

			doc_skipComments = ini.GetBool("WORD", "SkipComments", false);

			// EXCEL

			excel_worksheetNames = ini.GetStringList("EXCEL", "WorksheetNames", new List<string> { "*all*" });

			excel_splitWorksheets = ini.GetBool("EXCEL", "SplitWorksheets", false);
			excel_hideMainWnd = ini.GetBool("EXCEL", "HideMainWnd", true);
			excel_exportScaleMode = (ScaleMode)ini.GetInt("EXCEL", "ExportScaleMode", (int)ScaleMode.AsIs);
			excel_exportZoomPercent = ini.GetInt("EXCEL", "ExportZoomPercent", 100);

			excel_PrintHeadings = ini.GetBool("EXCEL", "PrintHeadings", false);

			excel_PrintComments = (XlsPrintCommentsLocation)ini.GetInt("EXCEL", "PrintComments", (int)XlsPrintCommentsLocation.PrintSheetEnd);

			// PDF

			pdf_DrawAnnotations = ini.GetBool("Format.PDF", "DrawAnnotations", true);

			// A missing entry leaves pdf_PortfolioFilesSorting null, which the editor treats the
			// same as unsorted.
			pdf_PortfolioFilesSorting = ini.GetString("Format.PDF", "PortfolioFilesSorting", null);

			pdf_FromHtmlPageSize = Paper.PD.FromIni(ini, "Format.PDF", "FromHtmlPageSize", "Default");
			pdf_FromMailPageSize = Paper.PD.FromIni(ini, "Format.PDF", "FromMailPageSize", "Default");

			// TEXT

			txt_Font.Get(ini, "TextRender", "");

			txt_CodePage = ini.GetInt("TextRender", "CodePage", -1);

			txt_LineSpacing = ini.GetFloat("TextRender", "LineSpacing", 0.15M);

			// Text paper falls back to A4, and the text margins below default to 10, 8, 10, 8 mm.
			txt_PaperSize = Paper.PD.FromIni(ini, "TextRender", "PaperSize", "A4");

			#region TEXT converter margins (Millimeter)

			// in millimeters

			// left, top, right, bottom

			txt_PageMargins.Get(ini, "TextRender", "Page", 10M, 8M, 10M, 8M);

			#endregion

			// ZPL

			zpl_dpmm = ini.GetInt("ZPL", "Dpmm", 8);
			zpl_Width = ini.GetFloat("ZPL", "Width", 4M);
			zpl_Height = ini.GetFloat("ZPL", "Height", 6M);

			zpl_ProxyHost = ini.GetString("ZPL", "ProxyHost", "");
			zpl_ProxyPort = ini.GetInt("ZPL", "ProxyPort", 0);

			// HTML

			// left, top, right, bottom

			html_PageMargins.Get(ini, "Format.HTML", "Page", 0M, 0M, 0M, 0M);

			html_ZoomLevel = ini.GetFloat("Format.HTML", "ZoomLevel", 0M);

			html_AutoFitX = (HtmlToPdfAutoFitMode)ini.GetInt("Format.HTML", "AutoFitX", (int)HtmlToPdfAutoFitMode.ShrinkToFit);

			html_AutoFitY = (HtmlToPdfAutoFitMode)ini.GetInt("Format.HTML", "AutoFitY", (int)HtmlToPdfAutoFitMode.NoAutoFit);

			// Post processing

			succeedFilesAction = (PostProcessFilesAction)ini.GetInt("PostProcessing", "SucceedFilesAction", (int)PostProcessFilesAction.None);
			// Each post-processing action is paired with its target folder. Both actions default
			// to None (-1), and the folders default to "".
			processedFolder = ini.GetString("PostProcessing", "ProcessedFolder", "");

			failedFilesAction = (PostProcessFilesAction)ini.GetInt("PostProcessing", "FailedFilesAction", (int)PostProcessFilesAction.None);
			unableToProcessFolder = ini.GetString("PostProcessing", "UnableToProcessFolder", "");
		}

		/// <summary>
		/// Writes everything LoadAdditionalSettings reads back into the same fixed sections and
		/// keys, so a save followed by a load restores the same values.
		/// </summary>
		public virtual void SaveAdditionalSettings(IniFile ini)
		{
			// CAD

			ini.SetString("CADLib", "WorksheetName", cad_worksheetName);
			ini.SetBool("CADLib", "SplitWorksheets", cad_splitWorksheets);
			ini.SetBool("CADLib", "SkipModelView", cad_skipModelView);

			ini.SetBool("CADLib", "TryUseSHXFonts", cad_tryUseSHXFonts);

			// A null folder list is saved as a list with one empty string, matching the fallback
			// the editor uses.
			ini.SetStringList("CADLib", "SHXFontFolders", cad_SHXFontFolders ?? (new List<string> { "" }));

			cad_paperSizeLimit.SetToIni(ini, "CADLib", "PaperSizeLimit");

			ini.SetInt("CADLib", "DefaultLineWeight", cad_defaultLineWeight);

			#region CAD converter margins (Millimeter)
			cad_PageMargins.Set(ini, "CADLib", "Page");
			#endregion

			// DOC

			ini.SetBool("WORD", "UpdateFields", doc_updateFields);

			ini.SetInt("WORD", "MarkupMode", (int)doc_markupMode);

			ini.SetInt("WORD", "ExportCreateBookmarks", (int)doc_exportCreateBookmarks);

			ini.SetBool("WORD", "HideRevisions", doc_hideRevisions);

			ini.SetBool("WORD", "SkipComments", doc_skipComments);

			// EXCEL

			ini.SetStringList("EXCEL", "WorksheetNames", excel_worksheetNames);

			ini.SetBool("EXCEL", "SplitWorksheets", excel_splitWorksheets);
			ini.SetBool("EXCEL", "HideMainWnd", excel_hideMainWnd);
			ini.SetInt("EXCEL", "ExportScaleMode", (int)excel_exportScaleMode);
			ini.SetInt("EXCEL", "ExportZoomPercent", excel_exportZoomPercent);

			ini.SetBool("EXCEL", "PrintHeadings", excel_PrintHeadings);

			ini.SetInt("EXCEL", "PrintComments", (int)excel_PrintComments);

			// PDF

			ini.SetBool("Format.PDF", "DrawAnnotations", pdf_DrawAnnotations);

			pdf_FromHtmlPageSize.SetToIni(ini, "Format.PDF", "FromHtmlPageSize");

			pdf_FromMailPageSize.SetToIni(ini, "Format.PDF", "FromMailPageSize");

			ini.SetString("Format.PDF", "PortfolioFilesSorting", pdf_PortfolioFilesSorting);

			// TEXT

			txt_Font.Set(ini, "TextRender", "");

			ini.SetInt("TextRender", "CodePage", txt_CodePage);

			ini.SetFloat("TextRender", "LineSpacing", txt_LineSpacing);

			txt_PaperSize.SetToIni(ini, "TextRender", "PaperSize");

			#region TEXT converter margins (Millimeter)

			// in millimeters

			// left, top, right, bottom

			txt_PageMargins.Set(ini, "TextRender", "Page");

			#endregion

			// ZPL

			ini.SetInt("ZPL", "Dpmm", zpl_dpmm);
			ini.SetFloat("ZPL", "Width", zpl_Width);
			ini.SetFloat("ZPL", "Height", zpl_Height);

			ini.SetString("ZPL", "ProxyHost", zpl_ProxyHost);
			ini.SetInt("ZPL", "ProxyPort", zpl_ProxyPort);

			// HTML

			// left, top, right, bottom

			html_PageMargins.Set(ini, "Format.HTML", "Page");

			ini.SetFloat("Format.HTML", "ZoomLevel", html_ZoomLevel);

			ini.SetInt("Format.HTML", "AutoFitX", (int)html_AutoFitX);

			ini.SetInt("Format.HTML", "AutoFitY", (int)html_AutoFitY);

			// Post processing

			ini.SetInt("PostProcessing", "SucceedFilesAction", (int)succeedFilesAction);
			ini.SetString("PostProcessing", "ProcessedFolder", processedFolder);

			ini.SetInt("PostProcessing", "FailedFilesAction", (int)failedFilesAction);
			ini.SetString("PostProcessing", "UnableToProcessFolder", unableToProcessFolder);
		}

		/// <summary>
		/// Called by the base when the executor ends unexpectedly. If the option is on, known
		/// helper applications are killed and the kill is logged through the shared log.
		/// </summary>
		protected override void OnExecutorUnexpectedEnd()
		{
			if (killHangingProcesses) KnownAppsCleaner.KillAll(log);
		}

		/// <summary>
		/// Stored as an integer in the PostProcessing section. The first three members take the
		/// values 0, 1 and 2, and None is set to -1.
		/// </summary>
		public enum PostProcessFilesAction
		{
			CopyToSpecifiedFolder,
			MoveToSpecifiedFolder,
			Delete,

			None = -1
		}
	}
}
