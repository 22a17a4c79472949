/*
 * Process bitness, chosen from pointer size in Constants.ApplicationTargetPlatform.
 */
namespace DesktopBroadcaster.Config.Dto
{
    public enum ArchType
    {
        x86 = 0,
        x64 = 1
    }
}
