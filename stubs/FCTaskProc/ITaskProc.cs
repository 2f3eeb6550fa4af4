// STAND-IN for the conversion engine FCTaskProc, which is not to be had. It declares only what
// TaskLauncher calls. It renders nothing: a conversion copies the source bytes into the output
// folder under the names TaskLauncher's macros give, a combination or collage copies its first
// source, no document has attachments; Acrobat "prints" PDF (other types are converted to PDF first)
// by sending nothing and counting one page a copy; every other operation (mail, FTP, Excel, metadata,
// page counts) answers "not supported".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils;

namespace FCTaskProc
{
	/// <summary>The engine's return codes: the same numbers as Utils.ERetcode, success is 0.</summary>
	public enum ERetCode
	{
		eOK = ERetcode.rc_Ok,
		eNotImplemented = ERetcode.rc_InvalidOperation,
	}

	public static class Constants
	{
		public enum XlPrintLocation { xlPrintNoComments = -4142, xlPrintSheetEnd = 1, xlPrintInPlace = 16 }
	}

	public interface ITaskProc
	{
		#region enums
		/// <summary>Helpers: the names and numbers of Utils.HelperId, then the engine's own.</summary>
		public enum EHelperID
		{
			Unknown = HelperId.Unknown, Acrobat = HelperId.Acrobat, AsposeWords = HelperId.AsposeWords, WordDotNET = HelperId.WordDotNET,
			IF_PdfConverter = HelperId.IF_PdfConverter, IF_PrintTextWatermark = HelperId.IF_PrintTextWatermark, A_Notepad = HelperId.A_Notepad,
			Fcsm = HelperId.Fcsm, Oss = HelperId.Oss, Tf3V2 = HelperId.Tf3V2, Ole = HelperId.Ole, Excel = HelperId.Excel, Visio = HelperId.Visio,
			MSProject = HelperId.MSProject,
			eCollector = 100, eSG_Collage, eLP_Collage, eEP_ExcelToIniFile, eSN_ExtractEmbeddedFilesFromWord, eRW_ExtractEmbeddedFilesFromHtml,
			eRW_ExtractEmbeddedFilesFromMSG, eRebexMHT2PDF, XL2,
		}

		public enum EProcID
		{
			CONVERT, PRINT, DUPLEX, PRINT_AS_IMAGE, PAPER_SIZE, SELECT_SRCTRAY, SELECT_SRCTRAY_BY_PAPER_SIZE, PRINT_ON_SEVERAL_SRC_TRAYS,
			PRINT_IN_GRAYSCALE, PDF_PAGE_COLLAGE, PRINT_ZOOMLEVEL, ePC_LasterProOriginalFormat,
		}

		/// <summary>Output types by FileType number.</summary>
		public enum EFileType { ERF_PDF = FileType.Pdf }
		public enum EGetInfoMode { ePagesCount, eColorSaturation, eDimensionPerPage, eAttachmentsCount, eGetMetadata, eGetFileTypeByExtension, eGetFileTypeBySize }
		public enum EMultipageMode { eCombine, eUnitePagesListInOneFile }
		public enum ExistingFileActions { eoReplaceExistingFile, eoCreateNewFile, eoSkipExistingFile }
		public enum EHtmlToPdfAutoFitMode { eShringContentWidth, eExpandContentHeight }
		public enum EScaleMode { NoScale, FitSheetOnOnePage, ZoomLevel }
		public enum EPrinterColorMode { AUTO, GRAYSCALE }
		public enum EDuplexMode { NotSet = -1, Simplex = 1, Vertical = 2, Horizontal = 3 }
		public enum EPageRangeSelection { All }
		public enum EPrintOrder { FROMFIRSTTOLAST }
		public enum ECollationMode { CollationByPages }
		public enum EPageOrientation { DO_NOT_CHANGE }
		public enum EAutoRotation { AROT_BOTH }
		public enum EHAlign { MIDDLE }
		public enum EVAlign { MIDDLE }
		public enum SslMode { eNone, eSslTls }
		public enum EPop3ListFields { eMessageCount }
		public enum EConcatenationMode { eAnd, eOr }
		public enum EMessageAction { ePostAction_MarkAsReadAll, ePostAction_DeleteAll, ePostAction_MoveAllToFolder }
		public enum EFtpTransferMode { ePassive }
		public enum ETraversalMode { eTraversalMode_RecurseSubFolders, eTraversalMode_NoRecurseSubFolders }
		public enum ETransferMethod { eTransferMethod_Move, eTransferMethod_Copy }
		#endregion

		#region settings and callback
		public delegate bool CallbackDelegate(ref CDataCallback data);

		public class CGlobalSettings
		{
			public CallbackDelegate Callback;
			public string m_sTempFolderPath, m_sLogFilePath;
			public int nTimeoutInMilliseconds;
			public bool m_bUseABC, m_bUseTesseract, m_bUseCopyOfTheSourceFile;
		}

		/// <summary>Settings by name, as TaskLauncher hands them on.</summary>
		public class CLoadingSettings
		{
			private readonly Dictionary<string, object> values = new Dictionary<string, object>();
			public void SetValue(string name, object value) => values[name] = value;
			public object GetValue(string name) => values.TryGetValue(name, out var v) ? v : null;
		}

		public class CDataCallback
		{
			public enum EProcStage { eBegintDoc, eEndDoc, eProcessingDoc, eSavingDoc, eProgress }

			public class CGrain
			{
				public EProcID pid;
				public double duration = 1;
				public bool bProgressIsValid;
				public long nActual, nTotal;
			}

			public EProcStage ps;
			public List<CGrain> grains = new List<CGrain>();
			public int nActualGrain = -1;
		}
		#endregion

		#region data
		public class CHelperInfo
		{
			public EProcID procedureID;
			public bool checkInstalledApps;
			public List<FileType> srcFilesList;
			public List<EFileType> dstFilesList = new List<EFileType>();
			public List<AppId> externalAppsIDs;
		}

		public class CFileData
		{
			public string m_sFileName;
			public long m_nFileSize;
			public DateTime m_nLastModifiedTime, m_MessageDeliveryTime;
		}

		public class CSaveSettings
		{
			public string sOutFolder, sPageRange;
			public ExistingFileActions nOverwriteExistingFile;
		}

		public class CMultipageSaveSettings : CSaveSettings
		{
			public EMultipageMode nMultipageMode;
		}

		public class CPDFSaveSettings : CMultipageSaveSettings { public TaskProcessor.Communicator.Pdf_SaveSettings ps; }
		public class CJPEGSaveSettings : CSaveSettings { public TaskProcessor.Communicator.Jpeg_SaveSettings js; public int nResolution; }
		public class CPNGSaveSettings : CSaveSettings { public TaskProcessor.Communicator.Png_SaveSettings ps; public int nResolution; }
		public class CTIFFSaveSettings : CMultipageSaveSettings { public TaskProcessor.Communicator.Tiff_SaveSettings ts; public int nResolution; }

		public class CWatermark
		{
			public bool bEnabled, bRotationClockwise, bZOrderForeground;
			public string sPageRange, sUrl;
			public Position horPos, verPos;
			public decimal horOffset, verOffset;
			public Measurement.Unit units;
			public int rotationAngle;
		}

		public class CImageWatermark : CWatermark
		{
			public string sImagePath;
			public decimal imageSizePercent;
		}

		public class CTextWatermark : CWatermark
		{
			public string sTemplate;
			public CLogFont font = new CLogFont();
			public decimal fontSize;
			public Measurement.Unit fontSizeUnit;
			public uint textColor, backgroundColor;
			public bool bForPrinting, bIgnoreHardMarginsOnPage;
		}

		public class CPageMargins
		{
			public decimal top, right, bottom, left;
			public CPageMargins(decimal top, decimal right, decimal bottom, decimal left)
			{
				this.top = top;
				this.right = right;
				this.bottom = bottom;
				this.left = left;
			}
		}

		public class CPageSize { public decimal width, height; }

		public class CLogFont
		{
			public enum FontWeight { FW_NORMAL = 400, FW_BOLD = 700 }
			[Flags] public enum FontFlags { eNormal = 0, eItalic = 1 }
			public string sFaceName;
			public FontWeight nWeight;
			public FontFlags nFlags;
		}

		public class CDataExchange
		{
			public string sFile;
			public IniFile jobIniFile;
			public EHelperID helperID;
			public MacrosWrapper mw = new MacrosWrapper();
			public HashSet<string> saPassword = new HashSet<string>();
			public List<CFileData> saOutFilesList = new List<CFileData>();
		}

		public class Convert_DataExchange : CDataExchange
		{
			public CSaveSettings SaveSettings;
			public List<CWatermark> EditOperationsList = new List<CWatermark>();
		}

		public class Collage_DataExchange : CDataExchange
		{
			public string[] saFilesList;
			public CSaveSettings SaveSettings;
		}

		public class Combine_DataExchange : CDataExchange
		{
			public string[] saFilesList;
			public CSaveSettings SaveSettings;
		}

		public class GetList_DataExchange : CDataExchange
		{
			public string sINIFilePath;
			public HashSet<string> headers = new HashSet<string>();
		}

		public class GetInfo_DataExchange : CDataExchange
		{
			public GetInfo_DataExchange(object x) { }
			public EGetInfoMode nMode;
			public string sPageRange;
			public decimal minColorPixelsQtyPercentThreshold, minColorChannelsDifferencePercentThreshold;
			public int nPages, nColorPages, nGrayPages, nFileType = (int)FileType.Unknown;
			public List<CFileData> saEmbeddedFilesList = new List<CFileData>();
			public List<Tuple<int, System.Drawing.SizeF>> pageSizesList;
			public List<FileMetadataBase> metadataList;
		}

		public class Extract_DataExchange : CDataExchange
		{
			public Extract_DataExchange(object x) { }
			public HashSet<string> saAttachmentFilesIncludeMasks, saAttachmentFilesExcludeMasks;
			public string sOutFolder;
			public List<CFileData> saExtractedFilesList;
		}

		public class Print_DataExchange : CDataExchange
		{
			public bool bStartNewPrintSession, bCanTryAnotherHelper;
			public CPrintSettings PrintSettings;
			public int nPrintedPages;
		}

		public class CPrintTextWatermark : CTextWatermark { }

		public class CPagesCollage
		{
			public int nHorPagesOnTheSheet, nVerPagesOnTheSheet;
			public decimal horSpace, verSpace;
			public bool bDrawFrameRect;
			public System.Drawing.Brush sbFrameRectBrush;
			public CPrintTextWatermark printTextWatermark = new CPrintTextWatermark();
		}

		public class CPrintSettings
		{
			public CPrintSettings(object x) { }
			public string sPrinterName, sPageRange;
			public bool bPrintAsImage, bVectorizeText, bPrintCutMarks, bOverprint;
			public int nCopies, nPaperSizeID, nSourceTrayID, nResolutionID, nZoomPercent, nHorOffset, nVerOffset;
			public EPrinterColorMode nColorMode;
			public EPageRangeSelection nPageRangeSelection;
			public EPrintOrder nReverseOrder;
			public ECollationMode nCollate;
			public EPageOrientation nPageOrientation;
			public EDuplexMode nDuplexMode;
			public EAutoRotation nAutoRotate;
			public EHAlign nHorAlign;
			public EVAlign nVerAlign;
			public EScaleMode nScaleMode;
			public Dictionary<string, int> TrayIDForPages;
			public CPagesCollage PagesCollage = new CPagesCollage();
			public CPrintTextWatermark printTextWatermark = new CPrintTextWatermark();
		}

		public class FileMetadataBase { public byte[] binaryData; }
		public class FileMetadataExif : FileMetadataBase { }
		public class FileMetadataIptc : FileMetadataBase { }
		public class FileMetadataIcc : FileMetadataBase { }
		public class FileMetadataXmp : FileMetadataBase { }
		public class FileMetadataPdf : FileMetadataBase { public List<KeyValuePair<string, string>> info = new List<KeyValuePair<string, string>>(); }
		public class FileMetadataMSG : FileMetadataBase { public List<KeyValuePair<string, string>> info = new List<KeyValuePair<string, string>>(); }

		public class CMessage { public string sUniqueID; public bool bHasAttachment; public long nLength; }

		public class CMailDataExchange : CDataExchange
		{
			public string sUserName, sPassword, sHostName, sImapSrv, sImapStartFolder, sOutFolder;
			public SslMode ssl;
			public ExistingFileActions nOverwriteExistingFile;
			public List<string> saMessageUniqueIDs = new List<string>();
		}

		public class POP3_MessagesList_DataExchange : CMailDataExchange
		{
			public EPop3ListFields flds;
			public List<CMessage> messagesList = new List<CMessage>();
		}

		public class POP3_MessagesInfoList_DataExchange : POP3_MessagesList_DataExchange { }
		public class POP3_Messages_DataExchange : CMailDataExchange { }
		public class IMAP_FoldersList_DataExchange : CMailDataExchange { }

		public class CSearchParameter
		{
			public EConcatenationMode nConcatenationMode;
			public List<string> saStrings = new List<string>();
		}

		public class IMAP_MessagesList_DataExchange : CMailDataExchange
		{
			public bool bOnlyUnreadMessages;
			public DateTime arrivedBefore, arrivedSince;
			public string sFromContains, sSubjectContains;
			public CSearchParameter saBodyContains, saBodyNotContains;
			public List<CMessage> messagesList = new List<CMessage>();
		}

		public class IMAP_Messages_DataExchange : CMailDataExchange { public bool bKeepMessageUnread; }

		public class CMessageAction
		{
			public string sUniqueID;
			public Dictionary<EMessageAction, string> acts = new Dictionary<EMessageAction, string>();
		}

		public class IMAP_MessagesActions_DataExchange : CMailDataExchange { public List<CMessageAction> msgsActions = new List<CMessageAction>(); }

		public class CFTPItemData { public string sName; public long nSize; public bool bIsFolder; }

		public class CFTPItem
		{
			public string sMaskToFindItems;
			public ETransferMethod nTransferMethod;
			public ETraversalMode nTraversalMode;
		}

		public class CFtpDataExchange : CDataExchange
		{
			public string sHostName, sUserName, sPassword, sActualDir, sOutFolder;
			public SslMode ssl;
			public bool bSslAcceptAllCertificates, bRecurseSubFolders;
			public EFtpTransferMode nTransferMode;
			public ExistingFileActions nOverwriteExistingFile;
		}

		public class FTP_ItemsList_DataExchange : CFtpDataExchange { public List<CFTPItemData> itemsList; }
		public class FTP_Items_DataExchange : CFtpDataExchange { public List<CFTPItem> itemsList; }
		#endregion

		#region operations
		CLoadingSettings LoadingSettings { get; }
		void Init(CGlobalSettings settings);
		void Release();
		ERetCode GetHelperInfo(EHelperID id, ref CHelperInfo info);
		ERetcode ConvertFile(ref Convert_DataExchange de);
		ERetcode CollageFilesList(ref Collage_DataExchange de);
		ERetcode CombineFilesList(ref Combine_DataExchange de);
		ERetcode GetFilesList(ref GetList_DataExchange de);
		ERetcode GetDocInfo(ref GetInfo_DataExchange de);
		ERetcode ExtractEmbeddedFiles(ref Extract_DataExchange de);
		ERetcode PrintFile(ref Print_DataExchange de);
		ERetcode GetPOP3MessagesList(ref POP3_MessagesList_DataExchange de);
		ERetcode GetPOP3MessagesInfoList(ref POP3_MessagesInfoList_DataExchange de);
		ERetcode GetPOP3Messages(ref POP3_Messages_DataExchange de);
		ERetcode GetIMAPFoldersList(ref IMAP_FoldersList_DataExchange de);
		ERetcode GetIMAPMessagesList(ref IMAP_MessagesList_DataExchange de);
		ERetcode GetIMAPMessages(ref IMAP_Messages_DataExchange de);
		ERetcode DoIMAPMessageActions(ref IMAP_MessagesActions_DataExchange de);
		ERetcode GetFTPItemsList(ref FTP_ItemsList_DataExchange de);
		ERetcode GetFTPItems(ref FTP_Items_DataExchange de);
		#endregion
	}
}
