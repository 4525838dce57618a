/*
 * Sets up the SDK once. Init checks its arguments, creates a GameObject carrying OrangeObject,
 * builds the four components, writes the game settings and a derived client id into the static
 * OrangeGameInfo, and starts OrangeLink with the configured server address. After that the
 * properties read straight from OrangeGameInfo and PlayerInfo, and GetComponent hands out the
 * component instances.
 */
using System;
using UnityEngine;
using Talvovik;
using Talvovik.Component;
using CaldaNix.Internal;
using CaldaNix.Internal.Network;

namespace CaldaNix
{
    public class OrangeImpl
    {
        private bool isInitialized = false;

        private ILaunching launching;
        private IAuth auth;
        private IPlayer player;
        private IProfile profile;

        public bool Init(int gameNo, string gameId, string gameVer, MarketType market, ServiceZone zone, Platform platform)
        {
            // A repeat call returns true without applying its new arguments.
            if (isInitialized)
            {
                OrangeLog.Warn("Init() has already been called.");
                return true;
            }

            // Market and zone are not checked at all; the platform is checked only with a log
            // message, in SetConfiguration.
            if (gameNo <= 0 || string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(gameVer))
            {
                OrangeLog.Error("Invalid parameter");
                return false;
            }

            CreateObject();
            LoadComponent();
            SetConfiguration(gameNo, gameId, gameVer, market, zone, platform);
            OrangeLog.ComponentName = "RENRELIAUnitySDK";
            // Runs after SetConfiguration, so it reads the server address once the game settings
            // are in place.
            OrangeLink.Init(OrangeGameInfo.ServerAddress);

            // Set last, so if a step above throws, a later call runs the whole setup again and
            // creates another GameObject.
            isInitialized = true;

            return true;
        }

        /// <summary>
        /// These properties are static pass-throughs, so every instance reports the same shared
        /// state.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return OrangeGameInfo.IsLoggedIn; }
        }

        public string LoggedInType
        {
            get { return OrangeGameInfo.LoggedInType; }
        }

        public Int64 MemberNo
        {
            get { return PlayerInfo.MemberNo; }
        }

        public string Ticket
        {
            get { return OrangeGameInfo.AuthTicket; }
        }

        public string GameInfoString
        {
            get { return OrangeGameInfo.GameInfoString; }
        }

        public int GameNo
        {
            get { return OrangeGameInfo.GameNo; }
        }

        public string GameId
        {
            get { return OrangeGameInfo.GameId; }
        }

        public string GameVersion
        {
            get { return OrangeGameInfo.GameVersion; }
        }

        public string ServiceZone
        {
            get { return OrangeGameInfo.Zone.ToString(); }
        }

        public T GetComponent<T>()
        {
            // Matches the exact interface type only. Any other T, including a concrete component
            // class, yields default(T), and before Init each match returns null.
            Type genericTypeInfo = typeof(T);
            if (genericTypeInfo == typeof(Talvovik.ILaunching))
                return (T)launching;
            if (genericTypeInfo == typeof(Talvovik.IAuth))
                return (T)auth;
            if (genericTypeInfo == typeof(Talvovik.IPlayer))
                return (T)player;
            if (genericTypeInfo == typeof(Talvovik.IProfile))
                return (T)profile;

            OrangeLog.Debug("Invalid generic type");
            return default(T);
        }

        private void CreateObject()
        {
            GameObject gameObj = new GameObject(OrangeObject.OBJECT_NAME);
            gameObj.AddComponent(typeof(OrangeObject));
        }

        private void LoadComponent()
        {
            this.launching = new Launching();
            this.auth = new Auth();
            this.profile = new Profile();
            this.player = new Player();
        }

        private void SetConfiguration(int gameNo, string gameId, string gameVer, MarketType market, ServiceZone zone, Platform platform)
        {
            // Platform.None is only logged; configuration still goes ahead with it.
            if (platform == Talvovik.Platform.None)
                OrangeLog.Error("Not supported platform at RENRELIA.");

            OrangeGameInfo.GameNo = gameNo;
            OrangeGameInfo.GameId = gameId;
            OrangeGameInfo.GameVersion = gameVer;
            OrangeGameInfo.Platform = platform;
            OrangeGameInfo.Zone = zone;
            OrangeGameInfo.SetMarketCode(market);
            OrangeGameInfo.ClientUdid = TalvovikUtil.CreateClientUdid();
        }
    }
}
