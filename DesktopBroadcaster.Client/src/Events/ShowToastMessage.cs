/*
 * Public message carrying the text of a toast.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class ShowToastMessage
	{
		public string Message { get; set; }
	}
}
