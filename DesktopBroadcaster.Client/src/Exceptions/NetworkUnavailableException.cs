/*
 * Error whose message ends with the unreachable host in square brackets.
 */
using System;

namespace DesktopBroadcaster.Client.Exceptions
{
	internal class NetworkUnavailableException : Exception
	{
		public NetworkUnavailableException(string host) : base($"Network is unavailable [{host}]")
		{
		}
	}
}
