/*
 * Adds a bloom post-effect to a camera, with settings taken from the current zone or from
 * defaults. Update runs each frame and stores the state that rendering reads: the chosen
 * BloomSettings, ten slowly drifting blur-spread offsets, and a hue phase. OnRenderImage shrinks
 * the frame to half and then quarter resolution, keeps the bright parts, and blurs them over
 * several passes into one accumulator. It then blends the result back onto the full image with the
 * pass that blendMode picks. Until Update has set currentBloomSettings, or while applyBloom is
 * off, frames are copied through unchanged.
 */
using System;
using DravaVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Toolbox;

namespace Uurnog
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Image Effects/Bloom and Glow/Bloom")]
    public class BloomManager : PostEffectsBase {
        /// <summary>
        /// Base intensities are multiplied by this, so the default 0.1625 per channel becomes 0.65
        /// before dimming.
        /// </summary>
        const float intensityMultiplier = 4.0f;

        [SerializeField]
        public float dimMultiplier = 0.5f;

        [SerializeField] public int blurIterations = 3;

        [SerializeField] public float noiseAmount = 0.01f;
        
        [SerializeField] public float noiseCompensation = 0.5f;

        [SerializeField] public float edgeFadeoutDistance = 0.1f;

        [SerializeField] public float edgeFadeoutAmount = 0.7f;

        [SerializeField] public float spreadMorphInterval = 0.2f;

        [SerializeField] public float spreadSmoothTime = 2.0f;

        [SerializeField] public float spreadAmount = 0.1f;

        [SerializeField] public BloomSettings defaultBloomSettings = new BloomSettings();

        /// <summary>
        /// Static, so every BloomManager instance shares it, and each instance's Update advances
        /// it.
        /// </summary>
        private static float hueShiftCycle;

        private float spreadMorphCountdown;
        private int spreadMorphIndex;

        private BloomSettings currentBloomSettings;

        /// <summary>
        /// Ten slots, one per blur iteration; this is why blurIterations is clamped to at most 10.
        /// </summary>
        private float[] spreadValues = new float[10];
        private float[] spreadTargets = new float[10];
        private float[] spreadVelocities = new float[10];

        public Shader screenBlendShader;
        Material screenBlend;

        public Shader blurShader;
        Material blurMaterial;

        public Shader brightPassFilterShader;
        Material brightPassFilterMaterial;

        private ModeManager modeManager;

        public bool applyBloom = true;
        public bool applyNoise = true;

        /// <summary>
        /// When either flag is set, bloom intensity is scaled by dimMultiplier.
        /// </summary>
        public bool musicModeDim { get; set; } = false;
        public bool builderExclusiveModeDim { get; set; } = false;

        private void Update() {
            if (!applyBloom) return;

            // The countdown is clamped at 0 below, so this fires once per spreadMorphInterval. At
            // 0.2 s, one target is re-rolled each time, so each of the ten slots changes about
            // every 2 s. The index wraps from 9 back to 0.
            if (spreadMorphCountdown == 0) {
                spreadTargets[spreadMorphIndex] = UnityEngine.Random.Range(-spreadAmount, spreadAmount);
                spreadMorphIndex++;
                spreadMorphIndex %= 10;
                spreadMorphCountdown = spreadMorphInterval;
            }
            spreadMorphCountdown = Mathf.Max(spreadMorphCountdown - Time.deltaTime, 0f);

            for (int i = 0; i < spreadValues.Length; i++) {
                // Values ease toward their targets instead of jumping, so the blur width drifts
                // smoothly. spreadSmoothTime sets how fast.
                spreadValues[i] = Mathf.SmoothDamp(spreadValues[i], spreadTargets[i], ref spreadVelocities[i], spreadSmoothTime);
            }
            
            // The lookup only runs while no ModeManager is held and the active scene is "World".
            // It logs on every such frame until Octopus can supply one.
            if (modeManager == null) {
                if(SceneManager.GetActiveScene().name == "World") {
                    Debug.Log("BloomManager searching for ModeManager.");
                    if (Octopus.HasManager<ModeManager>())
                    { 
                        modeManager = Octopus.GetManager<ModeManager>();
                    }
                }
            }

            // The zone's own settings win; if there is no manager, zone or zone settings, the
            // defaults are used.
            if (modeManager != null && modeManager.currentZone != null && modeManager.currentZone.bloomSettings != null) {
                currentBloomSettings = modeManager.currentZone.bloomSettings;
            }
            else {
                currentBloomSettings = defaultBloomSettings;
            }

            // The phase moves 2π·hueShiftFrequency radians per second, wrapped with period 2π. At
            // the default 0.1, one full hue swing takes 10 seconds.
            hueShiftCycle = MathTools.Repeat(
                hueShiftCycle + currentBloomSettings.hueShiftFrequency * Mathf.PI * 2 * Time.deltaTime,
                2 * Mathf.PI);
        }

        /// <summary>
        /// Called on every rendered frame; it reuses existing materials and returns false when the
        /// effect is unsupported.
        /// </summary>
        public override bool CheckResources() {
            CheckSupport(false);
            screenBlend = CheckShaderAndCreateMaterial(screenBlendShader, screenBlend);
            blurMaterial = CheckShaderAndCreateMaterial(blurShader, blurMaterial);
            brightPassFilterMaterial = CheckShaderAndCreateMaterial(brightPassFilterShader, brightPassFilterMaterial);

            if (!isSupported)
                ReportAutoDisable();
            return isSupported;
        }

        public void OnRenderImage(RenderTexture source, RenderTexture destination) {
            // A plain copy keeps the image visible when bloom is off or settings have not been
            // resolved yet.
            if(!applyBloom || currentBloomSettings == null) {
                Graphics.Blit(source, destination);
                return; 
            }

            if (CheckResources() == false) {
                Graphics.Blit(source, destination);
                return;
            }

            // The hue swings sinusoidally between hue − hueShiftAmount and hue + hueShiftAmount.
            screenBlend.SetFloat("_Hue", currentBloomSettings.hue + Mathf.Sin(hueShiftCycle) * currentBloomSettings.hueShiftAmount);
            // Multiplying a Color scales alpha too. For example, default RGB 0.1625 becomes 0.65,
            // then 0.325 when dimmed, then 0.33 after the 0.01 × 0.5 noise compensation below,
            // which only touches RGB.
            Color intensity = currentBloomSettings.intensity * intensityMultiplier;

            if (musicModeDim || builderExclusiveModeDim) {
                intensity *= dimMultiplier;
            }
            
            float noiseCompensationAmount = noiseAmount * noiseCompensation;
            intensity.r += noiseCompensationAmount;
            intensity.g += noiseCompensationAmount;
            intensity.b += noiseCompensationAmount;

            screenBlend.SetColor("_Intensity", intensity);
            screenBlend.SetFloat("_NoiseAmount", applyNoise ? noiseAmount : 0);
            screenBlend.SetTexture("_ColorBuffer", source);
            screenBlend.SetInt("_PreColorSwap", currentBloomSettings.preColorSwap);
            screenBlend.SetInt("_PostColorSwap", currentBloomSettings.postColorSwap);
            
            BlendMode blendMode = currentBloomSettings.blendMode;
            const RenderTextureFormat rtFormat = RenderTextureFormat.ARGBFloat;

            // Integer division. For example, 1920×1080 gives 960×540 at half size and 480×270 at
            // quarter size, and aspectWh is about 1.78.
            var widthOverFour = (source.width / 4);
            var heightOverFour = (source.height / 4);
            
            var widthOverTwo = (source.width / 2);
            var heightOverTwo = (source.height / 2);
            var aspectWh = 1.0f * source.width / (1.0f * source.height);
            // Blur offsets are expressed in units of 1/512 of the texture.
            const float oneOverBaseSize = 1.0f / 512.0f;

            RenderTexture quarterRezColor = RenderTexture.GetTemporary(widthOverFour, heightOverFour, 0, rtFormat);
            RenderTexture halfRezColorDown = RenderTexture.GetTemporary(widthOverTwo, heightOverTwo, 0, rtFormat);

            // Height over width, guarded against a zero width. At 1920×1080 it is 0.5625, so an
            // edge distance of 0.1 halves to 0.05 and becomes (0.028, 0.05).
            var fadeoutRelativeScale = 1.0f;
            if (Screen.width != 0) {
                fadeoutRelativeScale = Screen.height / (float)Screen.width;
            }
            float _edgeDistance = edgeFadeoutDistance / 2;
            var edgeSettings = new Vector4(_edgeDistance * fadeoutRelativeScale, _edgeDistance, edgeFadeoutAmount, edgeFadeoutAmount); 
            screenBlend.SetVector("_EdgeSettings", edgeSettings);

            // Pass 3 downsamples to half resolution using the edge settings just set.
            Graphics.Blit(source, halfRezColorDown, screenBlend, 3);

            // quarter rez
            var quarterRezColorDown = RenderTexture.GetTemporary(widthOverFour, heightOverFour, 0, rtFormat);
            // Doubled for the next half-size step, so the same fade covers the same share of the
            // screen.
            edgeSettings.x *= 2;
            edgeSettings.y *= 2;
            screenBlend.SetVector("_EdgeSettings", edgeSettings);

            Graphics.Blit(halfRezColorDown, quarterRezColorDown, screenBlend, 3);
            // Pass 4 writes into quarterRezColor, after which both downsample temporaries can be
            // released.
            Graphics.Blit(quarterRezColorDown, quarterRezColor, screenBlend, 4);
            RenderTexture.ReleaseTemporary(quarterRezColorDown);
            RenderTexture.ReleaseTemporary(halfRezColorDown);

            // finalDefocus starts as the bright-pass result and is then swapped for each new blur
            // texture.
            RenderTexture finalDefocus = RenderTexture.GetTemporary(widthOverFour, heightOverFour, 0, rtFormat);
            
            // Only the pixels between the thresholds move on into the blur chain.
            BrightFilter(currentBloomSettings.lowerThreshold, currentBloomSettings.upperThreshold, quarterRezColor, finalDefocus);
            
            // The clamp is written back to the field, keeping it in 1..10 so that spreadValues[it]
            // stays in range.
            if (blurIterations < 1) blurIterations = 1;
            else if (blurIterations > 10) blurIterations = 10;

            int iterations = blurIterations;
            for (int it = 0; it < iterations; it++)
            {
                // Later iterations spread wider. For example, with blurSpread 6 at it = 2 the
                // spread is 1.5 × 6 = 9, and a spread value of 0.1 scales it by 2^0.1 to about
                // 9.65.
                float thisIterationSpread = (1.0f + it * 0.25f) * currentBloomSettings.blurSpread * Mathf.Pow(2f, spreadValues[it]);

                // A vertical pass followed by a horizontal one, with the horizontal offset divided
                // by the aspect ratio. Each step releases the old texture, so only one blur
                // texture is alive at a time.
                RenderTexture blur = RenderTexture.GetTemporary(widthOverFour, heightOverFour, 0, rtFormat);
                blurMaterial.SetVector("_Offsets", new Vector4(0.0f, thisIterationSpread * oneOverBaseSize, 0.0f, 0.0f));
                Graphics.Blit(finalDefocus, blur, blurMaterial);
                RenderTexture.ReleaseTemporary(finalDefocus);
                finalDefocus = blur;

                blur = RenderTexture.GetTemporary(widthOverFour, heightOverFour, 0, rtFormat);
                blurMaterial.SetVector("_Offsets", new Vector4(thisIterationSpread / aspectWh * oneOverBaseSize, 0.0f, 0.0f, 0.0f));
                Graphics.Blit(finalDefocus, blur, blurMaterial);
                RenderTexture.ReleaseTemporary(finalDefocus);
                finalDefocus = blur;
                
                // The first iteration clears the accumulator and copies into it; later ones blend
                // with pass 7 on top of what is there. MarkRestoreExpected tells Unity that
                // drawing over kept contents is intended.
                if (it == 0) {
                    Graphics.SetRenderTarget(quarterRezColor);
                    GL.Clear(false, true, Color.black);
                    Graphics.Blit(finalDefocus, quarterRezColor);
                }
                else {
                    quarterRezColor.MarkRestoreExpected();
                    Graphics.Blit(finalDefocus, quarterRezColor, screenBlend, 7);
                }
            }

            // Create screen blur texture
            Graphics.SetRenderTarget(finalDefocus);
            // The blur texture is cleared and refilled from the accumulated quarterRezColor
            // through pass 4.
            GL.Clear(false, true, Color.black);
            Graphics.Blit(quarterRezColor, finalDefocus, screenBlend, 4);

            int rtW = widthOverTwo;
            int rtH = heightOverTwo;
            
            // The enum value is used directly as the screenBlend pass index: Screen is 0, Lighter
            // 1 and Add 2.
            int blendPass = (int) blendMode;

            // The blur is upscaled into a half-resolution temporary and then composited onto the
            // destination; the shader gets the original frame through _ColorBuffer.
            var halfTmp = RenderTexture.GetTemporary(rtW, rtH, 0, rtFormat);
            Graphics.Blit(finalDefocus, halfTmp);
            Graphics.Blit(halfTmp, destination, screenBlend, blendPass);
            RenderTexture.ReleaseTemporary(halfTmp);

            // Every temporary taken in this method is released before it returns.
            RenderTexture.ReleaseTemporary(quarterRezColor);

            RenderTexture.ReleaseTemporary(finalDefocus);
        }

        /// <summary>
        /// Sets _Intensity as a single float, then blends from onto to with pass 6, keeping to's
        /// current contents.
        /// </summary>
        private void AddTo (float intensity_, RenderTexture from, RenderTexture to) {
            screenBlend.SetFloat("_Intensity", intensity_);
            to.MarkRestoreExpected();
            Graphics.Blit (from, to, screenBlend, 6);
        }
        
        /// <summary>
        /// Colors become Vector4s and are doubled, alpha included. For example, the default lower
        /// threshold (0.08, 0.08, 0.04, 1) becomes (0.16, 0.16, 0.08, 2). Pass 0 then filters.
        /// </summary>
        void BrightFilter (Color lowerThreshold, Color upperThreshold, RenderTexture from, RenderTexture to)
        {
            Vector4 upperThresholdV4 = upperThreshold;
            Vector4 lowerThresholdV4 = lowerThreshold;
            
            upperThresholdV4 *= 2.0f;
            lowerThresholdV4 *= 2.0f;
            
            brightPassFilterMaterial.SetVector("_LowerThreshold", lowerThresholdV4);
            brightPassFilterMaterial.SetVector("_UpperThreshold", upperThresholdV4);
            Graphics.Blit(from, to, brightPassFilterMaterial, 0);
        }

        /// <summary>
        /// The order must match the screenBlend shader passes, because the numeric value picks the
        /// pass.
        /// </summary>
        public enum BlendMode {
            Screen = 0,
            Lighter = 1,
            Add,
        }

        /// <summary>
        /// GetCopy is a memberwise clone; every field is a value type, so the copy changes
        /// independently of the original.
        /// </summary>
        [Serializable]
        public class BloomSettings
        {
            public float blurSpread = 6f;

            public Color intensity = new Color(0.1625f, 0.1625f, 0.1625f);
            public Color lowerThreshold = new Color(0.08f, 0.08f, 0.04f);
            public Color upperThreshold = new Color(0.58f, 0.58f, 0.54f);

            public BlendMode blendMode;
            
            public int preColorSwap;
            public float hue;
            public float hueShiftFrequency = 0.1f;
            public float hueShiftAmount = 0f;
            public int postColorSwap;

            public BloomSettings GetCopy() {
                return (BloomSettings) this.MemberwiseClone();
            }
        }

    }
}
