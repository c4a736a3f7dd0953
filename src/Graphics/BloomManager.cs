using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Graphics
{
    /// <summary>
    /// How the glow is made: parts of the scene brighter than Threshold are kept, blurred by
    /// BlurAmount, and added back over the scene; the intensities scale and the saturations
    /// colour the glow (bloom) and the scene under it (base).
    /// </summary>
    public class BloomSettings
    {
        public readonly float Threshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(float threshold, float blurAmount, float bloomIntensity, float baseIntensity,
            float bloomSaturation, float baseSaturation)
        {
            Threshold = threshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }
    }

    /// <summary>
    /// Post-processing glow. Everything drawn between BeginBloom and EndBloom goes into an
    /// off-screen target; EndBloom extracts the bright parts into a half-size target, blurs them
    /// across and then down, and draws the scene with the glow added onto the back buffer. The
    /// passes are the techniques of the "bloomFX" effect.
    /// </summary>
    public static class BloomManager
    {
        static GraphicsDevice device;
        static Effect bloomEffect;
        static RenderTarget2D sceneTarget;
        static RenderTarget2D bloomTarget1;
        static RenderTarget2D bloomTarget2;
        static BloomSettings settings;

        /// <summary>
        /// A quad over the whole target, in clip space.
        /// </summary>
        static readonly VertexPositionTexture[] screenQuad =
        {
            new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
            new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
            new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
            new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1))
        };

        public static void Initialize(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
            bloomEffect = AssetManager.GetEffect("bloomFX");

            PresentationParameters pp = device.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            sceneTarget = new RenderTarget2D(device, width, height, false, pp.BackBufferFormat, pp.DepthStencilFormat);
            bloomTarget1 = new RenderTarget2D(device, width / 2, height / 2, false, pp.BackBufferFormat, DepthFormat.None);
            bloomTarget2 = new RenderTarget2D(device, width / 2, height / 2, false, pp.BackBufferFormat, DepthFormat.None);
        }

        public static void BeginBloom(BloomSettings bloomSettings)
        {
            settings = bloomSettings;
            device.SetRenderTarget(sceneTarget);
        }

        public static void EndBloom()
        {
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;

            bloomEffect.Parameters["BloomThreshold"].SetValue(settings.Threshold);
            drawPass("BloomExtract", sceneTarget, bloomTarget1);

            bloomEffect.Parameters["BlurAmount"].SetValue(settings.BlurAmount);
            bloomEffect.Parameters["BlurStep"].SetValue(new Vector2(1f / bloomTarget1.Width, 0));
            drawPass("GaussianBlur", bloomTarget1, bloomTarget2);
            bloomEffect.Parameters["BlurStep"].SetValue(new Vector2(0, 1f / bloomTarget1.Height));
            drawPass("GaussianBlur", bloomTarget2, bloomTarget1);

            bloomEffect.Parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            bloomEffect.Parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            bloomEffect.Parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            bloomEffect.Parameters["BaseSaturation"].SetValue(settings.BaseSaturation);
            bloomEffect.Parameters["BaseTexture"].SetValue(sceneTarget);
            drawPass("BloomCombine", bloomTarget1, null);

            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        public static void Dispose()
        {
            sceneTarget.Dispose();
            bloomTarget1.Dispose();
            bloomTarget2.Dispose();
        }

        static void drawPass(string technique, Texture2D source, RenderTarget2D target)
        {
            device.SetRenderTarget(target);
            bloomEffect.Parameters["SceneTexture"].SetValue(source);
            bloomEffect.CurrentTechnique = bloomEffect.Techniques[technique];
            device.SamplerStates[0] = SamplerState.LinearClamp;
            device.SamplerStates[1] = SamplerState.LinearClamp;
            bloomEffect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, screenQuad, 0, 2);
        }
    }
}
