/*
 * Offers a structure component unlock as a video reward; after a successful video the component
 * gets an instant tier upgrade and an event named by RewardId is tracked.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace IdleRocket
{
    public class UnlockVideoReward : Melnovia.VideoReward {
        private Structure model;
        public IdleRocketSave.StructureComponent Component;
        public UnlockVideoReward(Structure model, IdleRocketSave.StructureComponent component)
        {
            this.model = model;
            this.Component = component;
        }    
        public string RewardId
        {
            get
            {
                // Joins the structure id, component id and tier, so each component tier has its
                // own reward id.
                return "Unlock" + model.GetStructureDefinition().StructureId + Component.ComponentId + Component.Tier;
            }
        }
        public string Placement
        {
            get
            {
                return "Game_Screen";
            }
        }
        public string TransactionId
        {
            get
            {
                return null;
            }
        }

        public void OnAfterVideo(bool success)
        {
            Debug.Log("UnlockVideo " + RewardId + " " + success);
            // A failed video is only logged, and nothing is granted.
            if (success)
            {
                model.InstantTierUpgrade(Component);
                Melnovia.Tracking.TrackEvent(RewardId);
            }
        }
    }
}
