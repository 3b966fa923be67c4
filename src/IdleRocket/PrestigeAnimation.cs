/*
 * Plays a timed blur on this image's material and carries out the prestige partway through it.
 * Each enable calls ToggleOverview on the game context and restarts the progress from zero with
 * the blur off. Update advances progress as elapsed time divided by EffectTime and drives the
 * shader property from Curve times MaxBlur. At progress 0.45 it runs the prestige once: the
 * transaction, the model reset, and removal of the first mission destination followed by a
 * destination check. After progress reaches 1, every frame writes zero blur and marks the prestige
 * effect as not running.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;

namespace IdleRocket
{
    public class PrestigeAnimation : MonoBehaviour
    {
        public ContextHolder Holder;
        public AnimationCurve Curve;

        [Range(1f, 10f)]
        public float MaxBlur = 5f;
        [Range(1f, 5f)]
        public float EffectTime = 2.5f;

        public string ShaderProperty = "_Size";

        /// <summary>
        /// The game context and the material are cached on the first enable and reused on later
        /// ones.
        /// </summary>
        IdleRocketGameContext context;
        Material mat;
        float progress;
        float timeInAnimation;
        bool modelReset;

        void OnEnable()
        {
            if (mat == null)
            {
                mat = GetComponent<Image>().material;
            }
            if(context == null)
            {
                context = Holder.Context as IdleRocketGameContext;
            }

            context.ToggleOverview();

            progress = 0;
            timeInAnimation = 0;
            modelReset = false;
            mat.SetFloat("_Size", 0);
        }

        void Update()
        {
            // If the effect is not done yet
            if (progress < 1)
            {
                // Continue the effect
                timeInAnimation += Time.deltaTime;
                // With EffectTime 2.5, progress reaches 0.45 after 1.125 seconds and 1 after 2.5
                // seconds.
                progress = timeInAnimation / EffectTime;

                // modelReset makes the prestige run exactly once per enable, on the first frame
                // past 0.45.
                if (progress > 0.45f && !modelReset)
                {
                    // Do the actual prestige 
                    modelReset = true;
                    prestige();
                }

                // Apply it to the material
                mat.SetFloat(ShaderProperty, Curve.Evaluate(progress) * MaxBlur);
            }
            else
            {
                // The effect is done, set it to 0
                context.PrestigeContext.EffectRunning = false;
                // This branch runs on every later frame until the object is disabled.
                mat.SetFloat(ShaderProperty, 0f);
            }
        }

        /// <summary>
        /// Prestige the game, remove mission destinations and reset player's rocket
        /// </summary>
        void prestige()
        {
            // The "Prestige" transaction runs before the model's own prestige reset.
            MelnoviaMain.Instance.DataManager.ExecuteTransaction("Prestige", false, true, 1);
            context.Model.Prestige();

            // Only the first mission destination in the list is removed. The remaining
            // destinations are then checked again.
            DestinationContext destContext = context.RocketHUD.Map.DestinationSelection.DestinationContexts.Where(x => x.IsMission).FirstOrDefault();
            if (destContext != null)
            {
                context.RocketHUD.Map.DestinationSelection.DestinationContexts.Remove(destContext);
            }

            context.RocketHUD.Map.DestinationSelection.CheckForDestinations();
        }
    }
}
