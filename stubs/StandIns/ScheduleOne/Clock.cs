// Stand-in for the game's (ScheduleOne) clock, cash balance and console. The clock runs one game
// minute a real second while a save is loaded, fires an event each hour, and sleeping runs it to
// 07:00 with an event when sleep ends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScheduleOne.GameTime
{
    public static class GameClock
    {
        private static double _seconds;

        /// <summary>Time of day as HHMM, such as 2130.</summary>
        public static int CurrentTime { get; private set; }
        public static int ElapsedDays { get; private set; }

        public static event Action onHourPass;
        /// <summary>Minutes slept.</summary>
        public static event Action<int> onSleepEnd;

        public static void SetTime(int time) => CurrentTime = time;

        public static void Sleep()
        {
            var minutes = 0;
            do
            {
                Minute();
                minutes++;
            } while (CurrentTime != 700);
            onSleepEnd?.Invoke(minutes);
        }

        internal static void Advance(float seconds)
        {
            for (_seconds += seconds; _seconds >= 1 - 1e-6; _seconds--)
                Minute();
        }

        internal static void Reset()
        {
            CurrentTime = 700;
            ElapsedDays = 0;
            _seconds = 0;
            onHourPass = null;
            onSleepEnd = null;
        }

        private static void Minute()
        {
            int hour = CurrentTime / 100, minute = CurrentTime % 100 + 1;
            if (minute == 60)
            {
                minute = 0;
                hour++;
            }
            if (hour == 24)
            {
                hour = 0;
                ElapsedDays++;
            }
            CurrentTime = hour * 100 + minute;
            if (minute == 0)
                onHourPass?.Invoke();
        }
    }
}

namespace ScheduleOne.Money
{
    public static class MoneyManager
    {
        public static float CashBalance { get; internal set; }

        public static void ChangeCashBalance(float change, bool visualizeChange = true, bool playCashSound = false) => CashBalance += change;
    }
}

namespace ScheduleOne
{
    /// <summary>The game's console: a typed line is split into its command word and arguments.</summary>
    public static class GameConsole
    {
        private static readonly Dictionary<string, Action<List<string>>> Commands = new(StringComparer.OrdinalIgnoreCase);

        public static void Submit(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0)
                return;
            if (Commands.TryGetValue(words[0], out var run))
                run(words.Skip(1).ToList());
            else
                System.Console.WriteLine($"Unknown command '{words[0]}'.");
        }

        internal static void Register(string word, Action<List<string>> run) => Commands[word] = run;

        internal static void Reset() => Commands.Clear();
    }
}
