/*
 * Reads and writes the social profile straight through to the shared PlayerInfo.Instance, so every
 * Profile object sees the same values, and setting one changes them for every other.
 */
namespace Talvovik.Component
{
    using CaldaNix.Internal;

    internal class Profile : IProfile
    {
        public string SocialUserId
        {
            get { return PlayerInfo.Instance.SocialUserId; }
            set { PlayerInfo.Instance.SocialUserId = value; }
        }

        public string SocialName
        {
            get { return PlayerInfo.Instance.SocialName; }
            set { PlayerInfo.Instance.SocialName = value; }
        }

        public string SocialPhotoURL
        {
            get { return PlayerInfo.Instance.SocialPhotoURL; }
            set { PlayerInfo.Instance.SocialPhotoURL = value; }
        }
    }
}
