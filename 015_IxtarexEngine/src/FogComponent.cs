/*
 * Drives global fog shader parameters from a scene component and supplies three small color lookup
 * textures with them. OnCreate builds the textures, and OnUpdate or OnEditorUpdate advance an
 * accumulated time value. OnRender copies the time, the textures and the fog settings into global
 * material parameters before calling the base render. OnDeactivate writes zero and clear values to
 * the fog parameters, and OnDestroy releases the textures.
 */
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    [Component("Graphics/Fog")]
    [KeepInHeadlessMode(false)]
    public partial class FogComponent : Component, IFastAccess
    {
        #region Properties
        public float NearDistance { get; set; }
        public float FarDistance { get; set; }
        public Color NearColor { get; set; }
        public Color FarColor { get; set; }
        public float Intensity { get; set; }
        #endregion

        #region FIELDS

        Time gameTime;

        Texture2D qualitativeTexture;
        Texture2D sequentialTexture;
        Texture2D divergingTexture;
        #endregion

        #region METHODS

        public FogComponent()
        {
            // The defaults put fog between 25 and 50 units, with both colors equal, alpha 0 and
            // full intensity 1.
            NearDistance = 25.0f;
            FarDistance = 50.0f;
            NearColor = new Color(0.8f, 0.95f, 1.0f, 0);
            FarColor = new Color(0.8f, 0.95f, 1.0f, 0);
            Intensity = 1f;
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            // These parameters are global, so any material sees the values from the last component
            // to render. They are set again on every render, before base.OnRender.
            Material.GetGlobalParameter("gameTime").SetValue(gameTime.Seconds);
            Material.GetGlobalParameter("qualitativeMapTexture").SetValue(qualitativeTexture);
            Material.GetGlobalParameter("sequentialMapTexture").SetValue(sequentialTexture);
            Material.GetGlobalParameter("divergingMapTexture").SetValue(divergingTexture);
            Material.GetGlobalParameter("fogNearDistance").SetValue(NearDistance);
            Material.GetGlobalParameter("fogFarDistance").SetValue(FarDistance);
            Material.GetGlobalParameter("fogNearColor").SetValue(NearColor.ToLinearGamma());
            Material.GetGlobalParameter("fogFarColor").SetValue(FarColor.ToLinearGamma());
            Material.GetGlobalParameter("fogIntensity").SetValue(Intensity);

            base.OnRender(renderInfo);
        }

        public override void OnEditorUpdate()
        {
            if (World.PlayMode == PlayMode.Stopped)
            {
                // This runs only while play mode is stopped, so editor ticks do not add to the
                // time that OnUpdate advances during play.
                Update(GameApplication.Instance.ApplicationDeltaTime);
            }
        }

        public override void OnUpdate()
        {
            Update(World.DeltaTime);
        }

        protected override void OnCreate()
        {
            CreateTextures();
        }

        public override void OnDeactivate()
        {
            // Only the five fog parameters are reset. gameTime and the three lookup textures stay
            // bound, and the properties keep their values for the next OnRender.
            Material.GetGlobalParameter("fogNearDistance").SetValue(0);
            Material.GetGlobalParameter("fogFarDistance").SetValue(0);
            Material.GetGlobalParameter("fogNearColor").SetValue(Color.Clear);
            Material.GetGlobalParameter("fogFarColor").SetValue(Color.Clear);
            Material.GetGlobalParameter("fogIntensity").SetValue(0);
        }

        void CreateTextures()
        {
            {
                // Disposing any earlier texture first lets CreateTextures run again without
                // leaking. On the first call the field is null and ?. skips the call.
                qualitativeTexture?.Dispose();

                List<Color32> colorMap = new string[] { "#a6cee3", "#1f78b4", "#b2df8a", "#33a02c", "#fb9a99", "#e31a1c", "#fdbf6f", "#ff7f00", "#cab2d6", "#6a3d9a" }.Select(Color32.ParseHex).ToList();

                // The width equals the color count, here 10 by 1 pixels, so x runs from 0 to 9 and
                // always stays inside colorMap. y is ignored because the height is one.
                qualitativeTexture = Texture2D.FromGenerator(colorMap.Count, 1, (x, y) => colorMap[x], PixelFormat.R8G8B8A8_UNorm);
            }

            // Clamp keeps sampling at either end from wrapping around to the opposite end's color.
            qualitativeTexture.WrapMode = TextureWrap.Clamp;

            {
                sequentialTexture?.Dispose();

                List<Color32> colorMap = new string[] { "#ffffd9", "#edf8b1", "#c7e9b4", "#7fcdbb", "#41b6c4", "#1d91c0", "#225ea8", "#253494", "#081d58", "#040729" }.Select(Color32.ParseHex).ToList();

                sequentialTexture = Texture2D.FromGenerator(colorMap.Count, 1, (x, y) => colorMap[x], PixelFormat.R8G8B8A8_UNorm);
            }

            sequentialTexture.WrapMode = TextureWrap.Clamp;

            {
                divergingTexture?.Dispose();

                List<Color32> colorMap = new string[] { "#a50026", "#d73027", "#f46d43", "#fdae61", "#fee090", "#ffffbf", "#e0f3f8", "#abd9e9", "#74add1", "#4575b4", "#313695" }.Select(Color32.ParseHex).ToList();

                divergingTexture = Texture2D.FromGenerator(colorMap.Count, 1, (x, y) => colorMap[x], PixelFormat.R8G8B8A8_UNorm);
            }

            divergingTexture.WrapMode = TextureWrap.Clamp;
        }

        protected override void OnDestroy()
        {
            qualitativeTexture?.Dispose();
            // The fields are set to null after disposal, so a repeated OnDestroy or a later
            // CreateTextures does not dispose the same texture twice.
            qualitativeTexture = null;
            sequentialTexture?.Dispose();
            sequentialTexture = null;
            divergingTexture?.Dispose();
            divergingTexture = null;
        }

        void Update(Time time)
        {
            gameTime += time;
        }
        #endregion
    }
}
