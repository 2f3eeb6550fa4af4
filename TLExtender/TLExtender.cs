using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IronPython.Hosting;
using Microsoft.Scripting;
using Utils;

namespace TaskLauncher
{
	/// <summary>
	/// Runs IronPython scripts for TaskLauncher: the PyScript verb and the py-scripts hooks.
	/// TaskLauncher finds these methods by name.
	/// </summary>
	public class TLExtender
	{
		/// <summary>
		/// Runs the script with the variables in its scope and hands their values back in vars.
		/// A syntax error gives rc_InvalidParameter, an error the script raises rc_Error.
		/// </summary>
		public ERetcode TL_RunPyScript(string script, Dictionary<string, object> vars, ref string errorDetails)
		{
			var engine = Python.CreateEngine();
			var scope = engine.CreateScope();
			// The codes a script may give back in "result".
			scope.SetVariable(nameof(ERetcode), IronPython.Runtime.Types.DynamicHelpers.GetPythonTypeFromType(typeof(ERetcode)));
			foreach (var v in vars)
				scope.SetVariable(v.Key, v.Value);
			try
			{
				engine.Execute(script, scope);
			}
			catch (SyntaxErrorException ex)
			{
				errorDetails = $"Syntax error, line {ex.Line}: {ex.Message}";
				return ERetcode.rc_InvalidParameter;
			}
			catch (Exception ex)
			{
				errorDetails = engine.GetService<Microsoft.Scripting.Hosting.ExceptionOperations>().FormatException(ex);
				return ERetcode.rc_Error;
			}
			foreach (var name in vars.Keys.ToList())
				vars[name] = scope.GetVariable(name);
			return ERetcode.rc_Ok;
		}

		/// <summary>
		/// Verb PyScript: runs the file named by [Query] Script with the job's IniFile as "ini"; the
		/// script's "result" and "errorDetails" are the reply.
		/// </summary>
		public ERetcode RunPyScript(IniFile ini, ref string result, ref string errorDetails)
		{
			var path = ini.GetString("Query", "Script");
			if (!Func.FileExists(path))
				return ERetcode.rc_FileNotFound;
			var vars = new Dictionary<string, object> { ["ini"] = ini, ["result"] = result, ["errorDetails"] = errorDetails };
			var rc = TL_RunPyScript(File.ReadAllText(path), vars, ref errorDetails);
			if (rc == ERetcode.rc_Ok)
			{
				result = vars["result"] as string;
				errorDetails = vars["errorDetails"] as string;
			}
			return rc;
		}
	}
}
