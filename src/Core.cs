/*
 * Loads settings, language and stats when the mod initializes, then hooks game lifecycle and clock
 * events so the horde attaches after a load and detaches before the next one. Every frame it
 * forwards updates to the horde and late updates to the sky tint.
 */
using MelonLoader;
using S1API.GameTime;
using S1API.Lifecycle;

[assembly: MelonInfo(typeof(PrineTia.Core), "RENRENIA Infection", "1.0.0", "PrineTia")]

namespace PrineTia;

public sealed class Core : MelonMod
{
    internal static MelonLogger.Instance Log { get; private set; } = null!;

    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;
        Settings.Load();
        // Settings must load first, because the language is read from them.
        Lang.Load(Settings.Language);
        Stats.Load();

        GameLifecycle.OnPreLoad       += Horde.Detach;
        GameLifecycle.OnPreSceneChange += Horde.Detach;
        // Clears the sky's fade state so a tint does not carry into the next scene.
        GameLifecycle.OnPreSceneChange += BloodSky.Reset;
        GameLifecycle.OnLoadComplete  += Horde.Attach;

        TimeManager.OnHourPass += Horde.OnHour;
        TimeManager.OnHourPass += Infection.OnHour;
        TimeManager.OnSleepEnd += _ => Infection.Cure();
    }

    public override void OnUpdate() => Horde.Update();

    public override void OnSceneWasInitialized(int buildIndex, string sceneName)
    {
        MenuTheme.OnScene(sceneName);
    }

    public override void OnLateUpdate() => BloodSky.LateUpdate();

    internal static void Debug(string message)
    {
        // Log is only assigned in OnInitializeMelon.
        if (Settings.DebugLogs) Log.Msg(message);
    }
}
