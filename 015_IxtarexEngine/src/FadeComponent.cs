/*
 * Animates the opacity of the sprite and material components found on its game object, through a
 * single timed fade, a pulse or a blink. UpdateMaterials, run from OnStart, registers those
 * components in parallel lists together with their starting opacity and technique, and the other
 * methods index all of these lists by the same position. FadeTo, Pulse and Blink only set targets,
 * durations and flags. OnUpdate then moves each 0..1 progress value forward by the frame's delta
 * time and calls fadeToStep, which writes the interpolated opacity to every registered component.
 * Pulse and blink share one cycle driven by PulseBlinkStep, which starts short pulse fades that
 * swap between a low value and a high value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Scriptable]
    [Component(path:"Animation/Fade",availableForMobile:false)]
    public class FadeComponent : Component,IFastAccess
    {
        /// <summary>
        /// If a fade is active 
        /// </summary>
        public bool InFade;

        /// <summary>
        /// The duration of the fade
        /// </summary>
        public Time FadeDuration = Time.FromSeconds(2f);

        /// <summary>
        /// Progress of the main fade, from 0 to 1. It is clamped so it lands exactly on 1, which
        /// the equality checks in OnUpdate depend on to finish the fade.
        /// </summary>
        private float fadeProgress = 0f;
        private float fadeStartValue = 0f;
        private float fadeEndValue = 0f;

        /// <summary>
        /// Event fired when a fade is ended
        /// </summary>
        public event Action FadeEndedEvent;

        /// <summary>
        /// Set by ResetFade(float) so that the running fade goes back to each component's recorded
        /// opacity rather than to fadeEndValue, and snaps to those values with ResetFade when it
        /// completes.
        /// </summary>
        private bool isResetting = false;

        /// <summary>
        /// If a pulse is active  
        /// </summary>
        public bool InPulse;

        /// <summary>
        /// Duration between 2 ticks for pulse or blink 
        /// </summary>
        public Time PulseFreqDuration = Time.FromSeconds(1f);

        /// <summary>
        /// Duration of the pulse or blink effect. If -1, forever
        /// </summary>
        public Time PulseTotalDuration = Time.FromSeconds(10f);

        /// <summary>
        /// Duration of the off part of a blink. 
        /// </summary>
        public Time BlinkOffDuration = Time.FromSeconds(0.2f);

        /// <summary>
        /// The lowest alpha value during a pulse or blink effect.
        /// </summary>
        public float PulseMinValue { get; set; } = 0.2f;

        /// <summary>
        /// The highest alpha value during a pulse or blink effect.
        /// </summary>
        public float PulseMaxValue { get; set; } = 1f;

        /// <summary>
        /// Share of PulseTotalDuration already used, from 0 to 1. When it reaches 1 the pulse or
        /// blink ends.
        /// </summary>
        private float pulseTotalProgress = 0f;

        /// <summary>
        /// Starts at 1 so the first update after Pulse or Blink performs a step at once instead of
        /// waiting one full PulseFreqDuration.
        /// </summary>
        private float pulseFreqProgress = 1f;

        /// <summary>
        /// Progress through the off part of a blink. It only moves forward while isInBlinkOff is
        /// set.
        /// </summary>
        private float blinkOffProgress = 1f;

        /// <summary>
        /// Tracks which half of the cycle was applied last, so the next PulseBlinkStep can flip
        /// between PulseMinValue and the high value.
        /// </summary>
        private bool isCurrentPulseHigh = true;

        /// <summary>
        /// True for Pulse, where each step fades smoothly over PulseFreqDuration. False for Blink,
        /// where each step jumps at once and a low step starts an off period.
        /// </summary>
        private bool isPulse;

        /// <summary>
        /// Set after a blink goes low. OnUpdate then counts BlinkOffDuration before it restores the
        /// high value.
        /// </summary>
        private bool isInBlinkOff = false;

        /// <summary>
        /// Duration of the pulse fade
        /// </summary>
        public Time PulseFadeDuration = Time.FromSeconds(2f);

        /// <summary>
        /// If pulsefade is active
        /// </summary>
        public bool PulseInFade;

        /// <summary>
        /// State of the pulse fade. It runs separately from the main fade but writes to the same
        /// components, and it runs later in OnUpdate, so its value wins in any frame where both are
        /// active.
        /// </summary>
        private float pulseFadeProgress = 0f;
        private float pulseFadeStartValue = 0f;
        private float pulseFadeEndValue = 0f;

        /// <summary>
        /// Event fired when a pulse or blink is ended
        /// </summary>
        public event Action PulseBlinkEndedEvent;

        /// <summary>
        /// Each component is listed once, and its original opacity and technique sit at the same
        /// index in the lists below.
        /// </summary>
        private List<SpriteComponent> fadedSprites = new List<SpriteComponent>();
        private List<MaterialComponent> fadedMaterials = new List<MaterialComponent>();

        /// <summary>
        /// Opacity recorded when a component is first registered. ResetFade and a smooth reset
        /// return to these values.
        /// </summary>
        private List<float> fadedSpritesOriginalOpacity = new List<float>();
        private List<float> fadedMaterialsOriginalOpacity = new List<float>();

        /// <summary>
        /// Technique recorded at registration, because fading may switch a material to "Alpha" and
        /// ResetFade has to restore it.
        /// </summary>
        private List<string> fadedMaterialsOriginalTechnique = new List<string>();


        public override void OnStart()
        {
            base.OnStart();
            // Registers the components before any fade runs, since the fade methods only touch
            // components already in the lists.
            UpdateMaterials();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (InFade == true)
            {
                // An exact comparison works because fadeToStep clamps the progress to 1.
                if (fadeProgress == 1f)
                {
                    // A smooth reset finishes by snapping to the stored opacities and restoring
                    // the original material techniques.
                    if(isResetting)
                    {
                        ResetFade();
                    }

                    InFade = false;
                    isResetting = false;
                    this.FadeEndedEvent?.Invoke();
                }
                else
                {
                    fadeToStep(false);
                }
            }

            if (PulseInFade == true)
            {
                if (pulseFadeProgress == 1f)
                {
                    PulseInFade = false;
                }
                else
                {
                    fadeToStep(true);
                }
            }

            // Blink off periods are checked before the frequency step, so with a 1 s frequency and
            // a 0.2 s off period a blink goes low at 1 s, high again at 1.2 s, and low at 2 s.
            if (InPulse == true)
            {
                if(pulseTotalProgress == 1f)
                {
                    InPulse = false;
                    PulseBlinkEndedEvent?.Invoke();
                    return;
                }


                // Pulse and Blink default to a duration of -1 s, which gives a negative value
                // here, so the total progress never moves and the effect runs until it is stopped.
                if(PulseTotalDuration.Milliseconds >= 0f)
                {
                    pulseTotalProgress = GameMath.Clamp01(pulseTotalProgress + (this.World.DeltaTime / this.PulseTotalDuration));
                }

                // At the end of the off period the step brings the value back up, and the flag is
                // cleared afterwards so the step's own bookkeeping does not keep the blink in the
                // off state.
                if(isInBlinkOff && blinkOffProgress == 1f)
                {
                    PulseBlinkStep();
                    blinkOffProgress = 0f;
                    isInBlinkOff = false;
                }
                else if (isInBlinkOff)
                {
                    blinkOffProgress = GameMath.Clamp01(blinkOffProgress + (this.World.DeltaTime / this.BlinkOffDuration));
                }

                // Returns after a step, so the counter starts again from 0 on the next frame.
                if(pulseFreqProgress == 1f)
                {
                    PulseBlinkStep();
                    pulseFreqProgress = 0f;
                    return;
                }

                pulseFreqProgress = GameMath.Clamp01(pulseFreqProgress + (this.World.DeltaTime / this.PulseFreqDuration));
            }


        }

        [Verb]
        public void UpdateMaterials()
        {
            // Distinct and the Contains check below make the method safe to call again later. Only
            // components not yet registered are added, and their original opacity is recorded only
            // once.
            var sprites = this.GameObject?.AllComponents.OfType<SpriteComponent>().Distinct();
            if (sprites != null)
            {
                foreach (SpriteComponent spriteComponent in sprites)
                {
                    if (fadedSprites != null && this.fadedSpritesOriginalOpacity != null && !fadedSprites.Contains(spriteComponent))
                    {
                        this.fadedSprites.Add(spriteComponent);
                        this.fadedSpritesOriginalOpacity.Add(spriteComponent.Opacity);
                    }
                }
            }

            var materials = this.GameObject?.AllComponents.OfType<MaterialComponent>().Distinct();
            if (materials != null)
            {
                foreach(MaterialComponent materialComponent in materials)
                {
                    if(fadedMaterials != null && fadedMaterialsOriginalOpacity != null && fadedMaterialsOriginalTechnique != null && !this.fadedMaterials.Contains(materialComponent))
                    {
                        this.fadedMaterials.Add(materialComponent);
                        // Materials store opacity as a named property, which is read back as an
                        // object and cast to float.
                        this.fadedMaterialsOriginalOpacity.Add((float)materialComponent.GetPropertyValue("Opacity"));
                        this.fadedMaterialsOriginalTechnique.Add(materialComponent.Technique);
                    }
                }
            }
        }

        /// <summary>
        /// Moves one of the two fades forward by the frame's delta time and writes the result.
        /// isPulse selects the pulse fade state instead of the main fade state.
        /// </summary>
        private void fadeToStep(bool isPulse)
        {
            float newValue = 0f;

            if(isPulse)
            {
                pulseFadeProgress = GameMath.Clamp01(pulseFadeProgress + (this.World.DeltaTime / this.PulseFadeDuration));
                // Linear interpolation. For example, a start of 1, an end of 0.2 and a progress of
                // 0.25 give 0.8.
                newValue = ((1 - pulseFadeProgress) * pulseFadeStartValue) + (pulseFadeProgress * pulseFadeEndValue);
            }
            else
            {
                fadeProgress = GameMath.Clamp01(fadeProgress + (this.World.DeltaTime / this.FadeDuration));
                newValue = ((1 - fadeProgress) * fadeStartValue) + (fadeProgress * fadeEndValue);
                // The main fade also lowers the pulse peak, so a blink or pulse that runs during a
                // fade reaches at most the current fade level.
                this.PulseMaxValue = newValue;
            }

            if (fadedSprites != null)
            {
                for (int i = 0; i < fadedSprites.Count; i++)
                {
                    if (isResetting)
                    {
                        // During a smooth reset each component interpolates toward its own
                        // original opacity. For example, a start of 0.2, an original of 0.8 and a
                        // progress of 0.5 give 0.5.
                        newValue = ((1 - fadeProgress) * this.fadeStartValue) + (fadeProgress * fadedSpritesOriginalOpacity[i]);
                    }
                    fadedSprites[i].Opacity = newValue;
                }
            }

            if (fadedMaterials != null)
            {
                for (int i = 0; i < fadedMaterials.Count; i++)
                {
                    if (isResetting)
                    {
                        newValue = ((1 - fadeProgress) * this.fadeStartValue) + (fadeProgress * fadedMaterialsOriginalOpacity[i]);
                    }

                    // Materials that lack an Opacity property are switched to the "Alpha"
                    // technique before Opacity is written.
                    if(!fadedMaterials[i].GetPropertyNames().Contains("Opacity"))
                    {
                        fadedMaterials[i].Technique = "Alpha";
                    }

                    fadedMaterials[i].SetPropertyValue("Opacity", newValue);
                }
            }
        }

        /// <summary>
        /// Sets the opacity at once, with no animation. The value is clamped to the range 0 to 1.
        /// </summary>
        public void FadeTo(float opacity) //updates all materials at once
        {
            if(opacity < 0f)
            {
                opacity = 0f;
            }
            else if(opacity > 1f)
            {
                opacity = 1f;
            }

            if (fadedSprites != null)
            {
                foreach(var s in fadedSprites)
                {
                    s.Opacity = opacity;
                }
            }

            if (fadedMaterials != null)
            {
                for (int i = 0; i < fadedMaterials.Count; i++)
                {
                    if (!fadedMaterials[i].GetPropertyNames().Contains("Opacity"))
                    {
                        fadedMaterials[i].Technique = "Alpha";
                    }

                    fadedMaterials[i].SetPropertyValue("Opacity", opacity);
                }
            }
        }

        /// <summary>
        /// Starts a timed fade from the current opacity. isPulse routes it to the pulse fade state,
        /// which leaves the main fade and its end event untouched.
        /// </summary>
        public void FadeTo(float opacity, float duration, bool isPulse = false)
        {
            if (opacity < 0f)
            {
                opacity = 0f;
            }
            else if (opacity > 1f)
            {
                opacity = 1f;
            }

            // The start value is read from the first sprite and then overwritten by the first
            // material if one exists. The fade therefore assumes all components currently share
            // one opacity.
            var firstSprite = fadedSprites.FirstOrDefault();
            if (firstSprite != null)
            {
                if (isPulse)
                {
                    this.pulseFadeStartValue = firstSprite.Opacity;
                }
                else
                {
                    this.fadeStartValue = firstSprite.Opacity;
                }
            }

            var firstMaterial = fadedMaterials.FirstOrDefault();
            if (firstMaterial != null)
            {
                if (isPulse)
                {
                    this.pulseFadeStartValue = (float)firstMaterial.GetPropertyValue("Opacity");
                }
                else
                {
                    this.fadeStartValue = (float)firstMaterial.GetPropertyValue("Opacity");
                }
            }

            if (isPulse)
            {
                pulseFadeEndValue = opacity;
                PulseFadeDuration = Time.FromSeconds(duration);
                pulseFadeProgress = 0f;
                PulseInFade = true;
            }
            else
            {
                // Any smooth reset in progress is cancelled. ResetFade(float) sets the flag again
                // after this call.
                isResetting = false;
                fadeEndValue = opacity;
                FadeDuration = Time.FromSeconds(duration);
                fadeProgress = 0f;
                InFade = true;
            }
        }

        /// <summary>
        /// Restores the recorded opacity and technique at once, without animation.
        /// </summary>
        [Verb]
        public void ResetFade()
        {
            if (fadedSprites != null)
            {
                for (int i = 0; i < fadedSprites.Count; i++)
                {
                    fadedSprites[i].Opacity = this.fadedSpritesOriginalOpacity[i];
                }
            }

            if (fadedMaterials != null)
            {
                for (int i = 0; i < fadedMaterials.Count; i++)
                {
                    if (!fadedMaterials[i].GetPropertyNames().Contains("Opacity"))
                    {
                        fadedMaterials[i].Technique = "Alpha";
                    }

                    fadedMaterials[i].SetPropertyValue("Opacity", fadedMaterialsOriginalOpacity[i]);
                    fadedMaterials[i].Technique = fadedMaterialsOriginalTechnique[i];
                }
            }
        }

        public void ResetFade(float duration)
        {
            FadeTo(1f, duration);
            // The flag has to be set after FadeTo, because FadeTo clears it.
            isResetting = true;
        }

        /// <summary>
        /// Starts a smooth pulse cycle. PulseMaxValue returns to 1, and the progress values are set
        /// so the first update drops toward PulseMinValue.
        /// </summary>
        public void Pulse(float speed, float duration = -1f)
        {
            PulseTotalDuration = Time.FromSeconds(duration);
            PulseMaxValue = 1f;
            isPulse = true;
            isInBlinkOff = false;
            pulseFreqProgress = 1f;
            pulseTotalProgress = 0f;
            isCurrentPulseHigh = true;
            this.InPulse = true;
        }

        /// <summary>
        /// Stops the cycle and any pulse fade in progress, leaving the opacity where it is, and
        /// does not raise PulseBlinkEndedEvent.
        /// </summary>
        public void StopPulse()
        {
            InPulse = false;
            PulseInFade = false;
        }

        /// <summary>
        /// Starts a blink cycle in which each change is instant. offDuration sets how long each low
        /// phase lasts before the high value returns.
        /// </summary>
        public void Blink(float speed, float duration = -1f, float offDuration = 0.2f)
        {
            PulseTotalDuration = Time.FromSeconds(duration);
            BlinkOffDuration = Time.FromSeconds(offDuration);
            PulseMaxValue = 1f;
            isPulse = false;
            isInBlinkOff = true;
            pulseFreqProgress = 1f;
            pulseTotalProgress = 0f;
            isCurrentPulseHigh = true;
            this.InPulse = true;
        }

        public void StopBlink()
        {
            InPulse = false;
            PulseInFade = false;
        }

        /// <summary>
        /// Switches between low and high and starts a pulse fade toward the new value.
        /// </summary>
        private void PulseBlinkStep()
        {
            var newValue = 0f;
           
            // The jitter is a whole number from -7 to 7 divided by 100, which gives -0.07 to 0.07.
            // FadeTo clamps the result, so with a maximum of 1 the high value can only end up
            // lower.
            var random = (new Random()).Next(-7, 8)/100f;

            if (isCurrentPulseHigh) //we're low now
            {
                newValue = PulseMinValue;
                isCurrentPulseHigh = false;

                if(!isPulse)
                {
                    isInBlinkOff = true;
                }
            }
            else // we're high now
            {
                newValue = PulseMaxValue + random;
                isCurrentPulseHigh = true;
            }

            if(isPulse)
            {
                this.FadeTo(newValue, PulseFreqDuration.Seconds, true);
            }
            else
            {
                // A blink jumps straight to the value by using a pulse fade with zero duration.
                this.FadeTo(newValue, 0f, true);
            }
        }

        [Verb]
        public void TestFadeIn()
        {
            FadeTo(1f, 2f);
        }

        [Verb]
        public void TestFadeOut()
        {
            FadeTo(0f, 2f);
        }

        [Verb]
        public void TestFadeMid()
        {
            FadeTo(0.5f, 2f);
        }

        [Verb]
        public void Pulse()
        {
            Pulse(2f);
        }

        [Verb]
        public void BlinkFade()
        {
            // Fades toward 0.2 over 10 s while blinking. Because the main fade keeps lowering
            // PulseMaxValue, the blink's high value follows the fade down.
            FadeTo(0.2f, 10f);
            Blink(2f, 10f, 0.01f);
        }

        [Verb]
        public void testSmoothReset()
        {
            // Returns smoothly to the recorded opacities over 2 s.
            ResetFade(2f);
        }
    }

}
