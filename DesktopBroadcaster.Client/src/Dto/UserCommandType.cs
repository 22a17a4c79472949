/*
 * User command kinds; SET_SETTINGS is the only member.
 */
namespace DesktopBroadcaster.Client.Dto
{
	internal enum UserCommandType
	{
		SET_SETTINGS
	}
}
