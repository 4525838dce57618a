namespace CaldaNix
{
    /// <summary>
    /// The result codes of the SDK. They stay clear of the launching codes (1 and 100 to 112).
    /// </summary>
    public class OrangeException
    {
        public static class ExceptionType
        {
            public const int RESULT_SUCCESS = 0;
            public const int RESULT_FAIL = 1001;
            public const int REQUEST_TIMEOUT = 1002;
            public const int DIFFERENT_TRANSACTION = 1003;
            public const int DUPLICATED_REQUEST = 1004;
            public const int FORBIDDEN_PARAMETER_ERROR = 1005;
            public const int AUTH_FAILED = 1006;
        }

        /// <summary>
        /// Statuses of the sign-in server, which a RESULT_FAIL carries as its DetailCode.
        /// </summary>
        public static class ErrorType
        {
            public const int STOP_USER_PLAYER = 2001;
        }
    }
}
