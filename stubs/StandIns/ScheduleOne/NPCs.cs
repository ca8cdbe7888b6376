// Stand-in for the game's (ScheduleOne) people: an NPC walks towards its destination each frame,
// has health that damage takes and a death that fires, and can be revived; the registry holds every
// spawned NPC.
using System;
using System.Collections.Generic;
using System.Linq;
using ScheduleOne.AvatarFramework;
using ScheduleOne.Messaging;
using UnityEngine;

namespace ScheduleOne.NPCs
{
    public class NPC : MonoBehaviour
    {
        public NPC() => Movement = new NPCMovement(this);

        public string ID { get; set; }
        public string FullName { get; set; }
        public bool isVisible { get; private set; } = true;
        public bool IsSpawned { get; set; }
        public bool isInBuilding { get; set; }
        public bool IsInVehicle { get; set; }
        public bool IsPanicked { get; private set; }
        public bool IsConscious => !Health.IsDead;
        public NPCMovement Movement { get; }
        public NPCHealth Health { get; } = new();
        public MSGConversation MSGConversation { get; } = new();
        public Avatar Avatar { get; set; }

        public void SetVisible(bool visible, bool network) => isVisible = visible;

        public void SetPanicked_Server() => IsPanicked = true;

        protected internal override void Update() => Movement.Walk(Time.deltaTime);
    }

    public sealed class NPCMovement
    {
        /// <summary>Metres a second at a speed control of 1.</summary>
        public const float WalkSpeed = 2f;

        private readonly NPC _npc;
        private readonly List<(string Id, int Priority, float Speed)> _speedControls = new();

        internal NPCMovement(NPC npc) => _npc = npc;

        public bool AgentEnabled { get; private set; } = true;
        public Vector3? Destination { get; private set; }
        public bool IsMoving => Destination != null;

        /// <summary>The speed control of the highest priority sets the pace.</summary>
        public float SpeedMultiplier => _speedControls.Count == 0 ? 1f : _speedControls.OrderByDescending(c => c.Priority).First().Speed;

        public void SetAgentEnabled(bool enabled) => AgentEnabled = enabled;
        public void SetDestination(Vector3 destination) => Destination = destination;
        public void Stop() => Destination = null;

        public void Warp(Vector3 position)
        {
            _npc.transform.position = position;
            Stop();
        }

        public bool DoesSpeedControlExist(string id) => _speedControls.Any(c => c.Id == id);
        public void RemoveSpeedControl(string id) => _speedControls.RemoveAll(c => c.Id == id);

        public void AddSpeedControl(string id, int priority, float speed)
        {
            RemoveSpeedControl(id);
            _speedControls.Add((id, priority, speed));
        }

        internal void Walk(float deltaTime)
        {
            if (!AgentEnabled || Destination == null || _npc.Health.IsDead)
                return;
            var way = Destination.Value - _npc.transform.position;
            var step = WalkSpeed * SpeedMultiplier * deltaTime;
            if (way.magnitude <= step)
            {
                _npc.transform.position = Destination.Value;
                Destination = null;
            }
            else
                _npc.transform.position += way.normalized * step;
        }
    }

    public sealed class NPCHealth
    {
        public float Health { get; internal set; } = 100f;
        public float MaxHealth { get; set; } = 100f;
        public bool IsDead { get; private set; }

        public event Action onDie;

        /// <summary>Damage that is not lethal leaves at least 1 health.</summary>
        public void TakeDamage(float damage, bool isLethal = true)
        {
            if (IsDead)
                return;
            Health = Math.Max(isLethal ? 0f : 1f, Health - damage);
            if (Health <= 0f)
            {
                IsDead = true;
                onDie?.Invoke();
            }
        }

        public void Revive()
        {
            IsDead = false;
            Health = MaxHealth;
        }
    }

    public static class NPCManager
    {
        public static List<NPC> NPCRegistry { get; } = new();
    }
}

namespace ScheduleOne.Messaging
{
    /// <summary>An NPC's entry in the phone's contacts.</summary>
    public sealed class MSGConversation
    {
        public bool uiCreated { get; set; } = true;
        public bool EntryVisible { get; private set; } = true;

        public void SetEntryVisibility(bool visible) => EntryVisible = visible;
    }
}
