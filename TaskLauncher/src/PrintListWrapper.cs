using System.Windows;
using Utils;

namespace TaskLauncher
{
	/// <summary>
	/// Verb PrintFileList: prints the items [F_0], [F_1] … of the list that FCUtils' SinglePrintJob
	/// builds, one after another through PrintWrapper in one print session, and replies for each
	/// item [Result] F_i = printed path, FileType, printed pages, item code, list index.
	/// </summary>
	internal class PrintListWrapper
	{
		private readonly MainWindow mw = Application.Current.MainWindow as MainWindow;

		internal ERetcode PrintFileList(IniFile ini, ref string result, ref string errorDetails)
		{
			var reply = new IniFile();
			int n = 0;
			for (; ini.SectionExists($"F_{n}"); n++)
			{
				var item = $"F_{n}";
				// The item's own keys (Copies, CustomText …) override the job's for this item.
				var job = ini.Clone("Query");
				var own = ini.Clone(item);
				own.RenameSection(item, "Query");
				job.Add(own, true);
				job.SetString("Query", "Filepath", ini.GetString(item, "Path"));
				job.SetBool("Query", "StartPrintSession", n == 0 && ini.GetBool("Query", "StartPrintSession", false));
				foreach (var section in new[] { "PagesCollage", "PrintTextWatermark", "EXCEL", "MacrosInfo" })
					job.Add(ini.Clone(section), true);
				// The item's macros arrive in its own section; PrintWrapper reads them from [MacrosInfo].
				foreach (var name in new[] { "ListItemNo", "SetNo" })
					job.SetEntry("MacrosInfo", ini.GetEntry(item, name));

				string itemResult = null;
				var rc = mw.Pwr.PrintFile(job, ref itemResult, ref errorDetails);
				var printed = IniFile.FromString(itemResult ?? "") ?? new IniFile();
				reply.SetString("Result", item, ini.GetString(item, "Path"), 0);
				reply.SetInt("Result", item, printed.GetInt("F_0", "Type", (int)FileType.Unknown), 1);
				reply.SetInt("Result", item, printed.GetInt("F_0", "Pages"), 2);
				reply.SetInt("Result", item, (int)rc, 3);
				reply.SetInt("Result", item, n, 4);
			}
			reply.SetInt("Result", "Files", n);
			reply.SetInt("Result", "Retcode", (int)ERetcode.rc_Ok);
			result = reply.ToString();
			return n == 0 ? ERetcode.rc_FileListIsEmpty : ERetcode.rc_Ok;
		}
	}
}
