using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utils;
using Xunit;

namespace FCUtils.Tests
{
	public class UtilsTests : IDisposable
	{
		private readonly string dir = Func.GetUniqueFolder(Path.GetTempPath(), "fcu", true);

		public void Dispose() => Func.DeleteFolder(dir);

		[Fact]
		public void FilesInfoFindsTypeByExtensionAndBySignature()
		{
			var fi = new FilesInfo();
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
			Assert.Equal(ERetcode.rc_Ok, fi.GetFileType(path, out t, true));
			Assert.Equal(FileType.Pdf, t);
			Assert.Equal("pdf", fi.GetFileExtensionByType(FileType.Pdf));
		}

		[Fact]
		public void MacrosExpandTaskInvokersDefaultOutputTemplate()
		{
			const string template = "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}";
			var m = new MacrosWrapper { srcFilepath = @"C:\docs\book.xlsx", dstFileExt = "pdf", worksheetName = "Sheet1", srcFilePages = 5, srcFilePage = 3 };
			Assert.Equal("book-Sheet1-3.pdf", m.Expand(template));
			var single = new MacrosWrapper { srcFilepath = @"C:\docs\a.doc", dstFileExt = "tif" };
			Assert.Equal("a.tif", single.Expand(template));
			Assert.Equal("x{unknownmacro}", single.Expand("x{unknownmacro}"));
		}

		[Fact]
		public void PageRangeParsesAndRejectsBadRanges()
		{
			Assert.True(PageRangeWrapper.FromString("1,5-2,last", 10, out var r));
			Assert.Equal(new[] { Tuple.Create(1, 1), Tuple.Create(2, 5), Tuple.Create(10, 10) }, r);
			Assert.False(PageRangeWrapper.FromString("0-3", 10, out r));
			Assert.Null(r);
			Assert.False(PageRangeWrapper.FromString("last11", 10, out r));
			Assert.False(PageRangeWrapper.FromString("x", 10, out r));
		}

		[Fact]
		public void CmdLineWrapperParsesSwitchesAndRejectsBareWords()
		{
			var cl = new CmdLineWrapper();
			Assert.Equal(ERetcode.rc_Ok, cl.Parse(new[] { "-in", "a.doc", "b.doc", "/Verbose" }));
			Assert.Equal(2, cl.GetParamsCount("IN"));
			Assert.Equal("b.doc", cl.GetParams("in", 1, null));
			Assert.True(cl.HasSwitch("verbose"));
			Assert.Equal(ERetcode.rc_InvalidParameter, new CmdLineWrapper().Parse(new[] { "bare" }));
		}

		[Fact]
		public void ArchiveExtractsByIncludeMask()
		{
			var zip = Path.Combine(dir, "t.zip");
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
		}

		[Fact]
		public void XmlLoggerWritesRecordsToItsFile()
		{
			var path = Path.Combine(dir, "log.xml");
			var log = new XmlLogger { Loc = FileLogger.Location.customFileLocation };
			Assert.True(log.Open(path, out var err), err);
			log.Error("disk <full>");
			log.Close();
			Assert.True(XmlLogger.ReadXmlLogBody(path, out var body, out err), err);
			Assert.Contains("A=\"e\"", body);
			Assert.Contains("disk <full>", body.FromSafeXmlElementString());
		}
	}
}
