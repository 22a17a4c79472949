/*
 * FatalException with a fixed message, so catching FatalException covers it too.
 */
namespace DesktopBroadcaster.Client.Exceptions
{
	internal class MissingServerUrlException : FatalException
	{
		public MissingServerUrlException() : base("Server URL is missing")
		{
		}
	}
}
