/*
 * Static helpers for files and folders, wildcard matching, byte and memory comparison, colours and
 * WPF text measuring, string and XML escaping, URL-safe Base64 for longs, and reading and writing
 * file types in an IniFile. Every file and folder helper swallows exceptions. Most then check the
 * disk again or return false, so callers get a bool instead of an exception. The string extensions
 * forward several calls to Func, and Func calls IsNullOrEmpty from StringExtensions, so the two
 * classes depend on each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Utils
{
	public static class Func
	{
		#region files and folders
		/// <summary>
		/// A null or empty path gives false without asking the file system.
		/// </summary>
		public static bool FileExists(string path) => !path.IsNullOrEmpty() && File.Exists(path);
		public static bool FolderExists(string path) => !path.IsNullOrEmpty() && Directory.Exists(path);

		/// <summary>Deletes the file; errors are swallowed. True when the file is gone afterwards.</summary>
		public static bool DeleteFile(string path)
		{
			try
			{
				if (FileExists(path))
				{
					// Clearing the attributes first lets a read-only file be deleted, since
					// File.Delete throws on one. A null or empty path skips the block and returns
					// true, as nothing exists there.
					File.SetAttributes(path, FileAttributes.Normal);
					File.Delete(path);
				}
			}
			catch (Exception) { }
			// The result comes from checking the disk again, so a swallowed error still shows up
			// as false.
			return !FileExists(path);
		}

		public static bool CreateFolder(string path)
		{
			try
			{
				if (!FolderExists(path))
					Directory.CreateDirectory(path);
			}
			catch (Exception) { }
			// As with DeleteFile, success is judged by whether the folder exists afterwards, not
			// by whether the call threw.
			return FolderExists(path);
		}

		public static bool CreateFolder_Logged(string path, XmlLogger log)
		{
			bool ok = CreateFolder(path);
			// With a null logger the folder is still created; only the message is dropped.
			log?.Info((ok ? "Folder is ready: \"" : "Can't create folder: \"") + path + "\"\n");
			return ok;
		}

		public enum CopyFileMode { eNoReadOnlyFile }

		/// <summary>Copies over an existing file; eNoReadOnlyFile clears the copy's read-only flag.</summary>
		public static bool CopyFile(string from, string to, CopyFileMode mode)
		{
			try
			{
				// The third argument allows overwriting, so an existing target is replaced rather
				// than causing false.
				File.Copy(from, to, true);
				// If clearing the flag throws after the copy succeeded, false is returned even
				// though the copied file is already in place.
				if (mode == CopyFileMode.eNoReadOnlyFile)
					File.SetAttributes(to, File.GetAttributes(to) & ~FileAttributes.ReadOnly);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>A new file path folder\prefix&lt;random&gt;.ext that no file holds yet.</summary>
		public static string GetUniqueFilepath(string folder, string prefix, string ext)
		{
			string path;
			// GetRandomFileName gives an 8.3 name; only its 8-character part is used, so the path
			// looks like folder\prefix + 8 random characters + "." + ext. The loop draws again
			// while that path is taken.
			do
				path = LongPath.Combine(folder, prefix + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + "." + ext);
			while (FileExists(path));
			return path;
		}

		/// <summary>A byte count in the largest unit that keeps it at least 1, such as "1.5 MB".</summary>
		public static string ByteSize2ShortString(long size)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			double v = size;
			int u = 0;
			// The value is divided by 1024 while it is at least 1024 and a larger unit exists. For
			// 1536 this gives v = 1.5 and u = 1, so "1.5 KB"; 1023 stays "1023 B". Math.Abs lets
			// negative sizes scale the same way, and the loop stops at TB however large the value.
			for (; Math.Abs(v) >= 1024 && u < units.Length - 1; u++)
				v /= 1024;
			// Bytes are shown without decimals, and larger units with at most one, using invariant
			// culture so the separator is always '.'.
			return v.ToString(u == 0 ? "0" : "0.#", CultureInfo.InvariantCulture) + " " + units[u];
		}

		public static bool DeleteFolder(string path)
		{
			try
			{
				// The delete is recursive, so all files and subfolders go with the folder.
				if (FolderExists(path))
					Directory.Delete(path, true);
			}
			catch (Exception) { }
			return !FolderExists(path);
		}

		/// <summary>A new subfolder of parent named prefix + a random part, such as "%temp%\a2f.xyz".</summary>
		public static string GetUniqueFolder(string parent, string prefix, bool needToCreate = true)
		{
			string path;
			// A file of the same name also rejects a candidate, because a folder can't be created
			// where a file already sits.
			do
				path = Path.Combine(parent, prefix + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
			while (FolderExists(path) || FileExists(path));
			// Null tells the caller that creation failed. With needToCreate false the free path is
			// returned without touching the disk.
			if (needToCreate && !CreateFolder(path))
				return null;
			return path;
		}

		public static bool Folder_GrantAccess(string path)
		{
			try
			{
				var ds = Directory.GetAccessControl(path);
				// Adds an allow rule for the well-known world SID (Everyone) with full control.
				// The rule is inherited by files (ObjectInherit) and subfolders (ContainerInherit)
				// created under the path.
				ds.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl,
					InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
				Directory.SetAccessControl(path, ds);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool IsFolderWritable(string path)
		{
			var test = Path.Combine(path, Path.GetRandomFileName());
			try
			{
				// An empty file with a random name is written as a probe. The result is whether
				// that probe could also be deleted, so a folder that allows creating but not
				// deleting counts as not writable.
				File.WriteAllText(test, "");
				return DeleteFile(test);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Trailing separators are trimmed first, so "C:\a\b\" gives "C:\a"; without the trim
		/// GetDirectoryName would return "C:\a\b".
		/// </summary>
		public static string GetPrevLevelFolder(string path) => Path.GetDirectoryName(path.TrimEnd('\\', '/'));

		public static string AppendTrailingSlash(string path) => path.EndsWith("\\") ? path : path + "\\";

		public static string NormalizePath(string path) => path.IsNullOrEmpty() ? path : Path.GetFullPath(path);

		/// <summary>path itself if free, else "name (n).ext" with the first free n.</summary>
		public static string MakeFilenameUnique(string path)
		{
			var dir = LongPath.GetDirectoryName(path);
			var name = LongPath.GetFileNameWithoutExtension(path);
			var ext = LongPath.GetExtension(path);
			// The number is always added to the original name, so names don't nest. If
			// "report.txt" and "report (1).txt" exist, the loop tries "report (1).txt" and then
			// returns "report (2).txt".
			for (int i = 1; FileExists(path); i++)
				path = LongPath.Combine(dir, $"{name} ({i}){ext}");
			return path;
		}

		public static bool RenameFile(string from, string to, ExistingFileMode mode)
		{
			try
			{
				// When the target exists, Skip gives false, CreateNewFile moves to a free "name
				// (n)" path, and any other mode deletes the target first. If that delete fails,
				// File.Move throws and false is returned.
				if (FileExists(to))
				{
					if (mode == ExistingFileMode.Skip)
						return false;
					if (mode == ExistingFileMode.CreateNewFile)
						to = MakeFilenameUnique(to);
					else
						DeleteFile(to);
				}
				File.Move(from, to);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>Keeps the newest <paramref name="keep"/> files prefix*.ext of the folder and deletes the rest.</summary>
		public static void FilesGarbageCollector(string folder, string prefix, string ext, int keep)
		{
			if (!FolderExists(folder))
				return;
			// The extension gets a leading dot if it lacks one, so prefix "log_" with ext "txt" or
			// ".txt" both search "log_*.txt". Files are sorted newest first by UTC write time and
			// the first keep are skipped. A negative keep counts as 0, so all matching files are
			// deleted.
			var files = new DirectoryInfo(folder).GetFiles(prefix + "*" + (ext.StartsWith(".") ? ext : "." + ext))
				.OrderByDescending(f => f.LastWriteTimeUtc).Skip(Math.Max(keep, 0));
			foreach (var f in files)
				DeleteFile(f.FullName);
		}

		/// <summary>True when the text matches one of the masks (* and ?); case is ignored unless caseSensitive.</summary>
		public static bool IsMatchTextWithWildCardsList(string text, List<string> masks, bool caseSensitive)
		{
			if (text == null || masks.IsNullOrEmpty())
				return false;
			var opt = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
			// Regex.Escape turns '*' and '?' into "\*" and "\?", which are then replaced by ".*"
			// and ".", so "*.log" becomes "^.*\.log$". The anchors make the mask cover the whole
			// text. Null or empty masks in the list never match.
			return masks.Any(m => !m.IsNullOrEmpty() && Regex.IsMatch(text, "^" + Regex.Escape(m).Replace("\\*", ".*").Replace("\\?", ".") + "$", opt));
		}
		#endregion

		#region return codes
		/// <summary>Readable text of a return code: its name split into words.</summary>
		public static string GetErrorCodeString(ERetcode rc)
		{
			var name = Enum.GetName(typeof(ERetcode), rc);
			if (name == null)
				return $"Error code {(int)rc}";
			// The "rc_" prefix is dropped, underscores become spaces, and a space is inserted
			// where a lowercase letter meets an uppercase one; a name such as rc_FileNotFound
			// would read "File Not Found". An undefined value gives a text like "Error code 42".
			return Regex.Replace(name.Replace("rc_", "").Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");
		}
		#endregion

		#region memory and collections
		public static void Swap<T>(ref T a, ref T b)
		{
			var t = a;
			a = b;
			b = t;
		}

		public static void Swap<T>(this IList<T> list, int i, int j)
		{
			var t = list[i];
			list[i] = list[j];
			list[j] = t;
		}

		/// <summary>
		/// The same reference, including both null, counts as equal; one null side gives false.
		/// </summary>
		public static bool ByteArrayEquals(byte[] a, byte[] b) => a == b || (a != null && b != null && a.SequenceEqual(b));

		public static int ByteArrayFind(byte[] data, byte[] pattern)
		{
			if (data == null || pattern == null || pattern.Length == 0)
				return -1;
			// A naive scan that returns the first start index. For data {1,2,3,2,3} and pattern
			// {2,3} it returns 1. A pattern longer than the data never enters the loop and gives
			// -1.
			for (int i = 0; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}

		public static bool MemEquals(IntPtr a, IntPtr b, int len) => MemEquals(a, b, 0, len);

		public static bool MemEquals(IntPtr a, IntPtr b, int offset, int len)
		{
			// Both blocks are read at the same offsets, offset up to offset + len - 1, so both
			// must be readable over that whole range.
			for (int i = offset; i < offset + len; i++)
				if (Marshal.ReadByte(a, i) != Marshal.ReadByte(b, i))
					return false;
			return true;
		}
		#endregion

		#region colours and WPF
		/// <summary>
		/// Bytes are taken from the AARRGGBB layout: 0x80FF0000 gives A = 0x80, R = 0xFF, G = 0, B
		/// = 0. ToUint packs them back in the same order.
		/// </summary>
		public static Color ToColor(uint argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
		public static uint ToUint(Color c) => ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;
		public static SolidColorBrush ToSolidColorBrush(uint argb) => new SolidColorBrush(ToColor(argb));
		/// <summary>
		/// The unchecked cast keeps the bit pattern, which System.Drawing reads in the same
		/// AARRGGBB layout.
		/// </summary>
		public static System.Drawing.Color ToSystemDrawingColor(this uint argb) => System.Drawing.Color.FromArgb(unchecked((int)argb));

		public static void DoEvents() => DispatcherHelper.DoEvents();

		public static Size GetTextSize(TextBlock tb, string text)
			=> GetTextSize(text, tb.FontFamily, tb.FontSize, tb.FontStyle, tb.FontWeight, tb.FontStretch);

		public static Size GetTextSize(string text, FontFamily family, double size, FontStyle style, FontWeight weight, FontStretch stretch)
		{
			var ft = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
				new Typeface(family, style, weight, stretch), size, Brushes.Black, 1.0);
			// Trailing spaces are counted in the width; the text is measured as one unwrapped run
			// at 1.0 pixels per DIP.
			return new Size(ft.WidthIncludingTrailingWhitespace, ft.Height);
		}

		public static double GetFlowDocumentHeight(FlowDocument doc)
		{
			var text = new TextRange(doc.ContentStart, doc.ContentEnd).Text;
			double height = 0;
			// The plain text is split on '\n' with '\r' removed, and one line height per piece is
			// added up, measured with the document-level font settings only.
			foreach (var line in text.Split('\n'))
				height += GetTextSize(line.TrimEnd('\r'), doc.FontFamily, doc.FontSize, doc.FontStyle, doc.FontWeight, doc.FontStretch).Height;
			return height;
		}

		/// <summary>True only for an Enter that closes the popup; any other key gives false.</summary>
		public static bool EnterKeyTest_WillPopupBeClosed(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter)
				return false;
			// Enter inside a multi-line text box adds a line instead of closing.
			return !(e.OriginalSource is TextBox tb && tb.AcceptsReturn);
		}
		#endregion

		#region file types in an IniFile
		/// <summary>Stores the type by name; the reader accepts names and extensions.</summary>
		public static void SetFileType(IniFile ini, string section, string name, FilesInfo fi, FileType ft)
			=> ini.SetString(section, name, ft.ToString());

		public static FileType GetFileType(IniFile ini, string section, string name, FilesInfo fi)
			=> ToFileType(ini.GetString(section, name), fi);

		public static void SetFileTypesList(IniFile ini, string section, string name, FilesInfo fi, List<FileType> list)
			=> ini.SetStringList(section, name, list?.Select(x => x.ToString()).ToList());

		public static List<FileType> GetFileTypesList(IniFile ini, string section, string name, FilesInfo fi)
			=> ini.GetStringList(section, name)?.Select(x => ToFileType(x, fi)).Where(x => x != FileType.Unknown).ToList();

		private static FileType ToFileType(string token, FilesInfo fi)
		{
			if (token.IsNullOrEmpty())
				return FileType.Unknown;
			// Enum.TryParse also accepts numeric strings such as "99". The IsDefined check sends
			// values that don't name a member on to the extension lookup instead.
			if (Enum.TryParse(token, true, out FileType ft) && Enum.IsDefined(typeof(FileType), ft))
				return ft;
			// Otherwise the token is treated as an extension and resolved through a made-up file
			// name, so "pdf" is asked about as "A.pdf"; any result other than rc_Ok gives Unknown.
			return fi.GetFileType("A." + token, out ft) == ERetcode.rc_Ok ? ft : FileType.Unknown;
		}
		#endregion
	}

	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
		/// <summary>
		/// Null counts as empty here. The IsEmpty pair below gives false for null, so only an
		/// existing, empty value passes.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> e) => e == null || !e.Any();
		public static bool IsEmpty(this string s) => s != null && s.Length == 0;
		public static bool IsEmpty<T>(this IEnumerable<T> e) => e != null && !e.Any();

		/// <summary>The extension without the dot, in lower case; null for a null path.</summary>
		public static string GetExtLower(this string path) => path == null ? null : LongPath.GetExtension(path).TrimStart('.').ToLowerInvariant();

		public static string RemoveLast(this string s) => s.IsNullOrEmpty() ? s : s.Substring(0, s.Length - 1);

		// Characters XML element text can't hold are written as _xHHHH_, and '_' itself as _x005F_;
		// '&', '<' and '>' become entities, so the text never reads as markup.
		public static string ToSafeXmlElementString(this string s)
		{
			if (s == null)
				return null;
			var sb = new StringBuilder(s.Length);
			foreach (var c in s)
			{
				// '_' is escaped as well so that decoding can't misread text that already contains
				// something like "_x0041_". Tab, LF and CR stay as they are. Surrogates are
				// written one code unit at a time, each as its own _xHHHH_.
				if (c == '_' || (c < 0x20 && c != '\t' && c != '\n' && c != '\r') || c == 0xFFFE || c == 0xFFFF || char.IsSurrogate(c))
					sb.Append("_x").Append(((int)c).ToString("X4")).Append('_');
				else if (c == '&' || c == '<' || c == '>')
					sb.Append(c == '&' ? "&amp;" : c == '<' ? "&lt;" : "&gt;");
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Codes are decoded before entities, and "&amp;amp;" is replaced last. "&amp;lt;" encoded
		/// as "&amp;amp;lt;" then comes back as "&amp;lt;" and not "&lt;". "_x0041_" encoded as
		/// "_x005F_x0041_" decodes only the leading "_x005F_", giving "_x0041_" again.
		/// </summary>
		public static string FromSafeXmlElementString(this string s)
			=> s == null ? null : Regex.Replace(s, "_x([0-9A-Fa-f]{4})_", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString())
				.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");

		public static long FromBase64StringUrlSafeToLong(this string s)
		{
			// Reverses Base64.ToBase64StringUrlSafe: '-' and '_' go back to '+' and '/'. The
			// padding is restored to a multiple of 4; the 11 characters of an 8-byte value get (4
			// - 11 % 4) % 4 = 1 '='.
			var b64 = s.Replace('-', '+').Replace('_', '/');
			b64 += new string('=', (4 - b64.Length % 4) % 4);
			return BitConverter.ToInt64(Convert.FromBase64String(b64), 0);
		}

		public static byte[] ToUtf8ByteArray(this string s) => Encoding.UTF8.GetBytes(s ?? "");
		public static byte[] ToUtf16ByteArray(this string s) => Encoding.Unicode.GetBytes(s ?? "");
		public static string FromUtf8ToUnicodeString(this byte[] b) => b == null ? null : Encoding.UTF8.GetString(b);

		public static string ToUnicodeString(this byte[] b, string def)
		{
			try
			{
				return b == null ? def : Encoding.Unicode.GetString(b);
			}
			catch (Exception)
			{
				return def;
			}
		}

		/// <summary>Equal texts, where null and "" count as the same.</summary>
		public static bool StatesEqual(this string a, string b) => (a ?? "") == (b ?? "");

		/// <summary>
		/// char.ToUpper uses the current culture.
		/// </summary>
		public static string CapitalizeFirstLetter(this string s) => s.IsNullOrEmpty() ? s : char.ToUpper(s[0]) + s.Substring(1);

		public static T TryEnumParse<T>(this string s, T def) where T : struct, Enum => Enum.TryParse(s, true, out T r) ? r : def;

		public static bool DeleteFile(this string path) => Func.DeleteFile(path);
		public static bool CreateFolder(this string path) => Func.CreateFolder(path);
		public static bool DeleteFolder(this string path) => Func.DeleteFolder(path);
		public static string GetUniqueFolder(this string parent, string prefix, bool needToCreate) => Func.GetUniqueFolder(parent, prefix, needToCreate);

		/// <summary>Replaces each run from an opening to the next closing character, both included.</summary>
		public static string ReplaceBetween(string s, char open, char close, string with)
			=> s == null ? null : Regex.Replace(s, Regex.Escape(open.ToString()) + "[^" + Regex.Escape(close.ToString()) + "]*" + Regex.Escape(close.ToString()), with);

		public static void UnionWithCheckNull<T>(this HashSet<T> set, IEnumerable<T> other)
		{
			if (other != null)
				set.UnionWith(other);
		}
		public static string GetErrorCodeString(this ERetcode rc) => Func.GetErrorCodeString(rc);

		// net48 lacks these string overloads.
		public static string Replace(this string s, string oldValue, string newValue, StringComparison comparison)
		{
			// An empty oldValue returns s unchanged. IndexOf finds "" at every position, so the
			// loop would never advance.
			if (s.IsNullOrEmpty() || oldValue.IsNullOrEmpty())
				return s;
			var sb = new StringBuilder();
			int pos = 0, i;
			// The search resumes after each match, so inserted text is never scanned again: "aXbx"
			// with "x" → "-" under OrdinalIgnoreCase gives "a-b-".
			while ((i = s.IndexOf(oldValue, pos, comparison)) >= 0)
			{
				sb.Append(s, pos, i - pos).Append(newValue);
				pos = i + oldValue.Length;
			}
			return sb.Append(s, pos, s.Length - pos).ToString();
		}

		/// <summary>
		/// An empty string gives false in both.
		/// </summary>
		public static bool StartsWith(this string s, char c) => s.Length > 0 && s[0] == c;
		public static bool EndsWith(this string s, char c) => s.Length > 0 && s[s.Length - 1] == c;
	}

	public static class PathExtensions
	{
		/// <summary>
		/// -1 is not a SpecialFolder member; it marks the entry that uses Path.GetTempPath instead.
		/// Entries are tried in order and the first matching prefix wins. When the temp folder lies
		/// under local app data, listing %TEMP% first makes it win, and %USERPROFILE% comes last
		/// because the others may lie under it.
		/// </summary>
		private static readonly (string macro, Environment.SpecialFolder folder)[] folders =
		{
			("%TEMP%", (Environment.SpecialFolder)(-1)),
			("%LOCALAPPDATA%", Environment.SpecialFolder.LocalApplicationData),
			("%APPDATA%", Environment.SpecialFolder.ApplicationData),
			("%PROGRAMDATA%", Environment.SpecialFolder.CommonApplicationData),
			("%USERPROFILE%", Environment.SpecialFolder.UserProfile),
		};

		/// <summary>Replaces the known folders at the start of the path with their macros, for shorter logs.</summary>
		public static string ShortenPathUsingMacros(this string path)
		{
			if (path.IsNullOrEmpty())
				return path;
			foreach (var (macro, folder) in folders)
			{
				// Trailing separators are trimmed so the remainder keeps its leading '\', giving
				// "%TEMP%\x.log". An empty folder path is skipped so that it can't match every
				// path.
				var dir = ((int)folder == -1 ? Path.GetTempPath() : Environment.GetFolderPath(folder)).TrimEnd('\\', '/');
				if (dir.Length > 0 && path.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
					return macro + path.Substring(dir.Length);
			}
			return path;
		}
	}

	public static class Base64
	{
		/// <summary>
		/// The 8 bytes give 12 Base64 characters ending in one '='. Trimming it leaves 11, and '+'
		/// and '/' become '-' and '_', so the text can be used in a URL or file name. Byte order
		/// follows BitConverter on this machine, as in the decoder.
		/// </summary>
		public static string ToBase64StringUrlSafe(long value)
			=> Convert.ToBase64String(BitConverter.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}
}
