/*
 * Declares the fixed header that opens every request after its kind. Its fields are listed once
 * and used both to write and to read.
 */
namespace CaldaNix.Internal.XDR
{
    /// <summary>
    /// The header of every request.
    /// </summary>
    internal class ReqHeader : XdrPart
    {
        public int verMajor;
        public int verMinor;
        public int verProtocol;
        public int osNo;
        public int gameNo;
        public long transactionId;
        public long memberNo;
        public string authTicket;
        public string reserved;

        protected internal override void Fields(XdrStream stream)
        {
            stream.Int(ref verMajor);
            stream.Int(ref verMinor);
            stream.Int(ref verProtocol);
            stream.Int(ref osNo);
            stream.Int(ref gameNo);
            stream.Long(ref transactionId);
            stream.Long(ref memberNo);
            // The number fields before this line take 5 × 4 + 2 × 8 = 36 bytes. A null or empty
            // authTicket and reserved add 4 bytes each, which makes 44 bytes.
            stream.Text(ref authTicket);
            stream.Text(ref reserved);
        }
    }
}
