namespace Talvovik
{
    /// <summary>
    /// The player's social profile, which an OAuth login sends along with its token.
    /// </summary>
    public interface IProfile
    {
        string SocialUserId { get; set; }

        string SocialName { get; set; }

        string SocialPhotoURL { get; set; }
    }
}
