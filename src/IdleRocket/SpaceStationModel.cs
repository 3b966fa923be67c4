/*
 * Simulates a space station or base slot whose progress rises linearly from zero to range over
 * currentDuration at researchSpeed. updateInternal starts a run on autostart or manual start,
 * advances height each tick, applies stage rewards, and pays income for the height gained since
 * lastResearchHeight. The run jumps to the last state definition when time runs out or any
 * structure resource is empty. While the current stage no longer climbs, or the slot is on its way
 * back, BackToStart runs until two time units past currentDuration, and then ResetProgress returns
 * the slot to idle.
 */
using Melnovia;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IdleRocket
{
    public class SpaceStationModel : StructureModel
    {
        public static float SpaceStationSpeedMultiplier = 1f;
        /// <summary>
        /// Height gained per unit of elapsed time, range / currentDuration, set in updateStats.
        /// </summary>
        private double researchSpeed = 0d;
        /// <summary>
        /// Height at the end of the previous tick; income and resource use are computed from the
        /// gain since this value.
        /// </summary>
        double lastResearchHeight = 0;

        public SpaceStationModel(IdleRocketGame game, int SlotIdx) : base(game, SlotIdx)
        {
            SetNewDestination(Slot.Destination);
            // SetNewDestination returns early when Slot.Destination is already current, so
            // updateStats is also called here to build duration and speed in every case.
            updateStats();
            currentStateDefinitionIndex = 0;
        }

        public override double CalcFullCycleIncome()
        {
            // Progress is linear and ends at range, so a full cycle pays range per 1000 times
            // CurrentIncome plus stage bonuses; range 6000 and income 10 give 60.
            return (range / 1000) * CurrentIncome + CalcStateBoni(range, CurrentDestinationDefinition.IncomeType);
        }

        public override double CalcFullCycleIncomeForDestination(DestinationDefinition destination)
        {
            string emptyResource = null;

            // Only the returned range is used; the emptyResource that CalculateRange fills is
            // dropped, and the per-1000 rate is chosen by IncomeType.
            double range = CalculateRange(ref emptyResource, destination);

            if (destination.IncomeType.Equals("Money"))
            {
                return (range / 1000d) * destination.Money + CalcStateBoni(range, destination.IncomeType);
            }
            else if (destination.IncomeType.Equals("Science"))
            {
                return (range / 1000d) * destination.Science + CalcStateBoni(range, destination.IncomeType);
            }
            return (range / 1000d) * destination.Income + CalcStateBoni(range, destination.IncomeType);
        }

        protected override float updateInternal(float elapsed, float moneyBoost, float scienceBoost, float eventCurrencyBoost)
        {
            if (!IsBusy)
            {
                if (IsAutostart || ManualStart)
                {
                    IsBusy = true;
                    ManualStart = false;
                    currentStateDefinitionIndex = 1;
                    updateStats();
                    setCurrentIncome();
                }
            }

            // Runs while the slot is busy or set to autostart; a run started just above is already
            // busy at this point.
            if (IsAutostart || IsBusy)
            {
                if (CurrentTarget > 0d)
                {
                    // Without a current state definition, progress resets to idle.
                    if (CurrentStateDefinition == null)
                    {
                        ResetProgress();
                    }
                    else
                    {
                        if (CurrentStateDefinition.StartHeight < CurrentStateDefinition.EndHeight && !IsOnWayBack)
                        {
                            JustStarted = CurrentHeight == 0d;
                            // The last step is clamped to end at currentDuration, and height is
                            // set exactly to range. Otherwise height grows linearly, so
                            // researchSpeed 100 and a step of 0.5 add 50.
                            if (Slot.Elapsed + elapsed > currentDuration)
                            {
                                elapsed = (float)(currentDuration - Slot.Elapsed);
                                CurrentHeight = range;
                            }
                            else
                            {
                                CurrentHeight += researchSpeed * elapsed;
                            }
                            
                            CalculateNewResourceLevels(lastResearchHeight);

                            // Reaching the stage's end height pays that stage's rewards and
                            // advances by one stage.
                            if(CurrentHeight >= CurrentStateDefinition.EndHeight)
                            {
                                applyCurrentStageRewards(moneyBoost, scienceBoost, eventCurrencyBoost);
                                currentStateDefinitionIndex++;
                            }
                            
                            // When time is used up the run jumps to the last state definition at
                            // full range. Unless elapsed equals MaxDuration, the resource recorded
                            // as empty at range gets zero current, keeping its total, usage and
                            // cap.
                            if (Slot.Elapsed >= currentDuration)
                            {
                                currentStateDefinitionIndex = currentStateDefinitions.Count - 1;
                                CurrentHeight = range;
                                if (Slot.Elapsed != CurrentDestinationDefinition.MaxDuration)
                                {
                                    StructureResource sr = StructureResources[emptyResourceAtRange];
                                    StructureResources[emptyResourceAtRange] = new StructureResource(
                                        0,
                                        sr.Total,
                                        sr.Usage,
                                        sr.CappedPercent
                                    );
                                }
                            }

                            // Any structure resource at or below zero also jumps to the last state
                            // definition, the same stage used when time runs out.
                            foreach (KeyValuePair<string, StructureResource> ress in StructureResources) {
                                if(ress.Value.Current <= 0)
                                {
                                    currentStateDefinitionIndex = currentStateDefinitions.Count - 1;
                                    break;
                                }
                            }



                            // Income is the gain since lastResearchHeight per 1000 units times
                            // CurrentIncome, boosted by type; other income types pay only if
                            // Resources already has the key. lastResearchHeight is updated
                            // afterwards, so the next tick pays only the new gain.
                            double income = (CurrentHeight - lastResearchHeight) / 1000 * CurrentIncome;
                            if (CurrentDestinationDefinition.IncomeType.Equals("Science"))
                            {
                                Game.SaveData.Resources["Science"] += income * scienceBoost;
                            }
                            else if (CurrentDestinationDefinition.IncomeType.Equals("Money"))
                            {
                                Game.SaveData.Resources["Money"] += income * moneyBoost;
                            }
                            else if (Game.SaveData.Resources.ContainsKey(CurrentDestinationDefinition.IncomeType))
                            {
                                Game.SaveData.Resources[CurrentDestinationDefinition.IncomeType] += income * eventCurrencyBoost;
                            }
                            lastResearchHeight = CurrentHeight;

                            // Elapsed time advances by the possibly clamped step.
                            Slot.Elapsed += elapsed;
                        }
                        else
                        {
                            BackToStart();

                            // On the return the slot runs to currentDuration plus 2, and the last
                            // step is clamped there before progress resets.
                            if (Slot.Elapsed + elapsed > currentDuration + 2d)
                            {
                                elapsed = (float)(currentDuration + 2d - Slot.Elapsed);
                                ResetProgress();
                            }
                            else
                            {
                                Slot.Elapsed += elapsed;
                            }
                        }
                        if (!IsOnWayBack)
                        {
                            // Best height is raised only on the outbound leg.
                            Slot.MaxHeightReached = Slot.MaxHeightReached < CurrentHeight ? CurrentHeight : Slot.MaxHeightReached;
                        }
                    }

                    // This check runs even when progress was reset earlier in the same tick;
                    // ReachedDestination latches true inside the 0.995 to 1.1 times MaxDuration
                    // window or at the destination distance.
                    if (!ReachedDestination && !IsOnWayBack)
                    {
                        if ((Slot.Elapsed >= (0.995 * CurrentDestinationDefinition.MaxDuration) && Slot.Elapsed < CurrentDestinationDefinition.MaxDuration * 1.1f) || CurrentHeight >= CurrentDestinationDefinition.Distance)
                        {
                            ReachedDestination = true;
                        }
                    }
                }
            }
            // Returns the step actually used, which is shorter than the one passed in when it was
            // clamped to currentDuration.
            return elapsed;
        }

        public override void SetNewDestination(string newDestination)
        {
            // Picking the current destination again leaves progress untouched.
            if (newDestination.Equals(CurrentDestination))
            {
                return;
            }

            // Destination names containing Mission skip this record keeping. SpaceBase
            // destinations paying Money and SpaceStation destinations paying Science each update
            // their own saved best destination, and only when the new tier is strictly higher.
            if (!newDestination.Contains("Mission"))
            {
                int bestTier = 0;
                int newTier = Definitions.GetDestinationDefinition(newDestination).Tier;
                if (Definitions.GetDestinationDefinition(newDestination).DestinationType.Equals("SpaceBase"))
                {
                    bestTier = Definitions.GetDestinationDefinition(Game.SaveData.MaxSpaceBaseMoneyDestination).Tier;
                    if (bestTier < newTier && Definitions.GetDestinationDefinition(newDestination).IncomeType.Equals("Money"))
                    {
                        Game.SaveData.MaxSpaceBaseMoneyDestination = newDestination;
                    }
                }
                else if (Definitions.GetDestinationDefinition(newDestination).DestinationType.Equals("SpaceStation"))
                {
                    bestTier = Definitions.GetDestinationDefinition(Game.SaveData.MaxSpaceStationScienceDestination).Tier;
                    if (bestTier < newTier && Definitions.GetDestinationDefinition(newDestination).IncomeType.Equals("Science"))
                    {
                        Game.SaveData.MaxSpaceStationScienceDestination = newDestination;
                    }
                }
            }

            // After the base switch, progress resets and updateStats rebuilds duration and speed
            // for the new destination.
            base.SetNewDestination(newDestination);
            ResetProgress();
            updateStats();
        }

        /// <summary>
        /// Returns the slot to idle at zero progress and stage 0 and refreshes income; duration and
        /// researchSpeed are kept until the next updateStats.
        /// </summary>
        public void ResetProgress()
        {
            IsOnWayBack = false;
            CurrentHeight = 0;
            lastResearchHeight = 0d;
            Slot.Elapsed = 0;
            currentStateDefinitionIndex = 0;
            setCurrentIncome();
            IsBusy = false;
            GC.Collect();
        }

        protected void updateStats()
        {
            base.updateStats();
            currentDuration = CalculateTotalTime();
            // researchSpeed depends on currentDuration, so CalculateTotalTime must run first;
            // range 6000 over 60 gives 100 per time unit.
            researchSpeed = (range) / currentDuration;
            setCurrentIncome();
            StatsUpdated = false;
        }
    }
}
