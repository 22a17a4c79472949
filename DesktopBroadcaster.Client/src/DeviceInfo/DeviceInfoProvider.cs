/*
 * Builds one-line JSON describing this machine. Brand, server URL, application version, machine
 * name and OS version are always included; processor count, the 64-bit flag and the CLR version
 * are added when systemInfo is true.
 */
using System;
using DesktopBroadcaster.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopBroadcaster.DeviceInfo
{
	internal static class DeviceInfoProvider
	{
		public static string GetAsJson(bool systemInfo, string serverUrl, string brand)
		{
			var deviceInfo = new JObject
			{
				["brand"] = brand,
				["serverUrl"] = serverUrl,
				["applicationVersion"] = Constants.ApplicationVersion,
				["machineName"] = Environment.MachineName,
				["osVersion"] = Environment.OSVersion.VersionString
			};
			if (systemInfo)
			{
				deviceInfo["processorCount"] = Environment.ProcessorCount;
				deviceInfo["is64BitOperatingSystem"] = Environment.Is64BitOperatingSystem;
				deviceInfo["clrVersion"] = Environment.Version.ToString();
			}
			// Formatting.None leaves out all whitespace and line breaks.
			return deviceInfo.ToString(Formatting.None);
		}
	}
}
