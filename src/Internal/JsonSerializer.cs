/*
 * Wraps Newtonsoft.Json for the SDK's small JSON payloads: two readers turn a flat JSON object
 * into a string-to-string dictionary, and one writer builds the heartbeat's client details.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CaldaNix.Internal
{
    internal static class JsonSerializer
    {
        public static Dictionary<string, string> DeserializeJSONToastAuthInfo(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        }

        public static Dictionary<string, string> DeserializeTicketRenewalData(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        }

        /// <summary>
        /// The client details that a heartbeat carries.
        /// </summary>
        public static string SerializeJSONBIData(int osType, string gameVersion, string sdkVersion)
        {
            // The anonymous type's member names become the keys, so (3, "1.0.0", "1.0.0") gives
            // {"osType":3,"gameVersion":"1.0.0","sdkVersion":"1.0.0"}.
            return JsonConvert.SerializeObject(new { osType, gameVersion, sdkVersion });
        }
    }
}
