// Stand-in for Unity's scene management (UnityEngine.SceneManagement): switching scenes destroys
// every root object not kept by DontDestroyOnLoad, builds the new scene and reports it loaded.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    /// <summary>Build index and name of the scene just loaded.</summary>
    internal static event Action<int, string> sceneLoaded;

    internal static string ActiveScene { get; private set; }

    internal static void LoadScene(int buildIndex, string sceneName, Action build)
    {
        foreach (var go in GameObject.Live.Where(go => go.transform.parent is null && !go.kept).ToList())
            Object.Destroy(go);
        ActiveScene = sceneName;
        build();
        sceneLoaded?.Invoke(buildIndex, sceneName);
    }

    internal static void Reset()
    {
        sceneLoaded = null;
        foreach (var go in GameObject.Live.Where(go => go.transform.parent is null).ToList())
            Object.Destroy(go);
    }
}
