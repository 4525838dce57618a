namespace CaldaNix.Internal.XDR
{
    /// <summary>
    /// The header of every answer: the request's transaction ID, and the server's status, 0 on
    /// success.
    /// </summary>
    internal class AnsHeader : XdrPart
    {
        public long transactionId;
        public int status;

        protected internal override void Fields(XdrStream stream)
        {
            stream.Long(ref transactionId);
            stream.Int(ref status);
        }
    }
}
