using System;
using System.Collections;
using MelonLoader;
using S1API.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PrineTia;

/// <summary>Centre-screen banner and infection meter — script-built UI, S1API factories.</summary>
internal static class Hud
{
    private static readonly Color Backdrop = new(0.06f, 0.07f, 0.06f, 0.72f);
    private static readonly Color Danger = new(1f, 0.42f, 0.32f);
    private static readonly Color Calm = new(0.85f, 0.88f, 0.8f);
    private static readonly Color Sick = new(0.62f, 0.86f, 0.4f);

    private const float BannerSeconds = 4f;

    private static GameObject _root;
    private static GameObject _banner;
    private static GameObject _meter;
    private static Text _bannerText;
    private static Text _meterText;
    /// <summary>
    /// Bumped by every banner and by Hide; a pending hide only acts if the count it captured still
    /// matches, and a delayed banner also shows once the banner is hidden.
    /// </summary>
    private static int _run;
    /// <summary>Bumped by Hide alone; a delayed banner captured before it never shows.</summary>
    private static int _hides;

    /// <summary>Banner, auto-hidden — danger in red for the alerts that need to land.</summary>
    public static void Announce(string text, bool danger = false)
    {
        Ensure();
        _bannerText.text = text;
        _bannerText.color = danger ? Danger : Calm;
        _banner.SetActive(true);
        // Each banner gets a fresh run number, so an older banner's hide timer finds a mismatch
        // and leaves this one showing.
        MelonCoroutines.Start(HideBanner(++_run));
    }

    /// <summary>Waits, then announces unless another banner is still showing.</summary>
    public static void AnnounceAfter(float seconds, string text, bool danger) =>
        MelonCoroutines.Start(Later(seconds, text, danger));

    private static IEnumerator Later(float seconds, string text, bool danger)
    {
        // Captured before the wait: if another banner came meanwhile, this still shows only when
        // the banner is already hidden; after a Hide it never shows.
        var run = _run;
        var hides = _hides;
        yield return new WaitForSeconds(seconds);
        if (hides == _hides && (run == _run || _banner == null || !_banner.activeSelf))
            Announce(text, danger);
    }

    /// <summary>The infection meter — hidden at level 0.</summary>
    public static void ShowInfection(float level)
    {
        // Nothing to hide at level 0 and no meter built yet, so the HUD is not created just to
        // stay invisible.
        if (level <= 0f && _meter == null)
            return;
        Ensure();
        _meter.SetActive(level > 0f);
        // Rounded up, so 0.2 shows as 1 and a small infection never reads as zero while the meter
        // is visible.
        _meterText.text = Strings.Infection(Mathf.CeilToInt(level));
    }

    /// <summary>Clears both — called when the map goes, so nothing lingers in the menu.</summary>
    public static void Hide()
    {
        // Invalidates pending hide timers and delayed banners captured before this call.
        ++_run;
        ++_hides;
        if (_banner != null) _banner.SetActive(false);
        if (_meter != null) _meter.SetActive(false);
    }

    private static IEnumerator HideBanner(int run)
    {
        yield return new WaitForSeconds(BannerSeconds);
        if (run == _run && _banner != null)
            _banner.SetActive(false);
    }

    private static void Ensure()
    {
        if (_root != null)
            return;

        _root = new GameObject("PrineTiaHud");
        // Survives scene loads; built once and reused for the rest of the session.
        UnityEngine.Object.DontDestroyOnLoad(_root);
        var canvas = _root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // High sort order keeps the HUD above other overlay canvases.
        canvas.sortingOrder = 500;

        var scaler = _root.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        (_banner, _bannerText) = Panel("Banner", new Vector2(0.34f, 0.9f), new Vector2(0.66f, 0.95f), 22, FontStyle.Bold);
        (_meter, _meterText) = Panel("Infection", new Vector2(0.44f, 0.86f), new Vector2(0.56f, 0.89f), 16, FontStyle.Normal);
        _meterText.color = Sick;
        // Both start hidden; Announce and ShowInfection turn them on.
        _banner.SetActive(false);
        _meter.SetActive(false);
    }

    private static (GameObject go, Text text) Panel(string name, Vector2 min, Vector2 max, int size, FontStyle style)
    {
        var go = UIFactory.Panel(name, _root.transform, Backdrop, min, max, false);
        // Offsets zeroed so the panel fills exactly the anchor box given, e.g. 34%–66% of the
        // width for the banner.
        Stretch(go.GetComponent<RectTransform>());
        var text = UIFactory.Text("Label", "", go.transform, size, TextAnchor.MiddleCenter, style);
        var rect = text.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        Stretch(rect);
        return (go, text);
    }

    private static void Stretch(RectTransform rect)
    {
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }
}
