// Stand-in for Unity's UnityEngine.SocialPlatforms interfaces (sign-in and achievements service): the user and achievement shapes UnityEngine.Social answers with.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }
}

// The game imports Unity's Game Center namespace and uses nothing in it.
namespace UnityEngine.SocialPlatforms.GameCenter
{
    internal static class NamespacePlaceholder { }
}
