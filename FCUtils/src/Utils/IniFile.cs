/*
 * Holds INI text in memory as an ordered list of sections, each with an ordered list of entries
 * whose values are typed objects. LoadFromString parses lines through ParseValues and ParseToken
 * into strings, bools, numbers, byte arrays and DateTimes, and ToString writes them back through
 * FormatValue. The typed getters read through Get and convert whatever type is stored. The setters
 * go through Set, which creates the section and entry on demand. Section and entry names are
 * matched without regard to case. A value set with a format string is kept as RawText until it is
 * written out, and encrypted strings are stored as blobs protected for the current user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
	/// <summary>
	/// An INI text held in memory: "[section]" headers and "name=value" lines. One entry holds a
	/// comma-separated list of typed values addressed by a 0-based index: strings are quoted,
	/// hex numbers carry "0x", decimals a point, blobs "#" + Base64 and dates "@" + ISO text.
	/// </summary>
	public class IniFile
	{
		/// <summary>
		/// Values are kept as objects so that each can be written back in its own syntax; one entry
		/// may mix types.
		/// </summary>
		public class Entry
		{
			public string name;
			public List<object> values = new List<object>();

			public void Assign(Entry rhs)
			{
				name = rhs?.name;
				// Byte arrays are cloned so that the copy and the source don't share a blob
				// buffer; other values are copied by reference. A null rhs leaves a null name and
				// no values.
				values = rhs == null ? new List<object>() : rhs.values.Select(v => v is byte[] b ? b.Clone() : v).ToList();
			}
		}

		private class Section
		{
			public string name;
			public List<Entry> entries = new List<Entry>();
		}

		/// <summary>
		/// Written at the start of ToString and stripped again by LoadFromString, so output and
		/// input match.
		/// </summary>
		private const string Bom = "\uFEFF";
		/// <summary>
		/// A list, not a dictionary, so sections are written in the order they were first created.
		/// </summary>
		private readonly List<Section> sections = new List<Section>();
		/// <summary>
		/// Invariant culture keeps '.' as the decimal separator in the text regardless of the
		/// user's locale.
		/// </summary>
		private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		public IniFile() { }

		#region text
		public static IniFile FromString(string text)
		{
			var ini = new IniFile();
			// A text that fails to parse gives null instead of a partly filled object.
			return ini.LoadFromString(text) ? ini : null;
		}

		/// <summary>Adds the text's sections to this object; a section named twice is one section.</summary>
		public bool LoadFromString(string text)
		{
			if (text == null)
				return false;
			Section cur = null;
			// Splitting on '\n' and trimming each line handles both "\r\n" and "\n" endings. Lines
			// starting with ';' are comments.
			foreach (var raw in text.TrimStart('\uFEFF').Split('\n'))
			{
				var line = raw.Trim();
				if (line.Length == 0 || line[0] == ';')
					continue;
				if (line[0] == '[')
				{
					// A header without a closing ']' fails the whole load. Sections and entries
					// read before the failing line stay in this object.
					if (line[line.Length - 1] != ']')
						return false;
					cur = GetSection(line.Substring(1, line.Length - 2), true);
					continue;
				}
				int eq = line.IndexOf('=');
				// A value line before any header, or one whose '=' is missing or first, fails the
				// load.
				if (cur == null || eq <= 0)
					return false;
				var values = ParseValues(line.Substring(eq + 1));
				if (values == null)
					return false;
				// A repeated name in the same section replaces the earlier values rather than
				// adding a second entry.
				GetEntry(cur, line.Substring(0, eq).Trim(), true).values = values;
			}
			return true;
		}

		public override string ToString()
		{
			// Each entry becomes name=values joined by ',' with CRLF line ends, after a BOM and a
			// blank line.
			var sb = new StringBuilder(Bom + "\r\n");
			foreach (var s in sections)
			{
				sb.Append('[').Append(s.name).Append("]\r\n");
				foreach (var e in s.entries)
					sb.Append(e.name).Append('=').Append(string.Join(",", e.values.Select(FormatValue))).Append("\r\n");
			}
			return sb.ToString();
		}

		private static string FormatValue(object v)
		{
			switch (v)
			{
				case null: return "";
				// Backslash, quote, CR and LF are escaped so that a string never breaks the line
				// or the list. The value a"b is written as "a\"b", and ParseValues undoes this.
				case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
				case bool b: return b ? "true" : "false";
				case byte[] bytes: return "#" + Convert.ToBase64String(bytes);
				// The "o" format round-trips the DateTime including its Kind, which ParseToken
				// reads back with RoundtripKind.
				case DateTime dt: return "@" + dt.ToString("o", inv);
				case RawText raw: return raw.text;
				// Numbers are written with invariant culture. A decimal without fraction such as 2
				// comes back as the int 2 after reloading.
				default: return Convert.ToString(v, inv);
			}
		}

		/// <summary>A value written with a format string: kept as formatted.</summary>
		private class RawText
		{
			/// <summary>
			/// text is what ToString writes; value is what Get returns, so reads see the number and
			/// not the formatted text.
			/// </summary>
			public string text;
			public object value;
		}

		/// <summary>
		/// An empty or blank value part gives an empty list. Example: "a,b", 0x10, 1.5 gives the
		/// string a,b (the comma is kept inside the quotes), 16 as uint and 1.5 as decimal.
		/// </summary>
		private static List<object> ParseValues(string text)
		{
			var list = new List<object>();
			if (text.Trim().Length == 0)
				return list;
			int i = 0;
			while (true)
			{
				while (i < text.Length && text[i] == ' ')
					i++;
				if (i < text.Length && text[i] == '"')
				{
					var sb = new StringBuilder();
					for (i++; i < text.Length && text[i] != '"'; i++)
					{
						// After a backslash, n and r become LF and CR; any other character is
						// taken literally, so \" and \\ give " and \.
						if (text[i] == '\\' && i + 1 < text.Length)
						{
							i++;
							sb.Append(text[i] == 'n' ? '\n' : text[i] == 'r' ? '\r' : text[i]);
						}
						else
							sb.Append(text[i]);
					}
					// A quote that is never closed makes the whole line fail.
					if (i >= text.Length)
						return null;
					list.Add(sb.ToString());
					i++;
					// After a closing quote only spaces may come before the next ',' or the end;
					// anything else fails at the check below.
					while (i < text.Length && text[i] == ' ')
						i++;
				}
				else
				{
					// An unquoted token runs to the next comma. "1," therefore gives [1, null]:
					// after the comma the empty remainder parses to null, and FormatValue writes
					// null back as an empty token.
					int end = text.IndexOf(',', i);
					if (end < 0)
						end = text.Length;
					list.Add(ParseToken(text.Substring(i, end - i).Trim()));
					i = end;
				}
				if (i >= text.Length)
					return list;
				if (text[i] != ',')
					return null;
				i++;
			}
		}

		/// <summary>
		/// Order matters: true and false first, then the '#' and '@' markers, then hex, integer and
		/// decimal. Text that fits none stays a string, as does an '@' token that isn't a valid
		/// date.
		/// </summary>
		private static object ParseToken(string t)
		{
			if (t.Length == 0)
				return null;
			if (t == "true" || t == "false")
				return t == "true";
			if (t[0] == '#')
				return Convert.FromBase64String(t.Substring(1));
			if (t[0] == '@' && DateTime.TryParse(t.Substring(1), inv, DateTimeStyles.RoundtripKind, out var dt))
				return dt;
			if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				// "0x" plus at most 8 digits (length 10) becomes a uint: "0x10" gives 16. Longer
				// hex is read as ulong and reinterpreted as long, so "0xFFFFFFFFFFFFFFFF" gives
				// -1.
				if (t.Length <= 10 && uint.TryParse(t.Substring(2), NumberStyles.HexNumber, inv, out var u))
					return u;
				if (ulong.TryParse(t.Substring(2), NumberStyles.HexNumber, inv, out var ul))
					return unchecked((long)ul);
			}
			// Integers that fit an int are returned as int and larger ones as long: "3000000000"
			// stays long. NumberStyles.Float lets "1e3" parse as the decimal 1000.
			if (long.TryParse(t, NumberStyles.Integer, inv, out var l))
				return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
			if (decimal.TryParse(t, NumberStyles.Float, inv, out var d))
				return d;
			return t;
		}
		#endregion

		#region structure
		private Section GetSection(string name, bool create)
		{
			var s = sections.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
			// A null name never creates a section. The lookup ignores case, so "[Main]" and
			// "[MAIN]" are one section.
			if (s == null && create && name != null)
				sections.Add(s = new Section { name = name });
			return s;
		}

		private static Entry GetEntry(Section s, string name, bool create)
		{
			if (s == null)
				return null;
			var e = s.entries.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
			if (e == null && create)
				s.entries.Add(e = new Entry { name = name });
			return e;
		}

		private object Get(string section, string name, int index)
		{
			var e = GetEntry(GetSection(section, false), name, false);
			if (e == null || index < 0 || index >= e.values.Count)
				return null;
			var v = e.values[index];
			// A RawText is unwrapped here, so every getter sees the original number.
			return v is RawText raw ? raw.value : v;
		}

		private void Set(string section, string name, object value, int index = 0)
		{
			var e = GetEntry(GetSection(section, true), name, true);
			// Missing positions are padded with null. Setting index 2 on an empty entry gives
			// [null, null, value], which is written as "=,,value".
			while (e.values.Count <= index)
				e.values.Add(null);
			e.values[index] = value;
		}

		public bool IsEmpty() => sections.Count == 0;
		public void Clear() => sections.Clear();
		public int GetSectionCount() => sections.Count;
		public bool SectionExists(string section) => GetSection(section, false) != null;

		/// <summary>With index -1 any value counts; otherwise the value at that index must exist.</summary>
		public bool EntryExists(string section, string name, int index = -1)
		{
			var e = GetEntry(GetSection(section, false), name, false);
			// A null value at the index counts as absent, so positions padded by Set don't exist
			// for this check.
			return e != null && (index < 0 || (index < e.values.Count && e.values[index] != null));
		}

		public List<string> EnumSections(string prefix)
		{
			var l = sections.Where(s => prefix == null || s.name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(s => s.name).ToList();
			// No match gives null rather than an empty list; EnumNames does the same.
			return l.Count == 0 ? null : l;
		}

		public List<string> EnumNames(string section, string prefix = null)
		{
			var l = GetSection(section, false)?.entries.Where(e => prefix == null || e.name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(e => e.name).ToList();
			return l.IsNullOrEmpty() ? null : l;
		}

		public Entry GetEntry(string section, string name) => GetEntry(GetSection(section, false), name, false);

		public void SetEntry(string section, Entry entry)
		{
			if (entry == null)
				return;
			// Assign copies the entry, and with it the incoming name's casing replaces that of an
			// existing entry that matched without regard to case.
			GetEntry(GetSection(section, true), entry.name, true).Assign(entry);
		}

		public void RemoveEntry(string section, string name)
		{
			var s = GetSection(section, false);
			var e = GetEntry(s, name, false);
			if (e != null)
				s.entries.Remove(e);
		}

		public void RenameSection(string from, string to)
		{
			var s = GetSection(from, false);
			if (s == null)
				return;
			var existing = GetSection(to, false);
			// Another section already named `to` is dropped with its entries so names stay unique.
			// Renaming a section to itself with a different case keeps it.
			if (existing != null && existing != s)
				sections.Remove(existing);
			s.name = to;
		}

		public IniFile Clone() => Clone(null);

		/// <summary>Copies the sections whose names start with the prefix (all with null).</summary>
		public IniFile Clone(string sectionNamePrefix)
		{
			var ini = new IniFile();
			// Copies are made entry by entry through SetEntry, so sections without entries are not
			// copied. Blobs are cloned by Assign.
			foreach (var s in sections.Where(x => sectionNamePrefix == null || x.name.StartsWith(sectionNamePrefix, StringComparison.OrdinalIgnoreCase)))
				foreach (var e in s.entries)
					ini.SetEntry(s.name, e);
			return ini;
		}

		/// <summary>Merges other in; an entry present on both sides is replaced only with overwrite.</summary>
		public void Add(IniFile other, bool overwrite = false)
		{
			if (other == null)
				return;
			foreach (var s in other.sections)
			{
				// Unlike Clone, a section from other is created here even when it has no entries.
				GetSection(s.name, true);
				foreach (var e in s.entries)
					if (overwrite || GetEntry(s.name, e.name) == null)
						SetEntry(s.name, e);
			}
		}

		/// <summary>Merges one section of other in, its entries overriding.</summary>
		public void Add(IniFile other, string section)
		{
			// A null other or a missing section adds nothing; existing entries of the same name
			// are replaced.
			foreach (var e in other?.GetSection(section, false)?.entries ?? new List<Entry>())
				SetEntry(section, e);
		}

		public void CopyEntryFrom(IniFile src, string section, string name)
		{
			var e = src?.GetEntry(section, name);
			if (e != null)
				SetEntry(section, e);
		}
		#endregion

		#region typed values
		/// <summary>The stored value: string, bool, int, long, uint, decimal, byte[] or DateTime; null if absent.</summary>
		public object GetValue(string section, string name, int index) => Get(section, name, index);

		public string GetString(string section, string name, string def = null, int index = 0)
		{
			var v = Get(section, name, index);
			// Blobs give def. Other types are formatted with invariant culture: a uint read from
			// "0x10" gives "16" and a bool gives "True".
			return v == null || v is byte[] ? def : v as string ?? Convert.ToString(v, inv);
		}

		/// <summary>
		/// Goes through GetLong and truncates unchecked, so a stored long 4294967297 reads as 1;
		/// GetUInt turns -1 into 4294967295.
		/// </summary>
		public int GetInt(string section, string name, int def = 0, int index = 0) => unchecked((int)GetLong(section, name, def, index));

		public uint GetUInt(string section, string name, uint def = 0, int index = 0) => unchecked((uint)GetLong(section, name, def, index));

		public long GetLong(string section, string name, long def = 0, int index = 0)
		{
			switch (Get(section, name, index))
			{
				case int i: return i;
				case long l: return l;
				case uint u: return u;
				case bool b: return b ? 1 : 0;
				// The cast truncates toward zero, so 2.9 gives 2.
				case decimal d: return (long)d;
				// A string is parsed again as a token, so a quoted "42" still reads as 42. Strings
				// that parse to text, a blob or a date give def.
				case string s: return ParseToken(s) is object o && !(o is string) && !(o is byte[]) && !(o is DateTime) ? Convert.ToInt64(o, inv) : def;
				default: return def;
			}
		}

		public decimal GetFloat(string section, string name, decimal def = 0, int index = 0)
		{
			var v = Get(section, name, index);
			// Decimals are returned as stored, integer types are converted, and strings are parsed
			// as invariant floats; any other type gives def.
			return v is decimal d ? d : v is int || v is long || v is uint ? Convert.ToDecimal(v, inv) : v is string s && decimal.TryParse(s, NumberStyles.Float, inv, out d) ? d : def;
		}

		public bool GetBool(string section, string name, bool def = false, int index = 0)
		{
			var v = Get(section, name, index);
			// Strings must be "true" or "false" in any case. Numbers count as true when their
			// GetLong value is non-zero, so a decimal 0.5 truncates to 0 and gives false.
			return v is bool b ? b : v is string s ? (bool.TryParse(s, out b) ? b : def) : v == null || v is byte[] || v is DateTime ? def : GetLong(section, name, 0, index) != 0;
		}

		public DateTime GetDateTime(string section, string name, DateTime def, int index = 0) => Get(section, name, index) is DateTime dt ? dt : def;

		/// <summary>
		/// Always reads index 0, matching SetBlob.
		/// </summary>
		public byte[] GetBlob(string section, string name) => Get(section, name, 0) as byte[];

		public T GetEnum<T>(string section, string name, T def, int index = 0) where T : struct, Enum
		{
			var v = Get(section, name, index);
			if (v is string s)
				return Enum.TryParse(s, true, out T r) ? r : def;
			// Names are matched without regard to case; integers are mapped with Enum.ToObject
			// whether or not they name a member. Decimals and bools give def.
			return v is int || v is long || v is uint ? (T)Enum.ToObject(typeof(T), v) : def;
		}

		/// <summary>All values of the entry; null when the entry is missing.</summary>
		public List<string> GetStringList(string section, string name, List<string> def = null)
		{
			var e = GetEntry(section, name);
			// Null positions come back as "" and blobs as "", so the list always has one item per
			// stored value.
			return e == null ? def : Enumerable.Range(0, e.values.Count).Select(i => GetString(section, name, "", i)).ToList();
		}

		public List<int> GetIntList(string section, string name)
		{
			var e = GetEntry(section, name);
			return e == null ? null : Enumerable.Range(0, e.values.Count).Select(i => GetInt(section, name, 0, i)).ToList();
		}

		public List<T> GetEnumList<T>(string section, string name) where T : struct, Enum
		{
			var e = GetEntry(section, name);
			return e == null ? null : Enumerable.Range(0, e.values.Count).Select(i => GetEnum(section, name, default(T), i)).ToList();
		}

		/// <summary>The values of the numbered entries prefix0, prefix1 … in index order, up to the first gap.</summary>
		public List<string> GetStringEntriesList(string section, string prefix)
		{
			var list = new List<string>();
			// Stops at the first missing number: with File0, File1 and File3 present, prefix
			// "File" gives two items. An entry with no values still counts as present.
			for (int i = 0; EntryExists(section, prefix + i); i++)
				list.Add(GetString(section, prefix + i, ""));
			return list;
		}

		public void SetStringEntriesList(List<string> list, string section, string prefix)
		{
			// Only prefix0 to prefixN-1 are written. Existing higher-numbered entries stay in
			// place and are still read by GetStringEntriesList while no gap comes before them.
			for (int i = 0; list != null && i < list.Count; i++)
				SetString(section, prefix + i, list[i]);
		}

		/// <summary>
		/// Null is stored as "", so it reads back as an empty string rather than the getter's
		/// default.
		/// </summary>
		public void SetString(string section, string name, string value, int index = 0) => Set(section, name, value ?? "", index);
		public void SetInt(string section, string name, int value, int index = 0) => Set(section, name, value, index);
		public void SetInt(string section, string name, int value, string format) => SetFormatted(section, name, value, 0, format);
		public void SetUInt(string section, string name, uint value, int index = 0, string format = null) => SetFormatted(section, name, value, index, format);
		public void SetUInt(string section, string name, uint value, string format) => SetFormatted(section, name, value, 0, format);
		public void SetLong(string section, string name, long value, int index = 0, string format = null) => SetFormatted(section, name, value, index, format);
		public void SetFloat(string section, string name, decimal value, int index = 0) => Set(section, name, value, index);
		public void SetBool(string section, string name, bool value, int index = 0) => Set(section, name, value, index);
		public void SetDateTime(string section, string name, DateTime value, int index = 0) => Set(section, name, value, index);
		public void SetBlob(string section, string name, byte[] value) => Set(section, name, value);
		/// <summary>
		/// The member name is stored as text, and GetEnum parses it back without regard to case.
		/// </summary>
		public void SetEnum<T>(string section, string name, T value) where T : struct, Enum => SetString(section, name, value.ToString());

		/// <summary>A format string that gives hex (X) is stored with "0x", so that it reads back as hex.</summary>
		private void SetFormatted(string section, string name, object value, int index, string format)
		{
			if (format == null)
				Set(section, name, value, index);
			else
			{
				// format is a composite format applied to the value: "{0:X8}" with 255 gives
				// "000000FF".
				var text = string.Format(inv, format, value);
				// The ":X" test ignores case, so "{0:x}" also gets the prefix. "0x000000FF" then
				// reads back as the uint 255 after the text is reloaded.
				bool hex = format.IndexOf(":X", StringComparison.OrdinalIgnoreCase) >= 0;
				Set(section, name, new RawText { text = hex ? "0x" + text : text, value = value }, index);
			}
		}

		public void SetStringList(string section, string name, List<string> list)
		{
			// Removing first makes this a replace; AddStringList on its own appends after the
			// existing values.
			RemoveEntry(section, name);
			AddStringList(section, name, list);
		}

		public void AddStringList(string section, string name, List<string> list)
		{
			var e = GetEntry(GetSection(section, true), name, true);
			// Null items are stored as "" and a null list adds nothing, though the entry is still
			// created.
			e.values.AddRange((list ?? new List<string>()).Select(x => (object)(x ?? "")));
		}

		public void SetIntList(string section, string name, List<int> list)
		{
			RemoveEntry(section, name);
			GetEntry(GetSection(section, true), name, true).values.AddRange((list ?? new List<int>()).Select(x => (object)x));
		}

		public void SetEnumList<T>(string section, string name, List<T> list) where T : struct, Enum
			=> SetStringList(section, name, list?.Select(x => x.ToString()).ToList());

		// The password is kept by the user's data protection, so only this user on this machine reads it back.
		public string GetEncryptedString(string section, string name, string def = null)
		{
			var blob = GetBlob(section, name);
			if (blob == null)
				return def;
			try
			{
				// The blob is decrypted with DataProtectionScope.CurrentUser and read as UTF-16,
				// matching SetEncryptedString. Data protected by another user or on another
				// machine throws CryptographicException, and def is returned.
				return Encoding.Unicode.GetString(ProtectedData.Unprotect(blob, null, DataProtectionScope.CurrentUser));
			}
			catch (CryptographicException)
			{
				return def;
			}
		}

		/// <summary>
		/// A null value is protected as an empty string, so it reads back as "".
		/// </summary>
		public void SetEncryptedString(string section, string name, string value)
			=> SetBlob(section, name, ProtectedData.Protect(Encoding.Unicode.GetBytes(value ?? ""), null, DataProtectionScope.CurrentUser));
		#endregion
	}
}
