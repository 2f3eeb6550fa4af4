using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Utils
{
	/// <summary>
	/// Path helpers that also take paths longer than MAX_PATH: on Windows a long absolute path is
	/// handed to the file system with the "\\?\" prefix.
	/// </summary>
	public static class LongPath
	{
		private const string Prefix = @"\\?\";

		internal static string ToLong(string path)
		{
			// Only Windows-style paths of 260 characters or more get the prefix; the prefix turns
			// off normalization, so such paths must already be absolute and use backslashes.
			if (path == null || path.Length < 260 || Path.DirectorySeparatorChar != '\\' || path.StartsWith(Prefix))
				return path;
			// "\\server\share\x" becomes "\\?\UNC\server\share\x".
			return path.StartsWith(@"\\") ? Prefix + @"UNC\" + path.Substring(2) : Prefix + path;
		}

		public static string Combine(params string[] parts)
		{
			var sb = new StringBuilder();
			foreach (var p in parts.Where(x => !x.IsNullOrEmpty()))
			{
				// A rooted part restarts the result, but one with a single leading backslash is
				// appended: ("C:\a", "\b") gives "C:\a\b", while ("C:\a", "D:\b") gives "D:\b".
				if (Path.IsPathRooted(p) && (p[0] != '\\' || p.StartsWith(@"\\")))
					sb.Clear();
				else if (sb.Length > 0 && sb[sb.Length - 1] != '\\' && sb[sb.Length - 1] != '/')
					sb.Append(Path.DirectorySeparatorChar);
				sb.Append(sb.Length > 0 ? p.TrimStart('\\', '/') : p);
			}
			return sb.ToString();
		}

		private static int LastSeparator(string path) => path.LastIndexOfAny(new[] { '\\', '/' });

		public static string GetDirectoryName(string path)
		{
			if (path.IsNullOrEmpty())
				return null;
			int i = LastSeparator(path);
			if (i < 0)
				return "";
			var dir = path.Substring(0, i);
			// A root keeps its separator: "C:\a" gives "C:\" and "\a" gives "\"; a path without
			// separators gives "".
			return dir.Length == 0 || dir.EndsWith(":") ? dir + path[i] : dir;
		}

		public static string GetFileName(string path) => path?.Substring(LastSeparator(path) + 1);

		public static string GetExtension(string path)
		{
			var name = GetFileName(path);
			int i = name?.LastIndexOf('.') ?? -1;
			// The dot is included: "a.tar.gz" gives ".gz", and ".cfg" gives ".cfg".
			return name == null ? null : i < 0 ? "" : name.Substring(i);
		}

		public static string GetFileNameWithoutExtension(string path)
		{
			var name = GetFileName(path);
			int i = name?.LastIndexOf('.') ?? -1;
			return i < 0 ? name : name.Substring(0, i);
		}

		public static string GetTempPath() => Path.GetTempPath();

		/// <summary>The components of the path: "C:\a\b.txt" gives "C:", "a", "b.txt".</summary>
		public static string[] GetAllSubPaths(string path)
			=> path?.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
	}

	public static class LongFile
	{
		public static bool Exists(string path) => !path.IsNullOrEmpty() && File.Exists(LongPath.ToLong(path));
		public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => File.Open(LongPath.ToLong(path), mode, access, share);
		public static FileStream Create(string path) => File.Create(LongPath.ToLong(path));
		public static string ReadAllText(string path) => File.ReadAllText(LongPath.ToLong(path));
		public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(LongPath.ToLong(path));
		public static void WriteAllText(string path, string text, Encoding encoding) => File.WriteAllText(LongPath.ToLong(path), text, encoding);
		public static void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(LongPath.ToLong(path), bytes);

		public static bool TryGetCreationTime(string path, out DateTime time)
		{
			time = Exists(path) ? File.GetCreationTime(LongPath.ToLong(path)) : default;
			// A missing file leaves the default time and returns false.
			return time != default;
		}

		public static bool TryGetLastWriteTime(string path, out DateTime time)
		{
			time = Exists(path) ? File.GetLastWriteTime(LongPath.ToLong(path)) : default;
			return time != default;
		}
	}

	public static class LongDirectory
	{
		public static bool Exists(string path) => !path.IsNullOrEmpty() && Directory.Exists(LongPath.ToLong(path));
		public static string[] GetFiles(string path, string mask, SearchOption option) => Directory.GetFiles(LongPath.ToLong(path), mask, option);
	}
}
