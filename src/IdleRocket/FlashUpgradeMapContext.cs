/*
 * Draws a structure's reach on a map of fixed UI height as two stacked bars. A clear bar stands
 * for the height already reached, and a flashing bar for the extra range the structure could now
 * reach. UpgradeFlash recomputes that range from upgraded production and fires a flash on the
 * flashing bar. Update converts both distances to bar heights on every call. MapUiHeight is a
 * public field; at its default of zero both bars get zero height.
 */
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
    public class FlashUpgradeMapContext : UpdatedContext
    {
        public Structure Model;
        public double MapUiHeight;

        private readonly Property<Collection<FlashUpgradeAreaContext>> mapRegionsProperty = new Property<Collection<FlashUpgradeAreaContext>>();
        private FlashUpgradeAreaContext flashingArea;
        private FlashUpgradeAreaContext clearArea;

        private MapContext parentContext;
        private double range;
        /// <summary>
        /// Private copy of the structure's resources, so projected production can be written
        /// without changing the model's own dictionary.
        /// </summary>
        private Dictionary<string, StructureResource> resources;
        /// <summary>
        /// Set by UpgradeFlash and cleared by the next Update, so several UpgradeFlash calls
        /// between two updates recompute the range only once.
        /// </summary>
        private bool recentlyFlashed;

        public FlashUpgradeMapContext(MapContext parentContext, Structure model)
        {
            this.parentContext = parentContext;
            Model = model;

            this.Areas = new Collection<FlashUpgradeAreaContext>();
            flashingArea = new FlashUpgradeAreaContext("UI-GradientToClear");
            this.Areas.Add(flashingArea);
            clearArea = new FlashUpgradeAreaContext(string.Empty);
            this.Areas.Add(clearArea);

            resources = new Dictionary<string, StructureResource>(model.StructureResources);
        }

        public Collection<FlashUpgradeAreaContext> Areas
        {
            get { return mapRegionsProperty.Value; }
            set { mapRegionsProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            double rangesum = Model.Slot.MaxHeightReached;

            // Worked example: distance 1000, MapUiHeight 500 and a max height reached of 400 give
            // a clear bar of 200; a range of 600 then gives a flashing bar of 100.
            clearArea.Height = rangesum / Model.CurrentDestinationDefinition.Distance * MapUiHeight;
            // Here range is raised to at least the reached height, so the flashing bar shows only
            // projected gain.
            if (range < rangesum)
            {
                range = rangesum;
            }
            flashingArea.Height = (range - rangesum) / Model.CurrentDestinationDefinition.Distance * MapUiHeight;
            // A visible but tiny gain below 10 UI units is raised to 10.
            if(flashingArea.Height < 10 && flashingArea.Height > 0)
            {
                flashingArea.Height = 10;
            }
            if(flashingArea.Height < 0)
            {
                flashingArea.Height = -1 * flashingArea.Height;
                clearArea.Height -= flashingArea.Height;
            }
            if(flashingArea.Height > MapUiHeight)
            {
                flashingArea.Height = MapUiHeight;
            }
            // Both bars together must fit on the map: a clear bar of 450 and a flashing bar of 100
            // on a 500 map trim the flashing bar to 50.
            if(flashingArea.Height + clearArea.Height > MapUiHeight)
            {
                flashingArea.Height -= (flashingArea.Height + clearArea.Height) - MapUiHeight;
            }
            if(recentlyFlashed)
            {
                recentlyFlashed = false;
            }
        }

        public void UpgradeFlash()
        {
            string errorMessage = string.Empty;
            foreach (var resourceName in Model.StructureResources.Keys)
            {
                // Projected production is the upgraded attribute times crew influence, written
                // into both production fields while usage and cap percent are kept. Each key read
                // from the model must already exist in the copy made at construction.
                var production = Model.GetUpgradedAttribute(resourceName) * Model.GetCrewInfluenceForResource(resourceName);
                resources[resourceName] = new StructureResource(production, production,
                    resources[resourceName].Usage, resources[resourceName].CappedPercent);
            }
            double currentRange = range;
            if (!recentlyFlashed)
            {
                // The new range is compared with the previous one: a gain flashes as an upgrade, a
                // loss as a downgrade, and an equal range shows no flash.
                range = Model.CalculateRange(ref errorMessage, null, Model.GetCurrentStateDefinitions(), resources);
                if (currentRange < range)
                {
                    flashingArea.OnUpgrade();
                }
                else if (currentRange > range)
                {
                    flashingArea.OnDowngrade();
                }
            }
            recentlyFlashed = true;
        }
    }
}
