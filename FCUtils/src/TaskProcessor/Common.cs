/*
 * Holds the constants the task processor shares: a helper that finds the bundled Python script
 * folder, a default timeout, private window-message ids, and families of string keys told apart by
 * prefix (sn_, en_, vb_, gr_). Settings code such as Tp_TextWatermark builds ini entry names from
 * en_ values plus a caller prefix, so these strings act as stored keys rather than mere labels.
 * Nothing here is mutable. Every value apart from the folder helper is a const, which C# copies
 * into each referencing assembly at compile time, so a changed value reaches other assemblies only
 * after they are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using System.Windows;

using Utils;

namespace TaskProcessor
{
	/// <summary>
	/// Declared static, so no instance can be created and every member is reached through the type
	/// name.
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// Starts from the folder of the assembly that contains this code, not the process's
		/// working directory, so the result does not move when the current directory changes. The
		/// suffix is joined with a literal backslash and the folder is not checked for existence,
		/// so callers must cope with a missing folder.
		/// </summary>
		public static string GetPyScriptFolder()
		{
			return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\py-scripts";
		}

		/// <summary>
		/// Five minutes in milliseconds; defaultTimeout_min is derived from it, so only this value
		/// should be edited.
		/// </summary>
		public const int defaultTimeout_msec = 300000;
		/// <summary>
		/// Integer division truncates: 300000 / 1000 / 60 = 5, but 90000 would give 1 rather than
		/// 1.5, so keep the millisecond value a whole number of minutes.
		/// </summary>
		public const int defaultTimeout_min = defaultTimeout_msec / 1000 / 60;

		/// <summary>
		/// Unlike the message ids below, this is an absolute value rather than an offset from
		/// WM_USER; the side that sends it and the side that checks it must use this same number.
		/// </summary>
		public const int HOW_ARE_YOU_REPLY = 0x7E2;//2018

		/// <summary>
		/// These ids sit in the WM_USER range, which Windows leaves for a window class's private
		/// messages, at consecutive offsets 100 to 103. The poster and the handler must be built
		/// with the same offsets, and giving a new message an offset already in use would make the
		/// receiver act on the wrong request.
		/// </summary>
		public const int WM_NOTIFY_OWNER_IAMREADY = NativeMethods.WM_USER + 100;
		public const int WM_NOTIFY_OWNER_IAMCLOSING = NativeMethods.WM_USER + 101;
		public const int WM_HOW_ARE_YOU = NativeMethods.WM_USER + 102;
		public const int WM_RELEASE_ALL = NativeMethods.WM_USER + 103; 

		//Service names:
		public const string sn_Query = "Query";
		/// <summary>
		/// Only the string values reach stored data; renaming a constant is harmless, but changing
		/// a value leaves anything stored under the old name out of reach.
		/// </summary>
		public const string sn_Result = "Result";
		public const string sn_General = "General";

		public const string sn_Convert = "Convert";
		public const string sn_Print = "Print";

		public const string sn_FileInfo = "FileInfo";
		public const string sn_Interface = "Interface";
		public const string sn_Settings = "Settings";
		public const string sn_LoadingSettings = "LoadingSettings";

		public const string sn_PostProcessing = "PostProcessing";
		public const string sn_MacrosInfo = "MacrosInfo";
		public const string sn_Log = "Log";
		public const string sn_Install = "Install";

		//Entries:

		public const string en_Verb = "Verb";
		/// <summary>
		/// Some entry names get a caller prefix: Tp_TextWatermark reads prefix + en_PageRange, so
		/// with prefix "Wm" the stored entry is "WmPageRange". A new en_ value must not match a
		/// suffix that class already uses under the same prefix, such as "Enabled", "Units" or
		/// "Font".
		/// </summary>
		public const string en_ErrorDetails = "ErrorDetails";
		public const string en_OutFolder = "OutFolder";
		public const string en_StartFolder = "StartFolder";
		public const string en_OutFormat = "OutFormat";
		public const string en_Retcode = "Retcode";
		public const string en_Filepath = "Filepath";

		public const string en_AutoRotate = "AutoRotate";
		public const string en_DisableAdditionalExts = "DisableAdditionalExts";
		public const string en_StartPrintSession = "StartPrintSession";
		public const string en_AdditionalPaperSize = "AdditionalPaperSize";
		public const string en_Collate = "Collate";
		public const string en_ColorMode = "ColorMode";
		public const string en_Grayscale = "Grayscale";
		public const string en_CoverPageTemplate = "CoverPageTemplate";
		public const string en_Copies = "Copies";
		public const string en_MaxCopiesPerJob = "MaxCopiesPerJob";
		public const string en_PrintListTimes = "PrintListTimes";
		public const string en_DuplexMode = "DuplexMode";
		public const string en_ExistingFileActions = "ExistingFileActions";
		public const string en_PrintAsImage = "PrintAsImage";
		public const string en_PrintCutMarks = "PrintCutMarks";
		public const string en_ConvertAttachments = "ConvertAttachments";
		public const string en_PrintAttachments = "PrintAttachments";
		public const string en_SortAttachments = "SortAttachments";
		public const string en_KillHangingProcesses = "KillHangingProcesses";
		public const string en_CoversTrayID = "CoversTrayID";
		public const string en_FolderCoverTrayID = "FolderCoverTrayID";
		public const string en_RestoreLastSession = "RestoreLastSession";
		public const string en_RecurseSubfolders = "RecurseSubfolders";
		public const string en_ReportTrayID = "ReportTrayID";
		public const string en_ScaleMode = "ScaleMode";
		public const string en_ZoomLevel = "ZoomLevel";
		public const string en_CoverPageMode = "CoverPageMode";
		public const string en_SourceTrayID = "SourceTrayID";
		public const string en_SrcPwd = "SrcPwd";
		public const string en_DstPwd = "DstPwd";		
		public const string en_SubfolderExcludeMasks = "SubfolderExcludeMasks";
		public const string en_PageRange = "PageRange";
		public const string en_PageRangeSelection = "PageRangeSelection";
		public const string en_PageOrientation = "PageOrientation";
		public const string en_PaperSizeID = "PaperSizeID";
		public const string en_PrinterName = "PrinterName";
		public const string en_PrinterRawDevmode = "PrinterRawDevmode";
		public const string en_PrintCoverPage = "PrintCoverPage";
		public const string en_PrintFolderCoverPage = "PrintFolderCoverPage";
		public const string en_PrintReportPage = "PrintReportPage";
		public const string en_FolderCoverPageTemplate = "FolderCoverPageTemplate";
		public const string en_PrintExtraEmptyEvenPageInDuplex = "PrintExtraEmptyEvenPageInDuplex";
		public const string en_RasterizationResolution = "RasterizationResolution";
		public const string en_UseAntialiasing = "UseAntialiasing";
		public const string en_SinglePrintJob = "SinglePrintJob";
		public const string en_PrintJobName = "PrintJobName";
		public const string en_RememberPrinterNameAndSettings = "RememberPrinterNameAndSettings";
		public const string en_ResolutionID = "ResolutionID";
		public const string en_ReverseOrder = "ReverseOrder";
		public const string en_HorAlign = "HorAlign";
		public const string en_VerAlign = "VerAlign";
		public const string en_HorOffset = "HorOffset";
		public const string en_VerOffset = "VerOffset";
		public const string en_Overprint = "Overprint";
		public const string en_DrawAnnotations = "DrawAnnotations";
		public const string en_VectorizeText = "VectorizeText";

		public const string en_ExtractIncludeMask = "ExtractIncludeMask";
		public const string en_ExtractExcludeMask = "ExtractExcludeMask";
		public const string en_SkipFilesMask = "SkipFilesMask";
		public const string en_Timeout = "Timeout";
		public const string en_TempFolderPath = "TempFolderPath";
		public const string en_EnableCustomScripts = "EnableCustomScripts";
		public const string en_EnableCallback = "EnableCallback";
		public const string en_RasterImageHelperId = "RasterImageHelperId";
		public const string en_RebexMHT2PDFHelperId = "RebexMHT2PDFHelperId";
		public const string en_LeaksLimitMb = "LeaksLimitMb";
		public const string en_RestartAfterJobs = "RestartAfterJobs";
		public const string en_UseCopyOfTheSourceFile = "UseCopyOfTheSourceFile";
		public const string en_WorksheetNames = "WorksheetNames";
		public const string en_WorksheetName = "WorksheetName";
		public const string en_SplitWorksheets = "SplitWorksheets";
		public const string en_HideMainWnd = "HideMainWnd";
		public const string en_RestoreSubfolders = "RestoreSubfolders";
		public const string en_SaveMetadata = "SaveMetadata";
		public const string en_ExpandBinaryToReadable = "ExpandBinaryToReadable";
		public const string en_OutFileNameTemplate = "OutFileNameTemplate";
		public const string en_DisabledHelpers = "DisabledHelpers";
		public const string en_OutFormats = "OutFormats";
		public const string en_Language = "Language";
		public const string en_Region = "Region";
		public const string en_CheckForUpdates = "CheckForUpdates";
		public const string en_CollectUsageMetrics = "CollectUsageMetrics";
		public const string en_LogVerbosity = "LogVerbosity";
		public const string en_PagesNumber_ExactButSlowly = "PagesNumber_ExactButSlowly";

		public const string en_PrintServicePagesOnly = "PrintServicePagesOnly";
		public const string en_TrayIdForPages = "TrayIdForPages";
		public const string en_ThisIsAdditionalPage = "ThisIsAdditionalPage";

		public const string en_SucceedFilesAction = "SucceedFilesAction";
		public const string en_ProcessedFolder = "ProcessedFolder";

		public const string en_FailedFilesAction = "FailedFilesAction";
		public const string en_UnableToProcessFolder = "UnableToProcessFolder";

		public const string en_KeepOutputFilesOnAnyError = "KeepOutputFilesOnAnyError";
		public const string en_KeepOriginalDateTime = "KeepOriginalDateTime";
		public const string en_MultipageType = "MultipageType";
		public const string en_IsUniqueContent = "IsUniqueContent";
		public const string en_OcrLanguages = "OcrLanguages";
		public const string en_DownloadsFolder = "DownloadsFolder";
		public const string en_InsertTo = "InsertTo";
		public const string en_SplitStep = "SplitStep";
		public const string en_CombineFile = "CombineFile";
		public const string en_Ocr = "Ocr";
		public const string en_MinColorPixelsQtyPercentThreshold = "MinColorPixelsQtyPercentThreshold";
		public const string en_MinColorChannelsDifferencePercentThreshold = "MinColorChannelsDifferencePercentThreshold";

        public const string en_Address = "Address";
        public const string en_Server = "Server";
        public const string en_ServerType = "ServerType";
        public const string en_UserName = "UserName";
        public const string en_Password = "Password";

        /// <summary>
        /// The vb_ block holds values rather than key names, and each string is distinct, so
        /// comparing against one of them matches exactly one verb.
        /// </summary>
        public const string vb_PrintFile = "PrintFile";
		public const string vb_GetEMailMessages = "GetEMailMessages";
		public const string vb_CheckMailBoxSettings = "CheckMailBoxSettings";
		public const string vb_DoEMailMessagesAction = "DoEMailMessagesAction";
		public const string vb_GetFtpItemsList = "GetFtpItemsList";
		public const string vb_GetFtpFiles = "GetFtpFiles";

		//Setting Groups:

		public const string gr_DocumentPrintingSettings = "Document printing settings";
		/// <summary>
		/// Group labels hold spaces and mixed case, unlike the keys above. gr_Interface and gr_Log
		/// have the same strings as sn_Interface and sn_Log, so code that handles both kinds must
		/// tell them apart by constant, not by value.
		/// </summary>
		public const string gr_DocumentConvertingSettings = "Document converting settings";
		public const string gr_ListOfDocumentsSettings = "List of Documents settings";
		public const string gr_ListOfFilesSettings = "List of Files settings";
		public const string gr_PageLayout = "Page layout";
		public const string gr_SinglePrintJob = "Single print job";
		public const string gr_Attachments = "Attachments";
		public const string gr_PaperSources = "Paper sources";
		public const string gr_ServicePages = "Service pages";
		public const string gr_TextWatermark = "Text watermark";
		public const string gr_FileWatermark = "File watermark";
		public const string gr_MultiplePagesPerSheet = "Multiple pages per sheet";
		public const string gr_FilesAndFolders = "Files and folders";
		public const string gr_PostProcessing = "Post processing";
		public const string gr_Statistics = "Statistics";
		public const string gr_Interface = "Interface";
		public const string gr_TaskProcessor = "Task processor";
		public const string gr_Log = "Log";
		public const string gr_Miscellaneous = "Miscellaneous";
		public const string gr_OCR = "OCR";
		public const string gr_Printer = "Printer";
		public const string gr_OnProgramStart = "On program start";
		public const string gr_OnProgramExit = "On program exit";
		public const string gr_OutFormats = "Output formats";
		public const string gr_FormatLoadingSettings = "File loading settings";
		public const string gr_PDF_Format = "PDF";
		public const string gr_HTML_Format = "HTML";
		public const string gr_EmailMessage_Format = "E-mail message format";
		public const string gr_ZPL_Format = "ZPL";
		public const string gr_Excel_Format = "Excel";
		public const string gr_CAD_Format = "CAD";
		public const string gr_Word_Format = "Word";
		public const string gr_Text_Format = "Text";
	}
}
