using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Talvovik;

namespace CaldaNix.Internal
{
    /// <summary>
    /// The game's configuration and the state of the signed-in session, shared by every
    /// component.
    /// </summary>
    internal static class OrangeGameInfo
    {
        public const string SdkVersion = "1.0.0";

        /// <summary>
        /// Seconds of frame time: how long a request may run, and the waits between heartbeats and
        /// between ticket renewals.
        /// </summary>
        public static float RequestTimeout = 10.0f;
        public static float HeartbeatInterval = 10.0f;
        public static float RenewalInterval = 30.0f;

        public static readonly string CountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
        public static readonly string LocalIpAddress = FindLocalIpAddress();

        public static int GameNo { get; set; }
        public static string GameId { get; set; }
        public static string GameVersion { get; set; }
        public static Platform Platform { get; set; }
        public static ServiceZone Zone { get; set; }
        public static string MarketCode { get; private set; }
        public static string ClientUdid { get; set; }

        public static LoginType LoginType { get; set; }
        public static string LoggedInType { get; set; } = "";
        public static bool IsLoggedIn { get; set; }
        public static string ServiceDomain { get; set; }
        public static string Token { get; set; }
        public static string AuthTicket { get; set; } = "";
        public static string GameInfoString { get; set; } = "";

        /// <summary>
        /// "host:port" of the sign-in server: the CALDANIX_SERVER_ADDRESS environment variable, or
        /// else this machine.
        /// </summary>
        public static string ServerAddress
        {
            get { return Environment.GetEnvironmentVariable("CALDANIX_SERVER_ADDRESS") ?? "127.0.0.1:7900"; }
        }

        /// <summary>
        /// Given by the launching answer, as the service domain is.
        /// </summary>
        public static bool IsToastGame
        {
            get { return LaunchingInfo.IsToastGame; }
        }

        public static string TicketRenewalServerAddress
        {
            get { return LaunchingInfo.TicketRenewalUrl; }
        }

        /// <summary>
        /// The lower-cased login type, as the domains "facebook" and "hangame" are.
        /// </summary>
        public static string OAuthProvider
        {
            get { return LoginType.ToString().ToLower(); }
        }

        public static void SetMarketCode(MarketType market)
        {
            MarketCode = market.ToString();
        }

        /// <summary>
        /// The ticket the game hands its own servers: the client id and the token.
        /// </summary>
        public static string MakeAuthTicket(string token, string clientId)
        {
            return clientId + ":" + token;
        }

        private static string FindLocalIpAddress()
        {
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                    return address.ToString();
            }
            return IPAddress.Loopback.ToString();
        }
    }
}
