namespace CaldaNix.Internal
{
    /// <summary>
    /// The signed-in player, and the social profile that an OAuth login sends.
    /// </summary>
    internal class PlayerInfo
    {
        public static readonly PlayerInfo Instance = new PlayerInfo();

        public static long MemberNo { get; set; }
        public static string Nickname { get; set; }
        public static string PhotoUrl { get; set; }
        public static string ThumbnailUrl { get; set; }

        public string SocialUserId { get; set; }
        public string SocialName { get; set; }
        public string SocialPhotoURL { get; set; }
        /// <summary>
        /// Empty leaves the language out of the launching query.
        /// </summary>
        public string Language { get; set; } = "";

        /// <summary>
        /// Forgets the signed-in player and the social profile. The language stays.
        /// </summary>
        public void Clear()
        {
            MemberNo = 0;
            Nickname = null;
            PhotoUrl = null;
            ThumbnailUrl = null;
            SocialUserId = null;
            SocialName = null;
            SocialPhotoURL = null;
        }
    }
}
