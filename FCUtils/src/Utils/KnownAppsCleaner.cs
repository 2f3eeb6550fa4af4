/*
 * Ends running processes of a fixed list of known applications, matching them by the executable
 * file name that the base class reports for each one. A static variant also writes the killed
 * names to a log as warnings.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Utils
{
  public class KnownAppsCleaner : AppsInfo
  {
    public List<AppId> apps = new List<AppId> { AppId.Word, AppId.Excel, AppId.PowerPoint, AppId.Outlook, AppId.Publisher, AppId.Visio, AppId.CorelDRAW };
    public List<string> processNames = new List<string>();
    public List<string> killedNames = new List<string>();

    public KnownAppsCleaner()
    {
    }

    private void CollectInfo()
    {
      foreach (var id in apps)
      {
        var info = GetAppInfo(id);
        if (info != null)
          processNames.Add(Path.GetFileName(info.exePath));
      }
    }

    public int KillAll()
    {
      // Names are collected only while the list is empty, so names added beforehand are used as
      // given and apps is then not read.
      if (processNames.IsEmpty()) CollectInfo();
      return Win32.KillProcessedByNames(processNames, killedNames);
    }

    public static int KillAll(XmlLogger log)
    {
      KnownAppsCleaner cleaner = new KnownAppsCleaner();
      var n = cleaner.KillAll();
      if (n > 0 && log != null)
      {
        log.Warning(string.Format("TLC.Were killed {0} process(es):", cleaner.killedNames.Count));
        foreach (var name in cleaner.killedNames)
          log.Warning("TLC.\"" + name + "\"");
      }
      return n;
    }
  } // KnownAppsCleaner
} // Utils
