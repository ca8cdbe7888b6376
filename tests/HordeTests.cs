/*
 * Drives the zombie-horde mod end to end through a scripted World: each test builds one from a
 * settings text and disposes of it through using when the test ends. Time moves in clock hours
 * with Hour and in seconds of frames with Play, console commands go in through Type, and the
 * player acts through Game (attack, consume, move, menu and load). Results are read back from
 * World's static Banner, Meter, Risen and Player, and from the Status text, the log, the cash
 * balance and the stats file. Tests without settings rely on defaults such as a bite of 8 and 12
 * risen a night.
 */
using System.Collections.Generic;
using System.Linq;
using ScheduleOne;
using ScheduleOne.DevUtilities;
using ScheduleOne.GameTime;
using ScheduleOne.Money;
using ScheduleOne.Networking;
using ScheduleOne.NPCs;
using UnityEngine;
using Xunit;

namespace Tests;

public class HordeTests
{
    [Fact]
    public void ThePoolIsBuiltAndWaitsHiddenInTheCrypt()
    {
        using var world = new World("DebugLogs = true");
        // The log says 24 while 25 ids are expected below; zombie 25 is checked on its own as
        // Patient Zero, with 1000 health and height 1.25.
        Assert.Contains("24 zombies waiting in the crypt.", world.Log);
        var pool = NPCManager.NPCRegistry.Where(n => n.ID.StartsWith("prinetia_zombie_")).ToList();
        Assert.Equal(Enumerable.Range(1, 25).Select(i => "prinetia_zombie_" + i).OrderBy(id => id), pool.Select(z => z.ID).OrderBy(id => id));
        // The three conditions are joined into one check per zombie, so each must be invisible,
        // have its contact entry hidden and stand at x = -46.
        Assert.All(pool, z => Assert.False(z.isVisible || z.MSGConversation.EntryVisible || z.transform.position.x != -46f));
        Assert.Equal(50f, World.Zombie(2).Health.MaxHealth);
        Assert.Equal("Patient Zero", World.Zombie(25).FullName);
        Assert.Equal(1000f, World.Zombie(25).Health.Health);
        Assert.Equal(1.25f, World.Zombie(25).Avatar.Appearance.Height);
    }

    [Fact]
    public void TheDeadRiseAtNightfallWalkAndAreBuriedAtDawn()
    {
        using var world = new World();
        world.Hour(21);
        Assert.Equal("The dead rise.", World.Banner);
        world.Play(0.5f);
        var risen = World.Risen;
        // With no settings, nightfall raises 12 of the 25, while a blood moon raises all 25, as a
        // later test shows.
        Assert.Equal(12, risen.Count);
        // Risen 20 to 80 m out and 15 m apart, give or take the steps they have walked since.
        Assert.All(risen, z => Assert.InRange(z.transform.position.magnitude, 19f, 81f));
        // Allowing 13 m rather than 15 m leaves 1 m of walking for each zombie of a pair; every
        // ordered pair is checked, so each distance is checked twice.
        Assert.All(risen, z => Assert.All(risen.Where(o => o != z), o => Assert.True(Vector3.Distance(o.transform.position, z.transform.position) >= 13f)));
        var before = risen.Average(z => z.transform.position.magnitude);
        world.Play(30f);
        // The average distance from the origin must shrink by more than 5 m in 30 s, which only
        // asks that the risen walk inward, not how fast.
        Assert.True(risen.Average(z => z.transform.position.magnitude) < before - 5f);

        world.Hour(6);
        Assert.Equal("Dawn. The dead go back to their graves.", World.Banner);
        Assert.Empty(World.Risen);
        // Five seconds after dawn the night's summary takes the place of the dawn banner.
        world.Play(5f);
        Assert.StartsWith("Night survived. ", World.Banner);
    }

    [Fact]
    public void AZombieInReachBitesOnItsCooldown()
    {
        using var world = new World();
        world.Type("zombies rise");
        world.Play(0.1f);
        World.StandBy(World.Zombie(1));
        world.Play(0.25f);
        // One bite of 8 lands within 0.25 s (100 - 8 = 92), and the bite also adds 12% infection.
        Assert.Equal(92f, World.Player.Health);
        Assert.Equal("Infection 12%", World.Meter);
        // No second bite may come in the next second, but one must come in the second after, so
        // the cooldown ends between 1.25 s and 2.25 s after the first bite: 92 - 8 = 84.
        world.Play(1f);
        Assert.Equal(92f, World.Player.Health);
        world.Play(1f);
        Assert.Equal(84f, World.Player.Health);
    }

    [Fact]
    public void InfectionWearsOffHurtsAtFullAndSleepCuresIt()
    {
        using var world = new World();
        world.Type("zombies infect 10");
        world.Hour(12);
        // An infection of 10 has worn down to 6 by noon and is gone by 14:00; an empty meter reads
        // null rather than 0%.
        Assert.Equal("Infection 6%", World.Meter);
        world.Hour(13);
        world.Hour(14);
        Assert.Null(World.Meter);

        world.Type("zombies infect 100");
        world.Hour(15);
        // At full infection an hour costs 5 health, and sleeping costs 5 more (95 to 90) before
        // the cure clears the meter.
        Assert.Equal(95f, World.Player.Health);
        GameClock.SetTime(659);
        GameClock.Sleep();
        Assert.Equal(90f, World.Player.Health);
        Assert.Null(World.Meter);
    }

    [Fact]
    public void InfectionClampsAndAnnouncesOnlyOnReachingFull()
    {
        using var world = new World();
        world.Type("zombies infect 150");
        // 150 is clamped to 100, and reaching full raises the turning banner.
        Assert.Equal("Infection 100%", World.Meter);
        Assert.Equal("You are turning. Sleep it off.", World.Banner);
        // Once the 4.1 s have let that banner go, topping up a meter that is already full
        // announces nothing.
        world.Play(4.1f);
        world.Type("zombies infect 100");
        Assert.Null(World.Banner);
        world.Type("zombies infect -5");
        // Going below zero clears the meter.
        Assert.Null(World.Meter);
    }

    [Fact]
    public void APutDownZombiePaysAndRisesAgain()
    {
        using var world = new World("RespawnSeconds = 5");
        world.Type("zombies rise");
        world.Play(0.1f);
        var shambler = World.Zombie(1);
        World.StandBy(shambler);
        // Attack returns the NPC it hit, and the balance reads 140 after this one kill.
        Assert.Same(shambler, Game.Attack(100));
        Assert.Equal(140f, MoneyManager.CashBalance);
        world.Play(1f);
        // With RespawnSeconds 5, the zombie still counts as down one second after the kill, and 7
        // s after it, it is visible and alive again.
        Assert.Contains("12 risen, 1 down.", world.Status());
        world.Play(6f);
        Assert.True(shambler.isVisible && !shambler.Health.IsDead);
        Assert.Contains("12 risen, 0 down.", world.Status());
    }

    [Fact]
    public void BittenTownsfolkPanicFallAndRiseAsTheDead()
    {
        using var world = new World("BittenRiseSeconds = 2");
        world.Type("zombies rise");
        world.Play(0.1f);
        var zombie = World.Zombie(1);
        var ada = World.Townsperson("ada");
        // Putting the townsperson on the zombie's spot lets it bite without walking.
        ada.transform.position = zombie.transform.position;
        world.Play(1f);
        Assert.True(ada.IsPanicked);
        Assert.Equal(60f, ada.Health.Health);
        world.Play(5f);
        // Five more seconds and the bitten townsperson is dead; 3 s after that, with
        // BittenRiseSeconds at 2, a risen zombie other than zombie 1 must stand within 3 m of the
        // body.
        Assert.True(ada.Health.IsDead);
        world.Play(3f);
        Assert.Contains(World.Risen, z => z != zombie && Vector3.Distance(z.transform.position, ada.transform.position) < 3f);
        // Every risen zombie, the newly turned one included, is at its own full health.
        Assert.All(World.Risen, z => Assert.Equal(z.Health.MaxHealth, z.Health.Health));
    }

    [Fact]
    public void ABloodMoonRaisesThePoolAndPatientZero()
    {
        using var world = new World();
        world.Type("zombies bloodmoon");
        Assert.Equal("Blood Moon. The dead rise in force.", World.Banner);
        world.Play(0.1f);
        Assert.Equal(25, World.Risen.Count);
        var boss = World.Zombie(25);
        Assert.NotNull(boss.transform.Find("PrineTiaGlow").GetComponent<Light>());
        // SpeedMultiplier returns the top-priority control's speed alone, not a product of
        // controls, so the 0.63 must be set as one control's value; it is compared to 4 decimals.
        Assert.Equal(0.7f * 0.9f, boss.Movement.SpeedMultiplier, 4);
        World.StandBy(World.Zombie(1));
        world.Play(0.25f);
        // A blood-moon bite takes 12 rather than 8: 100 - 12 = 88.
        Assert.Equal(88f, World.Player.Health);
        world.Play(4.5f);
        Assert.Equal("Patient Zero walks tonight.", World.Banner);

        World.StandBy(boss);
        Game.Attack(1000);
        Assert.Equal("Patient Zero is down.", World.Banner);
        Assert.Equal(2600f, MoneyManager.CashBalance);
    }

    [Fact]
    public void TheZombifyingDisguiseHidesThePlayer()
    {
        using var world = new World();
        world.Type("zombies rise");
        // The product is consumed before any frame runs, so the disguise banner shows within the
        // first 0.1 s.
        Game.Consume("Zombifying");
        world.Play(0.1f);
        Assert.Equal("Zombified. The dead take you for one of their own.", World.Banner);
        World.StandBy(World.Zombie(1));
        world.Play(2f);
        // Two seconds beside a zombie leave the disguised player untouched; dropping the product
        // (null) lets the next bite land within 0.3 s.
        Assert.Equal(100f, World.Player.Health);
        Game.Consume(null);
        world.Play(0.3f);
        Assert.Equal(92f, World.Player.Health);
    }

    [Fact]
    public void ThePlayersDeathCuresTheInfectionAndTheNightIsFallen()
    {
        using var world = new World("Damage = 100");
        world.Type("zombies rise");
        world.Play(0.1f);
        World.StandBy(World.Zombie(1));
        world.Play(0.3f);
        // With Damage 100 one bite kills, and the death also clears the infection that bite added.
        Assert.True(World.Player.IsDead);
        Assert.Null(World.Meter);
        world.Hour(6);
        world.Play(5f);
        // A fallen night reports itself at dawn and leaves Nights at 0 in the stats file.
        Assert.Equal("You fell tonight. 0 put down tonight, 0 in all.", World.Banner);
        Assert.Contains("\"Nights\": 0", world.Read("PrineTia/stats.json"));
    }

    [Fact]
    public void StatsCountSurvivedNightsBestNightsAndEachNightOnce()
    {
        using var world = new World("RewardRange = 2");
        world.Type("zombies rise");
        world.Play(0.1f);
        World.StandBy(World.Zombie(1));
        Game.Attack(100);
        var far = World.Zombie(10).transform.position;
        // Standing 5 m to the side of zombie 10 with a RewardRange of 2, this attack adds no cash
        // and no kill: the balance stays 140 and Kills stays 1.
        Game.Goto(far.x + 5f, far.z);
        Game.Attack(100);
        Assert.Equal(140f, MoneyManager.CashBalance);
        // A second dawn command must not count the same night again; the expected text is the
        // stats file's JSON, indented by two spaces, with \n line endings.
        world.Type("zombies dawn");
        world.Type("zombies dawn");
        const string first = "\"Nights\": 1,\n  \"BloodMoons\": 0,\n  \"Kills\": 1,\n  \"BestNight\": 1";
        Assert.Contains(first, world.Read("PrineTia/stats.json"));

        world.Type("zombies rise");
        // Leaving to the menu and loading drops the night that just rose without counting it.
        Game.Menu();
        Game.Load();
        world.Type("zombies bloodmoon");
        world.Play(0.6f);
        foreach (var number in new[] { 1, 10 })
        {
            World.StandBy(World.Zombie(number));
            Game.Attack(100);
        }
        // The player dies before dawn: the two blood-moon kills still count (1 + 2 = 3 Kills,
        // BestNight 2), but neither Nights nor BloodMoons grows.
        World.Player.TakeDamage(100f);
        world.Type("zombies dawn");
        Assert.Contains("\"Nights\": 1,\n  \"BloodMoons\": 0,\n  \"Kills\": 3,\n  \"BestNight\": 2", world.Read("PrineTia/stats.json"));
    }

    [Fact]
    public void TheNightSpansMidnightOrFitsWithinOneDay()
    {
        using var world = new World();
        // With no settings the horde rises at 21:00 and rests from 06:00, so the night spans
        // midnight: 20:00 rests, 21:00 and 00:00 are active.
        world.Hour(20);
        Assert.Contains("resting", world.Status());
        world.Hour(21);
        world.Hour(0);
        Assert.Contains("Horde active", world.Status());
        world.Hour(6);
        Assert.Contains("resting", world.Status());

        // A night from 01:00 to 04:00 fits inside one day: midnight rests, and 04:00 ends it.
        world.Restart("RiseHour = 1\nDawnHour = 4");
        world.Hour(0);
        Assert.Contains("resting", world.Status());
        world.Hour(1);
        world.Hour(3);
        Assert.Contains("Horde active", world.Status());
        world.Hour(4);
        Assert.Contains("resting", world.Status());
    }

    [Fact]
    public void TheNightlyRollBelongsToTheEvening()
    {
        using var world = new World("RiseChance = 50\nBloodMoonEvery = 0");
        var rolls = new List<bool>();
        for (var evening = 0; evening < 8; evening++)
        {
            world.Hour(21);
            // The status at 21:00 must match the status at midnight after a forced dawn, so the
            // roll made that evening is reused once the day turns, not made again.
            var rose = world.Status().Contains("Horde active");
            rolls.Add(rose);
            world.Type("zombies dawn");
            world.Hour(0);
            Assert.Equal(rose, world.Status().Contains("Horde active"));
            world.Type("zombies dawn");
            GameClock.Sleep();
        }
        // Eight rolls at 50 are expected to give both outcomes.
        Assert.Contains(true, rolls);
        Assert.Contains(false, rolls);
    }

    [Fact]
    public void BloodMoonsComeEveryNthNight()
    {
        using var world = new World("BloodMoonEvery = 2\nRiseChance = 0");
        // RiseChance 0 rules out an ordinary rising, so the banner on the second evening can only
        // come from BloodMoonEvery 2.
        world.Hour(21);
        Assert.Null(World.Banner);
        // Past midnight the day has turned, but the night still belongs to the evening before.
        world.Hour(0);
        Assert.Contains("Horde resting", world.Status());
        GameClock.Sleep();
        world.Hour(21);
        Assert.Equal("Blood Moon. The dead rise in force.", World.Banner);
    }

    [Fact]
    public void AClientInALobbyMovesNoZombieButIsStillBitten()
    {
        using var world = new World();
        // As a client that is not the host, nothing rises or moves here, but the host's zombie,
        // once shown and warped onto the player, still bites for 8.
        Singleton<Lobby>.Instance.IsInLobby = true;
        Singleton<Lobby>.Instance.IsHost = false;
        world.Type("zombies rise");
        world.Play(2f);
        Assert.Empty(World.Risen);

        // The host's zombie, as the network shows it here.
        var zombie = World.Zombie(1);
        zombie.SetVisible(true, true);
        // Warp also clears the destination, so the zombie stays on the player's spot.
        zombie.Movement.Warp(World.Player.transform.position);
        world.Play(0.25f);
        Assert.Equal(92f, World.Player.Health);
    }
}
