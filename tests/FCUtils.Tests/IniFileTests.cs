/*
 * The tests check that IniFile keeps typed values, indexed keys, sections, blobs, lists and enums
 * through a text round trip. Each test writes values with the Set methods, serialises with
 * ToString, parses with FromString (through RoundTrip) and reads the values back. Other tests
 * cover text that is refused, defaults for missing keys, cloning by section prefix, merging, and
 * encrypted strings.
 */
using System.Collections.Generic;
using System.Text;
using Utils;
using Xunit;

namespace FCUtils.Tests
{
	public class IniFileTests
	{
		private static IniFile RoundTrip(IniFile ini) => IniFile.FromString(ini.ToString());

		[Fact]
		public void TextRoundTripKeepsSectionsIndexedAndQuotedValues()
		{
			var ini = new IniFile();
			ini.SetString("Query", "Verb", "Convert");
			// Index 0 holds a string and index 1 an int under the same key, and both survive.
			// GetString with no index reads index 0.
			ini.SetString("Query", "Archive", "a, \"b\".zip", 0);
			ini.SetInt("Query", "Archive", 3, 1);
			ini.SetBool("Convert", "Grayscale", true);
			ini.SetFloat("Convert", "Size", 1.25m);
			var back = RoundTrip(ini);
			Assert.Equal("Convert", back.GetString("Query", "Verb"));
			Assert.Equal("a, \"b\".zip", back.GetString("Query", "Archive"));
			Assert.Equal(3, back.GetInt("Query", "Archive", 0, 1));
			Assert.True(back.GetBool("Convert", "Grayscale"));
			Assert.Equal(1.25m, back.GetFloat("Convert", "Size"));
			// Sections are listed in the order they were first written.
			Assert.Equal(new List<string> { "Query", "Convert" }, back.EnumSections(null));
		}

		[Fact]
		public void ToStringStartsWithBomAndLineBreakAndTextsAppendIntoOneSection()
		{
			var first = new IniFile();
			first.SetInt("Result", "Pages", 2);
			var second = new IniFile();
			second.SetString("Result", "E_0", "x.pdf");
			Assert.StartsWith("\uFEFF", first.ToString());
			// Substring(2) drops the leading byte order mark and line break of the second text.
			// Both "Result" sections merge into one, so there is one section holding both keys.
			var joined = IniFile.FromString(first.ToString() + "\n" + second.ToString().Substring(2));
			Assert.Equal(2, joined.GetInt("Result", "Pages"));
			Assert.Equal("x.pdf", joined.GetString("Result", "E_0"));
			Assert.Equal(1, joined.GetSectionCount());
		}

		[Fact]
		public void HexWrittenWithFormatReadsBack()
		{
			var ini = new IniFile();
			// The format strings write hex: "10000000" for 0x10000000, "0000000000989680" for
			// 10000000 and "A" for 10. Reading back the original numbers shows that the getters
			// take these values as hex.
			ini.SetUInt("S", "Color", 0x10000000, 0, "{0:X8}");
			ini.SetLong("S", "Ticks", 10000000, 0, "{0:X16}");
			ini.SetInt("S", "Mode", 10, "{0:X}");
			var back = RoundTrip(ini);
			Assert.Equal(0x10000000u, back.GetUInt("S", "Color"));
			Assert.Equal(10000000L, back.GetLong("S", "Ticks"));
			Assert.Equal(10, back.GetInt("S", "Mode"));
		}

		[Fact]
		public void BlobsNumberedEntriesListsAndEnumsRoundTrip()
		{
			var ini = new IniFile();
			ini.SetBlob("Result", "ErrorDetails", Encoding.Unicode.GetBytes("boom"));
			// The list is stored as numbered keys under the prefix "F_" and read back in order.
			ini.SetStringEntriesList(new List<string> { "a.pdf", "b.pdf" }, "Result", "F_");
			ini.SetStringList("General", "SrcPwd", new List<string> { "p1", "" });
			ini.SetEnumList("General", "DisabledHelpers", new List<HelperId> { HelperId.Acrobat });
			ini.SetEnum("Settings", "LogVerbosity", FileType.Tiff);
			var back = RoundTrip(ini);
			Assert.Equal("boom", back.GetBlob("Result", "ErrorDetails").ToUnicodeString(null));
			Assert.Equal(new List<string> { "a.pdf", "b.pdf" }, back.GetStringEntriesList("Result", "F_"));
			Assert.Equal(new List<string> { "p1", "" }, back.GetStringList("General", "SrcPwd"));
			// A missing list gives null, not an empty list, while the empty second password above
			// is kept.
			Assert.Null(back.GetStringList("General", "Missing"));
			Assert.Equal(new List<HelperId> { HelperId.Acrobat }, back.GetEnumList<HelperId>("General", "DisabledHelpers"));
			// An enum is stored by its name, so it reads back as the string "Tiff".
			Assert.Equal("Tiff", back.GetString("Settings", "LogVerbosity"));
			Assert.Equal(FileType.Tiff, back.GetEnum("Settings", "LogVerbosity", FileType.Unknown));
		}

		[Fact]
		public void BadTextIsRefusedAndMissingValuesGiveDefaults()
		{
			// A key before any section header is refused, as is a quoted value that is never
			// closed. Both give null rather than a partial file.
			Assert.Null(IniFile.FromString("name=1\n"));
			Assert.Null(IniFile.FromString("[S]\nname=\"open\n"));
			var ini = new IniFile();
			Assert.Equal(7, ini.GetInt("S", "N", 7));
			Assert.Null(ini.GetBlob("S", "B"));
			Assert.Null(ini.EnumNames("S"));
		}

		[Fact]
		public void CloneByPrefixAndAddWithOverwrite()
		{
			var ini = new IniFile();
			ini.SetInt("EditOper_1", "A", 1);
			ini.SetInt("Other", "A", 2);
			// Only sections whose names start with the prefix are copied.
			var clone = ini.Clone("EditOper_");
			Assert.Equal(new List<string> { "EditOper_1" }, clone.EnumSections(null));

			var other = new IniFile();
			other.SetInt("Other", "A", 5);
			other.SetInt("Other", "B", 6);
			// Without overwrite, Add keeps A=2, which already exists, but still adds the new key
			// B. Passing true replaces A with 5.
			ini.Add(other);
			Assert.Equal(2, ini.GetInt("Other", "A"));
			Assert.Equal(6, ini.GetInt("Other", "B"));
			ini.Add(other, true);
			Assert.Equal(5, ini.GetInt("Other", "A"));
		}

		[Fact]
		public void EncryptedStringRoundTrips()
		{
			var ini = new IniFile();
			ini.SetEncryptedString("SMTP", "Password", "s3cret");
			// The stored text differs from the plain password, and only GetEncryptedString returns
			// it, even after a text round trip.
			Assert.NotEqual("s3cret", ini.GetString("SMTP", "Password"));
			Assert.Equal("s3cret", RoundTrip(ini).GetEncryptedString("SMTP", "Password", ""));
		}
	}
}
