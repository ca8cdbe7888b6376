// Stand-in for MelonLoader: the mod base class, its info attribute, the logger and the loader
// itself, which finds each mod assembly's MelonInfo, creates that mod and forwards scene and frame
// calls to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; private set; }

        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnLateUpdate()
        {
        }

        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
        }

        /// <summary>The loaded mods, in load order.</summary>
        internal static readonly List<MelonMod> Registered = new();

        /// <summary>
        /// Loads each file as its own assembly, as a fresh process would, and starts every mod
        /// that declares a MelonInfo; then writes the preferences file if there is none yet.
        /// </summary>
        internal static void LoadAll(IEnumerable<string> files)
        {
            Registered.Clear();
            foreach (var file in files)
            {
                var assembly = Assembly.Load(File.ReadAllBytes(file));
                var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
                if (info == null)
                    continue;
                var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
                mod.LoggerInstance = new MelonLogger.Instance(info.Name);
                Registered.Add(mod);
                Console.WriteLine($"Loaded mod {info.Name} v{info.Version} by {info.Author}");
            }

            S1API.Internal.Modding.Attach(Registered.Select(m => m.GetType().Assembly).Distinct().ToList());
            Registered.ForEach(m => m.OnInitializeMelon());
            if (!File.Exists(MelonPreferences.FilePath))
                MelonPreferences.Save();
            SceneManager.sceneLoaded += (index, name) => Registered.ForEach(m => m.OnSceneWasInitialized(index, name));
        }

        /// <summary>MelonLoader's share of a frame, after the game's own Updates.</summary>
        internal static void Frame()
        {
            Registered.ForEach(m => m.OnUpdate());
            MelonCoroutines.Tick();
            Registered.ForEach(m => m.OnLateUpdate());
        }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            private readonly string _name;

            public Instance(string name) => _name = name;

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");

            public void Warning(string text) => Console.WriteLine($"[{_name}] [Warning] {text}");
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>UserData under the game's folder, which is the working folder.</summary>
        public static string UserDataDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
