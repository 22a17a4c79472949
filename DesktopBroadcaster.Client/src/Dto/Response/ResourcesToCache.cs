/*
 * Wraps the list of cached resources; the list stays null when the answer omits it.
 */
using System.Collections.Generic;

namespace DesktopBroadcaster.Client.Dto.Response
{
	internal class ResourcesToCache
	{
		public List<CachedResource> ReloadContentIfChangedResources { get; set; }
	}
}
