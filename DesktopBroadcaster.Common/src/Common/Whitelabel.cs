/*
 * Loads the brand name and website from the brand JSON file once, in the constructor, and exposes
 * them read-only. Each value falls back to its default when the file is missing or unreadable, or
 * when its field is empty or whitespace; failures are logged, not thrown.
 */
using DesktopBroadcaster.Common.Dto;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using log4net;
using DesktopBroadcaster.Config;

namespace DesktopBroadcaster.Common
{
    public class Whitelabel : IWhitelabel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Brand { get; private set; } = "Unknown";

        public string Website { get; private set; } = "https://";

        public Whitelabel()
        {
            try
            {
                Dto.Config config = JsonConvert.DeserializeObject<Dto.Config>(File.ReadAllText(Constants.Brand.ConfigJson));
                // Each field is checked separately, so a file giving only a brand still keeps the
                // default website.
                if (!string.IsNullOrWhiteSpace(config.Brand))
                {
                    Brand = config.Brand;
                }
                if (!string.IsNullOrWhiteSpace(config.Website))
                {
                    Website = config.Website;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to load configuration file [" + Constants.Brand.ConfigJson + "]", ex);
            }
        }
    }
}
