/*
 * The tests run Python text through TLExtender. Variables pass in and out through a dictionary,
 * syntax errors come back as text, and a job INI can name a script file whose result variable is
 * returned.
 */
using System.Collections.Generic;
using System.IO;
using TaskLauncher;
using Utils;
using Xunit;

namespace FCUtils.Tests
{
	public class TLExtenderTests
	{
		[Fact]
		public void HookScriptSetsResultThroughItsVariables()
		{
			var vars = new Dictionary<string, object> { ["docFilepath"] = @"C:\out\a.pdf", ["result"] = null };
			string err = null;
			// The script assigns result, and the dictionary entry afterwards holds the enum value.
			// Assignments in the script therefore flow back to the caller.
			var rc = new TLExtender().TL_RunPyScript("if docFilepath.endswith('.pdf'): result = ERetcode.rc_Cancel", vars, ref err);
			Assert.Equal(ERetcode.rc_Ok, rc);
			Assert.Equal(ERetcode.rc_Cancel, vars["result"]);
		}

		[Fact]
		public void SyntaxErrorIsReported()
		{
			string err = null;
			var rc = new TLExtender().TL_RunPyScript("def f(:\n", new Dictionary<string, object>(), ref err);
			Assert.Equal(ERetcode.rc_InvalidParameter, rc);
			Assert.Contains("line 1", err);
		}

		[Fact]
		public void PyScriptJobRunsTheNamedScriptWithTheJobsIni()
		{
			var script = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".py");
			File.WriteAllText(script, "result = 'pages=%d' % ini.GetInt('Query', 'Pages', 0, 0)\n");
			try
			{
				// Backslashes are doubled because the quoted INI value unescapes them, which
				// leaves the real path.
				var ini = IniFile.FromString("[Query]\nVerb=\"PyScript\"\nScript=\"" + script.Replace("\\", "\\\\") + "\"\nPages=4\n");
				string result = null, err = null;
				Assert.Equal(ERetcode.rc_Ok, new TLExtender().RunPyScript(ini, ref result, ref err));
				Assert.Equal("pages=4", result);
			}
			finally
			{
				File.Delete(script);
			}
		}
	}
}
