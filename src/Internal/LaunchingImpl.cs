/*
 * Fetches launch settings from a server and turns the stored launch state into a result code.
 * LoadLaunchingInfo starts a coroutine that builds an escaped query, sends it through OrangeLink
 * and checks the link once per frame until it finishes or the wait reaches
 * OrangeGameInfo.RequestTimeout. It then parses the answer into the static LaunchingInfo and
 * passes the outcome to the callback registered under the handle. GetLaunchingStateResult reads
 * LaunchingInfo.State, so it gives a meaningful answer only after a load has filled it.
 */
using System;
using System.Collections;
using UnityEngine;
using CaldaNix.Internal.Protocol;
using CaldaNix.Internal.Network;
using Talvovik;

namespace CaldaNix.Internal {
	public class LaunchingImpl {
		enum LaunchingState {
			STATE_LAUNCHING_NON_STATE = -1,
			STATE_LAUNCHING_OK = 0,
			STATE_LAUNCHING_GAMEINFO_FAIL = 1,
			STATE_LAUNCHING_CLIENT_VERSION_FAIL = 2,
			STATE_LAUNCHING_CLIENT_LATEST_VERSION_EXIST = 3,
			STATE_LAUNCHING_DRAMETOR_INSPECTION = 4,
			STATE_LAUNCHING_GAME_INSPECTION = 8,
			STATE_LAUNCHING_PLATFORM_INSPECTION = 10,
			STATE_LAUNCHING_RESOURCE_UPDATE_FAIL = 20,
			STATE_LAUNCHING_BLOCKED_DEVICE = 91,
			STATE_LAUNCHING_NOT_USABLE_DEVICE = 92,
			STATE_LAUNCHING_SERVICE_CLOSED = 98,
			STATE_LAUNCHING_INTERNAL_ERROR = 99,
		}

		protected internal OrangeResult GetLaunchingStateResult()
		{
			// Enum.Parse accepts a member name or a numeric string; a number with no matching
			// member still parses and falls to default, while an unknown name or null throws.
			LaunchingState state = (LaunchingState)Enum.Parse(typeof(LaunchingState), LaunchingInfo.State);
			OrangeResult result = null;
			switch (state)
			{
				case LaunchingState.STATE_LAUNCHING_OK:
					result = new OrangeResult(OrangeException.ExceptionType.RESULT_SUCCESS, null, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_GAMEINFO_FAIL :
					// States 1 to 4 map to 101 to 104 by adding 100.
					result = new OrangeResult((int)LaunchingState.STATE_LAUNCHING_GAMEINFO_FAIL + 100, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_CLIENT_VERSION_FAIL:
					result = new OrangeResult((int)LaunchingState.STATE_LAUNCHING_CLIENT_VERSION_FAIL + 100, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_CLIENT_LATEST_VERSION_EXIST:
					result = new OrangeResult((int)LaunchingState.STATE_LAUNCHING_CLIENT_LATEST_VERSION_EXIST + 100, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_DRAMETOR_INSPECTION:
					result = new OrangeResult((int)LaunchingState.STATE_LAUNCHING_DRAMETOR_INSPECTION + 100, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_GAME_INSPECTION:
					// From here the codes simply continue in sequence instead of adding 100, so
					// state 8 gives 105 and state 99 gives 111.
					result = new OrangeResult(105, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_PLATFORM_INSPECTION:
					result = new OrangeResult(106, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_RESOURCE_UPDATE_FAIL:
					result = new OrangeResult(107, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_BLOCKED_DEVICE:
					result = new OrangeResult(108, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_NOT_USABLE_DEVICE:
					result = new OrangeResult(109, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_SERVICE_CLOSED:
					result = new OrangeResult(110, LaunchingInfo.StateMessage, 0);
					break;

				case LaunchingState.STATE_LAUNCHING_INTERNAL_ERROR:
					result = new OrangeResult(111, LaunchingInfo.StateMessage, 0);
					break;

				default:
					// Reached for STATE_LAUNCHING_NON_STATE (-1) and for any numeric state without
					// a member, always with this fixed message.
					result = new OrangeResult(112, "Unknown Launching Error", 0);
					break;

			}

			return result;
		}

		protected internal void LoadLaunchingInfo(long handle)
		{
			OrangeCoroutine.AddCoroutine(RequestLoadLaunchingInfo(handle));
		}

		IEnumerator RequestLoadLaunchingInfo(long handle)
		{
            LaunchingMessage message = new LaunchingMessage(handle);

			string query = GetLaunchingQuery(
									OrangeGameInfo.GameNo,
									OrangeGameInfo.GameVersion,
									PlayerInfo.Instance.Language,
									OrangeGameInfo.SdkVersion,
									(int)OrangeGameInfo.Platform,
									SystemInfo.operatingSystem,
									OrangeGameInfo.ClientUdid);
			byte[] bytes = message.MakeReqLoadLaunchingInfo(query);

			OrangeLink link = new OrangeLink(bytes, false, true);
			// Elapsed time is summed from Time.deltaTime, so the timeout counts frame time in
			// seconds rather than wall-clock time.
			float elapsedTime = 0.0f;
			while (true) {
				if (link.IsDone == true)
					break;
				else if (elapsedTime >= OrangeGameInfo.RequestTimeout)
					break;

				elapsedTime += Time.deltaTime;
				yield return null;
			}

            OrangeResult result = null;
			// A timeout leaves IsDone false, so a timeout and a transport error both end in code
			// 1.
			if (link.IsDone == true && link.Error == null)
			{
                string response = null;
				result = message.CheckAnsLoadLaunchingInfo(link.Bytes, ref response);
				if (result.IsSuccess() == true) {
					OrangeLog.Debug (string.Format ("Launching info : {0}", response));
					LaunchingInfo.SetLaunchingInfos (response);

					// A reply that parses can still carry a server error; a nonempty Error
					// replaces the success result with code 100, and Convert.ToInt32 throws if
					// Error is not numeric.
					if (!String.IsNullOrEmpty(LaunchingInfo.Error))
						result = new OrangeResult(100, LaunchingInfo.ErrorMessage, Convert.ToInt32(LaunchingInfo.Error));
				}
			}
            else
			{
				result = new OrangeResult(1, null, 0);
			}

			OnLoadLaunchingInfo(handle, result);
		}

		private void OnLoadLaunchingInfo(long handle, OrangeResult result)
		{
            // The service domain is copied only on success, so a failed load leaves the earlier
            // domain in place.
            if (result.IsSuccess() == true)
            {
                OrangeGameInfo.ServiceDomain = LaunchingInfo.ServiceDomain;
            }

			// The callback runs at most once and is then unregistered; if none is registered for
			// the handle, the result is dropped.
			OrangeDelegate callback = CallbackHandler.GetCallback(handle) as OrangeDelegate;
			if (callback != null)
			{
				callback(result);
				CallbackHandler.RemoveCallback(handle);
			}
		}

		private string GetLaunchingQuery(int gameNo, string gameVer, string language, string sdkVer, int osType, string osVer, string udid)
		{
			string languageKey = "";
			// An empty language leaves the parameter out entirely, and a null language would throw
			// here.
			if (!language.Equals(""))
				languageKey = "&language=" + language;

			string query = string.Format(
							"/getLaunchingInfos.json?gameNo={0}&gameClientVersion={1}&platformSdkVersion={2}&osType={3}&osVersion={4}{5}&udid={6}",
							gameNo, gameVer, sdkVer, osType, osVer, languageKey, udid);
			// EscapeUriString keeps ?, & and = as they are, so the parameters stay separate, but
			// it encodes characters such as spaces, for example an osVersion with spaces gets %20.
			return Uri.EscapeUriString(query);
		}
	}
}
