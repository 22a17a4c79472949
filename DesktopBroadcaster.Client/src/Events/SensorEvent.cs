/*
 * Public message carrying sensor data as one string.
 */
namespace DesktopBroadcaster.Client.Events
{
	public class SensorEvent
	{
		public string SensorData { get; set; }
	}
}
