/* ------------------------------------------------------------------------- */
//  ThisAssembly
/* ------------------------------------------------------------------------- */
/// <summary>
/// Contains information about the current assembly.
/// </summary>
internal sealed class ThisAssembly
{
    /// <summary>
    /// These are compile-time constants, so their values are copied into any assembly that uses
    /// them when it is built.
    /// </summary>
    internal const string AssemblyVersion =
        "1.8.0.0";
    /// <summary>
    /// This string is held separately from AssemblyVersion, and the two differ in their last two
    /// parts.
    /// </summary>
    internal const string AssemblyFileVersion =
        "1.8.5.94";
    internal const string AssemblyInformationalVersion =
        "1.8.5+g69c8063ccf";
    internal const string AssemblyName =
        "TechTalk.SpecRun.Framework.Executor.x86.clr20";
    internal const string AssemblyTitle =
        "TechTalk.SpecRun.Framework.Executor.x86.clr20";
    internal const string AssemblyConfiguration =
        "Release";

    internal const string RootNamespace =
        "TechTalk.SpecRun.Framework.Executor.x86.clr20";

    /// <summary>
    /// The only constructor is private, so the class cannot be instantiated and just holds
    /// constants.
    /// </summary>
    private ThisAssembly()
    {
    }
}
