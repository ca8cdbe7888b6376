/*
 * Checks what the mod changes on screen by driving the running game through World: shader globals,
 * fog and moon size during a rising and after dawn, the haunted main menu, and the centre banner
 * and infection meter. Each test types console commands, plays seconds of game time, and reads
 * back shaders, render settings and UI objects. It then restarts with one preference turned off to
 * show that effect goes away.
 */
using System.Linq;
using ScheduleOne;
using ScheduleOne.UI.MainMenu;
using ScheduleOne.Weather;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests;

public class ScreenTests
{
    /// <summary>
    /// Reads a shader global by name, so the sky colour can be compared with what the sky material
    /// holds.
    /// </summary>
    private static Color Global(string name) => Shader.GetGlobalColor(Shader.PropertyToID(name));

    [Fact]
    public void TheSkyTurnsRedWhileTheDeadAreOutAndFadesBack()
    {
        using var world = new World();
        // Captured before any rising so later steps can show the sky returns to exactly this
        // colour.
        var night = Global("_SkyUpperColor");
        world.Type("zombies rise");
        world.Play(10f);
        // Normal night: 0.6 of the way to #8A0A0A shaded by 0.3.
        Assert.Equal(0.02f + 0.6f * (0.3f * 138f / 255f - 0.02f), Global("_SkyUpperColor").r, 3);
        Assert.Equal(0.01f, RenderSettings.fogDensity, 4);
        var sky = EnvironmentManager.Instance._dayNightController._skyRenderer.sharedMaterial;
        // The sky renderer's material must carry the same colour as the global.
        Assert.Equal(Global("_SkyUpperColor"), sky.GetColor(Shader.PropertyToID("_SkyUpperColor")));
        world.Type("zombies dawn");
        // Just past ten seconds after dawn, the sky is back to the captured night colour.
        world.Play(10.1f);
        Assert.Equal(night, Global("_SkyUpperColor"));

        world.Type("zombies bloodmoon");
        world.Play(10f);
        // A Blood Moon sets the moon size to 1.6, both globally and on the sky material, and
        // raises fog density from 0.01 to 0.025.
        Assert.Equal(1.6f, Shader.GetGlobalFloat(Shader.PropertyToID("_MoonSize")), 3);
        Assert.Equal(1.6f, sky.GetFloat(Shader.PropertyToID("_MoonSize")), 3);
        Assert.Equal(0.025f, RenderSettings.fogDensity, 4);
        // Going to the menu and loading again ends the Blood Moon, so a tenth of a second later
        // the sky shows night again.
        Game.Menu();
        Game.Load();
        world.Play(0.1f);
        Assert.Equal(night, Global("_SkyUpperColor"));

        // With BloodSky off, a rising leaves the sky colour unchanged.
        world.Restart("BloodSky = false");
        world.Type("zombies rise");
        world.Play(10f);
        Assert.Equal(night, Global("_SkyUpperColor"));
    }

    [Fact]
    public void TheMenuIsHauntedUntilASaveLoads()
    {
        using var world = new World(load: false);
        world.Play(0.1f);
        // On the menu, every light has more red than blue.
        Assert.All(Object.FindObjectsOfType<Light>(), light => Assert.True(light.color.r > light.color.b));
        var avatar = Object.FindObjectOfType<MainMenuRig>().Avatar.Appearance;
        Assert.Equal(new Color(0.47f, 0.53f, 0.43f), avatar.SkinColor);
        Assert.True(avatar.EyeShadowVisible);
        Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text is "The dead rise at night." or "Halloween. Every night is a Blood Moon.");
        var drips = Object.FindObjectsOfType<RawImage>().Where(i => i.name == "Drip").ToList();
        // The haunted menu builds 18 drip images and one vignette.
        Assert.Equal(18, drips.Count);
        var vignette = Object.FindObjectsOfType<RawImage>().Single(i => i.name == "Vignette");
        var texture = (Texture2D)vignette.texture;
        // The vignette texture is clear at pixel (64, 64) and nearly opaque at the corner pixel
        // (0, 0).
        Assert.Equal(0f, texture.GetPixel(64, 64).a);
        Assert.True(texture.GetPixel(0, 0).a > 0.8f);
        var pulse = vignette.color.a;
        // Six seconds later the vignette alpha has pulsed to another value and each drip has a
        // positive height.
        world.Play(6f);
        Assert.NotEqual(pulse, vignette.color.a);
        Assert.All(drips, d => Assert.True(d.rectTransform.sizeDelta.y > 0f));

        Game.Load();
        // Loading a save removes every raw image the menu theme made.
        Assert.Empty(Object.FindObjectsOfType<RawImage>());

        // With MenuTheme off, the menu shows no overlay images and the first light found has
        // colour (1, 0.94, 0.82).
        world.Restart("MenuTheme = false");
        Game.Menu();
        world.Play(1f);
        Assert.Empty(Object.FindObjectsOfType<RawImage>());
        Assert.Equal(new Color(1f, 0.94f, 0.82f), Object.FindObjectsOfType<Light>().First().color);
    }

    [Fact]
    public void BannersTakeTurnsAndTheHudLeavesWithTheSave()
    {
        using var world = new World();
        world.Type("zombies rise");
        // The rise banner is still shown at 3.9 seconds and gone by 4.1.
        world.Play(3.9f);
        Assert.Equal("The dead rise.", World.Banner);
        world.Play(0.2f);
        Assert.Null(World.Banner);

        world.Type("zombies dawn");
        // The dawn banner is delayed: nothing at 4.2 seconds, then the "Night survived" text by
        // 4.6.
        world.Play(4.2f);
        Assert.Null(World.Banner);
        world.Play(0.4f);
        Assert.StartsWith("Night survived.", World.Banner);

        // A delayed banner gives way to one still showing.
        world.Type("zombies rise");
        world.Type("zombies dawn");
        world.Play(3f);
        // Dawn was typed three seconds earlier, so its banner is still waiting when infection
        // reaches 100. Two seconds later, the turning banner is the one shown.
        world.Type("zombies infect 100");
        world.Play(2f);
        Assert.Equal("You are turning. Sleep it off.", World.Banner);

        world.Type("zombies infect 0.2");
        // An infection of 0.2 reads as 1% on the meter.
        Assert.Equal("Infection 1%", World.Meter);
        var hud = Object.FindObjectOfType<Canvas>();
        // Going to the menu hides the meter and the banner. After loading again, the same HUD
        // canvas is reused.
        Game.Menu();
        Assert.Null(World.Meter);
        Assert.Null(World.Banner);
        Game.Load();
        world.Type("zombies infect 30");
        Assert.Equal("Infection 30%", World.Meter);
        Assert.Same(hud, Object.FindObjectOfType<Canvas>());
    }
}
