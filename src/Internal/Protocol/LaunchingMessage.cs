namespace CaldaNix.Internal.Protocol
{
    /// <summary>
    /// Builds the launching info request from its query, and reads the launching info, a JSON
    /// text, from the answer.
    /// </summary>
    internal class LaunchingMessage : Message
    {
        public LaunchingMessage(long transactionID)
        {
            TransactionId = transactionID;
            GameNo = OrangeGameInfo.GameNo;
            PlayerMemberNo = PlayerInfo.MemberNo;
        }

        public byte[] MakeReqLoadLaunchingInfo(string query)
        {
            ReqLoadLaunchingInfo reqData = new ReqLoadLaunchingInfo();
            SetReqHeader(ref reqData.header);
            reqData.query = query;

            return Serialize(reqData);
        }

        /// <summary>
        /// The response is written only when the header check succeeds.
        /// </summary>
        public OrangeResult CheckAnsLoadLaunchingInfo(byte[] resBytes, ref string response)
        {
            AnsLoadLaunchingInfo ansData = Deserialize<AnsLoadLaunchingInfo>(resBytes);

            OrangeResult result = CheckServerResponse(ansData.header);
            if (result.IsSuccess())
                response = ansData.launchingInfo;

            return result;
        }
    }
}
