/*
 * Reads the mod's MelonPreferences category once, in Load, into static properties that the rest of
 * the mod reads. Each numeric entry passes through Int or Float, which keep an in-range value and
 * otherwise log a warning and use the default. Hex does the same for the sky colour, and Kind
 * groups four such entries per zombie kind into the Kinds table. Two pairs are also checked
 * against each other after their own range checks. Load must run first: before it the properties
 * hold zero or default values, Kinds is empty, and DebugLogs and Enabled throw because their
 * entries are still null.
 */
using MelonLoader;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PrineTia
{
    internal static class Settings
    {
        // Zombie NPC prefabs are build-time, so the spawned zombies are fixed: one prefab per number.
        public const int PoolSize = 24;

        /// <summary>
        /// Set from the config entry trimmed and lower-cased, so " Es " reads as "es". Load does
        /// not check it against the supported codes, and until Load runs it stays "en".
        /// </summary>
        public static string Language { get; private set; } = "en";

        /// <summary>
        /// Created at the top of Load. Int, Float and Hex create their entries in it, so they can
        /// only be called after that line.
        /// </summary>
        private static MelonPreferences_Category _category;
        /// <summary>
        /// Kept, unlike the other entries, so DebugLogs and Enabled can read the live value and
        /// write changes back.
        /// </summary>
        private static MelonPreferences_Entry<bool> _debugLogs;
        private static MelonPreferences_Entry<bool> _enabled;

        // Every zombie's stats, one entry per kind: health, sight, speed, and a damage multiplier.
        public static readonly Dictionary<ZombieKind, KindStats> Kinds = new Dictionary<ZombieKind, KindStats>();

        /// <summary>
        /// Setting either property stores the value and saves the category to disk at once. The
        /// other settings have private setters and only change when Load runs.
        /// </summary>
        public static bool DebugLogs { get => _debugLogs.Value; set { _debugLogs.Value = value; _category.SaveToFile(false); } }
        public static bool Enabled { get => _enabled.Value; set { _enabled.Value = value; _category.SaveToFile(false); } }

        // Time of day, 24 h.
        public static int RiseHour { get; private set; }
        /// <summary>
        /// Load only rejects a DawnHour equal to RiseHour, so a dawn hour earlier than the rise
        /// hour, as in the defaults 21 and 6, is accepted.
        /// </summary>
        public static int DawnHour { get; private set; }
        public static int RiseChance { get; private set; }

        /// <summary>
        /// Capped at PoolSize (24) by Load. Anything below 1 or above the cap falls back to 12.
        /// </summary>
        public static int Zombies { get; private set; }

        // Metres from a player.
        public static float SpawnMinDistance { get; private set; }
        /// <summary>
        /// Each spawn distance is first range-checked to 5–200 on its own. Load then resets both to
        /// 20 and 80 if the maximum is below the minimum.
        /// </summary>
        public static float SpawnMaxDistance { get; private set; }
        public static float DespawnDistance { get; private set; }
        public static float Spacing { get; private set; }

        public static float Speed { get; private set; }
        public static int RespawnSeconds { get; private set; }

        // Health a player loses to one bite.
        public static int Damage { get; private set; }
        public static float AttackRange { get; private set; }

        // Zombies also chase and bite NPCs, cops included. They never bite each other.
        public static bool AttackNpcs { get; private set; }
        public static int NpcDamage { get; private set; }

        public static float AttackCooldown { get; private set; }

        // Cash for any player close to a zombie when it dies.
        public static float KillReward { get; private set; }
        public static float RewardRange { get; private set; }

        // Turning: every bite adds InfectionPerHit. Below 100 it bleeds away at
        // InfectionDecayPerHour a game hour, so a few bites heal on their own. At 100 it hurts a
        // little each hour until you sleep.
        public static float InfectionPerHit { get; private set; }
        /// <summary>
        /// Load allows 0 here, in which case no infection is lost between bites.
        /// </summary>
        public static float InfectionDecayPerHour { get; private set; }
        public static int InfectionDamage { get; private set; }

        // Blood Moons.
        public static int BloodMoonEvery { get; private set; }
        /// <summary>
        /// Bool entries such as this one are read straight from CreateEntry, with no range check or
        /// fallback.
        /// </summary>
        public static bool BloodMoonOnHalloween { get; private set; }
        public static int BloodMoonZombies { get; private set; }
        public static float BloodMoonSpeed { get; private set; }
        public static float BloodMoonDamage { get; private set; }

        // The dead rise: every human a zombie kills gets back up as one.
        public static bool BittenRise { get; private set; }
        public static float BittenRiseSeconds { get; private set; }

        // One giant boss zombie that walks on every Blood Moon.
        public static bool PatientZero { get; private set; }
        public static float PatientZeroReward { get; private set; }

        // Anyone under a product with the Zombifying effect is invisible to them.
        public static bool ZombifyingDisguise { get; private set; }

        // Blood Moons read as a horror night: thick fog, a blood-red sky that fades itself in at
        // nightfall and back out at dawn, and a huge moon.
        public static float BloodMoonFog { get; private set; }
        public static bool MenuTheme { get; private set; }
        public static bool BloodSky { get; private set; }
        /// <summary>
        /// Always opaque: TryHex builds it with the three-argument Color constructor, which sets
        /// alpha to 1.
        /// </summary>
        public static Color BloodSkyColor { get; private set; }
        public static float BloodSkyStrength { get; private set; }
        public static float BloodMoonSkyStrength { get; private set; }
        public static float BloodSkyFadeSeconds { get; private set; }
        public static float BloodMoonSize { get; private set; }

        // Creates the config file on first run, then reads it into these fields.
        public static void Load()
        {
            // The first argument is the category identifier used in the config file and the second
            // is its display name. Every entry below is created inside this category.
            _category = MelonPreferences.CreateCategory("PrineTia", "RENRENIA Infection");
            // The default given to CreateEntry is what a fresh config file gets. When the file
            // already holds a value, Value returns that value instead.
            _enabled = _category.CreateEntry("Enabled", true, description: "Zombies rise at night. Turn off to keep the mod installed but quiet.");
            _debugLogs = _category.CreateEntry("DebugLogs", false, description: "Log horde events to the MelonLoader console.");

            // Language files live in UserData/PrineTia/lang.
            Language = _category.CreateEntry("Language", "en", description: "Text language: en or es. Files are in UserData/PrineTia/lang.").Value.Trim().ToLowerInvariant();

            RiseHour = Int("RiseHour", 21, 0, 23, "Hour the dead rise (24-hour clock).");
            DawnHour = Int("DawnHour", 6, 0, 23, "Hour the dead go back to their graves.");
            // This check runs after both hours have passed their own 0–23 range check. Both are
            // replaced together, so for example 8 and 8 become 21 and 6.
            if (RiseHour == DawnHour)
            {
                Core.Log.Warning($"RiseHour and DawnHour are both {RiseHour}. Using 21 and 6.");
                RiseHour = 21;
                DawnHour = 6;
            }

            RiseChance = Int("RiseChance", 100, 0, 100, "Percent chance the dead rise on a normal night. Blood Moons always rise.");
            // The upper bound follows PoolSize, so changing the pool size changes both the limit
            // and the number shown in the description.
            Zombies = Int("Zombies", 12, 1, PoolSize, $"Zombies hunting at once on a normal night (most {PoolSize}).");

            SpawnMinDistance = Float("SpawnMinDistance", 20f, 5f, 200f, "Closest a zombie rises to a player, in metres.");
            SpawnMaxDistance = Float("SpawnMaxDistance", 80f, 5f, 200f, "Furthest a zombie rises from a player, in metres.");
            // Both values are replaced even if only one looks wrong: a minimum of 100 with a
            // maximum of 50 becomes 20 and 80.
            if (SpawnMaxDistance < SpawnMinDistance)
            {
                Core.Log.Warning($"SpawnMaxDistance ({SpawnMaxDistance}) is below SpawnMinDistance ({SpawnMinDistance}). Using 20 and 80.");
                SpawnMinDistance = 20f;
                SpawnMaxDistance = 80f;
            }

            DespawnDistance = Float("DespawnDistance", 130f, 20f, 500f, "Zombies further than this from every player sink and rise again nearer.");
            Spacing = Float("Spacing", 15f, 0f, 100f, "Fewest metres between zombies when they rise, so the horde spreads out.");

            Speed = Float("Speed", 0.45f, 0.1f, 2f, "Base zombie walk speed (1 = normal pedestrian). Each type multiplies this.");
            RespawnSeconds = Int("RespawnSeconds", 45, 5, 3600, "Seconds before a killed zombie rises again.");

            Damage = Int("Damage", 8, 0, 100, "Health a zombie bite takes from a player. Each type multiplies this.");
            AttackRange = Float("AttackRange", 1.6f, 0.5f, 5f, "Reach of a zombie bite, in metres.");
            AttackNpcs = _category.CreateEntry("AttackNpcs", true, description: "Zombies also hunt and bite NPCs, cops included. They never attack each other.").Value;
            NpcDamage = Int("NpcDamage", 40, 0, 100, "Health a zombie bite takes from an NPC. Each type multiplies this.");
            AttackCooldown = Float("AttackCooldown", 1.5f, 0.2f, 30f, "Seconds between bites from the same zombie.");

            KillReward = Float("KillReward", 40f, 0f, 100000f, "Cash for every player near a zombie when it dies.");
            RewardRange = Float("RewardRange", 20f, 1f, 200f, "Players this close to a dying zombie get the reward.");

            InfectionPerHit = Float("InfectionPerHit", 12f, 0f, 100f, "Infection added by each bite, out of 100.");
            InfectionDecayPerHour = Float("InfectionDecayPerHour", 4f, 0f, 100f, "Infection lost each in-game hour while below 100.");
            InfectionDamage = Int("InfectionDamage", 5, 0, 100, "Health lost each in-game hour while fully infected. Sleep cures it.");

            // 0 is within range and, per the description, turns Blood Moons off. The upper bound
            // is 365.
            BloodMoonEvery = Int("BloodMoonEvery", 7, 0, 365, "Every this many nights is a Blood Moon (0 = never).");
            BloodMoonOnHalloween = _category.CreateEntry("BloodMoonOnHalloween", true, description: "Every night is a Blood Moon on 31 October (real date).").Value;
            BloodMoonZombies = Int("BloodMoonZombies", PoolSize, 1, PoolSize, "Zombies hunting at once on a Blood Moon.");
            BloodMoonSpeed = Float("BloodMoonSpeed", 0.7f, 0.1f, 2f, "Zombie walk speed on a Blood Moon.");
            BloodMoonDamage = Float("BloodMoonDamage", 1.5f, 0.1f, 10f, "Bite damage multiplier on a Blood Moon.");

            // Per-kind health, sight, speed and damage.
            Kind(ZombieKind.Shambler, 100, 2f, 1f, 1f);
            Kind(ZombieKind.Nightwalker, 50, 12f, 1.6f, 0.6f);
            Kind(ZombieKind.Hunter, 100, 8f, 1.2f, 1.2f);
            Kind(ZombieKind.Brute, 200, 4f, 0.7f, 2f);
            Kind(ZombieKind.PatientZero, 1000, 15f, 0.9f, 3f);

            BittenRise = _category.CreateEntry("BittenRise", true, description: "NPCs killed by a zombie get back up as zombies.").Value;
            BittenRiseSeconds = Float("BittenRiseSeconds", 6f, 0f, 120f, "Seconds before a bitten NPC rises.");

            PatientZero = _category.CreateEntry("PatientZero", true, description: "Patient Zero, a giant boss zombie, walks on every Blood Moon.").Value;
            PatientZeroReward = Float("PatientZeroReward", 2500f, 0f, 1000000f, "Cash for every player near Patient Zero when it dies.");

            ZombifyingDisguise = _category.CreateEntry("ZombifyingDisguise", true, description: "Zombies ignore players under a product with the Zombifying effect.").Value;

            // Horror look.
            BloodMoonFog = Float("BloodMoonFog", 2.5f, 1f, 10f, "How much thicker the fog gets on a Blood Moon (1 = normal).");
            MenuTheme = _category.CreateEntry("MenuTheme", true, description: "Give the main menu a blood-red, zombified Halloween look.").Value;
            BloodSky = _category.CreateEntry("BloodSky", true, description: "The night sky turns blood red while the dead are out.").Value;
            BloodSkyColor = Hex("BloodSkyColor", "#8A0A0A", "Colour of the blood sky, as a hex code like #8A0A0A.");
            BloodSkyStrength = Float("BloodSkyStrength", 0.6f, 0f, 1f, "How red the sky gets on a normal zombie night (0 = untouched, 1 = full).");
            BloodMoonSkyStrength = Float("BloodMoonSkyStrength", 1f, 0f, 1f, "How red the sky gets on a Blood Moon.");
            BloodSkyFadeSeconds = Float("BloodSkyFadeSeconds", 10f, 0f, 120f, "Seconds the sky takes to turn red at nightfall and back at dawn.");
            BloodMoonSize = Float("BloodMoonSize", 1.6f, 1f, 4f, "How much bigger the moon looks on a Blood Moon (1 = normal).");
        }

        /// <summary>
        /// Both bounds are inclusive. An out-of-range value is not written back, so the file keeps
        /// it and the warning repeats on every Load. NaN fails both comparisons and so falls back
        /// as well.
        /// </summary>
        private static float Float(string id, float fallback, float min, float max, string description)
        {
            var entry = _category.CreateEntry(id, fallback, description: description);
            if (entry.Value >= min && entry.Value <= max)
            {
                return entry.Value;
            }

            Core.Log.Warning($"{id} must be between {min} and {max}, got {entry.Value}. Using {fallback}.");
            return fallback;
        }

        /// <summary>
        /// Config keys are the enum name plus a suffix, so Brute reads BruteHealth, BruteSight,
        /// BruteSpeed and BruteDamage; renaming a ZombieKind member renames its keys. Assigning
        /// through the indexer replaces any entry already in Kinds instead of throwing, as Add
        /// would.
        /// </summary>
        private static void Kind(ZombieKind kind, int health, float sight, float speed, float damage)
        {
            string key = kind.ToString();
            Kinds[kind] = new KindStats(
                Int(key + "Health", health, 1, 5000, $"Health of a {key}."),
                Float(key + "Sight", sight, 0.5f, 200f, $"Metres at which a {key} notices and chases someone."),
                Float(key + "Speed", speed, 0.1f, 5f, $"{key} walk speed, as a multiple of Speed."),
                Float(key + "Damage", damage, 0f, 10f, $"{key} bite damage, as a multiple of Damage and NpcDamage."));
        }

        // Reads a colour entered as "#RRGGBB" (the "#" is optional), kept as text in the config file.
        private static Color Hex(string id, string fallback, string description)
        {
            var entry = _category.CreateEntry(id, fallback, description: description);
            if (TryHex(entry.Value, out var color))
            {
                return color;
            }

            Core.Log.Warning($"{id} must be a hex colour like {fallback}, got {entry.Value}. Using {fallback}.");
            // The fallback goes through the same parser and its return value is ignored, so the
            // fallback passed in must itself be valid hex.
            TryHex(fallback, out color);
            return color;
        }

        // "#RRGGBB" or "RRGGBB". False when it is not one.
        private static bool TryHex(string value, out Color color)
        {
            color = default;
            // Whitespace is removed first, then every leading '#', so " #abc123 " and "##abc123"
            // both reduce to six digits.
            var text = value.Trim().TrimStart('#');
            // Exactly six characters are required, so the short form "#F00" and an eight-digit
            // form with alpha are both rejected. HexNumber accepts upper and lower case but no
            // "0x" prefix.
            if (text.Length != 6 || !int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
            {
                return false;
            }

            // Each byte is shifted down, masked and divided by 255. For example, "FF8000" gives
            // red 255/255 = 1, green 128/255 ≈ 0.502 and blue 0.
            color = new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
            return true;
        }

        /// <summary>
        /// Follows the same rule as Float, for whole numbers: bounds are inclusive, and
        /// out-of-range values are logged and replaced by the default.
        /// </summary>
        private static int Int(string id, int fallback, int min, int max, string description)
        {
            var entry = _category.CreateEntry(id, fallback, description: description);
            if (entry.Value >= min && entry.Value <= max)
            {
                return entry.Value;
            }

            Core.Log.Warning($"{id} must be between {min} and {max}, got {entry.Value}. Using {fallback}.");
            return fallback;
        }

        // One zombie kind's stats. Health and sight are set in full; speed and damage multiply the
        // global Speed and Damage.
        internal sealed class KindStats
        {
            /// <summary>
            /// Receives values already range-checked by Kind. The properties are get-only, so a
            /// kind's stats only change when Load builds a new instance.
            /// </summary>
            public KindStats(int health, float sight, float speed, float damage)
            {
                Health = health;
                Sight = sight;
                Speed = speed;
                Damage = damage;
            }

            public int Health { get; }
            public float Sight { get; }
            public float Speed { get; }
            public float Damage { get; }
        }
    }
}
