// Stand-in for the game's (ScheduleOne) environment, avatars and main-menu rig. The sky and the
// moon light take the authored sky state when the world is built. Non-public fields of the real
// game are public here.
using System.Collections.Generic;
using ScheduleOne.Core.Weather;
using ScheduleOne.DevUtilities;
using UnityEngine;

namespace ScheduleOne.Core.Weather
{
    /// <summary>The sky as authored for this time of day.</summary>
    public sealed class SkyState
    {
        public Color SkyUpperColor, SkyMiddleColor, SkyLowerColor, MoonColor, MoonLightColor, FogColor;
        public Color AmbientSkyColor, AmbientEquatorColor, AmbientGroundColor;
        public float MoonSize, FogDensity;
    }
}

namespace ScheduleOne.Weather
{
    public sealed class EnvironmentManager : NetworkSingleton<EnvironmentManager>
    {
        public SkyState _currentSkyState;
        public DayNightController _dayNightController;

        /// <summary>Paints the current sky state into the shader globals, the sky and the fog.</summary>
        internal void Apply()
        {
            var sky = _currentSkyState;
            var material = _dayNightController._skyRenderer.sharedMaterial;
            var colours = new[]
            {
                ("_SkyUpperColor", sky.SkyUpperColor), ("_SkyMiddleColor", sky.SkyMiddleColor),
                ("_SkyLowerColor", sky.SkyLowerColor), ("_MoonColor", sky.MoonColor), ("_FogColor", sky.FogColor),
            };
            foreach (var (property, colour) in colours)
            {
                var id = Shader.PropertyToID(property);
                Shader.SetGlobalColor(id, colour);
                if (material.HasProperty(id))
                    material.SetColor(id, colour);
            }
            Shader.SetGlobalFloat(Shader.PropertyToID("_MoonSize"), sky.MoonSize);
            material.SetFloat(Shader.PropertyToID("_MoonSize"), sky.MoonSize);
            Shader.SetGlobalFloat(Shader.PropertyToID("_FogDensity"), sky.FogDensity);
            _dayNightController._moonLight.color = sky.MoonLightColor;
            RenderSettings.fogColor = sky.FogColor;
            RenderSettings.fogDensity = sky.FogDensity;
            RenderSettings.ambientSkyColor = sky.AmbientSkyColor;
            RenderSettings.ambientEquatorColor = sky.AmbientEquatorColor;
            RenderSettings.ambientGroundColor = sky.AmbientGroundColor;
        }
    }

    public sealed class DayNightController : MonoBehaviour
    {
        public Renderer _skyRenderer;
        public Light _moonLight;
    }
}

namespace ScheduleOne.AvatarFramework
{
    public sealed class Avatar : MonoBehaviour
    {
        public AvatarSettings Appearance { get; set; } = new();
    }

    /// <summary>How an avatar looks: body, face, eyes, hair and the layers worn over them.</summary>
    public sealed class AvatarSettings
    {
        public float Gender, Height, Weight, PupilDilation, EyebrowThickness;
        public Color SkinColor, LeftEyeLidColor, RightEyeLidColor, EyeBallTint, HairColor;
        public (float, float) LeftEye, RightEye;
        public string HairPath;
        public bool EyeShadowVisible;
        public readonly List<(string Path, Color Tint)> FaceLayers = new(), BodyLayers = new(), AccessoryLayers = new();

        public void WithFaceLayer(string path, Color tint) => FaceLayers.Add((path, tint));
        public void WithBodyLayer(string path, Color tint) => BodyLayers.Add((path, tint));
        public void WithAccessoryLayer(string path, Color tint) => AccessoryLayers.Add((path, tint));
        public void SetSkinColor(Color color) => SkinColor = color;
        public void SetEyeShadowVisible(bool visible) => EyeShadowVisible = visible;
    }
}

namespace ScheduleOne.UI.MainMenu
{
    /// <summary>The character standing in the main menu.</summary>
    public sealed class MainMenuRig : MonoBehaviour
    {
        public AvatarFramework.Avatar Avatar { get; set; }
    }
}
