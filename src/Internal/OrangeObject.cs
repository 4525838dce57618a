using UnityEngine;

namespace CaldaNix.Internal
{
    /// <summary>
    /// The SDK's component on its own GameObject. The SDK's coroutines run on it.
    /// </summary>
    internal class OrangeObject : MonoBehaviour
    {
        public const string OBJECT_NAME = "OrangeObject";

        public static OrangeObject Instance { get; private set; }

        void Awake()
        {
            Instance = this;
        }
    }
}
