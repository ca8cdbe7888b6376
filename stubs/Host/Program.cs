// Console host standing in for the game and MelonLoader: its working folder is the game's folder
// (UserData/ is made there), it starts the game with the mods in its Mods folder, and answers one
// typed line at a time until "quit" or the end of input. The stand-in library does the world's
// work; this only reads commands and prints what happens.
using System;
using System.Globalization;
using System.IO;
using ScheduleOne;
using ScheduleOne.GameTime;

Game.Start(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Mods"), "*.dll"));
Console.WriteLine("Main menu. Commands: load, menu, wait S, settime HHMM, sleep, goto X Z, attack N, consume [NAME], look, quit; anything else goes to the game's console.");

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    var inSaveOnly = words[0] is "settime" or "sleep" or "goto" or "attack" or "consume";
    if (inSaveOnly && !Game.InSave)
    {
        Console.WriteLine("Load a save first.");
        continue;
    }

    switch (words[0])
    {
        case "load":
            Game.Load();
            break;
        case "menu":
            Game.Menu();
            break;
        case "wait" when words.Length == 2 && Number(words[1], out var seconds) && seconds >= 0:
            Game.Play(seconds);
            break;
        case "settime" when words.Length == 2 && int.TryParse(words[1], out var time) && time / 100 < 24 && time % 100 < 60 && time >= 0:
            GameClock.SetTime(time);
            break;
        case "sleep":
            GameClock.Sleep();
            break;
        case "goto" when words.Length == 3 && Number(words[1], out var x) && Number(words[2], out var z):
            Game.Goto(x, z);
            break;
        case "attack" when words.Length == 2 && Number(words[1], out var damage):
            var target = Game.Attack(damage);
            Console.WriteLine(target == null ? $"No one within {Game.AttackReach} m." : $"You hit {target.FullName}.");
            break;
        case "consume":
            Game.Consume(words.Length > 1 ? words[1] : null);
            break;
        case "look":
            Console.WriteLine(Game.Look());
            break;
        default:
            if (inSaveOnly || words[0] is "wait" or "load" or "menu" or "look")
                Console.WriteLine($"Usage: {words[0]} takes other arguments; see README.md.");
            else
                GameConsole.Submit(line);
            break;
    }
}

static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
