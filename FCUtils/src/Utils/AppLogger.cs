/*
 * Writes an application log whose folder, size limit, history size, verbosity and rollover event
 * come from an INI section, and which can be shown in a property-item editor. LoadSetting and
 * SaveSetting use the same key constants, so values written by one are read back by the other. The
 * folder template goes through ExpandMacros both when OpenAppLog opens the log and when the folder
 * picker displays it. PrintHeader and LogSettingsAs2ColumnTable write records into the opened log,
 * and PrintHeader writes nothing when the log is not open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Utils.Controls;
using Utils.Localization;

namespace Utils
{
	#region AppLog
	public class AppLogger : XmlLogger
	{
		/// <summary>
		/// Logs go to a custom folder with a subfolder named after the application, so AppName
		/// "Foo" gives the subfolder "Foo-Log".
		/// </summary>
		public AppLogger(string appName)
		{
			LogFolderTemplate = Def_LogFolderTemplate;
			Loc = FileLogger.Location.customFolderLocation;
			AppName = appName;
			Subfolders = AppName + "-Log";
		}

		/// <summary>
		/// 16 * 1048576 bytes is 16 MB; Set_PIL shows this value in megabytes.
		/// </summary>
		public static long Def_SizeLimit { get; set; } = 16*1048576;
		public static int Def_HistorySize { get; set; } = 8;
		public static string Def_LogFolderTemplate { get; set; } = "%TEMP%";

		public int VerMajor { get; set; } = 1;
		public int VerMinor { get; set; }

		public string AppName { get; set; }
		public string AppComment { get; set; }
		public string LogFolderTemplate { get; set; }

		#region Settings

		/// <summary>
		/// The template is expanded at open time, so changing LogFolderTemplate only affects the
		/// next open.
		/// </summary>
		public bool OpenAppLog(out string errorDetails)
		{
			return Open(ExpandMacros(LogFolderTemplate), out errorDetails);
		}

		public const string en_Verbosity = "Verbosity";
		public const string en_ClearEvent = "ClearEvent";
		public const string en_SizeLimit = "SizeLimit";
		public const string en_HistorySize = "HistorySize";
		public const string en_LogFolderTemplate = "LogFolderTemplate";

		/// <summary>
		/// Enums are stored as ints, and each missing key falls back to the same default that
		/// Set_PIL uses.
		/// </summary>
		public void LoadSetting(IniFile ini, string section)
		{
			VerbosityLevel = (IXLogger.Verbosity)ini.GetInt(section, en_Verbosity, (int)IXLogger.Verbosity.Regular);
			ClearLogEvent = (FileLogger.ClearLogfileEvent)ini.GetInt(section, en_ClearEvent, (int)FileLogger.ClearLogfileEvent.None);
			SizeLimit = ini.GetLong(section, en_SizeLimit, Def_SizeLimit);
			HistorySize = ini.GetInt(section, en_HistorySize, Def_HistorySize);
			LogFolderTemplate = ini.GetString(section, en_LogFolderTemplate, Def_LogFolderTemplate);
		}

		/// <summary>
		/// Uses the same keys as LoadSetting, so a save followed by a load round-trips every
		/// setting.
		/// </summary>
		public void SaveSetting(IniFile ini, string section)
		{
			ini.SetInt(section, en_Verbosity, (int)VerbosityLevel);
			ini.SetInt(section, en_ClearEvent, (int)ClearLogEvent);
			ini.SetLong(section, en_SizeLimit, SizeLimit);
			ini.SetInt(section, en_HistorySize, HistorySize);
			ini.SetString(section, en_LogFolderTemplate, LogFolderTemplate);
		}

		public void Set_PIL(in PropertyItemList lst, in IniFile from, string groupName = "Log", string section = "Log")
		{
			// Rounds bytes to the nearest megabyte with a floor of 1: 1572864 bytes is 1.5 + 0.5,
			// giving 2, and 500000 bytes rounds to 0 and becomes 1.
			long GetMB(long bytes)
			{
				var k = (long)(bytes / 1048576.0 + 0.5);
				return k == 0 ? 1 : k;
			}

			lst.AddListBox(groupName, section, en_Verbosity, T._(en_Verbosity),
				from.GetInt(section, en_Verbosity,
					(int)IXLogger.Verbosity.Regular),
				(int)IXLogger.Verbosity.Regular,
				LocalizedEnums.NamesOf<IXLogger.Verbosity>(LocalizedEnums.GetNameOf_LogVerbosity));
			// The list offers only the values 0 and 1, and 0 is the default.
			lst.AddListBox(groupName, section, en_ClearEvent, T._("Create new logfile after"),
				from.GetInt(section, en_ClearEvent,
					(int)FileLogger.ClearLogfileEvent.None), 0,
				new List<Tuple<string, int>> { new Tuple<string, int>(T._("File size limit exceeds"), 0), new Tuple<string, int>(T._("Every day"), 1) });
			lst.AddLongUpDown(groupName, section, en_SizeLimit, T._("File size limit"),
				GetMB(from.GetLong(section, en_SizeLimit, Def_SizeLimit)), GetMB(Def_SizeLimit),
				1, 1024*1024-1, 1, "{0} MB");
			// The up-down edits megabytes, but the INI stores bytes, so this converter multiplies
			// back: 16 becomes 16777216.
			ItemBase l = lst.Last();
			l.ValueConverter += li => ((UpDownItem)li).Value * 1024 * 1024;
			lst.AddLongUpDown(groupName, section, en_HistorySize, T._("File history size"),
				from.GetInt(section, en_HistorySize, Def_HistorySize), Def_HistorySize,
				0, int.MaxValue, 1, "{0} file(s)");
			lst.AddFolderPicker(groupName, section, en_LogFolderTemplate, T._("Logfile folder"),
				from.GetString(section, en_LogFolderTemplate, Def_LogFolderTemplate), Def_LogFolderTemplate, ExpandMacros);
		}

		/// <summary>
		/// Saves the logger's current values into a temporary INI file first, so the editor opens
		/// with the live settings rather than with stored ones.
		/// </summary>
		public void Set_PIL(in PropertyItemList lst, string groupName = "Log", string section = "Log")
		{
			var li = new IniFile();
			SaveSetting(li, section);
			Set_PIL(lst, li, groupName, section);
		}

		/// <summary>
		/// Environment variables are expanded before %APPNAME% is replaced, case-insensitively, so
		/// "%TEMP%\%APPNAME%" with AppName "Foo" gives the temp folder followed by "\Foo".
		/// </summary>
		string ExpandMacros(string template)
		{
			return Environment.ExpandEnvironmentVariables(template).Replace("%APPNAME%", AppName, StringComparison.InvariantCultureIgnoreCase);
		}

		#endregion
		#region Logical part

		public override void PrintHeader(string extra = null)
		{
			if (IsOpened)
			{
				string cd = "\uE009";

				string arch = Environment.Is64BitOperatingSystem ? "x64" : "x32";
				NativeMethods.MEMORYSTATUSEX m = new NativeMethods.MEMORYSTATUSEX();
				NativeMethods.GlobalMemoryStatusEx(m);
				var u = Win32.GetUpTime();

				string lc = "";
				// If reading the UI culture fails, the Locale line shows an empty name instead of
				// aborting the header.
				try
				{
					lc = Thread.CurrentThread.CurrentUICulture.Name;
				}
				catch
				{
				}


				// The Application line reports process bitness from the pointer size, while the
				// Windows line reports OS bitness, so a 32-bit process on 64-bit Windows shows x32
				// and x64.
				RawPrint("<Header AppName=\"" + AppName + "\" LoggingStartTime=\"" + startTime.ToString("o", CultureInfo.InvariantCulture) + "\">\n" +
					$"Application{cd} Ver {VerMajor}.{VerMinor}, {AppComment}, Run as admin={Win32.IsRunAsAdmin()}, {(IntPtr.Size == 8 ? "x64" : "x32")}, Start time={Process.GetCurrentProcess().StartTime.ToString(dateFrm, CultureInfo.InvariantCulture)}, LogVerbosity={VerbosityLevel}\n" +
					$"Virtual machine{cd} {Win32.GetVMText()}\n" +
					$"Processor count{cd} {Environment.ProcessorCount}\n" +
					$"Windows version{cd} \"{OSVersionInfo.Name}\" {arch}{(Win32.IsGuestOSVM() ? ", running as Virtual Machine" : "")}\n" +
					$"Windows uptime{cd} {(int)u.TotalHours} hours, {u.Minutes} min\n" +
					$"Physical memory{cd} {m.ullTotalPhys / 1024:n0} Kb total, {m.ullAvailPhys / 1024:n0} Kb free\n" +
					$"Virtual memory{cd} {m.ullTotalVirtual / 1024:n0} Kb total, {m.ullAvailVirtual / 1024:n0} Kb free\n" +
					$"Computer name{cd} \"{Environment.MachineName}\"\n" +
					$"Locale{cd} SystemDefault=\"{Win32.GetCurrentLangCountryPair()}\", \"{AppName}\"=\"{lc}\"\n" +
					$"User{cd} \"{Environment.UserName}\", in admin group={Win32.IsUserInAdminGroup()}" +
					""
				);
				// Extra text passes through ToSafeXmlElementString before it is written inside the
				// Header element.
				if (!extra.IsNullOrEmpty())
					RawPrint(extra.ToSafeXmlElementString());

				RawPrint("</Header>\n");
			}
		}


		public void LogSettingsAs2ColumnTable(PropertyItemList lst, string title)
		{
			var sb = new System.Text.StringBuilder(4096);
			var groups = from it in lst
						 group it by (it.SubGroup1.IsNullOrEmpty() ? it.GroupName : it.GroupName + "/" + it.SubGroup1);

			foreach (var g in groups)
			{
				foreach (var it in g)
				{
					// Items whose display name starts with "---" are dropped, and a group made
					// only of such items gets no heading.
					if (it.DisplayName.StartsWith("---"))
						continue;

					// The heading is written when the group's first item that is not skipped is
					// reached.
					if (it == g.First(x => !x.DisplayName.StartsWith("---")))
					{
						sb.Append("<<Span Background=\"LightGray\">>   ");
						if (!it.SubGroup1.IsNullOrEmpty())
							sb.Append(it.GroupName + "/" + it.SubGroup1);
						else
							sb.Append(it.GroupName);

						sb.Append("   <</Span>>\uE009\n");
					}

					sb.Append(it.DisplayName);
					sb.Append("\uE009");
					// Values that differ from their default are wrapped in bold markers so that
					// changed settings stand out.
					if (it.IsDefault)
					{
						sb.Append(it.DisplayValue);
						sb.Append("\n");
					}
					else
					{
						sb.Append("<<Bold>>");
						sb.Append(it.DisplayValue);
						sb.Append("<</Bold>>\n");
					}
				}
			}
			// The whole table is written as a single record under the given title.
			var r = NewRec(title, "t.dtl");
			r.Add(sb.ToString(), "i");
			r.Write();
		}
		#endregion Logical part


	}

	#endregion AppLog
}
