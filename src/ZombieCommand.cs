/*
 * Implements the "zombies" console command, which takes the first argument as a verb and the
 * second as that verb's argument, lower-cases both, and then logs help or calls into Horde,
 * Infection and Settings. Help works without a save, but every other verb needs a non-null local
 * player. Unknown verbs, and infect or debug with a bad argument, all fall through the switch to
 * one warning.
 */
using System.Collections.Generic;
using System.Globalization;

namespace PrineTia
{
    public class ZombieCommand : S1API.Console.BaseConsoleCommand
    {
        public override string CommandWord => "zombies";
        public override string CommandDescription => "RENRENIA Infection tools. Type 'zombies help' for options.";
        public override string ExampleUsage => "zombies bloodmoon";

        /// <summary>
        /// Keys carry argument hints such as "&lt;0-100&gt;" and "on|off", so they are for display
        /// only and are never matched against the verb.
        /// </summary>
        private static readonly Dictionary<string, string> Help = new Dictionary<string, string>
        {
            { "status", "show the horde and your infection" },
            { "rise", "the dead rise now" },
            { "bloodmoon", "a Blood Moon rises now" },
            { "dawn", "send the dead back now" },
            { "infect <0-100>", "set your infection" },
            { "cure", "clear your infection" },
            { "on|off", "turn nightly outbreaks on or off" },
            { "debug on|off", "log horde events" }
        };

        public override void ExecuteCommand(List<string> args)
        {
            // With no arguments the verb is "status". Invariant lower-casing makes "BloodMoon" and
            // "bloodmoon" match.
            string verb = args.Count > 0 ? args[0].ToLowerInvariant() : "status";
            // A missing second argument becomes "", which fails both the infect parse and the
            // debug check.
            string arg = args.Count > 1 ? args[1].ToLowerInvariant() : "";

            if (verb == "help")
            {
                foreach (var line in Help)
                    Core.Log.Msg(string.Format("zombies {0,-16} {1}", line.Key, line.Value));
                return;
            }

            // Help is answered before this check, so it works before a save is loaded.
            if (S1API.Entities.Player.Local == null)
            {
                Core.Log.Warning("Load a save first.");
                return;
            }

            switch (verb)
            {
                case "status":
                    Core.Log.Msg("Outbreaks " + (Settings.Enabled ? "on" : "off") + ". Horde "
                        + (Horde.Active ? "active" : "resting") + (Horde.BloodMoon ? " (Blood Moon)" : "")
                        + string.Format(": {0} risen, {1} down. ", Horde.RisenCount, Horde.DeadCount)
                        + string.Format("Your infection {0:0}%.", Infection.Level));
                    return;
                case "rise":
                    Horde.Rise(false);
                    return;
                case "bloodmoon":
                    Horde.Rise(true);
                    return;
                case "dawn":
                    Horde.Dawn();
                    return;
                case "infect":
                    // Invariant culture makes "50.5" parse the same in every locale. No clamping
                    // to 0-100 happens here.
                    if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float level))
                    {
                        Infection.Set(level);
                        return;
                    }
                    // Falls out of the switch to the unknown-option warning.
                    break;
                case "cure":
                    Infection.Cure();
                    return;
                case "on":
                case "off":
                    Settings.Enabled = verb == "on";
                    Core.Log.Msg("Outbreaks " + verb + ".");
                    // Settings.Enabled is set before this call, so Horde.OnHour can read the new
                    // value.
                    Horde.OnHour();
                    return;
                case "debug":
                    if (arg == "on" || arg == "off")
                    {
                        Settings.DebugLogs = arg == "on";
                        Core.Log.Msg("Debug logs " + arg + ".");
                        return;
                    }
                    break;
            }

            Core.Log.Warning("Unknown option. Type 'zombies help'.");
        }
    }
}
