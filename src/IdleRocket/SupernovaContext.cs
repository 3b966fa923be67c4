/*
 * Animates a collectible supernova on a structure and pays out its reward when clicked. Each
 * Update derives alpha, outer scale, inner pulse scale and a colour from the remaining time and
 * the full duration. A context built with a StructureContext reads both times and the active flag
 * from its StructureModel. One built with null is a display-only loop that restarts its own
 * six-second timer and never pays out. OnClick draws a random amount from destination tier and
 * slot index, raises a one-shot feedback value with the ContractResource icon, and passes the
 * amount to the model.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class SupernovaContext : UpdatedContext {

        public SupernovaAnimationSetter AnimationSetter;

        public const bool GENERATE_STRUCTURE_RESOURCE = false;

        private const float SUPERNOVA_SPAWN_SECONDS = 0.5f;
        private const float SUPERNOVA_FADE_SECONDS = 0.5f;

        private StructureContext parentContext;

        // fields for local animation purposes
        private float supernovaTime;
        /// <summary>
        /// Duration the timers run over. For model-driven instances it is captured only when the
        /// supernova turns active.
        /// </summary>
        private float supernovaTimeFull;
        /// <summary>
        /// True when no parent context was given. The instance then animates on its own timer and
        /// ignores clicks.
        /// </summary>
        private bool justAnAnimation;

        private readonly Property<bool> isClickableProperty = new Property<bool>();
        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

        private readonly BoolProperty activeSupernovaProperty = new BoolProperty(false);
        private readonly Property<Color> supernovaColorProperty = new Property<Color>();
        private readonly Property<Color> supernovaInnerColorProperty = new Property<Color>();
        private readonly Property<Vector3> supernovaPositionProperty = new Property<Vector3>();
        private readonly FloatProperty supernovaScaleProperty = new FloatProperty();
        private readonly Property<Vector3> supernovaInnerScaleProperty = new Property<Vector3>();

        /// <summary>
        /// Colour ramp: startColor holds until 35 percent of the lifetime has passed, blends into
        /// endColor up to 65 percent, and then endColor holds. frequency is the number of inner
        /// pulses over the phase before the last half second.
        /// </summary>
        private Color startColor = new Color(0f, 0.3f, 1f, 1f);
        private float startColorEndPoint = 0.65f;
        private Color endColor = new Color(1f, 0f, 0f, 1f);
        private float endColorStartPoint = 0.35f;
        private float colorChangeMid = 0.5f;
        private float frequency = 5.75f;



        /// <summary>
        /// A null parent makes this a display-only instance. Clicks are allowed by default.
        /// </summary>
        public SupernovaContext(StructureContext parentContext) {
            this.parentContext = parentContext;
            justAnAnimation = parentContext == null;

            SupernovaIsAllowed = true;
        }

        public bool SupernovaIsAllowed
        {
            get { return this.isClickableProperty.Value; }
            set { this.isClickableProperty.Value = value; }
        }

        public ItemShopItemFeedbackContext Feedback {
            get { return this.feedbackProperty.Value; }
            set { this.feedbackProperty.Value = value; }
        }

        public bool ActiveSupernova
        {
            get { return this.activeSupernovaProperty.Value; }
            set { this.activeSupernovaProperty.Value = value; }
        }

        public Color SupernovaColor
        {
            get { return this.supernovaColorProperty.Value; }
            set { this.supernovaColorProperty.Value = value; }
        }

        public Color SupernovaInnerColor
        {
            get { return this.supernovaInnerColorProperty.Value; }
            set { this.supernovaInnerColorProperty.Value = value; }
        }

        public Vector3 SupernovaPosition
        {
            get { return this.supernovaPositionProperty.Value; }
            set { this.supernovaPositionProperty.Value = value; }
        }

        public float SupernovaScale
        {
            get { return this.supernovaScaleProperty.Value; }
            set { this.supernovaScaleProperty.Value = value; }
        }

        public Vector3 SupernovaInnerScale {
            get { return this.supernovaInnerScaleProperty.Value; }
            set { this.supernovaInnerScaleProperty.Value = value; }
        }

        public override void Update(float elapsed) {

            // update from model
            bool oldState = ActiveSupernova;
            // A display-only instance is always active.
            ActiveSupernova = (justAnAnimation ? true : (parentContext.Model as StructureModel).ActiveSupernova);

            // count down animation timers if we are in an animation instance of SupernovaContext
            if (justAnAnimation) {
                supernovaTime -= elapsed;
                // The loop restarts once the timer drops below zero, so the first Update with
                // positive elapsed time starts a fresh 6-second cycle.
                if (supernovaTime < 0f) {
                    supernovaTimeFull = 3 + 3;      // time to let it be alife
                    supernovaTime = supernovaTimeFull;
                }
            }

            // update if active
            if (ActiveSupernova) {

                // set local times if we are not in an animation instance of SupernovaContext
                if (!justAnAnimation) {
                    supernovaTime = (parentContext.Model as StructureModel).SupernovaTime;
                    // The full time is taken only on the inactive-to-active transition, so the
                    // interpolation base stays fixed while the model's remaining time counts down.
                    if (!oldState) {
                        supernovaTimeFull = (parentContext.Model as StructureModel).SupernovaFullTime;
                    }
                }

                // interpolation values
                float SupernovaAlpha_Spawn = (supernovaTimeFull - SUPERNOVA_SPAWN_SECONDS - supernovaTime) / SUPERNOVA_SPAWN_SECONDS;
                float SupernovaAlpha_Fade = supernovaTime / SUPERNOVA_FADE_SECONDS;
                // Alpha is 0 for the first half second, ramps to 1 over the next half second, and
                // falls quadratically over the last half second. With a 6 s lifetime and 5.25 s
                // left, the spawn term is 0.5, so alpha is 0.5. With 0.25 s left, the fade term is
                // 0.5 squared, so alpha is 0.25.
                float SupernovaAlpha = Mathf.Max(Mathf.Min(SupernovaAlpha_Spawn, SupernovaAlpha_Fade * SupernovaAlpha_Fade, 1f), 0);

                // Fraction of the lifetime already elapsed: 0 at spawn and 1 at the end.
                float colorInterpolation = (supernovaTimeFull - supernovaTime) / supernovaTimeFull;

                // Reaches 1 when 0.5 s remain, which is when the last phase begins.
                float pulserange = (supernovaTimeFull - supernovaTime) / (supernovaTimeFull - SUPERNOVA_SPAWN_SECONDS);

                // scale interpolation
                if (supernovaTime > SUPERNOVA_SPAWN_SECONDS) {
                    SupernovaScale = Mathf.Log((supernovaTimeFull - supernovaTime) * 1 + 1, 2.5f) * 0.6f;
                    SupernovaInnerScale = Vector3.one * (0.9f + Mathf.Sin(pulserange * Mathf.PI * 2.0f * frequency) * 0.1f);
                } else {
                    // During the last half second, the outer scale keeps its value from the phase
                    // boundary and adds 2 per second. The inner core freezes at the pulse value
                    // for a full range of 1.
                    SupernovaScale = Mathf.Log((supernovaTimeFull - SUPERNOVA_SPAWN_SECONDS) * 1 + 1, 2.5f) * 0.6f + (SUPERNOVA_SPAWN_SECONDS - supernovaTime) * 2f;
                    SupernovaInnerScale = Vector3.one * (0.9f + Mathf.Sin((supernovaTimeFull - SUPERNOVA_SPAWN_SECONDS) / ((supernovaTimeFull - SUPERNOVA_SPAWN_SECONDS)) * Mathf.PI * 2.0f * frequency) * 0.1f);
                    // The core is stretched horizontally and flattened vertically as time runs
                    // out. With 0.25 s left the ratio is 0.5, so x is doubled and y is halved. The
                    // 0.01 floor caps the x stretch at 100 times.
                    SupernovaInnerScale = new Vector3(SupernovaInnerScale.y / Mathf.Max(supernovaTime / SUPERNOVA_SPAWN_SECONDS, 0.01f), SupernovaInnerScale.y * (supernovaTime / SUPERNOVA_SPAWN_SECONDS), SupernovaInnerScale.z);
                }

                // color interpolation
                var colorDelta = startColorEndPoint - endColorStartPoint;
                // The blend window is 0.3 wide and starts at 0.35. For example, a
                // colorInterpolation of 0.5 gives a colorPoint of 0.5, which is a halfway blend.
                var colorPoint = (colorInterpolation - endColorStartPoint) / (colorDelta);
                Color interpolatedColor;
                if (colorPoint <= 0f) {
                    interpolatedColor = startColor;
                } else if (colorPoint >= 1f) {
                    interpolatedColor = endColor;
                } else {
                    interpolatedColor = Color.Lerp(startColor, endColor, colorPoint);
                }

                // apply interpolation to UI
                SupernovaColor = new Color(interpolatedColor.r, interpolatedColor.g, interpolatedColor.b, SupernovaAlpha);
                SupernovaInnerColor = new Color(1, 1, 1, SupernovaAlpha);
            }
        }

        public StructureContext GetStructureContext() {
            return parentContext;
        }

        public void OnClick()
        {
            if (!SupernovaIsAllowed || justAnAnimation) {
                return;
            }

            Tracking.TrackEvent("SupernovaCollected");

            // The reward base is (tier + slot index) × 6 + 24, spread to 80–120 percent. For tier
            // 2 in slot 1 the base is 42, giving a minimum of 33 and a maximum of 51. Random.Range
            // with integer bounds excludes the maximum, so amounts run from 33 to 50.
            int minAmount = (int)Math.Floor(0.8 * ((parentContext.Model.CurrentDestinationDefinition.Tier + parentContext.Model.SlotIdx) * 6 + 24));
            int maxAmount = (int)Math.Ceiling(1.2 * ((parentContext.Model.CurrentDestinationDefinition.Tier + parentContext.Model.SlotIdx) * 6 + 24));
            int amount = UnityEngine.Random.Range(minAmount, maxAmount);
            // send amount to feedback field
            Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition("ContractResource").Icon, amount.ToString(), ItemFeedbackTarget.StartButton, true, amount);
            // Resetting to null right after the assignment makes Feedback a one-shot value for the
            // bound view; the next click creates a new one.
            Feedback = null;

            (parentContext.Model as StructureModel).OnUsingSupernova(amount);
        }
        
    }
}
