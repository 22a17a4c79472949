/*
 * Immutable message: ScreenChange is set once, in the constructor.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class SettingsWindowChanged
	{
		public SettingsWindowChanged(bool screenChange)
		{
			ScreenChange = screenChange;
		}

		public bool ScreenChange { get; }
	}
}
