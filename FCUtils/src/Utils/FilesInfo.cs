/*
 * Holds the table of known document types and answers type questions from it: by extension, by a
 * file's first bytes, and by type flags. GetFileType takes its answer from the extension after the
 * last dot, or, when asked, from a signature read from the file. Lookups scan the table in order
 * and take the first match. The remaining helpers map a type back to its description or extension,
 * or classify it as raster, archive, multipage or able to carry attachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Utils
{
	/// <summary>The known document types: their extensions, descriptions and file signatures.</summary>
	public class FilesInfo
	{
		/// <summary>
		/// One table row. The first extension counts as the main one, and a null signature means
		/// the type is found only by extension.
		/// </summary>
		public class FileFormatDescripion
		{
			public FileType type;
			public string name;
			public string[] exts;
			public byte[] signature;
		}

		/// <summary>
		/// Rows are scanned in this order, so when an extension or signature appears twice, the
		/// earlier row wins.
		/// </summary>
		private static readonly FileFormatDescripion[] formats =
		{
			new FileFormatDescripion { type = FileType.Pdf, name = "Adobe PDF document", exts = new[] { "pdf" }, signature = Encoding.ASCII.GetBytes("%PDF") },
			new FileFormatDescripion { type = FileType.Xps, name = "XPS document", exts = new[] { "xps", "oxps" } },
			new FileFormatDescripion { type = FileType.DocX, name = "Microsoft Word document", exts = new[] { "docx", "docm" } },
			new FileFormatDescripion { type = FileType.Text, name = "Text file", exts = new[] { "txt", "text" } },
			new FileFormatDescripion { type = FileType.Jpeg, name = "JPEG image", exts = new[] { "jpg", "jpeg", "jpe" }, signature = new byte[] { 0xFF, 0xD8, 0xFF } },
			new FileFormatDescripion { type = FileType.Tiff, name = "TIFF image", exts = new[] { "tif", "tiff" } },
			new FileFormatDescripion { type = FileType.Gif, name = "GIF image", exts = new[] { "gif" }, signature = Encoding.ASCII.GetBytes("GIF8") },
			new FileFormatDescripion { type = FileType.Png, name = "PNG image", exts = new[] { "png" }, signature = new byte[] { 0x89, 0x50, 0x4E, 0x47 } },
			new FileFormatDescripion { type = FileType.Doc, name = "Microsoft Word 97-2003 document", exts = new[] { "doc", "dot" } },
			new FileFormatDescripion { type = FileType.Html, name = "HTML page", exts = new[] { "html", "htm" } },
			new FileFormatDescripion { type = FileType.Mht, name = "Web archive", exts = new[] { "mht", "mhtml" } },
			new FileFormatDescripion { type = FileType.Msg, name = "Outlook message", exts = new[] { "msg", "eml" } },
			new FileFormatDescripion { type = FileType.Log, name = "Log file", exts = new[] { "log" } },
			new FileFormatDescripion { type = FileType.Rtf, name = "Rich text document", exts = new[] { "rtf" } },
			new FileFormatDescripion { type = FileType.Odt, name = "OpenDocument text", exts = new[] { "odt" } },
			new FileFormatDescripion { type = FileType.Xls, name = "Microsoft Excel 97-2003 workbook", exts = new[] { "xls" } },
			new FileFormatDescripion { type = FileType.Xlsx, name = "Microsoft Excel workbook", exts = new[] { "xlsx", "xlsm" } },
			new FileFormatDescripion { type = FileType.Ods, name = "OpenDocument spreadsheet", exts = new[] { "ods" } },
			new FileFormatDescripion { type = FileType.Vsd, name = "Microsoft Visio 2003-2010 drawing", exts = new[] { "vsd" } },
			new FileFormatDescripion { type = FileType.Vsdx, name = "Microsoft Visio drawing", exts = new[] { "vsdx" } },
			new FileFormatDescripion { type = FileType.Mpp, name = "Microsoft Project file", exts = new[] { "mpp" } },
			new FileFormatDescripion { type = FileType.Mpt, name = "Microsoft Project template", exts = new[] { "mpt" } },
			new FileFormatDescripion { type = FileType.Zip, name = "Archive", exts = new[] { "zip", "rar", "7z", "tar", "gzip" } },
		};

		/// <summary>
		/// The type of an extension ("pdf", ".pdf") or of a file name's extension ("A.pdf"). With
		/// bySignature the file itself is read and its first bytes decide.
		/// </summary>
		public ERetcode GetFileType(string pathOrExt, out FileType type, bool bySignature = false)
		{
			type = FileType.Unknown;
			// A null or empty input returns rc_InvalidParameter, and type stays Unknown.
			if (pathOrExt.IsNullOrEmpty())
				return ERetcode.rc_InvalidParameter;
			if (bySignature)
				type = GetTypeBySignature(pathOrExt);
			else
			{
				int dot = pathOrExt.LastIndexOf('.');
				// Without a dot the whole input is the extension. Examples: "Report.PDF" and
				// ".pdf" both give "pdf", and "pdf" stays "pdf". A dot in a folder name can leave
				// a path such as "a.b\\file" with "b\\file", which matches no type.
				var ext = (dot < 0 ? pathOrExt : pathOrExt.Substring(dot + 1)).ToLowerInvariant();
				type = formats.FirstOrDefault(f => f.exts.Contains(ext))?.type ?? FileType.Unknown;
			}
			// Any unmatched input, by extension or by signature, returns rc_UnsupportedFileType
			// with type Unknown.
			return type == FileType.Unknown ? ERetcode.rc_UnsupportedFileType : ERetcode.rc_Ok;
		}

		private static FileType GetTypeBySignature(string path)
		{
			byte[] head;
			try
			{
				using (var fs = LongFile.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// At most the first 64 KiB are read: enough for the signatures and for the zip
					// part names looked for below.
					head = new byte[Math.Min(fs.Length, 65536)];
					fs.Read(head, 0, head.Length);
				}
			}
			catch (Exception)
			{
				// A file that cannot be opened or read counts as Unknown, not as an error code.
				return FileType.Unknown;
			}
			// A head shorter than the signature never matches, so an empty file ends as Unknown.
			bool StartsWith(byte[] sig) => head.Length >= sig.Length && head.Take(sig.Length).SequenceEqual(sig);
			// Only the PDF, JPEG, GIF and PNG rows have signatures; they are tried in table order.
			var known = formats.FirstOrDefault(f => f.signature != null && StartsWith(f.signature));
			if (known != null)
				return known.type;
			// The two header forms listed here both return Tiff.
			if (StartsWith(new byte[] { 0x49, 0x49, 0x2A, 0 }) || StartsWith(new byte[] { 0x4D, 0x4D, 0, 0x2A }))
				return FileType.Tiff;
			// Zip packages: the part names tell a Word document from an XPS one.
			if (StartsWith(new byte[] { 0x50, 0x4B, 3, 4 }))
			{
				// "word/" is tested first, so a package holding both sets of names counts as DocX.
				// A zip with neither, or with names beyond the bytes read, falls through to
				// Unknown rather than Zip.
				if (Func.ByteArrayFind(head, Encoding.ASCII.GetBytes("word/")) >= 0)
					return FileType.DocX;
				if (Func.ByteArrayFind(head, Encoding.ASCII.GetBytes("FixedDocumentSequence")) >= 0 || Func.ByteArrayFind(head, Encoding.ASCII.GetBytes("Documents/")) >= 0)
					return FileType.Xps;
			}
			return FileType.Unknown;
		}

		public FileFormatDescripion GetFileDescrByType(FileType type) => formats.FirstOrDefault(f => f.type == type);

		/// <summary>The type's main extension, without the dot; null for an unknown type.</summary>
		public string GetFileExtensionByType(FileType type) => GetFileDescrByType(type)?.exts[0];

		/// <summary>The main extension, or def for an unknown type.</summary>
		public string GetFileExtensionByType(FileType type, string def) => GetFileExtensionByType(type) ?? def;

		/// <summary>
		/// Lists every extension of every row in table order, with no dots.
		/// </summary>
		public static IEnumerable<string> EnumAllExtensions() => formats.SelectMany(f => f.exts);

		public static bool IsRaster(FileType t) => t == FileType.Jpeg || t == FileType.Tiff || t == FileType.Gif || t == FileType.Png;

		/// <summary>Types whose documents may hold several pages: all but single-image rasters and archives.</summary>
		public static bool CanBeMultipage(FileType t) => t == FileType.Tiff || !(IsRaster(t) || IsArchive(t) || t == FileType.Unknown);

		public static bool IsArchive(FileType t) => t == FileType.Zip;
		public static bool IsArchive(string path) => Archive.IsArchivePath(path);

		/// <summary>Documents that may carry embedded files or attachments.</summary>
		public static bool CanHasAttachments(FileType t)
			=> t == FileType.Pdf || t == FileType.Doc || t == FileType.DocX || t == FileType.Html || t == FileType.Mht || t == FileType.Msg;

		/// <summary>
		/// The type comes from the extension only, not from the file's bytes, so "mail.eml" maps to
		/// Msg and gives true. An unknown extension gives false.
		/// </summary>
		public static bool CanHasAttachments(string path) => new FilesInfo().GetFileType(path, out var t) == ERetcode.rc_Ok && CanHasAttachments(t);

		/// <summary>A message only carries its attachments: it is no document of its own.</summary>
		public static bool ContainerButNotArchive(FileType t) => t == FileType.Msg;
	}
}
