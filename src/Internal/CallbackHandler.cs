/*
 * Keeps callbacks in one static table keyed by a random transaction id, so a caller can store one,
 * pass the long handle along, and later fetch or drop it.
 */
using System.Collections.Generic;

namespace CaldaNix.Internal
{
    internal class CallbackHandler
    {
        private static Dictionary<long, object> handlerDic = new Dictionary<long, object>();

        internal static long AddCallback(object callback)
        {
            long handle = TalvovikUtil.CreateTransactionId();
            // A null callback still gets a handle, which GetCallback then maps to null.
            if (callback != null && !handlerDic.ContainsKey(handle))
                handlerDic.Add(handle, callback);
            return handle;
        }

        public static object GetCallback(long handle)
        {
            if (handlerDic.ContainsKey(handle))
                return handlerDic[handle];
            return null;
        }

        public static void RemoveCallback(long handle)
        {
            if (handlerDic.ContainsKey(handle))
                handlerDic.Remove(handle);
        }
    }
}
