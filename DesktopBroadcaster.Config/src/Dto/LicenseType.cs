/*
 * License tiers, stored as IClient.LicenseType in the client settings.
 */
namespace DesktopBroadcaster.Config.Dto
{
    public enum LicenseType
    {
        BASIC = 0,
        PROFESSIONAL = 1,
        ENTERPRISE = 2,
        DBA = 3
    }
}
