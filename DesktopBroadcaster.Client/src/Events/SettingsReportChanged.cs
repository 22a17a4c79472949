/*
 * Message with no fields; only its type tells what changed.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class SettingsReportChanged
	{
	}
}
