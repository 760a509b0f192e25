using System.Reflection;
using System;

[assembly: AssemblyTitle(einfoAPP.AssemblyInfo.Title)]
[assembly: AssemblyCompany(einfoAPP.AssemblyInfo.Company)]
[assembly: AssemblyCopyright(einfoAPP.AssemblyInfo.Copyright)]

[assembly: AssemblyVersion(einfoAPP.AssemblyInfo.AssemblyVersion)]
[assembly: AssemblyFileVersion(einfoAPP.AssemblyInfo.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(einfoAPP.AssemblyInfo.AssemblyInformationalVersion)]

[assembly: System.Runtime.InteropServices.ComVisible(einfoAPP.AssemblyInfo.AssemblyComVisible)]
[assembly: System.Runtime.InteropServices.Guid(einfoAPP.AssemblyInfo.AssemblyGuid)]

namespace einfoAPP
{
    /// <summary>
    /// Contains the Title, Version, Product, Company and Copyright for the current assembly.
    /// </summary>
    public static class AssemblyInfo
    {
        // ReSharper disable InconsistentNaming
        public const string
            Title = "einfoAPP",
            Configuration = "Release",
            Product = "e-info",
            Company = "PriviLix Software Solutions, Inc.",
            Copyright = "Copyright © 2005-2023 PriviLix Software Solutions, Inc.",
            AssemblyVersion = "23.0.10.1",
            AssemblyFileVersion = "23.0.10.1",
            AssemblyInformationalVersion = "23.0.10.1",
            AssemblyGuid = "9B64B812-E686-416A-B645-52B8FD044D05";

        public static int AssemblyVersion_Major { get { return _version.Major; } }
        public static int AssemblyVersion_Minor { get { return _version.Minor; } }
        public static int AssemblyVersion_Build { get { return _version.Build; } }
        public static int AssemblyVersion_Revision { get { return _version.Revision; } }

        public const int CopyrightYear_Begin = 2005;
        public const int CopyrightYear_End = 2023;

        public static readonly Version _version = new Version(AssemblyVersion);
        public const bool AssemblyComVisible = false;

        // ReSharper restore InconsistentNaming
    }
}
