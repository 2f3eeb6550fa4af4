/*
 * The tests check Utils helpers one at a time: file types, macros, page ranges, command lines,
 * script flags, archives, XML logs, the XML reader, the subfolder item and BOM handling. Tests
 * that touch disk work inside a unique temp folder that is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TaskProcessor.Communicator;
using Utils;
using Utils.Controls;
using Xunit;

namespace FCUtils.Tests
{
	public class UtilsTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test and calls Dispose after it, so every test gets
		/// its own empty folder.
		/// </summary>
		private readonly string dir = Func.GetUniqueFolder(Path.GetTempPath(), "fcu", true);

		public void Dispose() => Func.DeleteFolder(dir);

		[Fact]
		public void FilesInfoFindsTypeByExtensionAndBySignature()
		{
			var fi = new FilesInfo();
			// Extension matching ignores case, and a bare ".JPG" with no name still maps to Jpeg.
			Assert.Equal(ERetcode.rc_Ok, fi.GetFileType("A.Tiff", out var t));
			Assert.Equal(FileType.Tiff, t);
			Assert.Equal(ERetcode.rc_Ok, fi.GetFileType(".JPG", out t));
			Assert.Equal(FileType.Jpeg, t);
			Assert.Equal(ERetcode.rc_UnsupportedFileType, fi.GetFileType("x.zzz", out t));
			Assert.Equal(FileType.Unknown, t);
			// Every type name is also an extension, as SetHelper_<type> keys are read back that way.
			foreach (FileType ft in Enum.GetValues(typeof(FileType)))
				if (ft != FileType.Unknown)
					Assert.Equal(ERetcode.rc_Ok, fi.GetFileType("A." + ft, out _));

			var path = Path.Combine(dir, "noext");
			File.WriteAllBytes(path, Encoding.ASCII.GetBytes("%PDF-1.4\n"));
			// The third argument turns on a content check, which finds PDF from the "%PDF"
			// signature in a file with no extension.
			Assert.Equal(ERetcode.rc_Ok, fi.GetFileType(path, out t, true));
			Assert.Equal(FileType.Pdf, t);
			Assert.Equal("pdf", fi.GetFileExtensionByType(FileType.Pdf));
		}

		[Fact]
		public void MacrosExpandTaskInvokersDefaultOutputTemplate()
		{
			const string template = "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}";
			var m = new MacrosWrapper { srcFilepath = @"C:\docs\book.xlsx", dstFileExt = "pdf", worksheetName = "Sheet1", srcFilePages = 5, srcFilePage = 3 };
			// The macros give "book", "-Sheet1", "-3" and ".pdf". The worksheet and page macros
			// add a hyphen only when they have a value, so with no worksheet and no page count
			// they vanish and give "a.tif".
			Assert.Equal("book-Sheet1-3.pdf", m.Expand(template));
			var single = new MacrosWrapper { srcFilepath = @"C:\docs\a.doc", dstFileExt = "tif" };
			Assert.Equal("a.tif", single.Expand(template));
			// An unknown macro is left in the text unchanged.
			Assert.Equal("x{unknownmacro}", single.Expand("x{unknownmacro}"));
		}

		[Fact]
		public void PageRangeParsesAndRejectsBadRanges()
		{
			Assert.True(PageRangeWrapper.FromString("1,5-2,last", 10, out var r));
			// With 10 pages, "5-2" is stored in ascending order as (2,5) and "last" becomes page
			// 10.
			Assert.Equal(new[] { Tuple.Create(1, 1), Tuple.Create(2, 5), Tuple.Create(10, 10) }, r);
			// Page 0 is outside the range, and on failure the out list is null.
			Assert.False(PageRangeWrapper.FromString("0-3", 10, out r));
			Assert.Null(r);
			Assert.False(PageRangeWrapper.FromString("last11", 10, out r));
			Assert.False(PageRangeWrapper.FromString("x", 10, out r));
			// A bare "last" is replaced on its own, not inside a numbered one.
			Assert.True(PageRangeWrapper.FromString("last-last2", 10, out r));
			// Here "last" is 10 and "last2" is 8, and the reversed pair becomes (8,10).
			Assert.Equal(new[] { Tuple.Create(8, 10) }, r);
		}

		[Fact]
		public void CmdLineWrapperParsesSwitchesAndRejectsBareWords()
		{
			var cl = new CmdLineWrapper();
			// Both "-" and "/" start a switch. Bare words after a switch are its parameters, and
			// switch names ignore case.
			Assert.Equal(ERetcode.rc_Ok, cl.Parse(new[] { "-in", "a.doc", "b.doc", "/Verbose" }));
			Assert.Equal(2, cl.GetParamsCount("IN"));
			Assert.Equal("b.doc", cl.GetParams("in", 1, null));
			Assert.True(cl.HasSwitch("verbose"));
			// A bare word with no switch before it is refused.
			Assert.Equal(ERetcode.rc_InvalidParameter, new CmdLineWrapper().Parse(new[] { "bare" }));
		}

		class Flags : Scriptable
		{
			public override string Name { get; protected set; } = "flags";
			public Flags() { AddBool("quiet", false, "q"); AddBool("loud", true, "l"); }
		}

		[Fact]
		public void ScriptBoolParamsTakeChoicesAndNumbers()
		{
			var f = new Flags();
			// The first parameter must equal Name, and the rest are name:value pairs. Both 1/0 and
			// yes/no are accepted for bools.
			Assert.True(f.FromScriptItem(new ScriptItem { name = "x", @params = new List<string> { "flags", "quiet:1", "loud:0" } }));
			Assert.True(f.GetBool("quiet"));
			Assert.False(f.GetBool("loud"));
			f.FromScriptItem(new ScriptItem { name = "x", @params = new List<string> { "flags", "quiet:no", "loud:yes" } });
			Assert.False(f.GetBool("quiet"));
			Assert.True(f.GetBool("loud"));
		}

		[Fact]
		public void ArchiveExtractsByIncludeMask()
		{
			var zip = Path.Combine(dir, "t.zip");
			// Each entry name maps to text content stored in the archive.
			Assert.Equal(ERetcode.rc_Ok, Archive.Create(zip, new Dictionary<string, object>
			{
				["a.txt"] = "text a",
				["b.pdf"] = "pdf b",
				["c.txt"] = "text c",
			}));
			var outDir = Path.Combine(dir, "out");
			var param = new Archive.ExtractFilesParam { extractIncludeMask = new List<string> { "*.txt" } };
			Assert.Equal(ERetcode.rc_Ok, Archive.ExtractFilesByMaskTo(zip, outDir, out var files, param));
			var names = files.Select(f => LongPath.GetFileName(f.path)).OrderBy(x => x).ToList();
			Assert.Equal(new List<string> { "a.txt", "c.txt" }, names);
			Assert.Equal("text a", File.ReadAllText(files[0].path));

			// A new archive over a larger file leaves none of the old bytes behind.
			File.WriteAllBytes(zip, new byte[300000]);
			Assert.Equal(ERetcode.rc_Ok, Archive.Create(zip, new List<string> { files[0].path }));
			Assert.True(new FileInfo(zip).Length < 1000);
			Assert.Equal(ERetcode.rc_Ok, Archive.ExtractAllToMemory(zip, out var entries));
			Assert.Equal("text a", Encoding.UTF8.GetString(entries["a.txt"]));
		}

		[Fact]
		public void XmlLoggerWritesRecordsToItsFile()
		{
			var path = Path.Combine(dir, "log.xml");
			// customFileLocation makes Open use the given path.
			var log = new XmlLogger { Loc = FileLogger.Location.customFileLocation };
			Assert.True(log.Open(path, out var err), err);
			log.Error("disk <full>");
			log.Close();
			Assert.True(XmlLogger.ReadXmlLogBody(path, out var body, out err), err);
			// A="e" marks the record as an error. The message is escaped, so the raw "<full>" is
			// absent until FromSafeXmlElementString decodes it.
			Assert.Contains("A=\"e\"", body);
			Assert.Contains("disk <full>", body.FromSafeXmlElementString());
			Assert.DoesNotContain("<full>", body);
		}

		[Fact]
		public void RewindableXmlReaderTakesOnlyTextBeforeTheFirstChild()
		{
			var values = new List<string>();
			new RewindableXmlReader(Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><Log><R A=\"i\"><R A=\"e\">child</R>after</R><R A=\"d\">plain</R></Log>"))
			{ OnRootNode = x => { if (x.Name == "R") values.Add(x.Name + ":" + x.Value + ":" + x.HasChildren); } }.Parse();
			Assert.Equal(new List<string> { "R::True", "R:plain:False" }, values);
		}

		[Fact]
		public void RecurseSubfoldersItemSavesWithoutMasksAndClonesItsDefault()
		{
			// The masks key is written as an empty string because no masks are set.
			// RecurseSubfolders true differs from the fresh default, so neither the item nor its
			// clone counts as default.
			var it = new RecurseSubfoldersItem { Section = "S", Name = "Recurse", en_SubfolderExcludeMasks = "Masks", RecurseSubfolders = true, DefaultValue = new Tp_RecurseSubfolders() };
			var ini = new IniFile();
			it.SaveToIni(ini);
			Assert.True(ini.GetBool("S", "Recurse", false));
			Assert.Equal("", ini.GetString("S", "Masks", null));
			Assert.False(it.IsDefault);
			Assert.False(it.Clone().IsDefault);
		}

		[Fact]
		public void XmlHelpersHandleByteOrderMarks()
		{
			var utf16 = Path.Combine(dir, "u16.xml");
			File.WriteAllText(utf16, "<?xml version=\"1.0\" encoding=\"utf-16\"?><a><b>x</b></a>", Encoding.Unicode);
			var txt = Path.Combine(dir, "u16.txt");
			// The UTF-16 file with its byte order mark is read correctly, and only the element
			// text "x" is left.
			Assert.True(XmlHelpers.ConvertToPlainText(utf16, txt, out var err, Encoding.UTF8), err);
			Assert.Equal("x", File.ReadAllText(txt).Trim());

			var utf8 = Path.Combine(dir, "u8.xml");
			File.WriteAllText(utf8, "<a>y</a>", new UTF8Encoding(false));
			var outPath = Path.Combine(dir, "u8-16.xml");
			Assert.True(XmlHelpers.ConvertToUtf16(utf8, outPath, out err), err);
			var bytes = File.ReadAllBytes(outPath);
			// The output starts with the UTF-16 little-endian byte order mark, followed by the
			// original markup unchanged.
			Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
			Assert.Equal("<a>y</a>", Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
		}
	}
}
