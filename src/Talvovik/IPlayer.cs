namespace Talvovik
{
    /// <summary>
    /// The signed-in player.
    /// </summary>
    public interface IPlayer
    {
        string Nickname { get; }

        string PhotoUrl { get; }

        string ThumbnailUrl { get; }
    }
}
