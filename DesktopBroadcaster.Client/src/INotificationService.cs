/*
 * Takes one notification as JSON text to process.
 */
namespace DesktopBroadcaster.Client
{
	internal interface INotificationService
	{
		void ProcessJson(string json);
	}
}
