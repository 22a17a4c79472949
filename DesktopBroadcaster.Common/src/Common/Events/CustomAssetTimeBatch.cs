/*
 * Groups asset display-time records in one object; the collection starts as an empty list, not
 * null.
 */
using DesktopBroadcaster.Common.Events.Dto;
using System.Collections.Generic;

namespace DesktopBroadcaster.Common.Events
{
    public class CustomAssetTimeBatch
    {
        public ICollection<CustomAssetTime> CustomAssetTimes { get; set; } = new List<CustomAssetTime>();
    }
}
