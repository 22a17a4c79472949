/*
 * FatalException with a fixed message, so catching FatalException covers it too.
 */
namespace DesktopBroadcaster.Client.Exceptions
{
	internal class MissingInstallKeyException : FatalException
	{
		public MissingInstallKeyException() : base("Install key is missing")
		{
		}
	}
}
