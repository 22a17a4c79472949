/*
 * Records one asset's display time on a device, with Impressions defaulting to 1 unless it is set.
 */
namespace DesktopBroadcaster.Common.Events.Dto
{
    public class CustomAssetTime
    {
        public string AssetId { get; set; }

        public string AssetName { get; set; }

        public int Impressions { get; set; } = 1;

        public double DisplayTime { get; set; }

        public string DeviceId { get; set; }
    }
}
