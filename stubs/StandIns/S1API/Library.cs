// Stand-in for S1API (the modding library): the clock, cash, lifecycle, console and UI parts the
// mod uses, each forwarding to the game; and S1API's start-up, which registers the mods' console
// commands with the game's console and spawns their NPCs whenever a save loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ScheduleOne;
using ScheduleOne.GameTime;
using UnityEngine;
using UnityEngine.UI;

namespace S1API.GameTime
{
    public static class TimeManager
    {
        public static event Action OnHourPass
        {
            add => GameClock.onHourPass += value;
            remove => GameClock.onHourPass -= value;
        }

        /// <summary>Minutes slept.</summary>
        public static event Action<int> OnSleepEnd
        {
            add => GameClock.onSleepEnd += value;
            remove => GameClock.onSleepEnd -= value;
        }

        public static int CurrentTime => GameClock.CurrentTime;
        public static int ElapsedDays => GameClock.ElapsedDays;
    }
}

namespace S1API.Money
{
    public static class Money
    {
        public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false) =>
            ScheduleOne.Money.MoneyManager.ChangeCashBalance(amount, visualizeChange, playCashSound);
    }
}

namespace S1API.Lifecycle
{
    public static class GameLifecycle
    {
        public static event Action OnPreLoad
        {
            add => Game.onPreLoad += value;
            remove => Game.onPreLoad -= value;
        }

        public static event Action OnPreSceneChange
        {
            add => Game.onPreSceneChange += value;
            remove => Game.onPreSceneChange -= value;
        }

        public static event Action OnLoadComplete
        {
            add => Game.onLoadComplete += value;
            remove => Game.onLoadComplete -= value;
        }
    }
}

namespace S1API.Console
{
    public abstract class BaseConsoleCommand
    {
        public abstract string CommandWord { get; }
        public abstract string CommandDescription { get; }
        public abstract string ExampleUsage { get; }

        public abstract void ExecuteCommand(List<string> args);
    }
}

namespace S1API.UI
{
    public static class UIFactory
    {
        /// <summary>A panel with a background image, anchored to the box given or to its whole parent.</summary>
        public static GameObject Panel(string name, Transform parent, Color bgColor, Vector2 anchorMin, Vector2 anchorMax, bool fullAnchor = false)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>().color = bgColor;
            var rect = (RectTransform)go.transform;
            rect.anchorMin = fullAnchor ? Vector2.zero : anchorMin;
            rect.anchorMax = fullAnchor ? Vector2.one : anchorMax;
            return go;
        }

        /// <summary>A text on a child object of its own.</summary>
        public static Text Text(string name, string content, Transform parent, int fontSize, TextAnchor alignment, FontStyle style)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var text = go.AddComponent<Text>();
            text.text = content;
            text.fontSize = fontSize;
            text.alignment = alignment;
            text.fontStyle = style;
            return text;
        }
    }
}

namespace S1API.Internal
{
    internal static class Modding
    {
        /// <summary>Run by the loader once the mods are loaded and before they start.</summary>
        internal static void Attach(List<Assembly> mods)
        {
            var types = mods.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract).ToList();
            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(Console.BaseConsoleCommand))))
            {
                var command = (Console.BaseConsoleCommand)Activator.CreateInstance(type);
                GameConsole.Register(command.CommandWord, command.ExecuteCommand);
            }

            var npcs = types.Where(t => t.IsSubclassOf(typeof(Entities.NPC))).ToList();
            // Subscribed before any mod starts, so the NPCs exist when the mods hear the load end.
            Game.onLoadComplete += () => Entities.NPC.SpawnAll(npcs);
        }
    }
}
