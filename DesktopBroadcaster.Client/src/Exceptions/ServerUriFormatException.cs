/*
 * Error whose message ends with the rejected URI in square brackets.
 */
using System;

namespace DesktopBroadcaster.Client.Exceptions
{
	internal class ServerUriFormatException : Exception
	{
		public ServerUriFormatException(string uri) : base($"Server URL is not valid [{uri}]")
		{
		}
	}
}
