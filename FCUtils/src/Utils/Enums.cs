/*
 * Enumerations shared across the utilities: return codes, document types, helper and application
 * ids, and the print, image and conversion options. A member without an explicit value takes the
 * previous value plus one, so the first member is 0 unless one is given. Where values are stored
 * or passed as numbers, inserting or reordering members changes the meaning of later ones. Several
 * enums give a second name to the same value, and several use negative numbers for "as in printer"
 * or "as in document" choices.
 */
namespace Utils
{
	/// <summary>
	/// Return codes shared with TaskLauncher.exe: they cross the process boundary as
	/// integers (COPYDATASTRUCT.dwData and Result/Retcode), so the numbers must not change.
	/// </summary>
	public enum ERetcode
	{
		/// <summary>
		/// The codes count up from zero in this order, so rc_Cancel is 6. Adding a code anywhere
		/// but at the end shifts every code after it.
		/// </summary>
		rc_Ok = 0,
		rc_Error,
		rc_UndefinedError,
		rc_InternalError,
		rc_InvalidParameter,
		rc_InvalidOperation,
		rc_Cancel,
		rc_ProcessBusy,
		rc_ConnectFailed,
		rc_NoErr_CallbackData,
		rc_PluginTimeout,
		rc_PluginNotFound,
		rc_PluginNotResponding,
		rc_PluginRestartRequest,
		rc_PluginTerminatedUnexpectedly,
		rc_PluginMayBeDamaged,
		rc_FileNotFound,
		rc_FilesNotFound,
		rc_FileListIsEmpty,
		rc_FileAccessDenied,
		rc_FileIOError,
		rc_FileFormatNotSupported,
		rc_UnsupportedFileType,
		rc_BadDocumentFile,
		rc_IncorrectPassword,
		rc_OutOfMemory,
		rc_CantCreateOutputFolder,
		rc_ItemNotFound,
		rc_CantPrint_NeedInstApp,
		rc_CantPrint_NeedUpdApp,
		rc_RequiredAppTLIsWrongVersion,
		rc_RequiredAppTLNotFound,
	}

	/// <summary>
	/// Document types. The names are also extensions known to FilesInfo, because
	/// SetHelper_&lt;type&gt; keys are read back through FilesInfo.GetFileType("A." + name).
	/// </summary>
	public enum FileType
	{
		/// <summary>
		/// Unknown is -1, so Pdf is 0 and the rest count up from there.
		/// </summary>
		Unknown = -1,
		/// <summary>
		/// GetFileType lowercases the part after the last dot, so "A.Pdf" gives "pdf", which is in
		/// Pdf's extension list. Renaming a member requires a matching extension in FilesInfo.
		/// </summary>
		Pdf,
		Xps,
		DocX,
		/// <summary>
		/// Text reads back through its second extension, "text", not through "txt".
		/// </summary>
		Text,
		Jpeg,
		Tiff,
		Gif,
		Png,
		Doc,
		Html,
		Mht,
		Msg,
		Log,
		Rtf,
		Odt,
		Xls,
		Xlsx,
		Ods,
		Vsd,
		Vsdx,
		Mpp,
		Mpt,
		/// <summary>
		/// Its extension list also holds "rar", "7z", "tar" and "gzip", so every one of these maps
		/// to Zip.
		/// </summary>
		Zip,
	}

	public enum HelperId
	{
		Unknown, Acrobat, AsposeWords, WordDotNET, IF_PdfConverter, IF_PrintTextWatermark, A_Notepad, Fcsm, Oss, Tf3V2, Ole,
		Excel, Visio, MSProject
	}

	public enum AppId
	{
		Unknown, Word, Excel, PowerPoint, Outlook, Publisher, Visio, OneNote, MsProject, WordPad, Notepad,
		AcrobatReader, Acrobat, AutoCad, Autodesk_TrueView, AutodeskInventor, AutodeskInventorView, DesignReview,
		CorelDRAW, OpenOffice, GhostScript, NuancePDF, EDrawings, SolidWorks, SolidEdge, Chrome, GhostPCL,
		MathCAD, MathCADPrime, InDesign, KOMPAS, SnapShotViewer
	}

	public enum AppStatus { NotInstalled, WrongVersion, CanUsed }
	/// <summary>
	/// Only these three values exist, with center as zero.
	/// </summary>
	public enum Position { sub = -1, center = 0, super = 1 }
	public enum SourceTrayId { AsInPrinter = -1, PageSizeBased = -2, AsInDocument = -3 }
	public enum PaperSizeId { AsInPrinter = -1, PageSizeBased = -2 }
	/// <summary>
	/// Fit starts at 1, so AsIs is 2, Fill 3, Shrink 4, ZoomLevel 5 and Booklet 6.
	/// </summary>
	public enum ScaleMode { Fit = 1, AsIs = 2, Fill, Shrink, ZoomLevel, Booklet }
	public enum SortAttachments { Unsorted, Name, Type, Size, Date, NameDescending, TypeDescending, SizeDescending, DateDescending }
	/// <summary>
	/// None is a second name for NoAutoFit, both 0; ScaleToFit is 1 and ShrinkToFit is 2.
	/// </summary>
	public enum HtmlToPdfAutoFitMode { NoAutoFit, None = NoAutoFit, ScaleToFit, ShrinkToFit }
	public enum XlsPrintCommentsLocation { PrintNoComments = -4142, PrintSheetEnd = 1, PrintInPlace = 16 }
	public enum TreatAttachments { Ignore, Combine, Combine_BeforeMainDocument, Separate, ConvertOnlyAttachments }
	/// <summary>
	/// Direct is a second name for NoReverse (0), so Reverse is 1.
	/// </summary>
	public enum ReversePrintOrderMode { NoReverse, Direct = NoReverse, Reverse, ReverseDuplexSpecial }
	public enum PrinterResolution { AsInPrinter = -999, Draft = -1, Low = -2, Medium = -3, High = -4 }
	public enum PrinterColorMode { AsInPrinter = -1, Grayscale = 1, Color = 2 }
	public enum PrintAttachments { Ignore, AfterMainDocument, BeforeMainDocument, PrintOnlyAttachments }
	public enum PixelType
	{
		PT_MONO = 0x01010101,
		PT_GRAY_12 = 0x0101010C,
		PT_INDEXED_8 = 0x02010108,
		PT_RGB_24 = 0x03010308,
		PT_YCbCr_24 = 0x06010308,
		PT_YCbCr_36 = 0x0601030C,
		PT_YCbCrK_48 = 0x0701040C,
	}
	public enum PageOrientation { Portrait = 1, Landscape = 2, AsInDocument = 3, AsInPrinter = 4 }
	public enum MultipageType { AsIs, Split, Append, Combine }
	public enum FitMode { None = -1, FitInSize, FitWidth, FitHeight, FillInSize, Thumbnail }
	public enum ExistingFileMode { CreateNewFile, Overwrite, Skip, RewritePreviousFile }
	/// <summary>Mirrors System.Drawing.Printing.Duplex, which Printer writes into the same key.</summary>
	public enum DuplexMode { AsInPrinter = -1, Simplex = 1, Vertical = 2, Horizontal = 3 }
	public enum DOCMarkupMode { AsIs = -1, BalloonRevisions = 0, InLineRevisions = 1, MixedRevisions = 2 }
	public enum DOCExportCreateBookmarks { ExportCreateNoBookmarks, ExportCreateHeadingBookmarks, ExportCreateWordBookmarks }
	public enum CoverPageMode { OneCoverForAllCopies, CoverForEachCopy, AllPages }
	public enum CollationMode { ByPages, ByDocuments }
	public enum TiffCompression
	{
		cmprsAuto, cmprsNone, cmprsCCITTRLE, cmprsCCITTRLEW, cmprsFAX_T4, cmprsFAX_T6, cmprsLZW, cmprsOJPEG,
		cmprsJPEG, cmprsPackBits, cmprsAdobeFlate, cmprsJbig, cmprsFlate, cmprsFAX_MH
	}
	public enum ScaleType { NearestNeighbor, Bilinear, Bicubic, Lanczos }
	public enum RasterImageHelperId { GDIPlus = 1, GProcessor = 2 }
	public enum PictureFormat { pfUnknown, pfJPEG, pfPNG, pfGIF, pfTIFF }
	public enum PageRangeSelection { All }
	/// <summary>
	/// Counting on from English at 24, Spanish ends at 32.
	/// </summary>
	public enum OCRLanguage { English = 24, French, German, Hebrew, Japanese, Polish, Portuguese, Russian, Spanish }
	public enum JpegMode { mrSOF0, mrSOF1, mrSOF2, mrSOF3 }
	public enum AutoRotation { Clockwise = 1 }
	public enum MetadataType { eUnknown, eExif, eIptc, eIcc, eXmp, ePdfCustomMetadata, eMsgCustomMetadata }
}
