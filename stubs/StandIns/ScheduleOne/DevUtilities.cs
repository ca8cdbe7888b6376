// Stand-in for the game's (ScheduleOne) singletons and its lobby. An instance is whichever live
// object of the type the scene holds, so none is null.
using UnityEngine;

namespace ScheduleOne.DevUtilities
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance => FindObjectOfType<T>();
    }

    public class NetworkSingleton<T> : MonoBehaviour where T : NetworkSingleton<T>
    {
        public static T Instance => FindObjectOfType<T>();
        public static bool InstanceExists => Instance != null;
    }
}

namespace ScheduleOne.Networking
{
    /// <summary>Out of a lobby the game is single player, and so the host.</summary>
    public sealed class Lobby : DevUtilities.Singleton<Lobby>
    {
        public bool IsInLobby { get; set; }
        public bool IsHost { get; set; } = true;
    }
}
