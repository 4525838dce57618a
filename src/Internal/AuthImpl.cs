/*
 * Runs guest login, token login and logout against one of two backends, chosen by
 * OrangeGameInfo.IsToastGame, each as a coroutine queued on OrangeCoroutine. Each public entry
 * registers the caller's callback with CallbackHandler and passes the returned handle down the
 * chain, so the result comes back to that callback through Deliver. Requests poll their OrangeLink
 * or WWW once a frame until it is done or OrangeGameInfo.RequestTimeout seconds pass. Login
 * answers then go through OnRequestLogin, which stores player and token data, and OnLogin, which
 * marks the session live. The loginState field is shared by all logins of an instance: it is set
 * to waiting before a login starts and to completed in OnLogin, and while it is waiting any
 * further login is refused.
 */
namespace CaldaNix.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    using static TalvovikUtil;
    using Talvovik;
    using CaldaNix.Internal.Protocol;
    using CaldaNix.Internal.Network;

    public class AuthImpl
    {
        /// <summary>
        /// Starts a guest login identified by OrangeGameInfo.ClientUdid; the uuid argument only
        /// takes effect when it is non-empty, so a null or empty uuid keeps whatever id is already
        /// stored.
        /// </summary>
        protected internal void HspGuestLogin(
           object callback, string uuid = null)
        {
            // The callback is registered before the duplicate check so that even a rejected call
            // has a handle to answer through.
            long handle = CallbackHandler.AddCallback(callback);

            // A second login while one is waiting is rejected right away, through its own
            // callback alone, so the running login keeps its state.
            if (loginState == ProcessStatus.STATE_WAIT)
            {
                Deliver(handle, new OrangeResult(OrangeException.ExceptionType.DUPLICATED_REQUEST));
                return;
            }

            // Set before any coroutine is queued; the guest chain ends in OnLogin, which sets it
            // to completed and so frees the guard for the next login.
            loginState = ProcessStatus.STATE_WAIT;

            if (!String.IsNullOrEmpty(uuid))
                OrangeGameInfo.ClientUdid = uuid;
            OrangeGameInfo.LoginType = LoginType.GUEST;
            // Stays false until OnLogin sees a successful result, so a failed login leaves the
            // player logged out.
            OrangeGameInfo.IsLoggedIn = false; // initialize

            // The guest request goes to the backend that IsToastGame names; logout later reads the
            // same flag.
            if (OrangeGameInfo.IsToastGame)
                OrangeCoroutine.AddCoroutine(this.RequestToastGuestLogin(handle));
            else
                OrangeCoroutine.AddCoroutine(this.RequestNeoGuestLogin(handle));
        }

        /// <summary>
        /// Logs in with an external token from datas["accessToken"]. FACEBOOK outside a Toast game
        /// goes to RequestNeoLogin; HANGAME on Standalone goes straight to RequestToastLogin; every
        /// other case first trades the token at the Toast auth URL in AuthenticateToToast, which
        /// then goes on to RequestToastLogin.
        /// </summary>
        protected internal void HspLogin(LoginType loginType, IDictionary<string, string> datas, object callback)
        {
            long handle = CallbackHandler.AddCallback(callback);

            if (loginState == ProcessStatus.STATE_WAIT)
            {
                Deliver(handle, new OrangeResult(OrangeException.ExceptionType.DUPLICATED_REQUEST));
                return;
            }

            loginState = ProcessStatus.STATE_WAIT;
            OrangeGameInfo.LoginType = loginType;
            OrangeGameInfo.IsLoggedIn = false; // initialize

            string domain = null;
            string appId = null;
            string appSecret = null;
            string token = null;

            // A missing accessToken fails through OnLogin rather than Deliver, so loginState moves
            // to completed and the next login is allowed.
            if (!datas.TryGetValue("accessToken", out token))
            {
                OnLogin(handle, new OrangeResult(OrangeException.ExceptionType.FORBIDDEN_PARAMETER_ERROR));
                return;
            }

            // Login types other than FACEBOOK and HANGAME leave domain, appId and appSecret null
            // and still go to the external auth step, as FACEBOOK does in a Toast game.
            switch (loginType)
            {
                case LoginType.FACEBOOK:
                    domain = "facebook";
                    appId = LaunchingInfo.FBAppId;
                    appSecret = LaunchingInfo.FBAppSecret;

                    // A game that is not a Toast game sends the token to the Neo login, which
                    // carries the Facebook app id and secret itself.
                    if (!OrangeGameInfo.IsToastGame)
                    {
                        OrangeCoroutine.AddCoroutine(this.RequestNeoLogin(handle, token));
                        return;
                    }
                    break;
                case LoginType.HANGAME:
                    domain = "hangame";
                    appId = LaunchingInfo.HGAppId;
                    appSecret = LaunchingInfo.HGAppSecret;

                    if (OrangeGameInfo.Platform == Platform.Standalone)
                    {
                        // On Standalone the token is sent straight to RequestToastLogin, skipping
                        // the auth URL step, and datas must also hold gameInfoString because it is
                        // read with the indexer rather than TryGetValue.
                        OrangeGameInfo.GameInfoString = datas["gameInfoString"];
                        OrangeCoroutine.AddCoroutine(this.RequestToastLogin(handle, token));
                        return;
                    }

                    break;
            }

            // Passes the caller's token; on success AuthenticateToToast swaps it for the access
            // token found in the auth response.
            OrangeCoroutine.AddCoroutine(AuthenticateToToast(handle,
                domain, LaunchingInfo.ClientId, appId, appSecret, token));
        }

        /// <summary>
        /// Logout has no duplicate guard and does not touch loginState. It goes to the backend
        /// that the login chose by OrangeGameInfo.IsToastGame.
        /// </summary>
        protected internal void HspLogout(object callback)
        {
            long handle = CallbackHandler.AddCallback(callback);

            if (OrangeGameInfo.IsToastGame)
                OrangeCoroutine.AddCoroutine(this.RequestToastLogout(handle));
            else
                OrangeCoroutine.AddCoroutine(this.RequestNeoLogout(handle));
        }

        /// <summary>
        /// Guest login on the Neo backend. The out fields stay at 0 and null unless the answer is
        /// parsed, and OnRequestLogin copies them only on success.
        /// </summary>
        IEnumerator RequestNeoGuestLogin(long handle)
        {
            AuthMessage authMessage = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] req = authMessage.MakeReqNeoGuestLogin(
                OrangeGameInfo.ServiceDomain,
                LaunchingInfo.ClientId,
                OrangeGameInfo.ClientUdid);

            OrangeLink orangeLink = new OrangeLink(req);

            // Elapsed time sums Time.deltaTime, so the limit counts seconds of frame time: with a
            // timeout of 10 at 60 frames a second the loop yields about 600 times before giving
            // up.
            float elapsedTime = 0.0f;
            while (orangeLink.IsDone == false &&
                elapsedTime < OrangeGameInfo.RequestTimeout)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result = null;
            long memberNo = 0;
            string nickname = null;
            string photo = null;
            string thumbnail = null;
            string token = null;

            // IsDone is checked again because the loop also ends on timeout; only a finished link
            // has bytes to parse.
            if (orangeLink.IsDone)
                result = authMessage.CheckAnsNeoGuestLogin(orangeLink.Bytes, ref memberNo, ref nickname, ref photo, ref thumbnail, ref token);
            else
                result = new OrangeResult(OrangeException.ExceptionType.REQUEST_TIMEOUT, null, 0);

            OnRequestLogin(handle, memberNo, nickname, photo, thumbnail, token, result);
        }

        /// <summary>
        /// Neo login with a Facebook token; the request carries the Facebook app id and secret
        /// together with the social id, name and photo URL already held in PlayerInfo.Instance.
        /// </summary>
        IEnumerator RequestNeoLogin(long handle, string accessToken)
        {
            AuthMessage authMessage = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] req = authMessage.MakeReqNeoLogin(
                LaunchingInfo.FBAppId,
                LaunchingInfo.FBAppSecret,
                accessToken,
                OrangeGameInfo.ServiceDomain,
                LaunchingInfo.ClientId,
                OrangeGameInfo.OAuthProvider,
                PlayerInfo.Instance.SocialUserId,
                PlayerInfo.Instance.SocialName,
                PlayerInfo.Instance.SocialPhotoURL);

            OrangeLink orangeLink = new OrangeLink(req);

            float elapsedTime = 0.0f;
            while (orangeLink.IsDone == false &&
                elapsedTime < OrangeGameInfo.RequestTimeout)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result = null;
            long memberNo = 0;
            string nickname = null;
            string photo = null;
            string thumbnail = null;
            string token = null;

            if (orangeLink.IsDone)
                result = authMessage.CheckAnsNeoLogin(orangeLink.Bytes, ref memberNo, ref nickname, ref photo, ref thumbnail, ref token);
            else
                result = new OrangeResult(OrangeException.ExceptionType.REQUEST_TIMEOUT, null, 0);

            OnRequestLogin(handle, memberNo, nickname, photo, thumbnail, token, result);
        }

        /// <summary>
        /// Logs out of the Neo backend with the token saved by the last successful login.
        /// </summary>
        IEnumerator RequestNeoLogout(long handle)
        {
            AuthMessage authMessage = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] req = authMessage.MakeReqNeoLogout(
                OrangeGameInfo.ServiceDomain,
                LaunchingInfo.ClientId,
                OrangeGameInfo.Token);

            OrangeLink orangeLink = new OrangeLink(req);

            float elapsedTime = 0.0f;
            while (orangeLink.IsDone == false &&
                elapsedTime < OrangeGameInfo.RequestTimeout)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result = null;

            if (orangeLink.IsDone)
                result = authMessage.CheckAnsNeoLogout(orangeLink.Bytes);
            else
                result = new OrangeResult(OrangeException.ExceptionType.REQUEST_TIMEOUT, null, 0);

            OnLogout(handle, result);
        }

        /// <summary>
        /// Toast guest login; unlike the Neo guest request it also sends
        /// OrangeGameInfo.OAuthProvider.
        /// </summary>
        IEnumerator RequestToastGuestLogin(long handle)
        {
            AuthMessage authMessage = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] req = authMessage.MakeReqToastGuestLogin(
                OrangeGameInfo.ServiceDomain,
                LaunchingInfo.ClientId,
                OrangeGameInfo.OAuthProvider, OrangeGameInfo.ClientUdid);

            OrangeLink orangeLink = new OrangeLink(req);

            float elapsedTime = 0.0f;
            while (orangeLink.IsDone == false &&
                elapsedTime < OrangeGameInfo.RequestTimeout)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result = null;
            long memberNo = 0;
            string nickname = null;
            string photo = null;
            string thumbnail = null;
            string token = null;

            if (orangeLink.IsDone)
                result = authMessage.CheckAnsToastGuestLogin(orangeLink.Bytes, ref memberNo, ref nickname, ref photo, ref thumbnail, ref token);
            else
                result = new OrangeResult(OrangeException.ExceptionType.REQUEST_TIMEOUT, null, 0);

            OnRequestLogin(handle, memberNo, nickname, photo, thumbnail, token, result);
        }

        /// <summary>
        /// Toast login with a token; its first two arguments are the game number as text and null,
        /// where RequestNeoLogin passes the Facebook app id and secret.
        /// </summary>
        IEnumerator RequestToastLogin(long handle, string accessToken)
        {
            AuthMessage authMessage = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] req = authMessage.MakeReqToastLogin(
                OrangeGameInfo.GameNo.ToString(),
                null,
                accessToken,
                OrangeGameInfo.ServiceDomain,
                LaunchingInfo.ClientId,
                OrangeGameInfo.OAuthProvider);

            OrangeLink orangeLink = new OrangeLink(req);

            float elapsedTime = 0.0f;
            while (orangeLink.IsDone == false &&
                elapsedTime < OrangeGameInfo.RequestTimeout)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result = null;
            long memberNo = 0;
            string nickname = null;
            string photo = null;
            string thumbnail = null;
            string token = null;

            if (orangeLink.IsDone)
                result = authMessage.CheckAnsToastLogin(orangeLink.Bytes, ref memberNo, ref nickname, ref photo, ref thumbnail, ref token);
            else
                result = new OrangeResult(OrangeException.ExceptionType.REQUEST_TIMEOUT, null, 0);

            OnRequestLogin(handle, memberNo, nickname, photo, thumbnail, token, result);
        }

        /// <summary>
        /// Toast logout, sending the token saved by the last successful login.
        /// </summary>
        IEnumerator RequestToastLogout(long handle)
        {
            AuthMessage authMessage = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] req = authMessage.MakeReqToastLogout(
                OrangeGameInfo.ServiceDomain,
                LaunchingInfo.ClientId,
                OrangeGameInfo.Token);

            OrangeLink orangeLink = new OrangeLink(req);

            float elapsedTime = 0.0f;
            while (orangeLink.IsDone == false &&
                elapsedTime < OrangeGameInfo.RequestTimeout)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result = null;

            if (orangeLink.IsDone)
                result = authMessage.CheckAnsToastLogout(orangeLink.Bytes);
            else
                result = new OrangeResult(OrangeException.ExceptionType.REQUEST_TIMEOUT, null, 0);

            OnLogout(handle, result);
        }

        /// <summary>
        /// Trades an external token for a Toast access token: requests the Toast auth URL and, if
        /// the response text holds an accessToken, starts RequestToastLogin with it.
        /// </summary>
        IEnumerator AuthenticateToToast(long handle,
           string domain, string clientId,
           string appId, string appSecret, string accessToken)
        {
            // useAgreement is always false from here, so the query carries agreeYn=N.
            string authenticationUri = MakeUriForToastAuth(
                false,
                domain,
                clientId,
                appId,
                appSecret,
                accessToken);

            WWW www = new WWW(authenticationUri);

            float elapsedTime = 0.0f;
            while (www.isDone == false &&
                elapsedTime < OrangeGameInfo.RequestTimeout)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            string token = null;
            OrangeResult result = null;

            if (www.isDone)
            {
                // A transport error and a response without accessToken both give AUTH_FAILED; only
                // running out of time gives REQUEST_TIMEOUT.
                if (www.error == null)
                {
                    token = ExtractToastAccessToken(www.text);
                    if (token != null)
                    {
                        // The chain goes on in a new coroutine and this one ends without calling
                        // OnLogin, so loginState stays waiting until RequestToastLogin finishes.
                        OrangeCoroutine.AddCoroutine(this.RequestToastLogin(handle, token));

                        yield break;
                    }
                    else
                        result = new OrangeResult(OrangeException.ExceptionType.AUTH_FAILED);
                }
                else
                    result = new OrangeResult(OrangeException.ExceptionType.AUTH_FAILED);
            }
            else
                result = new OrangeResult(OrangeException.ExceptionType.REQUEST_TIMEOUT);

            // Failures end the attempt here; OnLogin releases loginState and clears
            // GameInfoString.
            OnLogin(handle, result);
        }

        private enum ProcessStatus
        {
            STATE_INITIATE = 0,
            STATE_WAIT,
            STATE_COMPLETED
        }
        /// <summary>
        /// STATE_INITIATE holds only before the first login; after that the field moves between
        /// STATE_WAIT and STATE_COMPLETED, and only STATE_WAIT blocks a new login.
        /// </summary>
        private ProcessStatus loginState = ProcessStatus.STATE_INITIATE;

        /// <summary>
        /// Ends a login attempt and sets loginState to completed on success and failure alike, so a
        /// failed login does not block the next one.
        /// </summary>
        private void OnLogin(long handle, OrangeResult result)
        {
            loginState = ProcessStatus.STATE_COMPLETED;

            if (result.IsSuccess())
            {
                // Set first: each session coroutine runs at once up to its first wait, and ends
                // there if the player is not signed in.
                OrangeGameInfo.IsLoggedIn = true;
                HeartbeatManager.StartSendHeartbeat();
                // Ticket renewal runs only for a Hangame login on Standalone, the same case that
                // skips the auth URL step in HspLogin.
                if (OrangeGameInfo.LoginType == LoginType.HANGAME && OrangeGameInfo.Platform == Platform.Standalone)
                {
                    TicketRenewalManager.StartRenewTicket();
                }
                // The login type's enum name in lower case, so LoginType.GUEST is stored as guest.
                OrangeGameInfo.LoggedInType = OrangeGameInfo.LoginType.ToString().ToLower();
            }
            else
            {
                // A failed login drops any gameInfoString that HspLogin set for this attempt.
                OrangeGameInfo.GameInfoString = "";
            }

            Deliver(handle, result);
        }

        /// <summary>
        /// Only a successful logout clears session state; on failure the player stays logged in and
        /// the callback just gets the result.
        /// </summary>
        private void OnLogout(long handle, OrangeResult result)
        {
            if (result.IsSuccess())
            {
                OrangeGameInfo.IsLoggedIn = false;
                OrangeGameInfo.LoggedInType = "";
                PlayerInfo.Instance.Clear();
                OrangeGameInfo.AuthTicket = "";
                OrangeGameInfo.GameInfoString = "";
                OrangeLink.Close();
            }

            Deliver(handle, result);
        }

        /// <summary>
        /// Calls the callback registered under the handle once and removes it.
        /// </summary>
        private void Deliver(long handle, OrangeResult result)
        {
            // A handle with no entry, or an entry that is not an OrangeDelegate, leads to no call.
            OrangeDelegate callback = CallbackHandler.GetCallback(handle) as OrangeDelegate;
            if (callback != null)
            {
                callback(result);
                CallbackHandler.RemoveCallback(handle);
            }
        }

        /// <summary>
        /// Applies a login answer: on success copies member number, nickname and image URLs into
        /// PlayerInfo, stores the token, and builds OrangeGameInfo.AuthTicket from it and the
        /// client id. A STOP_USER_PLAYER detail is only logged. In every case OnLogin then finishes
        /// the attempt.
        /// </summary>
        private void OnRequestLogin(
            long handle,
            long memberNo,
            string nickname,
            string photo,
            string thumbnail,
            string token,
            OrangeResult result)
        {
            if (result.IsSuccess())
            {
                PlayerInfo.MemberNo = memberNo;
                PlayerInfo.Nickname = nickname;
                PlayerInfo.PhotoUrl = photo;
                PlayerInfo.ThumbnailUrl = thumbnail;

                OrangeGameInfo.Token = token;

                OrangeGameInfo.AuthTicket = OrangeGameInfo.MakeAuthTicket(
                    token,
                    LaunchingInfo.ClientId);
            }
            else if (result.Code == OrangeException.ExceptionType.RESULT_FAIL &&
                result.DetailCode == OrangeException.ErrorType.STOP_USER_PLAYER)
                OrangeLog.Debug("Player is a punished user");

            OnLogin(handle, result);
        }

        /// <summary>
        /// Parses the text from the first '{' to the last '}' inclusive, so text wrapped around the
        /// JSON is ignored: for cb({...}) only {...} is read. Returns null when there is no such
        /// span or no accessToken key.
        /// </summary>
        private string ExtractToastAccessToken(string authData)
        {
            string accessToken = null;

            int start = authData.IndexOf('{');
            int end = authData.LastIndexOf('}');
            if (start != -1 && end != -1)
            {
                string json = authData.Substring(start, end - start + 1);
                Dictionary<string, string> dic = JsonSerializer.DeserializeJSONToastAuthInfo(json);
                dic.TryGetValue("accessToken", out accessToken);
            }

            return accessToken;
        }

        /// <summary>
        /// Builds the tokenLogin.nhn address under LaunchingInfo.ToastAuthUrl, with the agreement
        /// flag, social domain, client ids, app secret and token as query values.
        /// </summary>
        private string MakeUriForToastAuth(bool useAgreement,
            string domain,
            string clientId,
            string appId,
            string appSecret,
            string token)
        {
            string agreement = useAgreement ? "Y" : "N";

            TalvovikUtil.Uri uri = new TalvovikUtil.Uri(LaunchingInfo.ToastAuthUrl);
            uri.AddPath("tokenLogin.nhn");
            uri.AddQueryString("agreeYn", agreement);
            uri.AddQueryString("snsCd", domain);
            uri.AddQueryString("clientId", LaunchingInfo.ClientId);
            uri.AddQueryString("snsClientId", appId);
            uri.AddQueryString("snsClientSecret", appSecret);
            uri.AddQueryString("snsToken", token);

            return uri.ToString();
        }
    }
}
