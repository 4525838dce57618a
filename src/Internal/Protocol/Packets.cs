/*
 * Defines the wire layout of the sign-in protocol's messages. Each class lists its fields once in
 * Fields, and XdrStream runs that list either to write or to read, so the order of the calls is
 * the byte order on the wire. Requests come in Neo and Toast variants that share a generic base
 * and differ in Kind and sometimes in one trailing part. Every message goes out with its Kind
 * first, then its header.
 */
namespace CaldaNix.Internal.Protocol
{
    using CaldaNix.Internal.XDR;

    /// <summary>
    /// The client details that every login and logout request carries.
    /// </summary>
    internal class NeoLoginReqBiData : XdrPart
    {
        /// <summary>
        /// The fields go out in the order Fields lists them. A null string is written as empty, so
        /// the reader gets "" back, not null.
        /// </summary>
        public string clientIP;
        public string countryCode;
        public string gameClientVersion;
        public int osNo;
        public string marketCode;
        public string gameUUID;

        /// <summary>
        /// With every string empty, this part takes 24 bytes: five 4-byte string lengths with no
        /// padding, plus the 4-byte osNo.
        /// </summary>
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

    /// <summary>
    /// It adds no fields, so Toast client details are byte for byte the same as Neo ones. The type
    /// only selects which generic request it fills.
    /// </summary>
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

        /// <summary>
        /// A string is written as its length, its bytes and zero padding. A 5-byte token therefore
        /// takes 4 + 5 + 3 = 12 bytes.
        /// </summary>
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

    /// <summary>
    /// The social profile of a Neo OAuth login. ReqNeoLoginByOAuth writes it after all its other
    /// fields.
    /// </summary>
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
            // The member number is an 8-byte big-endian long, and reading rebuilds it one byte at
            // a time, most significant first.
            stream.Long(ref memberNo);
            stream.Text(ref nickname);
            stream.Text(ref photoURL);
            stream.Text(ref thumbnailURL);
        }
    }

    /// <summary>
    /// A guest login; T is the backend's own client details. The Toast request adds the OAuth
    /// provider.
    /// </summary>
    internal abstract class ReqGuestLogin<T> : XdrMessage where T : NeoLoginReqBiData, new()
    {
        /// <summary>
        /// Parts are created up front because Fields always passes them to Part, which calls their
        /// Fields; a null part would throw while the message is written or read.
        /// </summary>
        public ReqHeader header = new ReqHeader();
        /// <summary>
        /// new T() is the reason for T's new() constraint. Either client-details type gives the
        /// same bytes, because the Toast one adds nothing.
        /// </summary>
        public T biData = new T();
        public string serviceDomain;
        public string clientID;
        public int gameNo;
        public string endpoint;
        public string clientUUID;

        /// <summary>
        /// This order must match the server's byte for byte. The Toast request calls this first and
        /// then appends oAuthProvider after clientUUID.
        /// </summary>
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

    internal class ReqNeoGuestLogin : ReqGuestLogin<NeoLoginReqBiData>
    {
        /// <summary>
        /// The kind goes out ahead of the header, and it is what tells a Neo guest login (1) apart
        /// from a Toast one (2).
        /// </summary>
        public override int Kind
        {
            get { return 1; }
        }
    }

    internal class ReqToastGuestLogin : ReqGuestLogin<ToastLoginReqBiData>
    {
        public string oAuthProvider;

        public override int Kind
        {
            get { return 2; }
        }

        /// <summary>
        /// Calling base first puts oAuthProvider last on the wire. Calling it afterwards would
        /// place it ahead of the kind's header and shift every field after it.
        /// </summary>
        protected internal override void Fields(XdrStream stream)
        {
            base.Fields(stream);
            stream.Text(ref oAuthProvider);
        }
    }

    /// <summary>
    /// A login with an OAuth token; TOAuth and TBi are the backend's own types. The Neo request
    /// adds the social profile.
    /// </summary>
    internal abstract class ReqLoginByOAuth<TOAuth, TBi> : XdrMessage
        where TOAuth : NeoLoginReqOAuthData, new()
        where TBi : NeoLoginReqBiData, new()
    {
        public ReqHeader header = new ReqHeader();
        public TOAuth oAuthData = new TOAuth();
        public TBi biData = new TBi();
        public string serviceDomain;
        public string clientID;
        public int gameNo;
        public string endpoint;
        public string oAuthProvider;

        /// <summary>
        /// Unlike a guest login, this puts the OAuth data between the header and the client
        /// details, and it has no clientUUID.
        /// </summary>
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

    internal class ReqNeoLoginByOAuth : ReqLoginByOAuth<NeoLoginReqOAuthData, NeoLoginReqBiData>
    {
        public OAuthProfile oAuthProfile = new OAuthProfile();

        public override int Kind
        {
            get { return 3; }
        }

        /// <summary>
        /// The profile follows oAuthProvider. The Toast OAuth request ends at oAuthProvider because
        /// it has no profile.
        /// </summary>
        protected internal override void Fields(XdrStream stream)
        {
            base.Fields(stream);
            stream.Part(oAuthProfile);
        }
    }

    internal class ReqToastLoginByOAuth : ReqLoginByOAuth<ToastLoginReqOAuthData, ToastLoginReqBiData>
    {
        public override int Kind
        {
            get { return 4; }
        }
    }

    /// <summary>
    /// A logout; T is the backend's own client details.
    /// </summary>
    internal abstract class ReqLogout<T> : XdrMessage where T : NeoLoginReqBiData, new()
    {
        public ReqHeader header = new ReqHeader();
        public T biData = new T();
        public string serviceDomain;
        public string clientID;
        public string token;

        /// <summary>
        /// token comes last. A logout carries no gameNo or endpoint.
        /// </summary>
        protected internal override void Fields(XdrStream stream)
        {
            stream.Part(header);
            stream.Part(biData);
            stream.Text(ref serviceDomain);
            stream.Text(ref clientID);
            stream.Text(ref token);
        }
    }

    internal class ReqNeoLogout : ReqLogout<NeoLoginReqBiData>
    {
        public override int Kind
        {
            get { return 5; }
        }
    }

    internal class ReqToastLogout : ReqLogout<ToastLoginReqBiData>
    {
        public override int Kind
        {
            get { return 6; }
        }
    }

    /// <summary>
    /// Only a header and one string, under a single kind for both backends.
    /// </summary>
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
        /// <summary>
        /// Sent as one XDR string after the header. LaunchingMessage.MakeReqLoadLaunchingInfo fills
        /// both.
        /// </summary>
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

        /// <summary>
        /// Each answer's kind in this file is its request's kind plus 100. For example, a Neo guest
        /// login is 1, and its answer is 101.
        /// </summary>
        public override int Kind
        {
            get { return 101; }
        }

        /// <summary>
        /// The other three login answers inherit these fields and change only Kind. They therefore
        /// differ on the wire only in the first four bytes.
        /// </summary>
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

        /// <summary>
        /// A logout answer is read as its header alone, so whether the logout succeeded shows only
        /// in the status.
        /// </summary>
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
            // XdrStream never reads a string as null, so an empty launching text arrives as "".
            stream.Text(ref launchingInfo);
        }
    }
}
