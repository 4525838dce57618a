/*
 * Builds serialized login and logout requests for two backends, using the Neo and Toast request
 * types, and reads their answers. Each MakeReq method fills the shared header through
 * SetReqHeader, copies device and game settings from OrangeGameInfo into the BI block, sets the
 * fields for that call and serializes. Each CheckAns method deserializes the matching answer type
 * and turns its header into an OrangeResult. For logins it copies member data into the caller's
 * ref arguments only when that result is a success. The GameNo given to the constructor goes into
 * every login body.
 */
namespace CaldaNix.Internal.Protocol
{
    internal class AuthMessage : Message
    {
        public AuthMessage(long transactionID, int gameNo, long memberNo)
        {
            TransactionId = transactionID;
            GameNo = gameNo;
            PlayerMemberNo = memberNo;
        }

        #region private
        /// <summary>
        /// The runtime type of the object, not T, picks the branch, so the argument must be
        /// non-null, and any other type is left unchanged. The ref field is never reassigned; only
        /// the existing object's fields are written.
        /// </summary>
        private void SetOAuthData<T>(ref T oauthData, string appId, string appSecret, string token)
        {
            if (oauthData.GetType() == typeof(NeoLoginReqOAuthData))
            {
                NeoLoginReqOAuthData neoOAuthData = oauthData as NeoLoginReqOAuthData;
                neoOAuthData.consumerKey = appId;
                neoOAuthData.consumerKeySecret = appSecret;
                neoOAuthData.token = token;
            }
            else if (oauthData.GetType() == typeof(ToastLoginReqOAuthData))
            {
                ToastLoginReqOAuthData toastOAuthData = oauthData as ToastLoginReqOAuthData;
                toastOAuthData.consumerKey = appId;
                toastOAuthData.consumerKeySecret = appSecret;
                toastOAuthData.token = token;
            }
        }

        /// <summary>
        /// Dispatches the same way as SetOAuthData. Both branches write the same six values, read
        /// from OrangeGameInfo when the request is built, so later changes to those settings don't
        /// reach a request that is already serialized.
        /// </summary>
        private void SetBiData<T>(ref T biData)
        {
            if (biData.GetType() == typeof(NeoLoginReqBiData))
            {
                NeoLoginReqBiData neoBiData = biData as NeoLoginReqBiData;
                neoBiData.clientIP = OrangeGameInfo.LocalIpAddress;
                neoBiData.countryCode = OrangeGameInfo.CountryCode;
                neoBiData.gameClientVersion = OrangeGameInfo.GameVersion;
                neoBiData.osNo = (int)OrangeGameInfo.Platform;
                neoBiData.marketCode = OrangeGameInfo.MarketCode;
                neoBiData.gameUUID = OrangeGameInfo.ClientUdid;
            }
            else if (biData.GetType() == typeof(ToastLoginReqBiData))
            {
                ToastLoginReqBiData toastBiData = biData as ToastLoginReqBiData;
                toastBiData.clientIP = OrangeGameInfo.LocalIpAddress;
                toastBiData.countryCode = OrangeGameInfo.CountryCode;
                toastBiData.gameClientVersion = OrangeGameInfo.GameVersion;
                toastBiData.osNo = (int)OrangeGameInfo.Platform;
                toastBiData.marketCode = OrangeGameInfo.MarketCode;
                toastBiData.gameUUID = OrangeGameInfo.ClientUdid;
            }
        }
        #endregion

        /// <summary>
        /// The clientUuid argument is sent as clientUUID next to the BI block's gameUUID, which
        /// comes from OrangeGameInfo.ClientUdid, so the two can differ.
        /// </summary>
        public byte[] MakeReqNeoGuestLogin(string serviceDomain, string clientId, string clientUuid)
        {
            ReqNeoGuestLogin reqData = new ReqNeoGuestLogin();
            SetReqHeader(ref reqData.header);
            SetBiData<NeoLoginReqBiData>(ref reqData.biData);
            reqData.serviceDomain = serviceDomain;
            reqData.clientID = clientId;
            reqData.gameNo = GameNo;
            // The endpoint is fixed to "client" for every login body in this class.
            reqData.endpoint = "client";
            reqData.clientUUID = clientUuid;

            return Serialize(reqData);
        }

        public OrangeResult CheckAnsNeoGuestLogin(byte[] resBytes, ref long memberNo, ref string nickname, ref string photoURL, ref string thumbnailURL, ref string token)
        {
            AnsNeoGuestLogin ansData = Deserialize<AnsNeoGuestLogin>(resBytes);

            // CheckServerResponse reads only the header; the body fields are touched below only on
            // success.
            OrangeResult result = CheckServerResponse(ansData.header);
            // On failure the ref arguments keep whatever the caller passed in, so callers should
            // check the result before using them.
            if (result.IsSuccess())
            {
                token = ansData.token;
                memberNo = ansData.memberData.memberNo;
                nickname = ansData.memberData.nickname;
                photoURL = ansData.memberData.photoURL;
                thumbnailURL = ansData.memberData.thumbnailURL;
            }

            return result;
        }

        public byte[] MakeReqToastGuestLogin(string serviceDomain, string clientId, string oAuthProvider, string clientUuid)
        {
            ReqToastGuestLogin reqData = new ReqToastGuestLogin();
            SetReqHeader(ref reqData.header);
            SetBiData<ToastLoginReqBiData>(ref reqData.biData);
            reqData.serviceDomain = serviceDomain;
            reqData.clientID = clientId;
            reqData.gameNo = GameNo;
            reqData.endpoint = "client";
            // Unlike the Neo guest login, the Toast guest body also names an OAuth provider.
            reqData.oAuthProvider = oAuthProvider;
            reqData.clientUUID = clientUuid;

            return Serialize(reqData);
        }

        public OrangeResult CheckAnsToastGuestLogin(byte[] resBytes, ref long memberNo, ref string nickname, ref string photoURL, ref string thumbnailURL, ref string token)
        {
            AnsToastGuestLogin ansData = Deserialize<AnsToastGuestLogin>(resBytes);

            OrangeResult result = CheckServerResponse(ansData.header);
            if (result.IsSuccess())
            {
                token = ansData.token;
                memberNo = ansData.memberData.memberNo;
                nickname = ansData.memberData.nickname;
                photoURL = ansData.memberData.photoURL;
                thumbnailURL = ansData.memberData.thumbnailURL;
            }

            return result;
        }

        /// <summary>
        /// Takes nine strings: the first three are OAuth credentials, the next three are the
        /// routing fields plus the provider, and the last three describe the social profile.
        /// </summary>
        public byte[] MakeReqNeoLogin(string appId, string appSecret, string oAuthAccessToken,
            string serviceDomain, string clientId, string oAuthProvider,
            string socialUserId, string socialNickname, string socialPhotoURL)
        {
            ReqNeoLoginByOAuth reqData = new ReqNeoLoginByOAuth();
            SetReqHeader(ref reqData.header);
            // appId and appSecret become the consumer key and secret, and the access token becomes
            // the OAuth token.
            SetOAuthData<NeoLoginReqOAuthData>(ref reqData.oAuthData, appId, appSecret, oAuthAccessToken);
            SetBiData<NeoLoginReqBiData>(ref reqData.biData);
            reqData.serviceDomain = serviceDomain;
            reqData.clientID = clientId;
            reqData.gameNo = GameNo;
            reqData.endpoint = "client";
            reqData.oAuthProvider = oAuthProvider;
            // Only the Neo OAuth login sends the social profile; MakeReqToastLogin takes no
            // profile arguments.
            reqData.oAuthProfile.userID = socialUserId;
            reqData.oAuthProfile.nickname = socialNickname;
            reqData.oAuthProfile.profileImageURL = socialPhotoURL;

            return Serialize(reqData);
        }

        public OrangeResult CheckAnsNeoLogin(byte[] resBytes, ref long memberNo, ref string nickname, ref string photoURL, ref string thumbnailURL, ref string token)
        {
            AnsNeoLoginByOAuth ansData = Deserialize<AnsNeoLoginByOAuth>(resBytes);

            OrangeResult result = CheckServerResponse(ansData.header);
            if (result.IsSuccess())
            {
                token = ansData.token;
                memberNo = ansData.memberData.memberNo;
                nickname = ansData.memberData.nickname;
                photoURL = ansData.memberData.photoURL;
                thumbnailURL = ansData.memberData.thumbnailURL;
            }

            return result;
        }

        public byte[] MakeReqToastLogin(string appId, string appSecret, string oAuthAccessToken,
            string serviceDomain, string clientId, string oAuthProvider)
        {
            // Builds the same credential and BI blocks as MakeReqNeoLogin but with the Toast
            // types, which SetOAuthData and SetBiData recognise by runtime type.
            ReqToastLoginByOAuth reqData = new ReqToastLoginByOAuth();
            SetReqHeader(ref reqData.header);
            SetOAuthData<ToastLoginReqOAuthData>(ref reqData.oAuthData, appId, appSecret, oAuthAccessToken);
            SetBiData<ToastLoginReqBiData>(ref reqData.biData);
            reqData.serviceDomain = serviceDomain;
            reqData.clientID = clientId;
            reqData.gameNo = GameNo;
            reqData.endpoint = "client";
            reqData.oAuthProvider = oAuthProvider;

            return Serialize(reqData);
        }

        public OrangeResult CheckAnsToastLogin(byte[] resBytes, ref long memberNo, ref string nickname, ref string photoURL, ref string thumbnailURL, ref string token)
        {
            AnsToastLoginByOAuth ansData = Deserialize<AnsToastLoginByOAuth>(resBytes);

            OrangeResult result = CheckServerResponse(ansData.header);
            // Copies the same values as the other login answers: the token plus the four member
            // fields.
            if (result.IsSuccess())
            {
                token = ansData.token;
                memberNo = ansData.memberData.memberNo;
                nickname = ansData.memberData.nickname;
                photoURL = ansData.memberData.photoURL;
                thumbnailURL = ansData.memberData.thumbnailURL;
            }

            return result;
        }

        public byte[] MakeReqNeoLogout(string serviceDomain, string clientId, string token)
        {
            ReqNeoLogout reqData = new ReqNeoLogout();
            SetReqHeader(ref reqData.header);
            // Logout bodies carry the BI block and the token but no game number or endpoint.
            SetBiData<NeoLoginReqBiData>(ref reqData.biData);
            reqData.serviceDomain = serviceDomain;
            reqData.clientID = clientId;
            reqData.token = token;

            return Serialize(reqData);
        }

        public OrangeResult CheckAnsNeoLogout(byte[] resBytes)
        {
            AnsNeoLogout ansData = Deserialize<AnsNeoLogout>(resBytes);
            // A logout answer yields only the header's result; no body data is read.
            return CheckServerResponse(ansData.header);
        }

        public byte[] MakeReqToastLogout(string serviceDomain, string clientId, string token)
        {
            // Mirrors MakeReqNeoLogout with the Toast request and BI types.
            ReqToastLogout reqData = new ReqToastLogout();
            SetReqHeader(ref reqData.header);
            SetBiData<ToastLoginReqBiData>(ref reqData.biData);
            reqData.serviceDomain = serviceDomain;
            reqData.clientID = clientId;
            reqData.token = token;

            return Serialize(reqData);
        }

        public OrangeResult CheckAnsToastLogout(byte[] resBytes)
        {
            AnsToastLogout ansData = Deserialize<AnsToastLogout>(resBytes);
            // Works the same as CheckAnsNeoLogout, with the Toast answer type.
            return CheckServerResponse(ansData.header);
        }
    }
}
