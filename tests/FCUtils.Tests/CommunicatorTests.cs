/*
 * Each test builds settings objects, writes them into an IniFile, then parses that text back with
 * IniFile.FromString and compares what comes out. A second save of the reloaded object is compared
 * as text, so a setting that is dropped or reformatted on reload fails the test. Communicator's
 * file-type lookup and Converter's output-name builder are checked on fixed paths.
 */
using System.Collections.Generic;
using TaskProcessor.Communicator;
using Utils;
using Xunit;

namespace FCUtils.Tests
{
	public class CommunicatorTests
	{
		[Fact]
		public void GetFileTypeTakesAliasesBeforeTheRealExtension()
		{
			var c = new Communicator();
			c.LoadCommunicatorSetting(new IniFile(), "TaskProcessor", false);
			var fi = new FilesInfo();
			Assert.Equal(ERetcode.rc_Ok, c.GetFileType(@"C:\src\x.PY", fi, out var t));
			Assert.Equal(FileType.Text, t);
			Assert.Equal(ERetcode.rc_Ok, c.GetFileType(@"C:\src\x.pdf", fi, out t));
			Assert.Equal(FileType.Pdf, t);
			// Mapping the unknown extension zzz onto "pdf" takes pdf over as an alias. x.pdf then
			// gives rc_UnsupportedFileType, which shows that aliases are looked up before the
			// file's own extension.
			c.additionalExts["zzz"] = new List<string> { "pdf" };
			Assert.Equal(ERetcode.rc_UnsupportedFileType, c.GetFileType(@"C:\src\x.pdf", fi, out t));
			Assert.Equal(ERetcode.rc_UnsupportedFileType, c.GetFileType(@"C:\src\x.unknown", fi, out t));
		}

		[Fact]
		public void ConvertSettingsRoundTripThroughIniText()
		{
			var ti = new TaskInvoker();
			// The text starts with a byte order mark and holds one quoted value whose inner quotes
			// are escaped. That value is itself a comma-separated list of quoted helper names.
			ti.LoadConvertSetting(IniFile.FromString("\uFEFF[Convert]\nInternal_Cnv_Eng=\"SetHelper_DocX_Pdf=\\\"AsposeWords\\\",\\\"WordDotNET\\\"\"\n"), "Convert");
			ti.outFormats = new List<FileType> { FileType.Xps, FileType.Gif };
			ti.ocrLanguages = new List<OCRLanguage> { OCRLanguage.German };
			var ini = new IniFile();
			ti.SaveConvertSetting(ini, "Convert");
			// After the save, the helper key is a real list of two names, not the escaped string
			// it was read from.
			Assert.Equal(new List<string> { "AsposeWords", "WordDotNET" }, ini.GetStringList("Convert", "SetHelper_DocX_Pdf"));

			var back = new TaskInvoker();
			back.LoadConvertSetting(IniFile.FromString(ini.ToString()), "Convert");
			Assert.Equal(ti.outFormats, back.outFormats);
			Assert.Equal(ti.ocrLanguages, back.ocrLanguages);
			var again = new IniFile();
			back.SaveConvertSetting(again, "Convert");
			// Identical text from the second save means that load followed by save changes
			// nothing.
			Assert.Equal(ini.ToString(), again.ToString());
		}

		[Fact]
		public void AdditionalSettingsRoundTrip()
		{
			var conv = new Converter();
			conv.LoadAdditionalSettings(new IniFile());
			conv.cad_worksheetName = "Layout1";
			conv.cad_defaultLineWeight = 7;
			var ini = new IniFile();
			conv.SaveAdditionalSettings(ini);
			var back = new Converter();
			back.LoadAdditionalSettings(IniFile.FromString(ini.ToString()));
			Assert.Equal("Layout1", back.cad_worksheetName);
			Assert.Equal(7, back.cad_defaultLineWeight);
			var again = new IniFile();
			back.SaveAdditionalSettings(again);
			Assert.Equal(ini.ToString(), again.ToString());
		}

		[Fact]
		public void PdfSaveSettingsSetAndFromIni()
		{
			var ps = new Pdf_SaveSettings { PdfFileVersion = Pdf_SaveSettings.FileVersion.v16, PdfA = true, MultipageType = MultipageType.Split };
			var ini = new IniFile();
			ps.Set(ini, ps.SectionName);
			var back = FormatSaveSettings.FromIni<Pdf_SaveSettings>(IniFile.FromString(ini.ToString()));
			Assert.Equal(Pdf_SaveSettings.FileVersion.v16, back.PdfFileVersion);
			Assert.True(back.PdfA);
			Assert.Equal(MultipageType.Split, back.MultipageType);
			// An empty IniFile gives the default, Combine.
			Assert.Equal(MultipageType.Combine, FormatSaveSettings.FromIni<Pdf_SaveSettings>(new IniFile()).MultipageType);

			// A codec the list offers is kept, and Auto still becomes one that fits the pixel type.
			var tiff = new Tiff_SaveSettings { Compression = TiffCompression.cmprsPackBits };
			ini = new IniFile();
			tiff.Set(ini, tiff.SectionName);
			Assert.Equal(TiffCompression.cmprsPackBits, FormatSaveSettings.FromIni<Tiff_SaveSettings>(IniFile.FromString(ini.ToString())).Compression);
			Assert.Equal(TiffCompression.cmprsAdobeFlate, FormatSaveSettings.FromIni<Tiff_SaveSettings>(new IniFile()).Compression);
		}

		[Fact]
		public void TryBuildOutputFilenameUsesTemplateAndRefusesSplitOutput()
		{
			var conv = new Converter();
			conv.LoadConvertSetting(new IniFile(), "Convert");
			Assert.True(conv.TryBuildOutputFilename(@"C:\in\report.docx", FileType.Jpeg, @"C:\out", out var path));
			// Separators are normalised so that the check holds whichever separator the path
			// builder uses.
			Assert.Equal(@"C:\out\report.jpg", path.Replace('/', '\\'));
			conv.S_Pdf.MultipageType = MultipageType.Split;
			// With Split multipage output there is no single file name for a PDF, so the builder
			// returns false.
			Assert.False(conv.TryBuildOutputFilename(@"C:\in\report.docx", FileType.Pdf, @"C:\out", out path));
		}
	}
}
