using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelonLoader;
using S1API.Entities;
using S1API.GameTime;
using S1API.Money;
using ScheduleOne.Messaging;
using ScheduleOne.NPCs;
using UnityEngine;
using UnityEngine.AI;
using NPC = ScheduleOne.NPCs.NPC;

namespace PrineTia;

// Nightly zombie horde. Visual and banner effects run on every machine; anything that moves, spawns or
// buries a zombie runs on the host only.
internal static class Horde
{
    private const string SpeedControl = "prinetia_shamble";
    private const float ThinkInterval = 0.5f;
    private const float BiteInterval = 0.2f;
    private const float ChaseRefresh = 0.75f;
    private const float WanderRadius = 10f;
    private const float PoolTimeout = 30f;
    private const int RiseAttempts = 16;
    private const float BannerGap = 4.5f;
    private const string GlowName = "PrineTiaGlow";
    private const int PoolSize = Settings.PoolSize;

    // Where the dead are hidden while the city is awake.
    public static readonly Vector3 Crypt = new Vector3(-46f, 1.06f, 74f);

    private static readonly System.Random Rng = new System.Random();

    // What the host knows about the horde right now.
    private static readonly Dictionary<Zombie, float> Risen = new Dictionary<Zombie, float>();   // wandering, value = next think
    private static readonly Dictionary<Zombie, float> Graves = new Dictionary<Zombie, float>();  // value = revive at
    private static readonly Dictionary<Zombie, float> NextBite = new Dictionary<Zombie, float>();
    private static readonly HashSet<Zombie> Hooked = new HashSet<Zombie>();

    // People put down by zombies, standing back up as the dead a few moments later.
    private static readonly List<(float At, Vector3 Where)> Bitten = new List<(float, Vector3)>();
    private static readonly Queue<Vector3> Turning = new Queue<Vector3>();

    private static bool _attached;
    private static S1API.Entities.Player _hookedPlayer;
    private static float _nextThink;
    private static float _nextBite;
    private static int _turned;
    private static bool _disguised;

    // Local session state, kept on every machine.
    public static bool Active { get; private set; }
    public static bool BloodMoon { get; private set; }
    public static int RisenCount => Risen.Count;
    public static int DeadCount => Graves.Count;

    private static bool IsHost
    {
        get
        {
            var lobby = ScheduleOne.DevUtilities.Singleton<ScheduleOne.Networking.Lobby>.Instance;
            return lobby == null || !lobby.IsInLobby || lobby.IsHost;
        }
    }

    public static void Attach()
    {
        _attached = true;
        MelonCoroutines.Start(WaitForPool());
    }

    public static void Detach()
    {
        _attached = false;
        Active = false;
        Risen.Clear();
        Graves.Clear();
        NextBite.Clear();
        Hooked.Clear();
        ClearTurning();
        Stats.Abandon();
        Infection.Cure();
        Hud.Hide();
    }

    // --- Nights ---

    public static void OnHour()
    {
        if (!_attached)
        {
            return;
        }

        var night = Settings.Enabled && IsNightTime();

        if (night && !Active)
        {
            var blood = IsBloodMoonTonight();

            if (blood || RollsTonight())
            {
                Rise(blood);
            }
        }
        else if (!night && Active)
        {
            Dawn();
        }
    }

    public static void Rise(bool bloodMoon)
    {
        Active = true;
        BloodMoon = bloodMoon;
        Hud.Announce(bloodMoon ? Strings.BloodMoon : Strings.Rise, true);

        Stats.NightStart();

        if (bloodMoon && Settings.PatientZero)
        {
            Hud.AnnounceAfter(BannerGap, Strings.PatientZero, true);
        }

        Core.Debug($"The dead rise{(bloodMoon ? " under a Blood Moon" : "")}.");
    }

    public static void Dawn()
    {
        Stats.Dawn(BloodMoon, BannerGap);
        Active = false;
        BloodMoon = false;
        ClearTurning();

        // Everyone goes back in the ground, including ones still hunting.
        if (IsHost)
        {
            foreach (var zombie in Everyone())
            {
                if (zombie.IsDead)
                {
                    Safely(() => zombie.Revive());
                }

                Bury(zombie);
            }
        }

        Graves.Clear();
        NextBite.Clear();
        Hud.Announce(Strings.Dawn);
        Core.Debug("Dawn. The dead are buried.");
    }

    // --- The night itself ---

    public static void Update()
    {
        if (!_attached || !Active)
        {
            return;
        }

        var now = Time.time;

        if (IsHost && now >= _nextThink)
        {
            _nextThink = now + ThinkInterval;
            Think(now);
        }

        // Biting is checked on every machine, because it reads the local player's position.
        if (now >= _nextBite)
        {
            _nextBite = now + BiteInterval;
            Bite(now);
        }
    }

    private static IEnumerator WaitForPool()
    {
        // Wait until the whole pool has spawned, or until the timeout runs out.
        var deadline = Time.realtimeSinceStartup + PoolTimeout;

        while (_attached && Time.realtimeSinceStartup < deadline && Pool().Count() < PoolSize)
        {
            yield return new WaitForSeconds(1f);
        }

        if (!_attached)
        {
            yield break;
        }

        foreach (var zombie in Everyone())
        {
            Hook(zombie);

            if (IsHost)
            {
                Bury(zombie);
            }
        }

        var player = Player.Local;

        if (player != null && player != _hookedPlayer)
        {
            _hookedPlayer = player;
            player.OnDeath += Infection.Cure;
            player.OnDeath += Stats.Died;
        }

        Core.Debug($"{Pool().Count()} zombies waiting in the crypt.");
        OnHour();
    }

    private static void Hook(Zombie zombie)
    {
        if (!Hooked.Add(zombie))
        {
            return;
        }

        zombie.OnDeath += () => Reward(zombie);

        // Keep the zombie out of the phone's contact list.
        HideContact(zombie);

        // Patient Zero gets a glow.
        if (zombie.Kind == ZombieKind.PatientZero)
        {
            Glow(zombie);
        }
    }

    private static void Think(float now)
    {
        var players = S1API.Entities.Player.All.Where(p => p != null && !p.IsDead).ToList();

        if (players.Count == 0)
        {
            return;
        }

        // Bitten people whose time has come are queued to rise, and add to tonight's numbers.
        for (var i = Bitten.Count - 1; i >= 0; i--)
        {
            if (now >= Bitten[i].At)
            {
                Turning.Enqueue(Bitten[i].Where);
                Bitten.RemoveAt(i);
                _turned++;
            }
        }

        // Disguised players are not hunted.
        var hunted = players.Where(p => !Disguised(p)).ToList();

        // Living NPCs are food too, when the option is on.
        var prey = Settings.AttackNpcs ? Prey() : new List<(NPC Npc, Vector3 Where)>();

        // How many may be abroad tonight.
        var wanted = Math.Min(PoolSize, (BloodMoon ? Settings.BloodMoonZombies : Settings.Zombies) + _turned);
        var awake = 0;

        foreach (var zombie in Pool())
        {
            Hook(zombie);

            if (zombie.IsDead)
            {
                Risen.Remove(zombie);

                if (!Graves.TryGetValue(zombie, out var reviveAt))
                {
                    Graves[zombie] = now + Settings.RespawnSeconds;
                }
                else if (now >= reviveAt)
                {
                    Graves.Remove(zombie);
                    Safely(() => zombie.Revive());
                    Bury(zombie);
                }

                continue;
            }

            // More than the night allows: underground.
            if (awake++ >= wanted)
            {
                if (Risen.ContainsKey(zombie))
                {
                    Bury(zombie);
                }
                continue;
            }

            Tend(zombie, players, hunted, prey, now);
        }

        // The boss only walks on a Blood Moon night.
        var boss = Boss();

        if (boss != null)
        {
            Hook(boss);

            if (BloodMoon && Settings.PatientZero && !boss.IsDead)
            {
                Tend(boss, players, hunted, prey, now);
            }
            else if (Risen.ContainsKey(boss))
            {
                Bury(boss);
            }
        }
    }

    // One zombie's orders for this tick: hunt the nearest player or NPC in sight, otherwise wander.
    private static void Tend(Zombie zombie, List<S1API.Entities.Player> players, List<S1API.Entities.Player> hunted,
        List<(NPC Npc, Vector3 Where)> prey, float now)
    {
        if (!Risen.TryGetValue(zombie, out var thinkAt))
        {
            Raise(zombie, players, now);
            return;
        }

        var nearest = players.OrderBy(p => Vector3.Distance(zombie.Position, p.Position)).First();

        // Too far from everyone: back into the crypt.
        if (Vector3.Distance(zombie.Position, nearest.Position) > Settings.DespawnDistance)
        {
            Bury(zombie);
            return;
        }

        if (now < thinkAt || !zombie.IsConscious)
        {
            return;
        }

        var sight = zombie.Stats.Sight * (BloodMoon ? 2f : 1f);

        var target = hunted.Select(p => (Player: p, Distance: Vector3.Distance(zombie.Position, p.Position)))
            .Where(t => t.Distance <= sight)
            .OrderBy(t => t.Distance)
            .FirstOrDefault();

        var victim = prey.Select(p => (p.Npc, p.Where, Distance: Vector3.Distance(zombie.Position, p.Where)))
            .Where(t => t.Distance <= sight)
            .OrderBy(t => t.Distance)
            .FirstOrDefault();

        // A player wins over an NPC unless the NPC is closer.
        if (target.Player != null && (victim.Npc == null || target.Distance <= victim.Distance))
        {
            Go(zombie, target.Player.Position);
            Risen[zombie] = now + ChaseRefresh;
            return;
        }

        if (victim.Npc != null)
        {
            if (victim.Distance <= Settings.AttackRange)
            {
                BiteNpc(zombie, victim.Npc, now);
            }

            Go(zombie, victim.Where);
            Risen[zombie] = now + ChaseRefresh;
            return;
        }

        // Nothing in sight: drift towards the nearest player.
        if (!Moving(zombie))
        {
            var goal = NearbyPoint(zombie.Position + (nearest.Position - zombie.Position).normalized * WanderRadius * 0.5f, 2f, WanderRadius);
            Go(zombie, goal ?? zombie.Position);
            Risen[zombie] = now + 4f + (float)Rng.NextDouble() * 4f;
        }
    }

    // Bites on the local player from every visible zombie in reach, each on its own cooldown.
    private static void Bite(float now)
    {
        var player = S1API.Entities.Player.Local;

        if (player == null || player.IsDead)
        {
            return;
        }

        // A disguised player is left alone. Announced once when it starts.
        var shielded = Disguised(player);

        if (shielded && !_disguised)
        {
            Hud.Announce(Strings.Disguised);
        }

        _disguised = shielded;

        if (shielded)
        {
            return;
        }

        foreach (var zombie in Everyone())
        {
            if (zombie.IsDead || !zombie.IsConscious)
            {
                continue;
            }

            var npc = Live(zombie);

            if (npc == null || !npc.isVisible || Vector3.Distance(zombie.Position, player.Position) > Settings.AttackRange)
            {
                continue;
            }

            if (NextBite.TryGetValue(zombie, out var readyAt) && now < readyAt)
            {
                continue;
            }

            NextBite[zombie] = now + Settings.AttackCooldown;

            // Infected before the damage lands, so the cure on a killing bite's death stands.
            Infection.Bitten();

            var bite = BiteDamage(zombie, Settings.Damage);
            if (bite > 0)
            {
                player.Damage(bite);
            }
        }
    }

    // The same bite on an NPC: damaged, panicked, and (if the option is on) rising later as one of the dead.
    private static void BiteNpc(Zombie zombie, NPC victim, float now)
    {
        // The prey list is from the start of the tick: someone another zombie has killed since is
        // no longer prey, and rises only once.
        if (victim.Health.IsDead)
        {
            return;
        }

        if (NextBite.TryGetValue(zombie, out var readyAt) && now < readyAt)
        {
            return;
        }

        NextBite[zombie] = now + Settings.AttackCooldown;

        var damage = BiteDamage(zombie, Settings.NpcDamage);

        if (damage > 0)
        {
            Safely(() => victim.Health.TakeDamage(damage, true));
        }

        Safely(() => victim.SetPanicked_Server());

        if (Settings.BittenRise && victim.Health != null && victim.Health.IsDead)
        {
            Bitten.Add((now + Settings.BittenRiseSeconds, victim.transform.position));
        }
    }

    // Nobody still turning carries over into the next night.
    private static void ClearTurning()
    {
        Bitten.Clear();
        Turning.Clear();
        _turned = 0;
    }

    private static bool Disguised(S1API.Entities.Player player)
    {
        if (!Settings.ZombifyingDisguise)
        {
            return false;
        }

        try
        {
            // The properties of the product the player has consumed.
            var definition = player.Transform.GetComponent<ScheduleOne.PlayerScripts.Player>()?.ConsumedProduct?.Definition;
            var properties = (definition as ScheduleOne.Product.PropertyItemDefinition)?.Properties;

            if (properties == null)
            {
                return false;
            }

            for (var i = 0; i < properties.Count; i++)
            {
                if (properties[i] != null && properties[i].Name.IndexOf("Zombif", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
        }
        catch (Exception)
        {
            return false;
        }

        return false;
    }

    private static void Glow(Zombie zombie)
    {
        if (zombie.gameObject == null || zombie.gameObject.transform.Find(GlowName) != null)
        {
            return;
        }

        var child = new GameObject(GlowName);
        child.transform.SetParent(zombie.gameObject.transform, false);
        child.transform.localPosition = new Vector3(0f, 1.7f, 0f);

        var light = child.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = new Color(1f, 0.08f, 0.04f);
        light.range = 5f;
        light.intensity = 3f;
    }

    private static int BiteDamage(Zombie zombie, int baseDamage)
    {
        return Mathf.RoundToInt(baseDamage * zombie.Stats.Damage * (BloodMoon ? Settings.BloodMoonDamage : 1f));
    }

    // Every visible, conscious, living NPC outdoors and on foot, other than the zombies themselves.
    private static List<(NPC Npc, Vector3 Where)> Prey()
    {
        var npcs = new List<(NPC Npc, Vector3 Where)>();
        var registry = NPCManager.NPCRegistry;

        if (registry == null)
        {
            return npcs;
        }

        for (var i = 0; i < registry.Count; i++)
        {
            try
            {
                var npc = registry[i];

                if (npc == null || npc.ID.StartsWith(Zombie.IdPrefix) || !npc.isVisible
                    || npc.isInBuilding || npc.IsInVehicle || !npc.IsConscious
                    || npc.Health == null || npc.Health.IsDead)
                {
                    continue;
                }

                npcs.Add((npc, npc.transform.position));
            }
            catch (Exception)
            {
                continue;
            }
        }

        return npcs;
    }

    private static void Reward(Zombie zombie)
    {
        if (zombie.Kind == ZombieKind.PatientZero)
        {
            Hud.Announce(Strings.PatientZeroDown);
        }

        // Paid to the local player, if they were close enough to the kill.
        var player = S1API.Entities.Player.Local;

        if (player == null || player.IsDead)
        {
            return;
        }

        if (Vector3.Distance(zombie.Position, player.Position) > Settings.RewardRange)
        {
            return;
        }

        Stats.Kill();

        var reward = zombie.Kind == ZombieKind.PatientZero ? Settings.PatientZeroReward : Settings.KillReward;

        if (reward > 0f)
        {
            S1API.Money.Money.ChangeCashBalance(reward, true, true);
        }

        Core.Debug($"{zombie.FullName} put down. +{reward} cash.");
    }

    private static void Raise(Zombie zombie, List<S1API.Entities.Player> players, float now)
    {
        var npc = Live(zombie);

        if (npc == null)
        {
            return;
        }

        // Someone bitten rises where they fell; the boss never takes that place.
        Vector3? spot = null;

        if (zombie.Kind != ZombieKind.PatientZero && Turning.Count > 0 && NavMesh.SamplePosition(Turning.Dequeue(), out var turn, 3f, NavMesh.AllAreas))
        {
            spot = turn.position;
        }

        var centre = players[Rng.Next(players.Count)].Position;

        for (var attempt = 0; attempt < RiseAttempts && spot == null; attempt++)
        {
            var candidate = NearbyPoint(centre, Settings.SpawnMinDistance, Settings.SpawnMaxDistance);

            if (candidate == null)
            {
                continue;
            }

            var point = candidate.Value;

            // Not too close to any player, and not on top of another risen zombie.
            if (players.All(pl => Vector3.Distance(pl.Position, point) >= Settings.SpawnMinDistance * 0.8f)
                && Risen.Keys.All(other => other == zombie || Vector3.Distance(other.Position, point) >= Settings.Spacing))
            {
                spot = point;
            }
        }

        if (spot == null)
        {
            Core.Debug($"No ground to raise {zombie.FullName} near {centre}.");
            return;
        }

        HideContact(zombie);

        Safely(() => npc.Movement.SetAgentEnabled(true));
        Safely(() => zombie.Movement.Warp(spot.Value));
        npc.SetVisible(true, true);

        if (zombie.Movement.DoesSpeedControlExist(SpeedControl))
        {
            zombie.Movement.RemoveSpeedControl(SpeedControl);
        }

        zombie.Movement.AddSpeedControl(SpeedControl, 60, (BloodMoon ? Settings.BloodMoonSpeed : Settings.Speed) * zombie.Stats.Speed);

        Safely(() => zombie.Toughen());

        Risen[zombie] = now;
        Core.Debug($"{zombie.FullName} rose at {spot.Value}.");
    }

    private static void Bury(Zombie zombie)
    {
        Risen.Remove(zombie);

        var npc = Live(zombie);

        if (npc == null)
        {
            return;
        }

        Safely(() => zombie.Movement.Stop());
        Safely(() => zombie.Movement.Warp(Crypt));

        if (zombie.Movement.DoesSpeedControlExist(SpeedControl))
        {
            zombie.Movement.RemoveSpeedControl(SpeedControl);
        }

        npc.SetVisible(false, true);
    }

    // A point on the navmesh somewhere from min to max metres from centre, or null when there is none.
    private static Vector3? NearbyPoint(Vector3 centre, float min, float max)
    {
        var angle = (float)(Rng.NextDouble() * Math.PI * 2);
        var distance = min + (float)Rng.NextDouble() * (max - min);
        var offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;

        return NavMesh.SamplePosition(centre + offset, out var hit, 4f, NavMesh.AllAreas) ? hit.position : null;
    }

    private static void Go(Zombie zombie, Vector3 destination)
    {
        Safely(() => zombie.Movement.SetDestination(destination));
    }

    private static bool Moving(Zombie zombie)
    {
        try
        {
            return Live(zombie)?.Movement.IsMoving ?? false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // Hides the zombie's entry in the phone's contact list, locally.
    private static void HideContact(Zombie zombie)
    {
        var conversation = Live(zombie)?.MSGConversation;

        if (conversation != null && conversation.uiCreated)
        {
            conversation.SetEntryVisibility(false);
        }
    }

    // --- Clock ---

    private static bool IsNightTime()
    {
        var hour = TimeManager.CurrentTime / 100;

        return Settings.RiseHour >= Settings.DawnHour
            ? hour >= Settings.RiseHour || hour < Settings.DawnHour
            : hour >= Settings.RiseHour && hour < Settings.DawnHour;
    }

    private static bool RollsTonight()
    {
        if (Settings.RiseChance >= 100)
        {
            return true;
        }

        // Seeded on the in-game day, so every machine agrees.
        var rng = new System.Random(Evening() * 7919 + 17);

        return rng.Next(100) < Settings.RiseChance;
    }

    // Blood Moon every `BloodMoonEvery` days, plus every Halloween if enabled.
    private static bool IsBloodMoonTonight()
    {
        var today = DateTime.Now;

        if (Settings.BloodMoonOnHalloween && today.Month == 10 && today.Day == 31)
        {
            return true;
        }

        return Settings.BloodMoonEvery > 0 && (Evening() + 1) % Settings.BloodMoonEvery == 0;
    }

    // The in-game day whose evening tonight began on: past midnight counts as the evening before.
    private static int Evening()
    {
        return TimeManager.CurrentTime / 100 < Settings.DawnHour && Settings.RiseHour > Settings.DawnHour
            ? TimeManager.ElapsedDays - 1 : TimeManager.ElapsedDays;
    }

    // --- Zombies ---

    // The ordinary zombies that have spawned, in the same order on every machine.
    private static IEnumerable<Zombie> Pool()
    {
        return S1API.Entities.NPC.All.OfType<Zombie>()
            .Where(z =>
            {
                if (z.Kind == ZombieKind.PatientZero)
                {
                    return false;
                }

                var npc = Live(z);
                return npc != null && npc.IsSpawned;
            })
            .OrderBy(z => z.ID);
    }

    // Patient Zero, once spawned.
    private static Zombie Boss()
    {
        return S1API.Entities.NPC.All.OfType<Zombie>().FirstOrDefault(z =>
        {
            if (z.Kind != ZombieKind.PatientZero)
            {
                return false;
            }

            var npc = Live(z);
            return npc != null && npc.IsSpawned;
        });
    }

    // The pool and the boss together.
    private static IEnumerable<Zombie> Everyone()
    {
        var boss = Boss();
        return boss == null ? Pool() : Pool().Append(boss);
    }

    // The game NPC behind this zombie.
    private static NPC Live(Zombie zombie)
    {
        return zombie.gameObject == null ? null : zombie.gameObject.GetComponent<NPC>();
    }

    private static void Safely(Action action)
    {
        try
        {
            action();
        }
        catch (Exception exception)
        {
            Core.Debug("Zombie action failed: " + exception.Message);
        }
    }
}
