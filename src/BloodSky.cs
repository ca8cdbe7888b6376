using UnityEngine;
using UnityEngine.Rendering;
using ScheduleOne.DevUtilities;
using ScheduleOne.Weather;

namespace PrineTia;

/// <summary>Tints the night sky red while the horde is active, deeper under a blood
/// moon. Painted late every frame so these colors are the ones that reach the screen.</summary>
internal static class BloodSky
{
    private static readonly Color MoonGlow = new(1f, 0.22f, 0.16f);

    private static readonly int SkyUpper    = Shader.PropertyToID("_SkyUpperColor");
    private static readonly int SkyMiddle   = Shader.PropertyToID("_SkyMiddleColor");
    private static readonly int SkyLower    = Shader.PropertyToID("_SkyLowerColor");
    private static readonly int MoonColor   = Shader.PropertyToID("_MoonColor");
    private static readonly int MoonSize    = Shader.PropertyToID("_MoonSize");
    private static readonly int FogColor    = Shader.PropertyToID("_FogColor");
    private static readonly int FogDensity  = Shader.PropertyToID("_FogDensity");

    private static float _blend, _moonBlend;
    private static bool _tinted;

    public static void LateUpdate()
    {
        bool tinting = Settings.BloodSky && Horde.Active;
        float target = tinting ? (Horde.BloodMoon ? Settings.BloodMoonSkyStrength : Settings.BloodSkyStrength) : 0f;
        // A fade time of zero or less makes the step 1, so the blend jumps to its target in one
        // frame; otherwise a full 0 to 1 fade takes that many seconds.
        float step = Settings.BloodSkyFadeSeconds > 0f ? Time.deltaTime / Settings.BloodSkyFadeSeconds : 1f;
        _blend = Mathf.MoveTowards(_blend, target, step);
        // The moon blend always runs from 0 to 1, apart from the sky strength, so moon size and
        // fog density scale fully under a blood moon even at a weak sky setting.
        _moonBlend = Mathf.MoveTowards(_moonBlend, tinting && Horde.BloodMoon ? 1f : 0f, step);

        // Once the blend reaches zero, one more paint is needed to write the untouched colors
        // back; after that the method returns early until the horde returns.
        if (_blend <= 0f && !_tinted) return;
        if (!NetworkSingleton<EnvironmentManager>.InstanceExists) return;

        var env = NetworkSingleton<EnvironmentManager>.Instance;
        var sky = env._currentSkyState;
        if (sky is null) return;

        Paint(sky, env._dayNightController);
        _tinted = _blend > 0f;
    }

    /// <summary>Clears the tint state, e.g. on a scene change.</summary>
    public static void Reset()
    {
        _blend = 0f;
        _moonBlend = 0f;
        _tinted = false;
    }

    private static void Paint(ScheduleOne.Core.Weather.SkyState sky, DayNightController dayNight)
    {
        // Shade the authored colors rather than flooding them: each band is pulled
        // toward the blood color by its own shade, so the gradient stays a gradient.
        var upper = Toward(sky.SkyUpperColor,  0.3f, 1f);
        var mid   = Toward(sky.SkyMiddleColor, 0.65f, 1f);
        // The lower band darkens least, and a blood moon pushes its shade up to 1.4, brighter than
        // the configured color itself.
        var lower = Toward(sky.SkyLowerColor,  1f + 0.4f * _moonBlend, 1f);

        // The moon keeps its authored alpha so only its hue shifts toward the glow.
        var moon = Color.Lerp(sky.MoonColor, Keep(MoonGlow, sky.MoonColor.a), _blend);
        // With the moon blend at 0.5 and a size setting of 2, the moon is drawn at 1.5 times its
        // authored size.
        float moonSize = sky.MoonSize * Mathf.Lerp(1f, Settings.BloodMoonSize, _moonBlend);

        var fog = Toward(sky.FogColor, 0.35f, 1f);
        float density = sky.FogDensity * Mathf.Lerp(1f, Settings.BloodMoonFog, _moonBlend);

        // Write the shader globals, the sky material and the moon light.
        Shader.SetGlobalColor(SkyUpper, upper);
        Shader.SetGlobalColor(SkyMiddle, mid);
        Shader.SetGlobalColor(SkyLower, lower);
        Shader.SetGlobalColor(MoonColor, moon);
        Shader.SetGlobalFloat(MoonSize, moonSize);
        Shader.SetGlobalColor(FogColor, fog);
        Shader.SetGlobalFloat(FogDensity, density);

        // The material is shared, so these writes reach every renderer that uses it.
        var skyMat = dayNight?._skyRenderer?.sharedMaterial;
        if (skyMat != null)
        {
            SetColor(skyMat, SkyUpper, upper);
            SetColor(skyMat, SkyMiddle, mid);
            SetColor(skyMat, SkyLower, lower);
            SetColor(skyMat, MoonColor, moon);
            // Properties the material lacks are skipped so that setting them does nothing on
            // shaders without them.
            if (skyMat.HasProperty(MoonSize)) skyMat.SetFloat(MoonSize, moonSize);
        }

        var moonLight = dayNight?._moonLight;
        if (moonLight != null)
            moonLight.color = Color.Lerp(sky.MoonLightColor, Keep(MoonGlow, sky.MoonLightColor.a), _blend);

        RenderSettings.fogColor = fog;
        RenderSettings.fogDensity = density;
        // Ambient light moves at most 0.6 of the blend, so scene lighting tints less than the sky.
        RenderSettings.ambientSkyColor = Toward(sky.AmbientSkyColor, 0.5f, 0.6f);
        RenderSettings.ambientEquatorColor = Toward(sky.AmbientEquatorColor, 0.4f, 0.6f);
        RenderSettings.ambientGroundColor = Toward(sky.AmbientGroundColor, 0.25f, 0.6f);
    }

    private static void SetColor(Material material, int id, Color color)
    {
        if (material.HasProperty(id)) material.SetColor(id, color);
    }

    // Pulls a color toward the configured blood color scaled by shade; weight scales
    // how far it moves at the current blend.
    private static Color Toward(Color current, float shade, float weight)
    {
        var target = Settings.BloodSkyColor;
        // Alpha comes from the current color, so only the hue is tinted.
        var shaded = new Color(target.r * shade, target.g * shade, target.b * shade, current.a);
        return Color.Lerp(current, shaded, _blend * weight);
    }

    private static Color Keep(Color color, float alpha) => new(color.r, color.g, color.b, alpha);
}
