// Stand-in for S1API (the modding library): mod NPCs and the player, forwarding to the game's
// own. When a save loads, every non-abstract NPC subclass in the loaded mods is built from its
// ConfigurePrefab, the physical ones are spawned into the world and the game's registry, and then
// OnCreated runs.
using System;
using System.Collections.Generic;
using ScheduleOne.AvatarFramework;
using ScheduleOne.NPCs;
using UnityEngine;

namespace S1API.Entities
{
    public abstract class NPC
    {
        private NPCPrefabBuilder _prefab;

        protected NPC()
        {
            Appearance = new NPCAppearance(this);
            Movement = new NPCMovement(this);
        }

        public static List<NPC> All { get; } = new();

        /// <summary>The game's NPC behind this one.</summary>
        internal ScheduleOne.NPCs.NPC Live { get; private set; }

        public string ID => _prefab.Id;
        public string FullName => $"{_prefab.FirstName} {_prefab.LastName}";
        public GameObject gameObject => Live?.gameObject;
        public virtual bool IsPhysical => false;
        public NPCAppearance Appearance { get; }
        public NPCMovement Movement { get; }
        public Vector3 Position => Live.transform.position;
        public bool IsDead => Live.Health.IsDead;
        public bool IsConscious => Live.IsConscious;

        public float MaxHealth
        {
            get => Live.Health.MaxHealth;
            set => Live.Health.MaxHealth = value;
        }

        public event Action OnDeath;

        public void Heal(int amount) => Live.Health.Health = Math.Min(Live.Health.MaxHealth, Live.Health.Health + amount);

        public void Revive() => Live.Health.Revive();

        protected internal virtual void ConfigurePrefab(NPCPrefabBuilder builder)
        {
        }

        protected internal virtual void OnCreated()
        {
        }

        internal static void SpawnAll(IEnumerable<Type> types)
        {
            All.Clear();
            foreach (var type in types)
            {
                var npc = (NPC)Activator.CreateInstance(type);
                npc._prefab = new NPCPrefabBuilder();
                npc.ConfigurePrefab(npc._prefab);
                if (npc.IsPhysical)
                    npc.Spawn();
                All.Add(npc);
                npc.OnCreated();
            }
        }

        private void Spawn()
        {
            var go = new GameObject(FullName);
            go.transform.position = _prefab.SpawnPosition;
            Live = go.AddComponent<ScheduleOne.NPCs.NPC>();
            Live.ID = ID;
            Live.FullName = FullName;
            Live.IsSpawned = true;
            Live.Avatar = go.AddComponent<Avatar>();
            Live.Health.onDie += () => OnDeath?.Invoke();
            NPCManager.NPCRegistry.Add(Live);
        }

        internal AvatarSettings AppearanceDefaults => _prefab.Avatar;
    }

    public sealed class NPCPrefabBuilder
    {
        internal string Id, FirstName, LastName;
        internal Vector3 SpawnPosition;
        internal readonly AvatarSettings Avatar = new();

        public NPCPrefabBuilder WithIdentity(string id, string firstName, string lastName)
        {
            (Id, FirstName, LastName) = (id, firstName, lastName);
            return this;
        }

        public NPCPrefabBuilder WithSpawnPosition(Vector3 position)
        {
            SpawnPosition = position;
            return this;
        }

        public NPCPrefabBuilder WithAppearanceDefaults(Action<AvatarSettings> configure)
        {
            configure(Avatar);
            return this;
        }
    }

    public sealed class NPCAppearance
    {
        private readonly NPC _npc;

        internal NPCAppearance(NPC npc) => _npc = npc;

        /// <summary>Dresses the game's avatar in the defaults the prefab builder set.</summary>
        public void Build() => _npc.Live.Avatar.Appearance = _npc.AppearanceDefaults;
    }

    public sealed class NPCMovement
    {
        private readonly NPC _npc;

        internal NPCMovement(NPC npc) => _npc = npc;

        private ScheduleOne.NPCs.NPCMovement Game => _npc.Live.Movement;

        public void Warp(Vector3 position) => Game.Warp(position);
        public void Stop() => Game.Stop();
        public void SetDestination(Vector3 position) => Game.SetDestination(position);
        public bool DoesSpeedControlExist(string id) => Game.DoesSpeedControlExist(id);
        public void RemoveSpeedControl(string id) => Game.RemoveSpeedControl(id);
        public void AddSpeedControl(string id, int priority, float speed) => Game.AddSpeedControl(id, priority, speed);
    }

    public sealed class Player
    {
        private static Player _local;
        private readonly ScheduleOne.PlayerScripts.Player _player;

        private Player(ScheduleOne.PlayerScripts.Player player)
        {
            _player = player;
            player.onDie += () => OnDeath?.Invoke();
        }

        /// <summary>The same wrapper for as long as the game's local player lives.</summary>
        public static Player Local
        {
            get
            {
                var player = ScheduleOne.PlayerScripts.Player.Local;
                if (player == null)
                    return null;
                if (_local == null || _local._player != player)
                    _local = new Player(player);
                return _local;
            }
        }

        /// <summary>
        /// Only the local player is ever listed, so the list holds one entry in a save and none
        /// outside it; S1API's All lists every player in the session.
        /// </summary>
        public static List<Player> All => Local == null ? new List<Player>() : new List<Player> { Local };

        public bool IsDead => _player.IsDead;
        public Vector3 Position => _player.transform.position;
        public Transform Transform => _player.transform;

        public event Action OnDeath;

        public void Damage(int amount) => _player.TakeDamage(amount);
    }
}
