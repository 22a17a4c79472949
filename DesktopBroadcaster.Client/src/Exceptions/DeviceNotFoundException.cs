/*
 * Error with a fixed message and no inner exception.
 */
using System;

namespace DesktopBroadcaster.Client.Exceptions
{
	internal class DeviceNotFoundException : Exception
	{
		public DeviceNotFoundException() : base("Device not found")
		{
		}
	}
}
