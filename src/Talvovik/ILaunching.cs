using CaldaNix;

namespace Talvovik
{
    /// <summary>
    /// Loads the launching info, which must be done before login.
    /// </summary>
    public interface ILaunching
    {
        void LoadLaunchingInfo(OrangeDelegate callback);

        /// <summary>
        /// The launching state of the last launching info as a result: code 0 when the game may
        /// start.
        /// </summary>
        OrangeResult GetLaunchingState();
    }
}
