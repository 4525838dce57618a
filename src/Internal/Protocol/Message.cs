/*
 * Base for protocol messages. It fills request headers with a fixed protocol version, the
 * platform, game number, transaction id, member number and a local timezone string, and it checks
 * answer headers against the stored transaction id and a zero success status. It also turns
 * IMessage objects into bytes and back through BinaryWriter and BinaryReader over a MemoryStream.
 */
namespace CaldaNix.Internal.Protocol
{
    using CaldaNix.Internal.XDR;
    using System;
    using System.IO;

    internal class Message
    {
        protected readonly int RESULT_SUCCESS_SERVER_RESPONSE = 0;

        protected long TransactionId { get; set; }
        protected int GameNo { get; set; }
        protected long PlayerMemberNo { get; set; }

        protected Message() { }

        /// <summary>
        /// Builds UTC±hh:mm from the TimeSpan text: +09:00 prints as 09:00:00, whose two-character
        /// hour gets a plus, giving UTC+09:00; -05:00 prints as -05:00:00 and keeps its sign,
        /// giving UTC-05:00. Any other shape keeps the +00 and 00 defaults.
        /// </summary>
        private string GetUTCOffset()
        {
            TimeZone zone = TimeZone.CurrentTimeZone;
            string[] zoneString = zone.GetUtcOffset(DateTime.Now).ToString().Split(':');
            string hourString = "+00";
            string minuteString = "00";

            if (zoneString.Length > 2)
            {
                if (zoneString[0].Length == 2)
                {
                    hourString = "+" + zoneString[0];
                }
                else if (zoneString[0].Length == 3)
                {
                    hourString = zoneString[0];
                }

                if (zoneString[1].Length == 2)
                {
                    minuteString = zoneString[1];
                }
            }
            return string.Format("UTC{0}:{1}", hourString, minuteString);
        }

        private string GetTimeZoneJSONFormat()
        {
            return "{\"timezone\":\"" + GetUTCOffset() + "\"}";
        }

        /// <summary>
        /// Fixed protocol version 1.3.2; authTicket goes out empty and reserved carries the
        /// timezone JSON, such as {"timezone":"UTC+09:00"}.
        /// </summary>
        protected void SetReqHeader(ref ReqHeader req)
        {
            req.verMajor = 1;
            req.verMinor = 3;
            req.verProtocol = 2;

            req.osNo = (int)OrangeGameInfo.Platform;
            req.gameNo = this.GameNo;

            req.transactionId = this.TransactionId;
            req.memberNo = this.PlayerMemberNo;

            req.authTicket = "";
            req.reserved = this.GetTimeZoneJSONFormat();
        }

        /// <summary>
        /// The transaction id is checked before the status, so a mismatched answer gives
        /// DIFFERENT_TRANSACTION whatever its status; a nonzero status becomes RESULT_FAIL carrying
        /// the server code.
        /// </summary>
        protected OrangeResult CheckServerResponse(AnsHeader ans)
        {
            if (this.TransactionId != ans.transactionId)
            {
                OrangeLog.Debug(String.Format("The transaction ID is different. Req ID :{0}, Ans ID :{1}",
                    this.TransactionId, ans.transactionId));
                return new OrangeResult(OrangeException.ExceptionType.DIFFERENT_TRANSACTION);
            }

            if (ans.status != this.RESULT_SUCCESS_SERVER_RESPONSE)
            {
                OrangeLog.Debug(String.Format("Server response failure. Server error code : {0}", ans.status));
                return new OrangeResult(OrangeException.ExceptionType.RESULT_FAIL, null, ans.status);
            }

            return new OrangeResult(OrangeException.ExceptionType.RESULT_SUCCESS);
        }

        protected byte[] Serialize(IMessage req)
        {
            MemoryStream streamReq = new MemoryStream();
            BinaryWriter binaryWriterReq = new BinaryWriter(streamReq);
            req.Save(binaryWriterReq);

            // ToArray returns the written bytes alone, not the whole internal buffer.
            return streamReq.ToArray();
        }

        /// <summary>
        /// T needs a parameterless constructor; Load reads from the start of the whole array.
        /// </summary>
        protected T Deserialize<T>(byte[] response) where T : IMessage, new()
        {
            T rsp = new T();
            MemoryStream streamAns = new MemoryStream(response, 0, response.Length);
            BinaryReader binaryReaderAns = new BinaryReader(streamAns);
            rsp.Load(binaryReaderAns);

            return rsp;
        }
    }
}
