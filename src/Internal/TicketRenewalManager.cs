/*
 * Keeps the login ticket fresh with a coroutine that parses OrangeGameInfo.GameInfoString into
 * key/value pairs. While the player is logged in, it waits one renewal interval and posts the
 * member number, game id, access token and web identifier to the renewal server. On success it
 * writes the new token and web ticket back into GameInfoString, Token and AuthTicket, and the next
 * round sends those new values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CaldaNix.Internal
{
    internal class TicketRenewalManager
    {
        public static void StartRenewTicket()
        {
            OrangeCoroutine.AddCoroutine(RenewTicket());
        }

        public static IEnumerator RenewTicket()
        {
            string memberNo = null;
            string gameId = null;
            string accessToken = null;
            string webIdentifier = null;
            // Every '&'-separated segment must contain '=' and each key may appear only once,
            // because Substring with -1 and Dictionary.Add on a repeated key both throw. For
            // "P0=12&P1=g", memberNo becomes "12" and gameId becomes "g".
            string[] parameters = OrangeGameInfo.GameInfoString.Split('&');
            Dictionary<string, string> parameterDic = new Dictionary<string, string>();
            foreach (string parameter in parameters)
            {
                int equalPos = parameter.IndexOf('=');
                string key = parameter.Substring(0, equalPos);
                string val = parameter.Substring(equalPos + 1);

                if (key.Equals("P0"))
                    memberNo = val;
                else if (key.Equals("P1"))
                    gameId = val;
                else if (key.Equals("P4"))
                    accessToken = val;
                else if (key.Equals("P8"))
                    webIdentifier = val;

                parameterDic.Add(key, val);
            }

            while (true)
            {
                // If any of the four values is missing or empty, the coroutine stops without
                // sending. The check runs again each round because a success replaces the token
                // and web identifier.
                if (string.IsNullOrEmpty(memberNo) || string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(webIdentifier))
                {
                    OrangeLog.Error("Failed to renew game infos. invalid parameter.");
                    break;
                }

                float renewalInterval = 0;
                while (renewalInterval < OrangeGameInfo.RenewalInterval)
                {
                    if (OrangeGameInfo.IsLoggedIn == false)
                        yield break;

                    renewalInterval += UnityEngine.Time.deltaTime;
                    yield return null;
                }

                WWWForm form = new WWWForm();
                form.AddField("memberno", memberNo);
                form.AddField("gameid", gameId);
                form.AddField("accesstoken", accessToken);
                form.AddField("webidentifier", webIdentifier);
                WWW renewalReq = new WWW(OrangeGameInfo.TicketRenewalServerAddress, form);

                // There is no timeout here: the coroutine waits as long as the request takes, and
                // logout is not checked meanwhile.
                while (renewalReq.isDone == false)
                {
                    yield return null;
                }

                if (String.IsNullOrEmpty(renewalReq.error) && !String.IsNullOrEmpty(renewalReq.text))
                {
                    OrangeLog.Debug("ticket renewal success.");
                    Dictionary<string, string> keyValues = JsonSerializer.DeserializeTicketRenewalData(renewalReq.text);
                    // Both keys must be present in the answer; a missing one throws out of the
                    // coroutine.
                    accessToken = keyValues["accessToken"];
                    webIdentifier = keyValues["webTicket"];
                    parameterDic["P4"] = accessToken;
                    parameterDic["P8"] = webIdentifier;

                    // Rebuilds the string from every parsed pair, so keys this code doesn't read
                    // are kept. The pairs follow the dictionary's enumeration order.
                    StringBuilder strBuilder = new StringBuilder();
                    foreach (var keyvalue in parameterDic)
                    {
                        if (strBuilder.Length != 0)
                            strBuilder.Append("&");
                        strBuilder.Append(string.Format("{0}={1}", keyvalue.Key, keyvalue.Value));
                    }
                    OrangeGameInfo.GameInfoString = strBuilder.ToString();
                    OrangeGameInfo.Token = accessToken;
                    OrangeGameInfo.AuthTicket = OrangeGameInfo.MakeAuthTicket(accessToken, LaunchingInfo.ClientId);
                    OrangeLog.Debug("renewed game info string.");
                }
                else
                {
                    if (!string.IsNullOrEmpty(renewalReq.error))
                        OrangeLog.Info("Failed to get response of renewing game infos. error:" + renewalReq.error);
                    // A failed round only logs; the loop goes on to the next interval with the old
                    // token.
                    OrangeLog.Error("Failed to renew game infos.");
                }
            }
        }
    }
}
