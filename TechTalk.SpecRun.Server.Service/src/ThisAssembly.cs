/// <summary>
/// Compile-time constants for the assembly's name, title, configuration and versions, which the
/// assembly attributes read. The private constructor prevents instances, and debug builds use a
/// fixed AssemblyVersion instead.
/// </summary>
internal sealed class ThisAssembly
{
    internal const string AssemblyVersion = "3.2.0.0";
    internal const string AssemblyFileVersion = "3.2.31.13838";
    internal const string AssemblyInformationalVersion = "3.2.31+g0e36bc3e57";
    internal const string AssemblyName = "TechTalk.SpecRun.Server.Service";
    internal const string AssemblyTitle = "TechTalk.SpecRun.Server.Service";
    internal const string AssemblyConfiguration = "Release";
    internal const string RootNamespace = "TechTalk.SpecRun.Server.Service";

    private ThisAssembly()
    {
    }
}
