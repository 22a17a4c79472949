/*
 * Base of MissingInstallKeyException and MissingServerUrlException, so one catch covers both.
 */
using System;

namespace DesktopBroadcaster.Client.Exceptions
{
	internal class FatalException : Exception
	{
		public FatalException(string message) : base(message)
		{
		}
	}
}
