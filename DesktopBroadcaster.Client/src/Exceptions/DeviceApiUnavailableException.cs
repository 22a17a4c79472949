/*
 * Error whose message ends with the unavailable URI in square brackets.
 */
using System;

namespace DesktopBroadcaster.Client.Exceptions
{
	internal class DeviceApiUnavailableException : Exception
	{
		public DeviceApiUnavailableException(string uri) : base($"Device API is unavailable [{uri}]")
		{
		}
	}
}
