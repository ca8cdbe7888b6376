/*
 * Checks the mod's start-up and its console command through World. A first start writes the
 * preferences file, with a comment above each entry, and the language files. Later starts read
 * edited preferences, stats and translations, and the zombies command answers each option.
 * Out-of-range settings are logged and replaced with defaults for the session. Each test edits
 * files in its temporary UserData folder, then starts or restarts so the change is read.
 */
using System.IO;
using System.Linq;
using ScheduleOne;
using Xunit;

namespace Tests;

public class StartTests
{
    [Fact]
    public void FirstStartWritesItsFilesAndTheNextStartReadsThem()
    {
        // Passing null writes no preferences beforehand, so this is a true first start and the mod
        // writes its own file.
        using var world = new World(null, load: false);
        var preferences = world.Read("MelonPreferences.cfg");
        Assert.Contains("# Zombies hunting at once on a normal night (most 24).\nZombies = 12", preferences);
        Assert.Contains("Language = \"en\"", preferences);
        var lines = preferences.Split('\n');
        // Collects the indexes of entry lines, skipping comments. There must be 61, each right
        // after a line starting with "# ".
        var entries = Enumerable.Range(0, lines.Length).Where(i => lines[i].Contains(" = ") && !lines[i].StartsWith("#")).ToList();
        Assert.Equal(61, entries.Count);
        Assert.All(entries, i => Assert.StartsWith("# ", lines[i - 1]));
        // The first start also writes es.json under PrineTia/lang.
        Assert.True(File.Exists(Path.Combine(world.UserData, "PrineTia", "lang", "es.json")));

        // Lowers Zombies to 5 and saves stats of 3 nights, 10 kills and a best night of 4. After
        // starting again, a rising brings exactly 5 risen.
        world.Write("MelonPreferences.cfg", preferences.Replace("Zombies = 12", "Zombies = 5"));
        world.Write("PrineTia/stats.json", "{\"Nights\": 3, \"Kills\": 10, \"BestNight\": 4}");
        world.Start();
        Game.Load();
        world.Type("zombies rise");
        world.Play(1f);
        Assert.Equal(5, World.Risen.Count);
        world.Type("zombies dawn");
        world.Play(5f);
        // Surviving this night turns the 3 saved nights into 4. With no kills tonight, the total
        // stays at 10 and the best night at 4.
        Assert.Equal("Night survived. 0 put down tonight. Nights survived: 4. Total kills: 10. Best night: 4.", World.Banner);
    }

    [Fact]
    public void TheZombiesCommandAnswersEachOption()
    {
        using var world = new World(load: false);
        world.Type("zombies help");
        Assert.Contains("zombies infect <0-100>   set your infection", world.Log);
        world.Type("zombies status");
        // Before a save is loaded, status only logs a warning.
        Assert.Contains("[Warning] Load a save first.", world.Log);

        Game.Load();
        world.Type("zombies debug on");
        // Options match regardless of case, as BLOODMOON shows.
        world.Type("zombies BLOODMOON");
        world.Play(1f);
        // 49.6 is reported as 50% in the status line, and the Blood Moon horde counts 25 risen.
        world.Type("zombies infect 49.6");
        world.Type("zombies");
        Assert.Contains("Outbreaks on. Horde active (Blood Moon): 25 risen, 0 down. Your infection 50%.", world.Log);
        world.Type("zombies cure");
        // Turning outbreaks off ends the night at once and writes Enabled = false to the
        // preferences file.
        world.Type("zombies off");
        Assert.Contains("Dawn. The dead are buried.", world.Log);
        Assert.Contains("Enabled = false", world.Read("MelonPreferences.cfg"));
        world.Type("zombies status");
        Assert.Contains("Outbreaks off. Horde resting: 0 risen, 0 down. Your infection 0%.", world.Log);

        // A non-number, a missing value, an unknown debug state and an unknown option all get the
        // same answer. Only the log written after each command is checked.
        foreach (var bad in new[] { "zombies infect abc", "zombies infect", "zombies debug maybe", "zombies fly" })
        {
            var before = world.Log.Length;
            world.Type(bad);
            Assert.Contains("Unknown option. Type 'zombies help'.", world.Log.Substring(before));
        }
    }

    [Fact]
    public void SpanishTextAndThePlayersOwnFileShow()
    {
        using var world = new World("Language = es");
        world.Type("zombies rise");
        Assert.Equal("Los muertos se levantan.", World.Banner);

        // The player's edit to es.json is read on restart rather than replaced by the built-in
        // text.
        world.Write("PrineTia/lang/es.json", world.Read("PrineTia/lang/es.json").Replace("Los muertos se levantan.", "¡Arriba los muertos!"));
        world.Restart("Language = es");
        world.Type("zombies rise");
        Assert.Equal("¡Arriba los muertos!", World.Banner);
    }

    [Fact]
    public void LanguageFallsBackKeyByKeyAndPastBrokenFiles()
    {
        // No file exists for fr, so the mod logs this and uses English.
        using var world = new World("Language = fr");
        Assert.Contains("No translations found for 'fr'. Using English.", world.Log);
        world.Type("zombies rise");
        Assert.Equal("The dead rise.", World.Banner);

        // A language of the player's own: its keys win, the rest are English.
        world.Write("PrineTia/lang/de.json", "{\"hud.rise\": \"Die Toten erheben sich.\"}");
        world.Restart("Language = de");
        world.Type("zombies rise");
        Assert.Equal("Die Toten erheben sich.", World.Banner);
        world.Type("zombies dawn");
        // Keys missing from de.json fall back to English one at a time.
        Assert.Equal("Dawn. The dead go back to their graves.", World.Banner);

        world.Write("PrineTia/lang/es.json", "{ not json");
        world.Restart("Language = es");
        // A broken es.json is logged, and the built-in Spanish text is used.
        Assert.Contains("es.json isn't valid JSON. Using the built-in text.", world.Log);
        world.Type("zombies rise");
        Assert.Equal("Los muertos se levantan.", World.Banner);
    }

    [Fact]
    public void SettingsOutOfBoundsFallBackToTheirDefaults()
    {
        // Every setting here is out of range or inconsistent with another.
        using var world = new World("Zombies = 30\nRiseHour = 5\nDawnHour = 5\nSpawnMinDistance = 90\nSpawnMaxDistance = 30\nBloodSkyColor = \"#GG0000\"");
        Assert.Contains("Zombies must be between 1 and 24, got 30. Using 12.", world.Log);
        Assert.Contains("RiseHour and DawnHour are both 5. Using 21 and 6.", world.Log);
        Assert.Contains("SpawnMaxDistance (30) is below SpawnMinDistance (90). Using 20 and 80.", world.Log);
        Assert.Contains("BloodSkyColor must be a hex colour like #8A0A0A, got #GG0000. Using #8A0A0A.", world.Log);

        // With the rise hour back at 21, nothing happens at 20. At 21, twelve zombies appear, each
        // 19 to 81 units from the origin, a small margin around the fallback range of 20 to 80.
        world.Hour(20);
        Assert.Null(World.Banner);
        world.Hour(21);
        world.Play(0.2f);
        Assert.Equal(12, World.Risen.Count);
        Assert.All(World.Risen, z => Assert.InRange(z.transform.position.magnitude, 19f, 81f));
        world.Play(10f);
        // After ten seconds the sky's upper red is 0.105. That matches 0.02 + 0.6 × (0.3 × 138/255
        // − 0.02) with the fallback colour.
        Assert.Contains("upper RGBA(0.105, 0.019, 0.039, 1.000)", Game.Look());
        // The defaults apply only in memory; the file still holds Zombies = 30.
        Assert.Contains("Zombies = 30", world.Read("MelonPreferences.cfg"));
    }
}
