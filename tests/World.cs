using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelonLoader.Utils;
using ScheduleOne;
using ScheduleOne.GameTime;
using ScheduleOne.NPCs;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The mod keeps its state in static classes, and so does the game.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// The game with the mod, started as the host starts it (MelonLoader finds the mod by its
/// MelonInfo), in a UserData folder of its own, with the log captured.
/// </summary>
internal sealed class World : IDisposable
{
    /// <summary>The Halloween Blood Moon follows the real date, so tests turn it off.</summary>
    private const string Header = "[PrineTia]\nBloodMoonOnHalloween = false\n";

    private readonly StringWriter _log = new();

    /// <param name="preferences">Lines of the mod's preferences section; null for a first run.</param>
    public World(string preferences = "", bool load = true)
    {
        Directory.CreateDirectory(UserData);
        if (preferences != null)
            Write("MelonPreferences.cfg", Header + preferences);
        Start();
        if (load)
            Game.Load();
    }

    public string UserData { get; } = Path.Combine(Path.GetTempPath(), "prinetia-" + Guid.NewGuid().ToString("N"));
    public string Log => _log.ToString();

    public static ScheduleOne.PlayerScripts.Player Player => ScheduleOne.PlayerScripts.Player.Local;
    public static List<NPC> Risen => NPCManager.NPCRegistry.Where(n => n.ID.StartsWith("prinetia_zombie_") && n.isVisible).ToList();

    /// <summary>The centre banner and the infection meter, null while hidden.</summary>
    public static string Banner => Shown("Banner");
    public static string Meter => Shown("Infection");

    public void Start()
    {
        MelonEnvironment.UserDataDirectory = UserData;
        Console.SetOut(_log);
        Game.Start(new[] { Path.Combine(AppContext.BaseDirectory, "PrineTia.dll") });
    }

    /// <summary>Starts again with these preferences and loads the save.</summary>
    public void Restart(string preferences)
    {
        Write("MelonPreferences.cfg", Header + preferences);
        Start();
        Game.Load();
    }

    public void Type(string line) => GameConsole.Submit(line);

    /// <summary>What "zombies status" answers.</summary>
    public string Status()
    {
        var before = Log.Length;
        Type("zombies status");
        return Log.Substring(before);
    }
    public void Play(float seconds) => Game.Play(seconds);

    /// <summary>Sets the clock a second before the hour, then plays past it.</summary>
    public void Hour(int hour)
    {
        GameClock.SetTime((hour + 23) % 24 * 100 + 59);
        Play(1.1f);
    }

    public string Read(string path) => File.ReadAllText(Path.Combine(UserData, path));

    public void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(UserData, path)));
        File.WriteAllText(Path.Combine(UserData, path), text);
    }

    public static NPC Zombie(int number) => NPCManager.NPCRegistry.Single(n => n.ID == "prinetia_zombie_" + number);
    public static NPC Townsperson(string id) => NPCManager.NPCRegistry.Single(n => n.ID == "townsfolk_" + id);

    public static void StandBy(NPC npc) => Game.Goto(npc.transform.position.x, npc.transform.position.z);

    public void Dispose()
    {
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        Directory.Delete(UserData, true);
    }

    private static string Shown(string panel) =>
        Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.transform.parent.gameObject.name == panel)?.text;
}
