using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("eRODS")]
[assembly: AssemblyDescription("Records of duty status from ELD output files")]
[assembly: AssemblyProduct("eRODS")]
[assembly: ComVisible(false)]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The update check (GetLatestVersion) and the launcher compare this version.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
