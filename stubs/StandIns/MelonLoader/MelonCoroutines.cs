// Stand-in for MelonLoader's coroutines. A coroutine runs at once up to its first yield, as in
// Unity, then once a frame: null waits a frame, WaitForSeconds waits game time.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelonLoader;

public static class MelonCoroutines
{
    private sealed class Routine
    {
        public IEnumerator Body;
        public int AfterFrame;
        public float Until;
    }

    private static readonly List<Routine> Running = new();
    private static int _frame;

    public static object Start(IEnumerator routine)
    {
        var entry = new Routine { Body = routine };
        if (Step(entry))
            Running.Add(entry);
        return entry;
    }

    internal static void Tick()
    {
        _frame++;
        foreach (var entry in Running.ToArray())
            if (entry.AfterFrame < _frame && Time.time >= entry.Until && !Step(entry))
                Running.Remove(entry);
    }

    internal static void Reset()
    {
        Running.Clear();
        _frame = 0;
    }

    // Runs to the next yield; false once the coroutine has ended.
    private static bool Step(Routine entry)
    {
        if (!entry.Body.MoveNext())
            return false;
        entry.AfterFrame = _frame;
        entry.Until = entry.Body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        return true;
    }
}
