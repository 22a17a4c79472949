/*
 * Device service contract that adds nothing to IModule.
 */
using DesktopBroadcaster.Common;

namespace DesktopBroadcaster.Client
{
	internal interface IDeviceService : IModule
	{
	}
}
