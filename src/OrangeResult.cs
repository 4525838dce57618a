namespace CaldaNix
{
    /// <summary>
    /// The outcome of a request. Code 0 is success; DetailCode carries the server's own status
    /// where there is one.
    /// </summary>
    public class OrangeResult
    {
        public OrangeResult(int code, string message = null, int detailCode = 0)
        {
            Code = code;
            Message = message;
            DetailCode = detailCode;
        }

        public int Code { get; private set; }

        public string Message { get; private set; }

        public int DetailCode { get; private set; }

        public bool IsSuccess()
        {
            return Code == OrangeException.ExceptionType.RESULT_SUCCESS;
        }
    }
}
