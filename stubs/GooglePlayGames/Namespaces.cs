// Stand-in for Google Play Games' GooglePlayGames.OurUtils and GooglePlayGames.BasicApi.Multiplayer namespaces: the game imports them and uses nothing in them.
namespace GooglePlayGames.OurUtils
{
    internal static class NamespacePlaceholder { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    internal static class NamespacePlaceholder { }
}
