/*
 * Works out once, on first use, which Windows release the process runs on and exposes the result
 * through static properties. The static constructor calls GetOS, which copies the version numbers
 * from Environment.OSVersion and dispatches on the platform. ForWin32Windows handles the 9x
 * family. ForWin32NT handles the NT family: for newer versions it asks native calls for the real
 * numbers and product type, and it hands Windows 10 class versions to DetectWin10Details. GetOS
 * then maps the chosen WinVersion to Name, which FullName combines with the numbers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Utils
{
    public class OSVersionInfo
    {
        /// <summary>
        /// Example: Name Win10 with Major 10, Minor 0 and Build 1234 gives "Microsoft Win10
        /// [Version 10.0.1234]".
        /// </summary>
        public static string FullName => $"Microsoft {Name} [Version {Major}.{Minor}.{Build}]";

        public static int Minor { get; set; }
        public static int Major { get; set; }
        public static int Build { get; set; }
        public static WinVersion VersionNumber { get; set; } = WinVersion.Unknown;
        public static string Name { get; set; } = "Unknown";

        /// <summary>
        /// Property initializers run before this body, so VersionNumber is still Unknown here and
        /// GetOS runs once, before any static member is first read. The throwaway instance exists
        /// only because the detection methods are instance methods; everything they write is
        /// static.
        /// </summary>
        static OSVersionInfo()
        {
            if (VersionNumber == WinVersion.Unknown)
            {
                new OSVersionInfo().GetOS();
            }
        }

        private void GetOS()
        {
            var osInfo = Environment.OSVersion;

            Major = osInfo.Version.Major;
            Minor = osInfo.Version.Minor;
            Build = osInfo.Version.Build;

            // Platforms other than Win32Windows and Win32NT match no case, so VersionNumber stays
            // Unknown and Name keeps its initial value Unknown.
            switch(osInfo.Platform)
            {

                case PlatformID.Win32Windows:
                    ForWin32Windows(osInfo);
                    break;
                case PlatformID.Win32NT:
                    ForWin32NT(osInfo);
                    break;
            }

            // Each value maps to its own member name, except Win81, which is named Win8.1.
            switch(VersionNumber)
            {
                case WinVersion.Win95:
                    Name = "Win95"; break;
                case WinVersion.Win95_OSR1:
                    Name = "Win95_OSR1"; break;
                case WinVersion.Win95_OSR2:
                    Name = "Win95_OSR2"; break;
                case WinVersion.Win98:
                    Name = "Win98"; break;
                case WinVersion.Win98_SE:
                    Name = "Win98_SE"; break;
                case WinVersion.WinME:
                    Name = "WinME"; break;
                case WinVersion.WinNT351:
                    Name = "WinNT351"; break;
                case WinVersion.WinNT4:
                    Name = "WinNT4"; break;
                case WinVersion.Win2000:
                    Name = "Win2000"; break;
                case WinVersion.WinXP:
                    Name = "WinXP"; break;
                case WinVersion.Win2003:
                    Name = "Win2003"; break;
                case WinVersion.WinVista:
                    Name = "WinVista"; break;
                case WinVersion.Win7:
                    Name = "Win7"; break;
                case WinVersion.Win2008:
                    Name = "Win2008"; break;
                case WinVersion.Win2008_R2:
                    Name = "Win2008_R2"; break;
                case WinVersion.Win2012:
                    Name = "Win2012"; break;
                case WinVersion.Win2012_R2:
                    Name = "Win2012_R2"; break;
                case WinVersion.Win8:
                    Name = "Win8"; break;
                case WinVersion.Win81:
                    Name = "Win8.1"; break;
                case WinVersion.Win10:
                    Name = "Win10"; break;
                case WinVersion.Win2016:
                    Name = "Win2016"; break;
                case WinVersion.Win2019:
                    Name = "Win2019"; break;
            }
        }

        /// <summary>
        /// Unknown is -1, outside the 0-based sequence of named releases, so it cannot collide with
        /// a detected value.
        /// </summary>
        public enum WinVersion
        {
            Win95,
            Win95_OSR1,
            Win95_OSR2,
            Win98,
            Win98_SE,
            WinME,
            WinNT351,
            WinNT4,
            Win2000,
            WinXP,
            Win2003,
            WinVista,
            Win7,
            Win2008,
            Win2008_R2,
            Win2012,
            Win2012_R2,
            Win8,
            Win81,
            Win10,
            Win2016,
            Win2019,
            Unknown = -1
        }

        /// <summary>
        /// In this family the minor number picks the release: 0 gives Win95 and 90 gives WinME. For
        /// 10 the revision decides: 2222 gives Win98_SE and any other value gives Win98. Other
        /// minor numbers leave VersionNumber unchanged.
        /// </summary>
        private void ForWin32Windows(OperatingSystem osInfo)
        {
            int buildNumber = osInfo.Version.Minor;
            switch(buildNumber)
            {
                case 0:
                    VersionNumber = WinVersion.Win95;
                    break;

                case 10:
                    {
                        buildNumber = osInfo.Version.Revision;
                        var revision = $"{buildNumber}";
                        if(revision == "2222") // 4.10.2222 A
                        {
                            VersionNumber = WinVersion.Win98_SE;
                        }
                        else
                        {
                            VersionNumber = WinVersion.Win98;
                        }
                        break;
                    }
                case 90:
                    VersionNumber = WinVersion.WinME;
                    break;
            }
        }

        /// <summary>
        /// Overwrites Major and Minor and picks an NT release from them plus a product type held in
        /// ver. For a reported 6.2 or later, Win32.GetRealOsVersion may replace Major and Minor and
        /// supply ver. Older versions take ver from wProductType via GetVersionExW. If the native
        /// call fails, ver stays 0.
        /// </summary>
        [SuppressMessage("Minor Code Smell", "S3879:Introduce a new variable or use its initialized value before throwing this exception.", Justification = "<Pending>")]
        private void ForWin32NT(OperatingSystem osInfo)
        {
            Major = osInfo.Version.Major;
            Minor = osInfo.Version.Minor;
            var ver = 0;
            if(Major == 6 && Minor >= 2) //Win2012(R2) or Windows>8.1
            {
                if(Win32.GetRealOsVersion(out var rMajor, out var rMinor, out ver))
                {
                    Major = rMajor;
                    Minor = rMinor;
                }
            }
            else
            {
                // The size field is set to the marshaled structure size before the call, as the
                // native API expects.
                var osVer = new NativeMethods.OSVERSIONINFOEXW { dwOSVersionInfoSize = Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFOEXW)) };
                if(NativeMethods.GetVersionExW(ref osVer))
                {
                    ver = osVer.wProductType;
                }
            }

            // Comparing ver with VER_NT_WORKSTATION splits client from server releases of the same
            // number: 6.1 gives Win7 for a workstation and Win2008_R2 otherwise. Minor numbers
            // with no case, and 6.4 on a non-workstation, leave VersionNumber at Unknown.
            switch(Major)
            {
                case 3: //major
                    VersionNumber = WinVersion.WinNT351;
                    break;
                case 4:
                    VersionNumber = WinVersion.WinNT4;
                    break;
                case 5:
                    switch(Minor)
                    {
                        case 0:
                            VersionNumber = WinVersion.Win2000;
                            break;
                        case 1:
                            VersionNumber = WinVersion.WinXP;
                            break;
                        case 2:
                            VersionNumber = WinVersion.Win2003;
                            break;
                    }
                    break;
                case 6:
                    switch(Minor)
                    {
                        case 0:
                            VersionNumber = ver == NativeMethods.VER_NT_WORKSTATION ? WinVersion.WinVista : WinVersion.Win2008;
                            break;
                        case 1:
                            VersionNumber = ver == NativeMethods.VER_NT_WORKSTATION ? WinVersion.Win7 : WinVersion.Win2008_R2;
                            break;
                        case 2:
                            VersionNumber = ver == NativeMethods.VER_NT_WORKSTATION ? WinVersion.Win8 : WinVersion.Win2012;
                            break;
                        case 3:
                            if(ver == NativeMethods.VER_NT_WORKSTATION)
                            {
                                VersionNumber = WinVersion.Win81;
                            }
                            else // VER_NT_SERVER or VER_NT_DOMAIN_CONTROLLER
                            {
                                VersionNumber = WinVersion.Win2012_R2;
                            }
                            break;
                        case 4:
                            if(ver == NativeMethods.VER_NT_WORKSTATION)
                            {
                                DetectWin10Details();
                            }
                            break;
                    }
                    break;
                case 10:
                    DetectWin10Details();
                    break;
            }
        }

        /// <summary>
        /// Chooses between client and server through IsOS rather than ver. Servers default to
        /// Win2016 and move to Win2019 only when RtlGetVersion reports a major above 6 and the
        /// matching build. In that case Build is also replaced by the reported build number.
        /// </summary>
        private void DetectWin10Details()
        {
            if(IsWindowsWorkstation())
            {
                VersionNumber = WinVersion.Win10;
            }
            else
            {
                VersionNumber = WinVersion.Win2016;
                var osex = new NativeMethods.OSVERSIONINFOEXW { dwOSVersionInfoSize = Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFOEXW)) };
                NativeMethods.RtlGetVersion(ref osex); //Windows Server 2019 accessed via RtlGetVersion API because WinAPI returns Windows 8 for all unknown version
                if(osex.dwMajorVersion > 6) //Major is always 10 for Win2016 and 2019
                {
                    Build = osex.dwBuildNumber;

                    switch(Build)
                    {
                        case 14393: //2016
                            VersionNumber = WinVersion.Win2016;
                            break;
                        case 17763: //2019
                            VersionNumber = WinVersion.Win2019;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Queried through IsOS on every call, independent of the cached properties.
        /// </summary>
        public static bool IsWindowsServer()
        {
            return NativeMethods.IsOS(NativeMethods.OS_ANYSERVER);
        }
        public static bool IsWindowsWorkstation()
        {
            return !IsWindowsServer();
        }
    }
}
