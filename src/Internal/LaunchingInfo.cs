/*
 * Holds, in static properties shared across the SDK, the values read from the launching answer's
 * JSON. OrangeGameInfo reads IsToastGame and TicketRenewalUrl from here, so these values are only
 * meaningful once SetLaunchingInfos has run.
 */
using Newtonsoft.Json.Linq;

namespace CaldaNix.Internal
{
    /// <summary>
    /// What the launching answer tells the SDK.
    /// </summary>
    internal static class LaunchingInfo
    {
        /// <summary>
        /// Each call to SetLaunchingInfos overwrites every property, so values from an earlier
        /// answer never linger.
        /// </summary>
        public static string State { get; set; }
        public static string StateMessage { get; set; }
        public static string Error { get; set; }
        public static string ErrorMessage { get; set; }
        public static string ServiceDomain { get; set; }
        public static string ClientId { get; set; }
        public static string FBAppId { get; set; }
        public static string FBAppSecret { get; set; }
        public static string HGAppId { get; set; }
        public static string HGAppSecret { get; set; }
        public static string ToastAuthUrl { get; set; }
        public static string TicketRenewalUrl { get; set; }
        public static bool IsToastGame { get; set; }

        /// <summary>
        /// Fills every value from the launching answer's JSON object. A missing key leaves its
        /// value null, or false for IsToastGame.
        /// </summary>
        public static void SetLaunchingInfos(string json)
        {
            // JObject.Parse throws when the text is not valid JSON or is not a JSON object, and
            // then no property is changed.
            JObject info = JObject.Parse(json);
            // Casting a JToken to string gives null when the key is absent, which is how a missing
            // key becomes null.
            State = (string)info["state"];
            StateMessage = (string)info["stateMessage"];
            Error = (string)info["error"];
            ErrorMessage = (string)info["errorMessage"];
            ServiceDomain = (string)info["serviceDomain"];
            ClientId = (string)info["clientId"];
            FBAppId = (string)info["fbAppId"];
            FBAppSecret = (string)info["fbAppSecret"];
            HGAppId = (string)info["hgAppId"];
            HGAppSecret = (string)info["hgAppSecret"];
            ToastAuthUrl = (string)info["toastAuthUrl"];
            TicketRenewalUrl = (string)info["ticketRenewalUrl"];
            // A missing key gives a null bool?, and ?? turns it into false, so a game counts as
            // Toast only when the answer says so.
            IsToastGame = (bool?)info["isToastGame"] ?? false;
        }
    }
}
