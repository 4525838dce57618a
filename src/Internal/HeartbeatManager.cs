/*
 * Runs an endless coroutine that, while the player stays logged in, waits one heartbeat interval
 * of frame time, sends a heartbeat request through OrangeLink and waits up to the request timeout
 * for it to finish. A timed-out send is only logged, and the loop then starts the next interval.
 */
using System.Collections;
using System.Collections.Generic;
using CaldaNix.Internal.Protocol;
using CaldaNix.Internal.Network;

namespace CaldaNix.Internal
{
    internal class HeartbeatManager
    {
        public static void StartSendHeartbeat()
        {
            OrangeCoroutine.AddCoroutine(SendHeartbeat());
        }

        public static IEnumerator SendHeartbeat()
        {
            while (true)
            {
                float heartbeatInterval = 0;
                // Login is checked only in this wait, so a logout ends the coroutine during the
                // interval, not while a send is pending.
                while (heartbeatInterval < OrangeGameInfo.HeartbeatInterval)
                {
                    if (OrangeGameInfo.IsLoggedIn == false)
                        yield break;

                    heartbeatInterval += UnityEngine.Time.deltaTime;
                    yield return null;
                }

                HeartbeatMessage req = new HeartbeatMessage(TalvovikUtil.CreateTransactionId(), OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
                byte[] reqBytes = req.MakeReqHeartbeat((int)OrangeGameInfo.Platform, OrangeGameInfo.GameVersion, OrangeGameInfo.SdkVersion);
                OrangeLink link = new OrangeLink(reqBytes, true, false);

                float timeout = 0;
                while (!link.IsDone && timeout < OrangeGameInfo.RequestTimeout)
                {
                    timeout += UnityEngine.Time.deltaTime;
                    yield return null;
                }
                if (!link.IsDone)
                    OrangeLog.Error("Failed to send heartbeat.");
            }
        }
    }
}
