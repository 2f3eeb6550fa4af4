// STAND-IN for the conversion engine FCTaskProc (see ITaskProc.cs): no rendering; printing sends nothing to the printer.
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace FCTaskProc
{
	public class CTaskProc : ITaskProc
	{
		/// <summary>The helpers this stand-in declares, with the types their CONVERT procedure takes and gives.</summary>
		private static readonly Dictionary<ITaskProc.EHelperID, (FileType[] src, FileType[] dst)> helpers = new Dictionary<ITaskProc.EHelperID, (FileType[], FileType[])>
		{
			[ITaskProc.EHelperID.WordDotNET] = (new[] { FileType.DocX, FileType.Doc, FileType.Rtf, FileType.Odt, FileType.Text, FileType.Html, FileType.Mht }, new[] { FileType.Pdf, FileType.DocX }),
			[ITaskProc.EHelperID.IF_PdfConverter] = (new[] { FileType.Pdf, FileType.Xps }, new[] { FileType.Jpeg, FileType.Tiff, FileType.Png, FileType.Gif, FileType.Text }),
			[ITaskProc.EHelperID.Oss] = (new[] { FileType.Jpeg, FileType.Tiff, FileType.Png, FileType.Gif }, new[] { FileType.Pdf, FileType.Jpeg, FileType.Tiff, FileType.Png }),
		};

		private ITaskProc.CGlobalSettings settings;
		public ITaskProc.CLoadingSettings LoadingSettings { get; private set; } = new ITaskProc.CLoadingSettings();

		public void Init(ITaskProc.CGlobalSettings settings) => this.settings = settings;

		public void Release()
		{
			settings = null;
			LoadingSettings = new ITaskProc.CLoadingSettings();
		}

		public ERetCode GetHelperInfo(ITaskProc.EHelperID id, ref ITaskProc.CHelperInfo info)
		{
			// The collector combines PDF files; Acrobat prints them (other types reach it through a PDF conversion).
			if ((id == ITaskProc.EHelperID.eCollector && info.procedureID == ITaskProc.EProcID.ePC_LasterProOriginalFormat)
				|| (id == ITaskProc.EHelperID.Acrobat && info.procedureID == ITaskProc.EProcID.PRINT))
			{
				info.srcFilesList = new List<FileType> { FileType.Pdf };
				return ERetCode.eOK;
			}
			if (!helpers.TryGetValue(id, out var h) || info.procedureID != ITaskProc.EProcID.CONVERT)
				return ERetCode.eNotImplemented;
			info.srcFilesList = h.src.ToList();
			info.dstFilesList = h.dst.Select(t => (ITaskProc.EFileType)(int)t).ToList();
			info.externalAppsIDs = new List<AppId>();
			return ERetCode.eOK;
		}

		private bool Callback(ITaskProc.CDataCallback.EProcStage stage)
		{
			var data = new ITaskProc.CDataCallback { ps = stage };
			return settings?.Callback?.Invoke(ref data) ?? true;
		}

		/// <summary>Writes each source's bytes to the output folder under the name the caller's macros give.</summary>
		private ERetcode CopyOut(ITaskProc.CDataExchange de, ICollection<string> sources, ITaskProc.CSaveSettings ss)
		{
			var outFolder = ss?.sOutFolder;
			if (outFolder.IsNullOrEmpty() || !Func.CreateFolder(outFolder))
				return ERetcode.rc_CantCreateOutputFolder;
			foreach (var src in sources)
			{
				var m = de.mw.Clone();
				m.srcFilepath = sources.Count > 1 ? src : m.srcFilepath ?? src;
				m.dstFileExt = m.dstFileExt ?? (ss is ITaskProc.CPDFSaveSettings ? "pdf" : ss is ITaskProc.CTIFFSaveSettings ? "tif"
					: ss is ITaskProc.CJPEGSaveSettings ? "jpg" : ss is ITaskProc.CPNGSaveSettings ? "png" : src.GetExtLower());
				if (!LongFile.Exists(src))
					return ERetcode.rc_FileNotFound;
				if (!Callback(ITaskProc.CDataCallback.EProcStage.eBegintDoc))
					return ERetcode.rc_Cancel;
				var dst = LongPath.Combine(outFolder, m.Expand(m.outFileNameTemplate ?? "{*SrcFilename}.{*DstFileExt}"));
				LongFile.WriteAllBytes(dst, LongFile.ReadAllBytes(src));
				de.saOutFilesList.Add(new ITaskProc.CFileData { m_sFileName = dst, m_nFileSize = new System.IO.FileInfo(dst).Length });
				if (!Callback(ITaskProc.CDataCallback.EProcStage.eEndDoc))
					return ERetcode.rc_Cancel;
			}
			return ERetcode.rc_Ok;
		}

		public ERetcode ConvertFile(ref ITaskProc.Convert_DataExchange de) => CopyOut(de, new[] { de.sFile }, de.SaveSettings);
		// A collage or a combination is a copy of its first source.
		public ERetcode CollageFilesList(ref ITaskProc.Collage_DataExchange de) => CopyOut(de, de.jobIniFile?.GetStringEntriesList("Collage", "F_").Take(1).ToList() ?? new List<string>(), de.SaveSettings);
		public ERetcode CombineFilesList(ref ITaskProc.Combine_DataExchange de) => CopyOut(de, de.saFilesList?.Take(1).ToList() ?? new List<string>(), de.SaveSettings);

		/// <summary>Only the type of a file, by its extension.</summary>
		public ERetcode GetDocInfo(ref ITaskProc.GetInfo_DataExchange de)
		{
			if (de.nMode != ITaskProc.EGetInfoMode.eGetFileTypeByExtension)
				return ERetcode.rc_InvalidOperation;
			var rc = new FilesInfo().GetFileType(de.sFile, out var t);
			de.nFileType = (int)t;
			return rc;
		}

		public ERetcode GetFilesList(ref ITaskProc.GetList_DataExchange de) => ERetcode.rc_InvalidOperation;
		/// <summary>Finds no embedded files.</summary>
		public ERetcode ExtractEmbeddedFiles(ref ITaskProc.Extract_DataExchange de)
		{
			de.saExtractedFilesList = new List<ITaskProc.CFileData>();
			return ERetcode.rc_Ok;
		}
		/// <summary>Prints nothing: reports the document's begin and end, and counts one page a copy.</summary>
		public ERetcode PrintFile(ref ITaskProc.Print_DataExchange de)
		{
			if (!LongFile.Exists(de.sFile))
				return ERetcode.rc_FileNotFound;
			if (!Callback(ITaskProc.CDataCallback.EProcStage.eBegintDoc) || !Callback(ITaskProc.CDataCallback.EProcStage.eEndDoc))
				return ERetcode.rc_Cancel;
			de.nPrintedPages = de.PrintSettings.nCopies;
			return ERetcode.rc_Ok;
		}
		public ERetcode GetPOP3MessagesList(ref ITaskProc.POP3_MessagesList_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode GetPOP3MessagesInfoList(ref ITaskProc.POP3_MessagesInfoList_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode GetPOP3Messages(ref ITaskProc.POP3_Messages_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode GetIMAPFoldersList(ref ITaskProc.IMAP_FoldersList_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode GetIMAPMessagesList(ref ITaskProc.IMAP_MessagesList_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode GetIMAPMessages(ref ITaskProc.IMAP_Messages_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode DoIMAPMessageActions(ref ITaskProc.IMAP_MessagesActions_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode GetFTPItemsList(ref ITaskProc.FTP_ItemsList_DataExchange de) => ERetcode.rc_InvalidOperation;
		public ERetcode GetFTPItems(ref ITaskProc.FTP_Items_DataExchange de) => ERetcode.rc_InvalidOperation;
	}
}
