/*
 * Platform value for install requests; WINDOWS is its only member.
 */
namespace DesktopBroadcaster.Client.Dto.Request.Install
{
	internal enum DevicePlatform
	{
		WINDOWS
	}
}
