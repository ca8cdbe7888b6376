// Stand-in for the game's (ScheduleOne) local player, with health that ends in a death event, and
// the product the player is under.
using System;
using System.Collections.Generic;
using System.Linq;
using ScheduleOne.Product;
using UnityEngine;

namespace ScheduleOne.PlayerScripts
{
    public sealed class Player : MonoBehaviour
    {
        public static Player Local { get; internal set; }

        public float Health { get; private set; } = 100f;
        public bool IsDead => Health <= 0f;
        public ProductItemInstance ConsumedProduct { get; set; }

        public event Action onDie;

        public void TakeDamage(float damage)
        {
            if (IsDead)
                return;
            Health = Math.Max(0f, Health - damage);
            if (IsDead)
                onDie?.Invoke();
        }
    }
}

namespace ScheduleOne.Product
{
    public sealed class ProductItemInstance
    {
        public ProductItemInstance(PropertyItemDefinition definition) => Definition = definition;

        public PropertyItemDefinition Definition { get; }
    }

    public sealed class PropertyItemDefinition
    {
        public PropertyItemDefinition(params Property[] properties) => Properties = properties.ToList();

        public List<Property> Properties { get; }
    }

    /// <summary>An effect a product has, such as Zombifying.</summary>
    public sealed class Property
    {
        public Property(string name) => Name = name;

        public string Name { get; }
    }
}
