/*
 * Device type for install requests, either DESKTOP or WINDOWS.
 */
namespace DesktopBroadcaster.Client.Dto.Request.Install
{
	internal enum DeviceType
	{
		DESKTOP,
		WINDOWS
	}
}
