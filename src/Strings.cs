/*
 * Gives each piece of player-facing text a name. The plain ones are properties that pass a fixed
 * key to Lang.T on every read, and the ones with counts are methods that also pass their numbers
 * along.
 */
namespace PrineTia
{
    // Text the player sees, looked up in the chosen language.
    internal static class Strings
    {
        public static string Rise => Lang.T("hud.rise");
        public static string BloodMoon => Lang.T("hud.bloodmoon");
        public static string Dawn => Lang.T("hud.dawn");
        public static string Infected => Lang.T("hud.infected");
        public static string PatientZero => Lang.T("hud.patientzero");
        public static string PatientZeroDown => Lang.T("hud.patientzerodown");
        public static string Disguised => Lang.T("hud.disguised");
        public static string MenuTagline => Lang.T("menu.tagline");
        public static string MenuHalloween => Lang.T("menu.halloween");
        public static string Infection(int percent) => Lang.T("hud.infection", percent);
        /// <summary>
        /// The four numbers go to Lang.T in this order, after the key.
        /// </summary>
        public static string Survived(int tonight, int nights, int total, int best) => Lang.T("hud.survived", tonight, nights, total, best);
        public static string Fallen(int tonight, int total) => Lang.T("hud.fallen", tonight, total);
    }
}
