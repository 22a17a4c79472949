/*
 * Error with a fixed message and no inner exception.
 */
using System;

namespace DesktopBroadcaster.Client.Exceptions
{
	internal class TooManyRequestsException : Exception
	{
		public TooManyRequestsException() : base("Too many requests")
		{
		}
	}
}
