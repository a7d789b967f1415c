using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;

[assembly: AssemblyCompany("TechTalk")]
[assembly: AssemblyProduct("SpecRun")]
[assembly: AssemblyCopyright("Copyright © TechTalk")]
[assembly: Guid("269cfdff-ba78-4911-a0ba-6136c08248e7")]
[assembly: AssemblyTitle(ThisAssembly.AssemblyTitle)]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration(ThisAssembly.AssemblyConfiguration)]
#if DEBUG
[assembly: AssemblyVersion("3.0.0.0")]
#else
[assembly: AssemblyVersion(ThisAssembly.AssemblyVersion)]
#endif
[assembly: AssemblyFileVersion(ThisAssembly.AssemblyFileVersion)]
