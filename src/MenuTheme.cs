using System.Collections;
using System.Collections.Generic;
using MelonLoader;
using ScheduleOne.UI.MainMenu;
using S1API.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PrineTia;

/// <summary>
/// The menu takeover. The lights go sick, the vignette pulses, blood runs down from the
/// top of the screen, and the menu character turns. Runs until the scene changes.
/// </summary>
internal static class MenuTheme
{
    private const string MenuScene = "Menu";

    /// <summary>How long to keep trying to find the menu character.</summary>
    private const float ZombifySeconds = 20f;

    /// <summary>Square, and drawn stretched over the whole screen.</summary>
    private const int VignetteSize = 128;

    /// <summary>Along the top edge.</summary>
    private const int DripCount = 18;

    /// <summary>How much of the top edge is a red band of its own.</summary>
    private const float BandHeight = 34f;

    /// <summary>Acceleration once a drop lets go of the streak.</summary>
    private const float DropGravity = 1400f;

    private static readonly Color Blood = new(0.55f, 0.03f, 0.03f);
    private static readonly Color DarkBlood = new(0.30f, 0.01f, 0.01f);
    private static readonly Color DeadSkin = new(0.47f, 0.53f, 0.43f);
    private static readonly Color Tagline = new(0.85f, 0.12f, 0.1f);

    private static int _run;

    public static void OnScene(string sceneName)
    {
        // Any scene change bumps the run, which ends a running Haunt loop on its next frame.
        ++_run;
        if (sceneName == MenuScene && Settings.MenuTheme)
            MelonCoroutines.Start(Haunt(_run));
    }

    private static IEnumerator Haunt(int run)
    {
        // The rig instantiates a frame or two behind the scene load.
        yield return null;
        // The scene may have changed again during the one-frame wait.
        if (run != _run)
            yield break;

        var lights = TintScene();
        var vignette = Overlay(out var drips);
        var zombified = false;
        // Real time, so the effects keep animating even if the game's time scale is paused.
        var start = Time.realtimeSinceStartup;

        // Also stops once the vignette is destroyed, which happens with the menu scene.
        while (run == _run && vignette != null)
        {
            var now = Time.realtimeSinceStartup;
            // Retried each frame for up to 20 seconds; after that a rig that never appeared is
            // left alone.
            if (!zombified && now - start < ZombifySeconds)
                zombified = Zombify();

            // A heart behind the glass — fast enough to read as alive, not as an alarm.
            var pulse = 0.75f + 0.2f * Mathf.Sin(now * 2.2f);
            // Alpha swings between 0.55 and 0.95, about one beat every 2.9 seconds (2π / 2.2).
            vignette.color = new Color(1f, 1f, 1f, pulse);

            Flicker(lights);
            Bleed(drips, now - start, Time.unscaledDeltaTime);
            yield return null;
        }
    }

    /// <summary>Every light in the menu goes wrong — values captured for the flicker to scale.</summary>
    private static List<(Light light, float intensity)> TintScene()
    {
        // Base intensities are stored so the flicker scales from the original each frame instead
        // of compounding.
        var lights = new List<(Light, float)>();
        foreach (var light in Object.FindObjectsOfType<Light>())
        {
            // 60% of the way toward blood red keeps a trace of each light's own colour.
            light.color = Color.Lerp(light.color, Blood, 0.6f);
            lights.Add((light, light.intensity));
        }

        RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, Blood * 0.5f, 0.6f);
        RenderSettings.fogColor = Blood * 0.4f;
        return lights;
    }

    private static void Flicker(List<(Light light, float intensity)> lights)
    {
        foreach (var (light, intensity) in lights)
            if (light != null)
                light.intensity = intensity * (Random.value < 0.03f ? 0.35f : 1f);
    }

    /// <summary>The menu character goes gray and glassy-eyed.</summary>
    private static bool Zombify()
    {
        try
        {
            var rig = Object.FindObjectOfType<MainMenuRig>();
            // Returning false makes Haunt try again next frame; an inactive avatar counts as not
            // ready.
            if (rig == null || rig.Avatar == null || !rig.Avatar.gameObject.activeInHierarchy)
                return false;

            rig.Avatar.Appearance.SetSkinColor(DeadSkin);
            rig.Avatar.Appearance.SetEyeShadowVisible(true);
            return true;
        }
        catch (System.Exception e)
        {
            Core.Debug($"Could not zombify the menu character: {e.Message}");
            // True on failure ends the retries, so one error is logged once rather than every
            // frame.
            return true;
        }
    }

    /// <summary>Full-screen vignette, the blood along the top edge, and the tagline.</summary>
    private static RawImage Overlay(out List<Drip> drips)
    {
        var go = new GameObject("PrineTiaMenu");
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Negative sort order places the effects behind the menu's own canvases so buttons stay
        // visible and clickable.
        canvas.sortingOrder = -10;

        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        var vignette = Child<RawImage>(go, "Vignette", Vector2.zero, Vector2.one);
        vignette.texture = VignetteTexture();
        // Raycasts disabled on every overlay element so none of them swallow menu clicks.
        vignette.raycastTarget = false;

        drips = Drips(go);

        // The date alone picks the halloween tagline.
        // Local system date; only 31 October selects the halloween text.
        bool halloween = System.DateTime.Now is { Month: 10, Day: 31 };
        var tagline = halloween ? Strings.MenuHalloween : Strings.MenuTagline;
        var text = UIFactory.Text("Tagline", tagline, go.transform, 30, TextAnchor.LowerRight, FontStyle.Bold);

        var rect = text.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.55f, 0.095f);
        rect.anchorMax = new Vector2(0.98f, 0.145f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        text.color = Tagline;
        text.raycastTarget = false;
        return vignette;
    }

    private static T Child<T>(GameObject parent, string name, Vector2 min, Vector2 max) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        var component = go.AddComponent<T>();
        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = min;
        rect.anchorMax = max;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        return component;
    }

    /// <summary>
    /// One red band the width of the top edge, and a handful of drops from it, each a
    /// streak with a bulb that can let go and fall.
    /// </summary>
    private static List<Drip> Drips(GameObject root)
    {
        var band = Child<RawImage>(root, "BloodBand", new Vector2(0f, 1f), Vector2.one);
        // Anchored to the top edge with zero height, so this offset gives a 34-unit band hanging
        // down.
        band.rectTransform.offsetMin = new Vector2(0f, -BandHeight);
        band.texture = BandTexture();
        // Works because the band texture wraps with Repeat; six copies span the width.
        band.uvRect = new Rect(0f, 0f, 6f, 1f);
        band.raycastTarget = false;

        var streak = StreakTexture();
        var bulb = BulbTexture();
        var drips = new List<Drip>();
        for (int i = 0; i < DripCount; i++)
        {
            // Spread along the edge, not bunched, with a little jitter.
            float anchor = (i + 0.5f + Random.Range(-0.35f, 0.35f)) / DripCount;

            // Drops toward the sides of the screen can run longer.
            float offCentre = Mathf.Abs(anchor - 0.5f) * 2f;
            float width = Random.Range(7f, 15f);

            var stream = Child<RawImage>(root, "Drip", new Vector2(anchor, 1f), new Vector2(anchor, 1f));
            stream.texture = streak;
            stream.raycastTarget = false;
            stream.rectTransform.pivot = new Vector2(0.5f, 1f);
            // Streaks start 60% of the way down the band, about 20 units, so their tops are hidden
            // in it.
            stream.rectTransform.anchoredPosition = new Vector2(0f, -BandHeight * 0.6f);

            var head = Child<RawImage>(root, "DripBulb", new Vector2(anchor, 1f), new Vector2(anchor, 1f));
            head.texture = bulb;
            head.raycastTarget = false;
            // Bulb is 1.5 times the streak width and a bit taller, so it reads as a bead at the
            // streak's end.
            head.rectTransform.sizeDelta = new Vector2(width * 1.5f, width * 1.8f);

            drips.Add(new Drip
            {
                Streak = stream.rectTransform,
                Bulb = head.rectTransform,
                Width = width,
                Target = Random.Range(30f, 110f) + offCentre * offCentre * Random.Range(150f, 420f),
                Speed = Random.Range(12f, 40f),
                Delay = Random.Range(0f, 5f),
            });
        }

        return drips;
    }

    private sealed class Drip
    {
        public RectTransform Streak;
        public RectTransform Bulb;
        public float Width;
        /// <summary>
        /// Starts at 0 and grows toward Target in Bleed.
        /// </summary>
        public float Length;
        public float Target;
        public float Speed;
        public float Delay;

        /// <summary>The bulb's height below the top edge.</summary>
        public float DropY;
        public float DropSpeed;
        public bool Falling;
    }

    /// <summary>Per frame — grow it out (slower as it gets long), and every so often let it go.</summary>
    private static void Bleed(List<Drip> drips, float elapsed, float delta)
    {
        foreach (var drip in drips)
        {
            // Staggered starts of up to 5 seconds keep the drops from growing in unison.
            if (drip.Streak == null || elapsed < drip.Delay)
                continue;

            if (drip.Length < drip.Target)
                drip.Length = Mathf.Min(drip.Target, drip.Length + drip.Speed * delta * (1f - 0.7f * drip.Length / drip.Target));
            drip.Streak.sizeDelta = new Vector2(drip.Width, drip.Length);

            // The resting bulb sits at the streak's lower end: band offset plus length, downward.
            float rest = -BandHeight * 0.6f - drip.Length;
            if (drip.Falling)
            {
                // Velocity builds each frame, so the drop accelerates instead of sliding at a
                // fixed rate.
                drip.DropSpeed += DropGravity * delta;
                drip.DropY -= drip.DropSpeed * delta;

                // Gone off the bottom — hang again, a little longer.
                if (drip.DropY < -1200f)
                {
                    drip.Falling = false;
                    // Raising Target makes the streak grow a little again before the next fall.
                    drip.Target += Random.Range(5f, 25f);
                    drip.DropY = rest;
                }
            }
            else
            {
                drip.DropY = rest;
                // Chance per frame scales with frame time, giving about 0.06 falls a second
                // whatever the frame rate.
                if (drip.Length >= drip.Target && Random.value < delta * 0.06f)
                {
                    drip.Falling = true;
                    drip.DropSpeed = 0f;
                }
            }

            // The bulb swells with the streak, reaching full size at a length of 25.
            float size = Mathf.Clamp01(drip.Length / 25f);
            drip.Bulb.localScale = new Vector3(size, size, 1f);
            drip.Bulb.anchoredPosition = new Vector2(0f, drip.DropY);
        }
    }

    /// <summary>Darker at the edges, with a highlight a little off centre.</summary>
    private static Color Shade(float across)
    {
        // Gaussian highlight centred at across = -0.35, peaking at +0.3 brightness, offsets the
        // sheen to one side.
        var lit = Mathf.Exp(-(across + 0.35f) * (across + 0.35f) * 18f) * 0.3f;
        var blood = Color.Lerp(DarkBlood, Blood, 1f - Mathf.Abs(across) * 0.8f);
        // Highlight goes mostly into red so the shine stays blood-coloured.
        return new Color(blood.r + lit, blood.g + lit * 0.3f, blood.b + lit * 0.3f);
    }

    /// <summary>
    /// A drop's streak, shaded across its width and faded to nothing at both sides, so it
    /// never reads as a hard rectangle.
    /// </summary>
    private static Texture2D StreakTexture()
    {
        var texture = new Texture2D(16, 1, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
        };

        for (int x = 0; x < 16; x++)
        {
            // Maps texel centres to -1..1 across the width; edge texels land at ±0.94.
            var across = (x + 0.5f) / 16f * 2f - 1f;
            var color = Shade(across);
            // Opaque through the middle two-thirds, fading to alpha 0 over the outer third each
            // side.
            color.a = Mathf.Clamp01((1f - Mathf.Abs(across)) * 3f);
            texture.SetPixel(x, 0, color);
        }
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// The drop at the end of a streak — a teardrop, fat side down, faded to nothing at
    /// the edge so a bigger one doesn't turn into a corner.
    /// </summary>
    private static Texture2D BulbTexture()
    {
        const int size = 32;
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
        };

        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                var px = (x + 0.5f) / size * 2f - 1f; // -1..1
                var py = (y + 0.5f) / size * 2f - 1f;

                // Narrower toward the top, by shrinking the radius in the upper half and
                // shading as though it still reached full width.
                var narrow = Mathf.Lerp(1f, 0.55f, Mathf.Clamp01(py));
                var dist = Mathf.Sqrt(px * px / (narrow * narrow) + py * py);

                var color = Shade(px / narrow);
                // Sharp falloff: alpha goes from 1 to 0 over the last sixth of the radius.
                color.a = Mathf.Clamp01((1f - dist) * 6f);
                texture.SetPixel(x, y, color);
            }
        texture.Apply();
        return texture;
    }

    /// <summary>A wavy red band for the top edge, thicker on its lobes so the edge isn't flat.</summary>
    private static Texture2D BandTexture()
    {
        const int width = 256;
        const int height = 32;
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Repeat,
        };

        for (int x = 0; x < width; x++)
        {
            // Different frequencies, so the lobes don't line up.
            float a = x * 2f * Mathf.PI / width;
            // Band depth averages 55% of the texture and varies by up to ±37%, so it stays between
            // 18% and 92%.
            float lobes = 0.55f + 0.18f * Mathf.Sin(a * 3f) + 0.12f * Mathf.Sin(a * 7f + 1f) + 0.07f * Mathf.Sin(a * 13f + 2f);

            for (int y = 0; y < height; y++)
            {
                // 0 at the top edge, 1 at the bottom of the texture.
                float depth = 1f - (y + 0.5f) / height;
                // Brighter near the top edge, darkening toward each lobe's tip.
                var color = Color.Lerp(Blood, DarkBlood, 1f - depth / lobes);
                // Alpha drops from 1 to 0 within 1/12 of the texture height past each lobe's edge,
                // a soft but tight rim.
                color.a = Mathf.Clamp01((lobes - depth) * 12f);
                texture.SetPixel(x, y, color);
            }
        }

        texture.Apply();
        return texture;
    }

    /// <summary>Transparent at the middle, dark red out toward every edge and corner.</summary>
    private static Texture2D VignetteTexture()
    {
        var texture = new Texture2D(VignetteSize, VignetteSize, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
        };

        // Texel-centre midpoint, so dx and dy run symmetrically from -1 to 1.
        float center = VignetteSize / 2f - 0.5f;
        for (int y = 0; y < VignetteSize; y++)
            for (int x = 0; x < VignetteSize; x++)
            {
                float dx = (x - center) / center;
                float dy = (y - center) / center;
                // Clear within 55% of the half-size; full by 115%, so only the corners reach the
                // 0.85 alpha cap.
                var t = Mathf.Clamp01((Mathf.Sqrt(dx * dx + dy * dy) - 0.55f) / 0.6f);
                texture.SetPixel(x, y, new Color(Blood.r * 0.6f, 0f, 0f, t * t * 0.85f));
            }

        texture.Apply();
        return texture;
    }
}
