// Stand-in for the game itself, run as a fresh process would be: MelonLoader loads the mods, the
// game builds its two scenes (the main menu, and the world of a loaded save), loads a save in its
// own order, runs frames and the clock, and lets the player act. The console host and the tests
// drive it; Look tells what the screen would show.
using System;
using System.Collections.Generic;
using System.Linq;
using MelonLoader;
using ScheduleOne.AvatarFramework;
using ScheduleOne.Core.Weather;
using ScheduleOne.GameTime;
using ScheduleOne.Money;
using ScheduleOne.Networking;
using ScheduleOne.NPCs;
using ScheduleOne.PlayerScripts;
using ScheduleOne.Product;
using ScheduleOne.UI.MainMenu;
using ScheduleOne.Weather;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ScheduleOne;

public static class Game
{
    public const int FramesPerSecond = 30;
    public const float StartingCash = 100f;
    /// <summary>How far the player's hit reaches, and how far the player sees, in metres.</summary>
    public const float AttackReach = 30f, SightRange = 100f;

    internal static event Action onPreSceneChange, onPreLoad, onLoadComplete;

    public static bool InSave => SceneManager.ActiveScene == "Main";

    public static void Start(IEnumerable<string> modFiles)
    {
        // Nothing carries over from a previous start.
        SceneManager.Reset();
        Shader.Globals.Clear();
        MelonCoroutines.Reset();
        MelonPreferences.Reset();
        GameConsole.Reset();
        GameClock.Reset();
        MoneyManager.CashBalance = StartingCash;
        onPreSceneChange = onPreLoad = onLoadComplete = null;
        Time.time = Time.realtimeSinceStartup = 0f;
        Object.DontDestroyOnLoad(new GameObject("Lobby").AddComponent<Lobby>());

        MelonMod.LoadAll(modFiles);
        OpenMenu();
    }

    /// <summary>Loads the save, in the game's order.</summary>
    public static void Load()
    {
        onPreSceneChange?.Invoke();
        onPreLoad?.Invoke();
        NPCManager.NPCRegistry.Clear();
        // The scene is built within this call, so onLoadComplete runs with no frame passing after
        // the pre-load events; the game loads its scene over several frames.
        SceneManager.LoadScene(1, "Main", BuildMain);
        onLoadComplete?.Invoke();
    }

    /// <summary>Leaves the save for the main menu.</summary>
    public static void Menu()
    {
        onPreSceneChange?.Invoke();
        OpenMenu();
    }

    /// <summary>Plays this many seconds at a fixed frame rate, without real waiting.</summary>
    public static void Play(float seconds)
    {
        // Time moves in equal steps of 1/30 s, rounded to whole frames: 0.5 s plays 15 frames, and
        // anything under 1/60 s plays none. In Unity each frame's deltaTime follows real time and
        // varies.
        for (var frame = Mathf.RoundToInt(seconds * FramesPerSecond); frame > 0; frame--)
        {
            const float delta = 1f / FramesPerSecond;
            Time.deltaTime = Time.unscaledDeltaTime = delta;
            Time.time += delta;
            Time.realtimeSinceStartup += delta;
            if (InSave)
                GameClock.Advance(delta);
            // Only Update is called on each behaviour; Unity also calls LateUpdate on
            // MonoBehaviours, which this stub never does.
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour != null && behaviour.gameObject.activeInHierarchy)
                    behaviour.Update();
            MelonMod.Frame();
        }
    }

    public static void Goto(float x, float z) => Player.Local.transform.position = new Vector3(x, 0f, z);

    /// <summary>The player hits the nearest visible, living NPC in reach; null when there is none.</summary>
    public static NPC Attack(float damage)
    {
        var target = Around(AttackReach).FirstOrDefault(n => !n.Health.IsDead);
        target?.Health.TakeDamage(damage, true);
        return target;
    }

    /// <summary>The player is now under a product with this property; null for none.</summary>
    public static void Consume(string property) =>
        Player.Local.ConsumedProduct = property == null ? null : new ProductItemInstance(new PropertyItemDefinition(new Property(property)));

    public static string Look()
    {
        var lines = new List<string>();
        var player = Player.Local;
        if (InSave)
        {
            lines.Add($"Day {GameClock.ElapsedDays}, {GameClock.CurrentTime / 100:00}:{GameClock.CurrentTime % 100:00}");
            lines.Add($"You: at {player.transform.position}, health {player.Health:0}, cash {MoneyManager.CashBalance:0}" + (player.IsDead ? ", dead" : ""));
            foreach (var npc in Around(SightRange))
                lines.Add($"  {npc.FullName}: {Distance(npc):0.0} m, health {npc.Health.Health:0}/{npc.Health.MaxHealth:0}"
                    + (npc.Health.IsDead ? ", dead" : "") + (npc.IsPanicked ? ", panicked" : "")
                    + (npc.transform.children.Any(c => c.GetComponent<Light>() != null) ? ", glowing" : ""));
        }
        else
            lines.Add("Main menu");

        foreach (var text in Object.FindObjectsOfType<Text>())
            lines.Add($"Text {text.transform.parent?.gameObject.name}/{text.name}: {text.text}");
        foreach (var images in Object.FindObjectsOfType<RawImage>().GroupBy(i => i.name))
            lines.Add($"Image {images.Key} x{images.Count()}: alpha {images.First().color.a:0.00}, tallest {images.Max(i => i.rectTransform.sizeDelta.y):0}");

        if (InSave)
        {
            Color Global(string name) => Shader.GetGlobalColor(Shader.PropertyToID(name));
            lines.Add($"Sky: upper {Global("_SkyUpperColor")}, middle {Global("_SkyMiddleColor")}, lower {Global("_SkyLowerColor")}");
            lines.Add($"Moon: {Global("_MoonColor")}, size {Shader.GetGlobalFloat(Shader.PropertyToID("_MoonSize")):0.00}, "
                + $"light {EnvironmentManager.Instance._dayNightController._moonLight.color}");
            lines.Add($"Fog: {RenderSettings.fogColor}, density {RenderSettings.fogDensity:0.0000}; ambient {RenderSettings.ambientSkyColor}");
        }
        else
        {
            foreach (var light in Object.FindObjectsOfType<Light>())
                lines.Add($"Light {light.name}: {light.color}, intensity {light.intensity:0.00}");
            var avatar = Object.FindObjectOfType<MainMenuRig>().Avatar.Appearance;
            lines.Add($"Menu character: skin {avatar.SkinColor}, eye shadow {(avatar.EyeShadowVisible ? "on" : "off")}");
        }
        return string.Join(Environment.NewLine, lines);
    }

    // Visible NPCs within this many metres of the player, nearest first.
    private static IEnumerable<NPC> Around(float range) =>
        NPCManager.NPCRegistry.Where(n => n != null && n.isVisible && Distance(n) <= range).OrderBy(Distance);

    private static float Distance(NPC npc) => Vector3.Distance(npc.transform.position, Player.Local.transform.position);

    private static void OpenMenu()
    {
        NPCManager.NPCRegistry.Clear();
        SceneManager.LoadScene(0, "Menu", () =>
        {
            AddLight("Key light", new Color(1f, 0.94f, 0.82f), 1.2f);
            AddLight("Fill light", new Color(0.55f, 0.65f, 1f), 0.6f);
            RenderSettings.ambientLight = new Color(0.35f, 0.36f, 0.4f);
            var rig = new GameObject("MainMenuRig").AddComponent<MainMenuRig>();
            var avatar = new GameObject("Avatar");
            avatar.transform.SetParent(rig.transform, false);
            rig.Avatar = avatar.AddComponent<Avatar>();
            rig.Avatar.Appearance.SkinColor = new Color(0.78f, 0.6f, 0.48f);
        });
    }

    private static void AddLight(string name, Color color, float intensity)
    {
        var light = new GameObject(name).AddComponent<Light>();
        light.color = color;
        light.intensity = intensity;
    }

    // The world of a save at night: the environment, the local player, and townsfolk near them.
    private static void BuildMain()
    {
        var environment = new GameObject("EnvironmentManager").AddComponent<EnvironmentManager>();
        // The sky, moon and fog are set once to night colours and do not follow GameClock, unlike
        // the game's day-night cycle.
        environment._currentSkyState = new SkyState
        {
            SkyUpperColor = new Color(0.02f, 0.03f, 0.08f), SkyMiddleColor = new Color(0.05f, 0.07f, 0.15f),
            SkyLowerColor = new Color(0.1f, 0.12f, 0.2f), MoonColor = new Color(0.9f, 0.92f, 1f), MoonSize = 1f,
            MoonLightColor = new Color(0.6f, 0.68f, 0.9f), FogColor = new Color(0.08f, 0.09f, 0.13f), FogDensity = 0.01f,
            AmbientSkyColor = new Color(0.1f, 0.12f, 0.2f), AmbientEquatorColor = new Color(0.08f, 0.09f, 0.13f),
            AmbientGroundColor = new Color(0.04f, 0.04f, 0.05f),
        };
        var dayNight = new GameObject("DayNight");
        dayNight.transform.SetParent(environment.transform, false);
        var controller = environment._dayNightController = dayNight.AddComponent<DayNightController>();
        controller._skyRenderer = dayNight.AddComponent<Renderer>();
        controller._skyRenderer.sharedMaterial = new Material("_SkyUpperColor", "_SkyMiddleColor", "_SkyLowerColor", "_MoonColor", "_MoonSize");
        controller._moonLight = dayNight.AddComponent<Light>();
        controller._moonLight.type = LightType.Directional;
        environment.Apply();

        Player.Local = new GameObject("Player").AddComponent<Player>();

        // The world holds only these four townsfolk, at fixed places around the player.
        foreach (var (first, last, x, z) in new[] { ("Ada", "Vance", 6f, 3f), ("Ben", "Ortiz", -8f, 5f), ("Cleo", "Park", 4f, -10f), ("Dov", "Reyes", -12f, -9f) })
        {
            var person = new GameObject(first).AddComponent<NPC>();
            person.ID = "townsfolk_" + first.ToLowerInvariant();
            person.FullName = $"{first} {last}";
            person.IsSpawned = true;
            person.transform.position = new Vector3(x, 0f, z);
            NPCManager.NPCRegistry.Add(person);
        }
    }
}
