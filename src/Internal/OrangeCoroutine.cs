using System.Collections;

namespace CaldaNix.Internal
{
    internal static class OrangeCoroutine
    {
        /// <summary>
        /// Starts the coroutine on the SDK's object, so it runs on the frame loop.
        /// </summary>
        public static void AddCoroutine(IEnumerator routine)
        {
            OrangeObject.Instance.StartCoroutine(routine);
        }
    }
}
