/*
 * Builds a serialized heartbeat request from the inherited header plus platform, game version and
 * SDK version packed into one JSON string.
 */
namespace CaldaNix.Internal.Protocol
{
    internal class HeartbeatMessage : Message
    {
        public HeartbeatMessage(long transactionID, int gameNo, long memberNo)
        {
            TransactionId = transactionID;
            GameNo = gameNo;
            PlayerMemberNo = memberNo;
        }

        public byte[] MakeReqHeartbeat(int osType, string gameVersion, string sdkVersion)
        {
            ReqHeartBeat2 reqData = new ReqHeartBeat2();
            SetReqHeader(ref reqData.header);
            // The three values travel as a single JSON field, not as separate body fields.
            reqData.extraDataInfo = JsonSerializer.SerializeJSONBIData(osType, gameVersion, sdkVersion);

            return Serialize(reqData);
        }
    }
}
