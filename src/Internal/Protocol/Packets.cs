namespace CaldaNix.Internal.Protocol
{
    using CaldaNix.Internal.XDR;

    /// <summary>
    /// The client details that every login and logout request carries.
    /// </summary>
    internal class NeoLoginReqBiData : XdrPart
    {
        public string clientIP;
        public string countryCode;
        public string gameClientVersion;
        public int osNo;
        public string marketCode;
        public string gameUUID;

        protected internal override void Fields(XdrStream stream)
        {
            stream.Text(ref clientIP);
            stream.Text(ref countryCode);
            stream.Text(ref gameClientVersion);
            stream.Int(ref osNo);
            stream.Text(ref marketCode);
            stream.Text(ref gameUUID);
        }
    }

    internal class ToastLoginReqBiData : NeoLoginReqBiData
    {
    }

    /// <summary>
    /// The app id and secret of the OAuth provider, and the player's token with it.
    /// </summary>
    internal class NeoLoginReqOAuthData : XdrPart
    {
        public string consumerKey;
        public string consumerKeySecret;
        public string token;

        protected internal override void Fields(XdrStream stream)
        {
            stream.Text(ref consumerKey);
            stream.Text(ref consumerKeySecret);
            stream.Text(ref token);
        }
    }

    internal class ToastLoginReqOAuthData : NeoLoginReqOAuthData
    {
    }

    internal class OAuthProfile : XdrPart
    {
        public string userID;
        public string nickname;
        public string profileImageURL;

        protected internal override void Fields(XdrStream stream)
        {
            stream.Text(ref userID);
            stream.Text(ref nickname);
            stream.Text(ref profileImageURL);
        }
    }

    internal class MemberData : XdrPart
    {
        public long memberNo;
        public string nickname;
        public string photoURL;
        public string thumbnailURL;

        protected internal override void Fields(XdrStream stream)
        {
            stream.Long(ref memberNo);
            stream.Text(ref nickname);
            stream.Text(ref photoURL);
            stream.Text(ref thumbnailURL);
        }
    }

    internal class ReqNeoGuestLogin : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public NeoLoginReqBiData biData = new NeoLoginReqBiData();
        public string serviceDomain;
        public string clientID;
        public int gameNo;
        public string endpoint;
        public string clientUUID;

        public override int Kind
        {
            get { return 1; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Part(biData);
            stream.Text(ref serviceDomain);
            stream.Text(ref clientID);
            stream.Int(ref gameNo);
            stream.Text(ref endpoint);
            stream.Text(ref clientUUID);
        }
    }

    internal class ReqToastGuestLogin : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public ToastLoginReqBiData biData = new ToastLoginReqBiData();
        public string serviceDomain;
        public string clientID;
        public int gameNo;
        public string endpoint;
        public string oAuthProvider;
        public string clientUUID;

        public override int Kind
        {
            get { return 2; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Part(biData);
            stream.Text(ref serviceDomain);
            stream.Text(ref clientID);
            stream.Int(ref gameNo);
            stream.Text(ref endpoint);
            stream.Text(ref oAuthProvider);
            stream.Text(ref clientUUID);
        }
    }

    internal class ReqNeoLoginByOAuth : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public NeoLoginReqOAuthData oAuthData = new NeoLoginReqOAuthData();
        public NeoLoginReqBiData biData = new NeoLoginReqBiData();
        public string serviceDomain;
        public string clientID;
        public int gameNo;
        public string endpoint;
        public string oAuthProvider;
        public OAuthProfile oAuthProfile = new OAuthProfile();

        public override int Kind
        {
            get { return 3; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Part(oAuthData);
            stream.Part(biData);
            stream.Text(ref serviceDomain);
            stream.Text(ref clientID);
            stream.Int(ref gameNo);
            stream.Text(ref endpoint);
            stream.Text(ref oAuthProvider);
            stream.Part(oAuthProfile);
        }
    }

    internal class ReqToastLoginByOAuth : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public ToastLoginReqOAuthData oAuthData = new ToastLoginReqOAuthData();
        public ToastLoginReqBiData biData = new ToastLoginReqBiData();
        public string serviceDomain;
        public string clientID;
        public int gameNo;
        public string endpoint;
        public string oAuthProvider;

        public override int Kind
        {
            get { return 4; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Part(oAuthData);
            stream.Part(biData);
            stream.Text(ref serviceDomain);
            stream.Text(ref clientID);
            stream.Int(ref gameNo);
            stream.Text(ref endpoint);
            stream.Text(ref oAuthProvider);
        }
    }

    internal class ReqNeoLogout : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public NeoLoginReqBiData biData = new NeoLoginReqBiData();
        public string serviceDomain;
        public string clientID;
        public string token;

        public override int Kind
        {
            get { return 5; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Part(biData);
            stream.Text(ref serviceDomain);
            stream.Text(ref clientID);
            stream.Text(ref token);
        }
    }

    internal class ReqToastLogout : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public ToastLoginReqBiData biData = new ToastLoginReqBiData();
        public string serviceDomain;
        public string clientID;
        public string token;

        public override int Kind
        {
            get { return 6; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Part(biData);
            stream.Text(ref serviceDomain);
            stream.Text(ref clientID);
            stream.Text(ref token);
        }
    }

    internal class ReqHeartBeat2 : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public string extraDataInfo;

        public override int Kind
        {
            get { return 7; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Text(ref extraDataInfo);
        }
    }

    internal class ReqLoadLaunchingInfo : XdrMessage
    {
        public ReqHeader header = new ReqHeader();
        public string query;

        public override int Kind
        {
            get { return 8; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Text(ref query);
        }
    }

    /// <summary>
    /// The answer to a login: the player's token and member data. The other login answers have
    /// the same shape.
    /// </summary>
    internal class AnsNeoGuestLogin : XdrMessage
    {
        public AnsHeader header = new AnsHeader();
        public string token;
        public MemberData memberData = new MemberData();

        public override int Kind
        {
            get { return 101; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Text(ref token);
            stream.Part(memberData);
        }
    }

    internal class AnsToastGuestLogin : AnsNeoGuestLogin
    {
        public override int Kind
        {
            get { return 102; }
        }
    }

    internal class AnsNeoLoginByOAuth : AnsNeoGuestLogin
    {
        public override int Kind
        {
            get { return 103; }
        }
    }

    internal class AnsToastLoginByOAuth : AnsNeoGuestLogin
    {
        public override int Kind
        {
            get { return 104; }
        }
    }

    /// <summary>
    /// A logout answer carries its header alone.
    /// </summary>
    internal class AnsNeoLogout : XdrMessage
    {
        public AnsHeader header = new AnsHeader();

        public override int Kind
        {
            get { return 105; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
        }
    }

    internal class AnsToastLogout : AnsNeoLogout
    {
        public override int Kind
        {
            get { return 106; }
        }
    }

    /// <summary>
    /// The launching info, a JSON text.
    /// </summary>
    internal class AnsLoadLaunchingInfo : XdrMessage
    {
        public AnsHeader header = new AnsHeader();
        public string launchingInfo;

        public override int Kind
        {
            get { return 108; }
        }

        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Text(ref launchingInfo);
        }
    }
}
