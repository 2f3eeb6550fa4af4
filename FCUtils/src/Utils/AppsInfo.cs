/*
 * Detects which of a fixed set of third-party applications is installed on Windows and where its
 * executable lives, then derives a version, a display name and a usability status for it.
 * GetAppInfo serves entries from a static table of AppItemInfo objects through a lazily built
 * dictionary, calling Fill on each entry returned. Fill locates the executable through a COM
 * ProgID, the App Paths registry key, uninstall entries or fixed folders, reads the file's version
 * resource, and applies per-application rules to mark old releases as WrongVersion. Because the
 * table is static, a filled entry keeps its results for the life of the process and is shared by
 * every AppsInfo instance. CollectCADFontFolders builds on GetAppInfo to gather font folders of
 * the CAD applications it reports as usable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Utils
{
  public class AppsInfo
  {
    /// <summary>
    /// Builds the AppId-to-entry dictionary from appItemsInfoList on first use; Dictionary.Add
    /// throws if two table entries share an AppId. Returns null for an AppId with no table entry,
    /// and otherwise the shared entry after Fill, which does its detection only on the first call
    /// for that entry.
    /// </summary>
    public AppItemInfo GetAppInfo(AppId app)
    {
      if (appList == null)
      {
        appList = new Dictionary<AppId, AppItemInfo>();
        foreach (AppItemInfo ai in appItemsInfoList)
        {
          appList.Add(ai.type, ai);
        }
      }

      if (!appList.ContainsKey(app)) { return null; }
      AppItemInfo res = appList[app];
      res.Fill();

      return res;
    }

    /// <summary>
    /// Describes one application: identity and defaults come from the constructor, while exePath,
    /// version, fullname, status, servicePack and x64 are set by Fill. Until Fill finds something,
    /// status holds the enum default, servicePack 0 and version 0.0.
    /// </summary>
    public class AppItemInfo
    {
      public AppId type;
      public string name;
      public string fullname;
      public string exePath;
      public string exts;
      public AppStatus status;
      public int servicePack;
      private string exeName;
      private string progId;
      private string[] progIds;
      public Version version = new Version();
      public bool x64 = true;
      /// <summary>
      /// Set at the very start of Fill, so detection runs once per entry even when Fill returns
      /// early.
      /// </summary>
      private bool filled = false;

      internal AppItemInfo(AppId type, string name, string exeName, string progId, string exts, string[] progIds = null)
      {
        this.type = type;
        this.name = name;
        this.exeName = exeName;
        this.progId = progId;
        this.exts = exts;
        this.progIds = progIds;
        // fullname starts equal to name; Fill appends a version or year to it, or replaces it.
        fullname = name;
        exePath = "";
      }

      bool FindGhostScript(ref string path, ref decimal dvers, RegistryView rview)
      {
        try
        {
          using RegistryKey rkBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, rview);
          using RegistryKey rk = rkBase.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
          if (rk != null)
          {
            string[] subkeys = rk.GetSubKeyNames();
            foreach (string sk in subkeys)
            {
              if (sk.Contains("GPL Ghostscript"))
              {
                try
                {
                  // Each entry is opened from Uninstall into its own key.
                  using RegistryKey gk = rk.OpenSubKey(sk);
                  if (gk != null)
                  {
                    string sver = gk.GetValue("DisplayVersion") as string;
                    if (sver != null)
                    {
                      decimal.TryParse(sver, NumberStyles.Any, CultureInfo.InvariantCulture, out dvers);
                    }
                    path = gk.GetValue("UninstallString") as string;
                    path = path.Trim(new char[] { '\"' });
                    int i = path.LastIndexOf("\\");
                    if (i != -1)
                    {
                      // The registry view picks the executable name: gswin64c.exe for Registry64,
                      // gswin32c.exe otherwise.
                      path = path.Substring(0, i) + (rview == RegistryView.Registry64 ? "\\bin\\gswin64c.exe" : "\\bin\\gswin32c.exe");
                      return Func.FileExists(path);
                    }
                    else
                    {
                      return false;
                    }
                  }
                }
                catch
                {
                }
              }
            }
          }
        }
        catch
        {
        }

        return false;
      }

      /// <summary>
      /// Reads the default value of the App Paths key for the given executable name under HKLM and
      /// returns it, or "" when the key or value is missing or the read throws.
      /// </summary>
      private string TryGetFromAppPaths(string exename)
      {
        try
        {
          object o = Win32.RegGetValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exename, "", "", RegistryView.Default);
          string s = o as string;
          if (s != null)
            return s;
        }
        catch
        {
        }

        return "";
      }

      /// <summary>
      /// Resolves the ProgID to a COM type. It returns true if a running instance is registered,
      /// otherwise it tries to create one. GetActiveObject reports a missing instance as a
      /// COMException, which leads to the creation attempt. The object obtained is not kept.
      /// </summary>
      private bool TryCreateAppInstance()
      {
        if (progId.IsNullOrEmpty()) { return false; }
        Type cadType = null;
        try
        {
          cadType = Type.GetTypeFromProgID(progId, false);
          if (cadType == null)
            return false;
          Marshal.GetActiveObject(progId);
          return true;
        }
        catch (COMException)
        {
          try
          {
            Activator.CreateInstance(cadType);
            return true;
          }
          catch
          {
          }
        }
        return false;
      }

      /// <summary>
      /// Reads HKCR\&lt;progId&gt;\CurVer and takes the number after "&lt;progId&gt;.". For
      /// example, "Word.Application.16" yields 16. Any other shape, or a failure, returns -1.
      /// </summary>
      private static int GetMsOfficeAppInternalVersion(string progId)
      {
        try
        {
          string curVer = Win32.RegGetStringOrExpandString(RegistryHive.ClassesRoot, progId + "\\CurVer", "", null, RegistryView.Default);
          int ver;
          if (curVer != null && curVer.StartsWith(progId + ".") && int.TryParse(curVer.Substring(progId.Length + 1), out ver))
          {
            return ver;
          }
        }
        catch
        {
        }
        return -1;
      }

      /// <summary>
      /// Locates the executable first and then derives the version. If no path is found it returns
      /// with the defaults left in place. If the path is set but the file is missing or has no
      /// readable version info, it falls back to SetUnknownVersionAndEnableApp. Otherwise it marks
      /// the entry CanUsed and applies per-application version rules.
      /// </summary>
      internal void Fill()
      {
        if (filled) { return; }
        filled = true;
        // dvers starts at 1.0, decimal 10 with scale 1. This is the version used when the file
        // reports 0.0, unless FindGhostScript replaced it.
        decimal dvers = new decimal(10, 0, 0, false, 1);

        // Fallback when the version cannot be read from the file. For Office types it uses the
        // CurVer number, so "Excel.Application.16" gives "Microsoft Excel version 16" and CanUsed.
        // If CurVer has no number, it returns without changing status. For every other type it
        // records version 1.0 with " unknown version" and still enables the app.
        Action<AppId> SetUnknownVersionAndEnableApp = delegate (AppId appId)
          {
            if (IsMsOffice(appId))
            {
              foreach (AppItemInfo aii in appItemsInfoList)
              {
                if (aii.type == appId)
                {
                  int ver = GetMsOfficeAppInternalVersion(aii.progId);
                  if (ver != -1)
                  {
                    dvers = ver;
                    version = new Version(ver, 0);
                    fullname += string.Format(" version {0}", ver);
                    status = AppStatus.CanUsed;
                  }
                  return;
                }
              }
            }
            dvers = 1;
            version = new Version(1, 0);
            fullname += " unknown version";
            status = AppStatus.CanUsed;
          };

        if (!progId.IsNullOrEmpty())
        {
          // ProgID route: asks the COM registration for the server's path, then tries each
          // fallback ProgID in order and keeps the first one that resolves.
          Win32.OLEAutomationHelper oah = new Win32.OLEAutomationHelper(progId);
          if (oah.GetApplicationPath())
          {
            exePath = oah.applicationPath;
          }
          else if (!progIds.IsNullOrEmpty())
          {
            foreach (string progId in progIds)
            {
              oah = new Win32.OLEAutomationHelper(progId);
              if (oah.GetApplicationPath())
              {
                exePath = oah.applicationPath;
                break;
              }
            }
          }

          // When the COM path is empty or the file is absent, Office apps and OpenOffice try App
          // Paths instead. Visio falls back to Visio32.exe if Visio.exe has no entry.
          if (exePath.IsNullOrEmpty() || !Func.FileExists(exePath))
          {
            if (IsMsOffice(type))
            {
              switch (type)
              {
                case AppId.Word: exePath = TryGetFromAppPaths("Winword.exe"); break;
                case AppId.Excel: exePath = TryGetFromAppPaths("Excel.exe"); break;
                case AppId.PowerPoint: exePath = TryGetFromAppPaths("Powerpnt.exe"); break;
                case AppId.Outlook: exePath = TryGetFromAppPaths("Outlook.exe"); break;
                case AppId.Publisher: exePath = TryGetFromAppPaths("MSPub.exe"); break;
                case AppId.Visio:
                  {
                    exePath = TryGetFromAppPaths("Visio.exe");
                    if (!exePath.IsNullOrEmpty())
                      break;
                    exePath = TryGetFromAppPaths("Visio32.exe");
                    break;
                  }
              }
            }
            else if (type == AppId.OpenOffice)
            {
              exePath = TryGetFromAppPaths("soffice.exe");
            }
          }

          if (type == AppId.OpenOffice)
          {
            // Cuts everything after "soffice.exe" (11 characters), dropping any arguments; a path
            // without that name is left unchanged.
            int oo = exePath.IndexOf("soffice.exe");
            if (oo != -1)
            {
              exePath = exePath.Substring(0, oo + 11);
            }
          }
          else if (type == AppId.AutoCad)
          {
            // The AutoCAD display name depends on the executable found. The LT executables are
            // rejected at once as WrongVersion, before any version is read.
            exeName = Path.GetFileName(exePath).ToLowerInvariant();
            if (exeName == "acad.exe" || exeName == "aclauncher.exe")
              name = "AutoCAD";
            else if (exeName == "aclt.exe" || exeName == "acadlt.exe")
            {
              name = "AutoCAD LT";
              status = AppStatus.WrongVersion;
              return;
            }
            else
              name = "AutoCAD " + exeName;
          }
          else if (type == AppId.EDrawings)
          {
            string name32 = "eDrawings x32";
            string name64 = "eDrawings x64";
            // eDrawings is assumed 64-bit unless the ProgID's CLSID equals the fixed GUID below,
            // in which case it counts as 32-bit.
            x64 = true;
            Guid clsid = Guid.Empty;
            if (oah.GetClsid(ref clsid))
            {
              Guid edrTlbGuid = new Guid(954889784, 14800, 17656, 170, 61, 230, 69, 5, 178, 230, 224);
              x64 = clsid.CompareTo(edrTlbGuid) != 0;
            }
            fullname = x64 ? name64 : name32;
          }
        }
        else if (type == AppId.AcrobatReader)
        {
          // The Reader path comes from the shell Read command, for example
          // "\"C:\\x\\AcroRd32.exe\" \"%1\"". The leading quote is removed and the text is cut at
          // the next quote, leaving just the executable path.
          object o = Registry.GetValue(Registry.ClassesRoot + @"\Applications\AcroRD32.exe\shell\Read\command", "", "");
          exePath = o as string;
          if (exePath.IsNullOrEmpty()) { return; }
          if (exePath[0] == '"')
          {
            exePath = exePath.Remove(0, 1);
          }
          int qi = exePath.IndexOf('\"');
          if (qi != -1)
          {
            exePath = exePath.Substring(0, qi);
          }
        }
        else if (type == AppId.GhostScript)
        {
          // The 64-bit registry view is tried before the 32-bit one, and the entry is marked
          // NotInstalled only when both fail.
          if (!FindGhostScript(ref exePath, ref dvers, RegistryView.Registry64) &&
            !FindGhostScript(ref exePath, ref dvers, RegistryView.Registry32))
          {
            status = AppStatus.NotInstalled;
            return;
          }
        }
        else if (type == AppId.GhostPCL)
        {
          // GhostPCL is expected in a thirdparty folder beside the running assembly. It is not
          // looked up in the registry, so a missing file ends in the unknown-version fallback.
          string myFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
          exePath = myFolder + @"\thirdparty\pcl\gpcl6win32.exe";
        }
        else if (type == AppId.WordPad)
        {
          string pfolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
          exePath = pfolder + @"\Windows NT\Accessories\wordpad.exe";
        }
        else if (type == AppId.Notepad)
        {
          object o = Registry.GetValue(Registry.ClassesRoot + @"\Applications\notepad.exe\shell\open\command", "", "");
          exePath = o as string;
          if (exePath.IsNullOrEmpty()) { return; }
          StringBuilder sb = new StringBuilder(1024);
          // Expands environment variables, then cuts at the last '%' until none remain, removing
          // arguments. For example, "%SystemRoot%\\system32\\NOTEPAD.EXE %1" expands to
          // "C:\\Windows\\system32\\NOTEPAD.EXE %1" and ends as
          // "C:\\Windows\\system32\\NOTEPAD.EXE" after Trim.
          NativeMethods.ExpandEnvironmentStrings(exePath, sb, sb.Capacity);
          exePath = sb.ToString();
          for (; ; )
          {
            int pi = exePath.LastIndexOf('%');
            if (pi == -1) { break; }
            exePath = exePath.Substring(0, pi);
          }
          exePath = exePath.Trim();
        }
        else if (type == AppId.Chrome)
        {
          object o = Registry.GetValue(Registry.LocalMachine + @"\Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", "", "");
          exePath = o as string;
          if (exePath.IsNullOrEmpty()) { return; }
        }
        else if (!exeName.IsNullOrEmpty())
        {
          // Applications without a ProgID or special rule, such as InDesign and KOMPAS-3D, are
          // found only through App Paths using the table's executable name.
          exePath = TryGetFromAppPaths(exeName);
          if (exePath.IsNullOrEmpty()) { return; }
        }

        if (exePath.IsNullOrEmpty()) { return; }

        if (!Func.FileExists(exePath))
        {
          SetUnknownVersionAndEnableApp(type);
          return;
        }

        FileVersionInfo fvi;
        try
        {
          fvi = FileVersionInfo.GetVersionInfo(exePath);
          if (fvi.FileMajorPart != 0 || fvi.FileMinorPart != 0)
          {
            // The minor part becomes a decimal fraction by dividing by 10 raised to its digit
            // count. For example, 16.0 gives 16.0 and 16.25 gives 16 + 25/100 = 16.25. A major of
            // 29 is treated as 21. When both parts are 0, version is built from dvers instead, so
            // 9.56 from Ghostscript gives Version(9, 5).
            decimal div = (decimal)Math.Pow(10, string.Format("{0}", fvi.FileMinorPart).Length);
            int ma = fvi.FileMajorPart;
            if (ma == 29) { ma = 21; }
            dvers = (decimal)ma + fvi.FileMinorPart / div;
            version = new Version(ma, fvi.FileMinorPart);
          }
          else
          {
            version = new Version((int)dvers, (int)((dvers - (int)dvers) * 10));
          }
        }
        catch
        {
          SetUnknownVersionAndEnableApp(type);
          return;
        }
        status = AppStatus.CanUsed;

        if (IsMsOffice(type))
        {
          // Office 12 takes its service pack from two digits of ProductVersion. For example,
          // "12.0.6425.1000" gives "64", which means 2, and "12.0.4518.1014" gives "45", which
          // means 0. A ProductVersion of 12 characters or fewer leaves servicePack at 0. Versions
          // below 12.0 get 0 and all others get 2.
          if ((int)dvers == 12)
          {
            if (fvi.ProductVersion.Length > 12)
            {
              int msolev;
              if (int.TryParse(fvi.ProductVersion.Substring(5, 2), out msolev) && msolev < 64)
              {
                servicePack = 0;
              }
              else
              {
                servicePack = 2;
              }
            }
          }
          else if (dvers < new decimal(120, 0, 0, false, 1))
          {
            servicePack = 0;
          }
          else
          {
            servicePack = 2;
          }
          if (dvers < new decimal(120, 0, 0, false, 1) || servicePack == 0)
          {
            status = AppStatus.WrongVersion; // Microsoft Office service pack is required
          }

          // Only the integer part picks the year suffix. Majors without a case, such as 13, add
          // nothing.
          switch ((int)dvers)
          {
            case 8: fullname += " 97"; break;
            case 9: fullname += " 2000"; break;
            case 10: fullname += " 2002"; break;
            case 11: fullname += " 2003"; break;
            case 12: fullname += " 2007"; break;
            case 14: fullname += " 2010"; break;
            case 15: fullname += " 2013"; break;
            case 16: fullname += " 2016"; break;
            default: break;
          }
        }
        else switch (type)
          {
            case AppId.AutoCad:
            case AppId.Autodesk_TrueView:
              {
                {
                  // https://en.wikipedia.org/wiki/AutoCAD

                  if (dvers < new decimal(150, 0, 0, false, 1))
                  {
                    status = AppStatus.WrongVersion;
                  }

                  int diMajor = (int)dvers;
                  int diMinor = (int)((dvers - (int)dvers) * 10);

                  ACadVrs[] acvrs = new ACadVrs[] {
                    new ACadVrs(15, 0, "2000"),
                    new ACadVrs(15, 1, "2000i"),
                    new ACadVrs(15, 6, "2002"),
                    new ACadVrs(16, 0, "2004"),        
                    new ACadVrs(16, 1, "2005"),
                    new ACadVrs(16, 2, "2006"),
                    new ACadVrs(17, 0, "2007"),
                    new ACadVrs(17, 1, "2008"),
                    new ACadVrs(17, 2, "2009"),
                    new ACadVrs(18, 0, "2010"),
                    new ACadVrs(18, 1, "2011"),
                    new ACadVrs(18, 2, "2012"),
                    new ACadVrs(19, 0, "2013"),
                    new ACadVrs(19, 1, "2014"),
                    new ACadVrs(25, 1, "2014"),
                    new ACadVrs(20, 0, "2015"),
                    new ACadVrs(20, 1, "2016"),
                    new ACadVrs(28, 0, "2018"),
                  };
                  string ver = "";
                  for (int i = 0; i < acvrs.Length; ++i)
                  {
                    if (diMajor == acvrs[i].major && diMinor == acvrs[i].minor)
                    {
                      ver = " ";
                      ver += acvrs[i].name;
                      break;
                    }
                  }
                  if (string.IsNullOrEmpty(ver))
                  {
                    // version already prints as "major.minor", for example "Autodesk AutoCAD 17.5
                    // Unknown version".
                    fullname = string.Format("{0} {1} Unknown version", name, version);
                  }
                  else
                  {
                    // A match appends the year to fullname. The unmatched case rebuilds the text
                    // from name, which the AutoCad branch above may have rewritten, for example to
                    // "AutoCAD".
                    fullname += ver;
                  }
                  break;
                }
              }
            case AppId.AcrobatReader:
            case AppId.Acrobat:
              {
                // Versions below 5.0 are WrongVersion. N1 prints one decimal place with invariant
                // culture, so 11.0 shows as "11.0".
                if (dvers < new decimal(50, 0, 0, false, 1))
                {
                  status = AppStatus.WrongVersion;
                }
                fullname = name + " " + dvers.ToString("N1", CultureInfo.InvariantCulture);
                break;
              }
            case AppId.CorelDRAW: fullname = name + " " + dvers.ToString("N1", CultureInfo.InvariantCulture); break;
            case AppId.AutodeskInventor: break;
            case AppId.AutodeskInventorView: break;
            case AppId.DesignReview:
              {
                fullname = name + " " + dvers.ToString("N1", CultureInfo.InvariantCulture);
                break;
              }
            case AppId.EDrawings:
              {
                int ver;
                // Majors 27 and 28 map to named years; any other major n is shown as 1992 + n, in
                // line with them, so 26 gives 2018.
                switch ((int)dvers)
                {
                  case 27: ver = 2019; break;
                  case 28: ver = 2020; break;
                  default: ver = 1992 + (int)dvers; break;
                }
                // This replaces the "eDrawings x32/x64" text set earlier; the bitness remains only
                // in x64.
                fullname = string.Format("{0} {1}", name, ver);
                break;
              }
            case AppId.NuancePDF:
              {
                // The threshold is 1.2 (decimal 12 with scale 1), so any major of 2 or more
                // passes.
                if (dvers < new decimal(12, 0, 0, false, 1))
                {
                  status = AppStatus.WrongVersion;
                }
                break;
              }
            case AppId.OpenOffice: fullname = name + " " + dvers.ToString("N1", CultureInfo.InvariantCulture); break; // Open Office
            case AppId.GhostScript: fullname = name + " " + dvers.ToString("N1", CultureInfo.InvariantCulture); break;
            case AppId.SnapShotViewer: break; // Autodesk SnapShot Viewer
            case AppId.MathCAD: break;
            case AppId.MathCADPrime: break; // Mathcad Prime
            case AppId.SolidEdge: break;
            case AppId.SolidWorks: fullname = name + " " + dvers.ToString("N1", CultureInfo.InvariantCulture); break;
            case AppId.Chrome: break;
          }
      }

      /// <summary>
      /// One row of the AutoCAD lookup: a file version major and first minor digit paired with a
      /// release label.
      /// </summary>
      class ACadVrs
      {
        public byte major;
        public byte minor;
        public string name;
        public ACadVrs(byte major, byte minor, string name)
        {
          this.major = major;
          this.minor = minor;
          this.name = name;
        }
      }
    }

    /// <summary>
    /// Per-instance index over the static table, built on the first GetAppInfo call.
    /// </summary>
    Dictionary<AppId, AppItemInfo> appList;

    /// <summary>
    /// Constructor arguments in order: AppId, display name, executable name for App Paths lookups,
    /// COM ProgID (empty when the app is found another way), semicolon-separated file extensions,
    /// and fallback ProgIDs tried after the main one.
    /// </summary>
    static AppItemInfo[] appItemsInfoList = new AppItemInfo[] {
      new AppItemInfo(AppId.Word,        "Microsoft Word",        "winword.exe"   , "Word.Application",                     "doc;docx;rtf;wpc"            , null                       ),
      new AppItemInfo(AppId.Excel,       "Microsoft Excel",       "excel.exe"     , "Excel.Application",                    "xls;xlsx;csv"                , null                       ),
      new AppItemInfo(AppId.PowerPoint,  "Microsoft Power Point", "powerpnt.exe"  , "PowerPoint.Application",                "ppt;pptx"                    , null                       ),
      new AppItemInfo(AppId.Outlook,     "Microsoft Outlook",     "outlook.exe"   , "Outlook.Application",                  "msg"                         , null                       ),
      new AppItemInfo(AppId.Publisher,   "Microsoft Publisher",   "mspub.exe"     , "Publisher.Application",                "pub"                         , null                       ),
      new AppItemInfo(AppId.Visio,       "Microsoft Visio",       "visio.exe"     , "Visio.Application",                    "vsd;vsdx"                    , null                       ),
      new AppItemInfo(AppId.OneNote,     "OneNote"              , ""            , "OneNote.Application",                  "one"                         , null                       ),
      new AppItemInfo(AppId.MsProject,   "MsProject"            , ""            , "MSProject.Application",                "mpp"                         , null                       ),
      new AppItemInfo(AppId.WordPad,     "WordPad"              , "wordpad.exe" , ""                         ,             "txt;rtf"                     , null                       ),
      new AppItemInfo(AppId.Notepad,     "Notepad"              , "notepad.exe" , ""                         ,             "txt"                         , null                       ),

      new AppItemInfo(AppId.AcrobatReader, "Adobe Acrobat Reader", ""         , ""              , "pdf"                       , null                       ),
      new AppItemInfo(AppId.Acrobat,       "Adobe Acrobat",        ""         , "AcroExch.App"  , "pdf"                       , null                       ),

      new AppItemInfo(AppId.AutoCad              , "Autodesk AutoCAD"       , "", "AutoCAD.Application"   , "dwg;dxf", null                       ),
      new AppItemInfo(AppId.Autodesk_TrueView    , "Autodesk TrueView"      , "", "AutoCAD.Application.22", "dwg;dxf", new string[] { "AutoCAD.Application.24" } ),
      new AppItemInfo(AppId.AutodeskInventor     , "Autodesk Inventor"      , "", "Inventor.Application" , "idw;ipt;iam;ipn", null                     ),
      new AppItemInfo(AppId.AutodeskInventorView , "Autodesk Inventor View" , "", "Rubicon.AppCtrl"      , "idw", null                       ),
      new AppItemInfo(AppId.DesignReview         , "Autodesk Design Review" , "", "DesignReview.ViewsCtrl", "dwf;dwfx", null                  ),

      new AppItemInfo(AppId.CorelDRAW            , "CorelDRAW"              , "corel",  "CorelDRAW.Application",    "cdr", new string[] { "CorelDRAWSE.Application" } ),

      new AppItemInfo(AppId.OpenOffice          , "Open Office"            , "soffice.exe"  , "com.sun.star.ServiceManager", "odt;ods;odp;odg;odf", null              ),

      new AppItemInfo(AppId.GhostScript          , "GhostScript"            , "psdirect.dll" , ""                  , "ps;eps", null                         ),

      new AppItemInfo(AppId.NuancePDF , "NuancePDF" , "", "NuancePDF.App", "pdf", null ),

      new AppItemInfo(AppId.EDrawings , "eDrawings" , "", "EModelView.EModelViewControl", "dwg;dxf", null ),

      new AppItemInfo(AppId.SolidWorks , "SolidWorks"        , "SLDWORKS.exe", "SldWorks.Application", "eprt;eprtx;easm;easmx;edrw;edrwx;sldprt;sldasm;slddrw;prtdot;asmdot;drwdot;3dxml;stl;cals;prt;xpr;asm;xas", null ),
      new AppItemInfo(AppId.SolidEdge  , "SolidEdge"         , ""            , "SolidEdge.Application", "dft" , null ),

      new AppItemInfo(AppId.Chrome  , "Chrome"    , "", "" , "htm;html", null ),

      new AppItemInfo(AppId.GhostPCL          , "GhostPCL"       , "gpcl6win32.exe" , ""                  , "pcl;plt", null ),

      new AppItemInfo(AppId.MathCADPrime , "MathCAD Prime"  , ""   , "MathcadPrime.Application", "mcdx;mctx", null ),

      new AppItemInfo(AppId.InDesign          , "Adobe InDesign"        , "InDesign.exe" , ""       , "indp;idap;indd;indt;indl;inx;idml;qxd;qxt;indb;joboptions", null ),

      new AppItemInfo(AppId.KOMPAS          , "KOMPAS-3D"        , "KOMPAS.Exe" , ""       , "cdw;kdw;spw", null ),

    };

    /// <summary>
    /// Counts as Office every AppId whose enum value lies between Word and Visio inclusive, so it
    /// depends on the enum's declared order.
    /// </summary>
    public static bool IsMsOffice(AppId AppId)
    {
      return AppId >= AppId.Word && AppId <= AppId.Visio;
    }

    // returns fonts folder names or null
    public List<string> CollectCADFontFolders()
    {
      // Calling GetAppInfo here runs Fill for AutoCAD, TrueView and eDrawings if it has not run
      // yet. Only entries with status CanUsed contribute folders.
      try
      {
        List<string> list = new List<string>();
        AppItemInfo aii = GetAppInfo(AppId.AutoCad);
        if (aii != null && aii.status == AppStatus.CanUsed)
        {
          // AutoCAD and TrueView fonts are expected in a Fonts folder next to the detected
          // executable.
          string fdr = Path.GetDirectoryName(aii.exePath) + "\\Fonts";
          if (LongDirectory.Exists(fdr))
          {
            list.Add(fdr);
          }
        }
        aii = GetAppInfo(AppId.Autodesk_TrueView);
        if (aii != null && aii.status == AppStatus.CanUsed)
        {
          string fdr = Path.GetDirectoryName(aii.exePath) + "\\Fonts";
          if (LongDirectory.Exists(fdr))
          {
            list.Add(fdr);
          }
        }
        aii = GetAppInfo(AppId.EDrawings);
        if (aii != null && aii.status == AppStatus.CanUsed)
        {
          // For eDrawings, both common Program Files folders are searched for top-level
          // directories starting with "EDrawings". From each, the first subfolder whose name
          // contains "fonts" is taken, ignoring case.
          string[] pf = new string[] {
            Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) 
          };
          foreach (string p in pf)
          {
            DirectoryInfo di = new DirectoryInfo(p);
            foreach (DirectoryInfo ed1 in di.EnumerateDirectories("EDrawings*", SearchOption.TopDirectoryOnly))
            {
              DirectoryInfo ed2 = new DirectoryInfo(ed1.FullName);
              foreach (DirectoryInfo ed3 in ed2.EnumerateDirectories())
              {
                if (ed3.Name.ToLowerInvariant().Contains("fonts"))
                {
                  list.Add(ed3.FullName);
                  break;
                }
              }
            }
          }

        }
        // An empty list becomes null, and any exception also returns null, discarding folders
        // already collected.
        return (list.IsNullOrEmpty() ? null : list);
      }
      catch
      {
      }
      return null;
    }
  }
}
