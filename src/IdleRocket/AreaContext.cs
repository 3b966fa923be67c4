/*
 * Represents one flight-state band of the route to the current destination for a height-progress
 * display. The constructor clamps the band to the destination distance, scales its length into
 * display height, and picks the resource with the largest multiplier. Update then compares the
 * model's current height with the band to set that resource's fill percent and the Active and Done
 * flags.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IdleRocket
{
    public class AreaContext : UpdatedContext
    {
        /// <summary>
        /// Refreshed from the model on every Update.
        /// </summary>
        public double CurrentHeight;
        private readonly Property<ResourceContext> resourceContextProperty = new Property<ResourceContext>();
        private readonly DoubleProperty localHeightProperty = new DoubleProperty();
        private readonly DoubleProperty startProperty = new DoubleProperty();
        private readonly DoubleProperty endProperty = new DoubleProperty();
        private readonly BoolProperty doneProperty = new BoolProperty();
        private readonly BoolProperty isActiveProperty = new BoolProperty();
        private readonly BoolProperty resourceEmptyProperty = new BoolProperty();

        private KeyValuePair<string, double> resource;
        private Structure model;

        public AreaContext(FlightStateDefinition flightState, double totalHeight, Structure model)
        {
            Done = false;
            this.model = model;
            Start = flightState.StartHeight;
            End = flightState.EndHeight;
            // A band reaching past the destination is cut at the destination distance, so End
            // never exceeds it.
            if (End > model.CurrentDestinationDefinition.Distance)
            {
                End = model.CurrentDestinationDefinition.Distance;
            }
            // Scales the band's share of the distance into display units. For example, Start 0,
            // End 500, distance 1000 and totalHeight 800 give a LocalHeight of 400.
            LocalHeight = ((End - Start) / model.CurrentDestinationDefinition.Distance) * totalHeight;

            // Takes the first entry holding the largest multiplier. With no multipliers the result
            // is the default pair, with value 0.
            resource = flightState.ResourceMultipliers.Where(x => x.Value == flightState.ResourceMultipliers.Max(v => v.Value)).FirstOrDefault();
            // Only multipliers above 1 get a resource display; a band whose best multiplier is 1
            // or lower is marked ResourceEmpty instead.
            if (resource.Value > 1)
            {
                var res = Definitions.GetResourceDefinition(resource.Key);
                Color col;
                ColorUtility.TryParseHtmlString(res.Color, out col);
                ResourceContext = new ResourceContext(res.Icon, resource.Key, resource.Value, 1, col);
            }
            else
            {
                ResourceEmpty = true;
            }
            // Runs once at once so the flags and percent match the current height before the first
            // frame.
            Update(0);
        }

        public ResourceContext ResourceContext
        {
            get { return resourceContextProperty.Value; }
            set { resourceContextProperty.Value = value; }
        }
        public double LocalHeight
        {
            get { return localHeightProperty.Value; }
            set { localHeightProperty.Value = value; }
        }
        public double Start
        {
            get { return startProperty.Value; }
            set { startProperty.Value = value; }
        }
        public double End
        {
            get { return endProperty.Value; }
            set { endProperty.Value = value; }
        }
        public bool Done
        {
            get { return doneProperty.Value; }
            set { doneProperty.Value = value; }
        }
        public bool IsActive
        {
            get { return isActiveProperty.Value; }
            set { isActiveProperty.Value = value; }
        }
        public bool ResourceEmpty
        {
            get { return resourceEmptyProperty.Value; }
            set { resourceEmptyProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            CurrentHeight = model.CurrentHeight;
            // Bands without a resource keep both flags false.
            if(ResourceContext != null)
            {
                // Both flags are cleared before classifying, so at most one of them is true
                // afterwards.
                Done = IsActive = false;
                if(CurrentHeight >= Start && CurrentHeight < End)
                {
                    // Fraction of the band already climbed. For example, Start 100, End 300 and
                    // height 150 give 50 / 200 = 0.25.
                    ResourceContext.Percent = (CurrentHeight - Start) /(End - Start);
                    IsActive = true;
                } else if (CurrentHeight >= End)
                {
                    ResourceContext.Percent = 1;
                    Done = true;
                } else if (CurrentHeight < Start)
                {
                    ResourceContext.Percent = 0;
                }
            }
        }
    }
}
