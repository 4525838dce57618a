/*
 * Fits LaunchingImpl to ILaunching by registering the callback with CallbackHandler and passing
 * what it returns to the base class's load.
 */
namespace Talvovik.Component
{
    using CaldaNix;
    using CaldaNix.Internal;

    internal class Launching : LaunchingImpl, ILaunching
    {
        public void LoadLaunchingInfo(OrangeDelegate callback)
        {
            LoadLaunchingInfo(CallbackHandler.AddCallback(callback));
        }

        public OrangeResult GetLaunchingState()
        {
            return GetLaunchingStateResult();
        }
    }
}
