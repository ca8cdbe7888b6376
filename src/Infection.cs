using UnityEngine;
using S1API.Entities;

namespace PrineTia;

/// <summary>The hidden progress. Bites raise it; time wears it down; full costs life.</summary>
internal static class Infection
{
    public static float Level { get; private set; }

    /// <summary>Full, and the symptoms start.</summary>
    private const float Full = 100f;

    /// <summary>A bite.</summary>
    public static void Bitten() => Set(Level + Settings.InfectionPerHit);

    /// <summary>Hourly — below full it wears off, at full it costs life.</summary>
    public static void OnHour()
    {
        if (Level <= 0f)
            return;

        if (Level < Full)
        {
            // Below full, each hour subtracts the decay; Set clamps at 0, so 5 minus 10 ends at 0
            // and the meter hides.
            Set(Level - Settings.InfectionDecayPerHour);
            return;
        }

        // Reached only at full: the level stays at 100 and costs life every hour until a cure or
        // decay setting lowers it.
        if (Settings.InfectionDamage > 0)
        {
            var local = Player.Local;
            if (local != null && !local.IsDead)
                local.Damage(Settings.InfectionDamage);
        }
    }

    /// <summary>Clears the infection.</summary>
    public static void Cure() => Set(0f);

    public static void Set(float level)
    {
        // Read before clamping so the full-level banner fires only on the transition, not on every
        // further bite.
        var wasFull = Level >= Full;
        Level = Mathf.Clamp(level, 0f, Full);

        // Announced once, when the level first reaches full.
        if (Level >= Full && !wasFull)
            Hud.Announce(Strings.Infected, danger: true);

        // Called on every change, including Cure, so the meter hides when the level drops to 0.
        Hud.ShowInfection(Level);
    }
}
