// Stand-in for the Google Play Games plug-in's data types that src's interfaces and delegates name
// (events, multiplayer, nearby, saved games, video, player stats). The game calls none of their
// members, so they carry none.
namespace GooglePlayGames.BasicApi
{
    public class PlayerStats
    {
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }

    public class TurnBasedMatch
    {
    }
}

namespace GooglePlayGames.BasicApi.Nearby
{
    public struct EndpointDetails
    {
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public struct SavedGameMetadataUpdate
    {
    }
}

namespace GooglePlayGames.BasicApi.Video
{
    public class VideoCapabilities
    {
    }

    public class VideoCaptureState
    {
    }
}

namespace GooglePlayGames
{
    // Platform set-up made from a client configuration (see src's IClientImpl).
    public class PlatformConfiguration
    {
    }

    // Source of the signed-in account's tokens (see src's IClientImpl).
    public interface TokenClient
    {
    }
}
