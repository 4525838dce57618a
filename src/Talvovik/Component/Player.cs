/*
 * Reads the player's nickname and photo URLs straight from PlayerInfo's static members on each
 * access, keeping no state of its own.
 */
namespace Talvovik.Component
{
    using CaldaNix.Internal;

    internal class Player : IPlayer
    {
        public string Nickname
        {
            get { return PlayerInfo.Nickname; }
        }

        public string PhotoUrl
        {
            get { return PlayerInfo.PhotoUrl; }
        }

        public string ThumbnailUrl
        {
            get { return PlayerInfo.ThumbnailUrl; }
        }
    }
}
