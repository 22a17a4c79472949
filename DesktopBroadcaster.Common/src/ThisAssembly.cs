/// <summary>
/// Exposes the assembly's version strings, name, build configuration, source revision identifier,
/// commit timestamp and release flags as constants and one UTC DateTime, visible only within this
/// assembly since the class and its members are internal.
/// </summary>
static class ThisAssembly
{
    internal const string AssemblyVersion = "1.1.0.0";
    internal const string AssemblyFileVersion = "1.1.92.47046";
    internal const string AssemblyInformationalVersion = "1.1.92+c6b7f91b98";
    internal const string AssemblyName = "DesktopBroadcaster.Common";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "c6b7f91b989e59a3fac344b5e2195e764a3672cf";
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(638665838360000000, System.DateTimeKind.Utc);
    internal const bool IsPublicRelease = false;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "DesktopBroadcaster.Common";
}
