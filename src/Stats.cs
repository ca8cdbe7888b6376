using System;
using System.IO;

namespace PrineTia
{
    // The player's record, counted while the dead are out. Kills and nights survived add up every
    // night; the nightly tally resets at nightfall. Saved to a file of its own, so the record
    // follows the player, not the save.
    internal static class Stats
    {
        private sealed class Record
        {
            public int Nights { get; set; }
            public int BloodMoons { get; set; }
            public int Kills { get; set; }
            public int BestNight { get; set; }
        }

        private static Record _record = new Record();
        private static int _tonight;
        private static bool _night;
        private static bool _died;

        /// <summary>
        /// Kept under UserData rather than in the game save, so it is shared across saves.
        /// </summary>
        private static string FilePath =>
            Path.Combine(MelonLoader.Utils.MelonEnvironment.UserDataDirectory, "PrineTia", "stats.json");

        // Reads the record from the last session. Works with no save loaded.
        public static void Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    // A file that deserialises to null, such as the literal "null", starts a fresh
                    // record. Only IOException is caught, so a malformed file is not handled here.
                    _record = Json.Read<Record>(File.ReadAllText(FilePath)) ?? new Record();
                }
            }
            catch (IOException e)
            {
                Core.Log.Warning("Could not read survival stats: " + e.Message + ". Starting fresh.");
            }
        }

        /// <summary>
        /// Clears the per-night tally and death flag. The lifetime totals in _record are kept.
        /// </summary>
        public static void NightStart()
        {
            _night = true;
            _died = false;
            _tonight = 0;
        }

        public static void Kill()
        {
            // Kills outside a tracked night, including those after Abandon, count toward neither
            // tonight nor the total.
            if (!_night)
            {
                return;
            }

            _tonight++;
            _record.Kills++;
        }

        public static void Died() => _died = true;

        // Ends the night: updates the record, saves it and announces the tally after the delay.
        public static void Dawn(bool bloodMoon, float delay)
        {
            // Guards against a second Dawn or a Dawn with no NightStart, which would otherwise
            // count the same night twice.
            if (!_night)
            {
                return;
            }

            _night = false;
            // Best night is updated even when the player died, so a deadly night can still set the
            // record.
            if (_tonight > _record.BestNight)
            {
                _record.BestNight = _tonight;
            }

            // Only nights survived count toward Nights and BloodMoons.
            if (!_died)
            {
                _record.Nights++;
                if (bloodMoon)
                {
                    _record.BloodMoons++;
                }
            }

            Save();
            // The message is chosen after Save, so the totals it shows are the ones just written.
            Hud.AnnounceAfter(delay, _died ? Strings.Fallen(_tonight, _record.Kills)
                : Strings.Survived(_tonight, _record.Nights, _record.Kills, _record.BestNight), false);
        }

        // The save was left mid-night.
        public static void Abandon()
        {
            if (!_night)
            {
                return;
            }

            _night = false;
            Save();
        }

        private static void Save()
        {
            try
            {
                // Creates the PrineTia folder on first save. Only IO and permission failures are
                // swallowed.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, Json.Write(_record));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Core.Log.Warning("Could not save survival stats: " + e.Message);
            }
        }
    }
}
