/*
 * Simulates one rocket slot's flight as a height-over-time curve with a constant-acceleration
 * phase, a constant-speed phase and a deceleration phase that brings speed to zero at range when
 * currentDuration elapses. ResetAcceleration derives the phase boundaries and rates from the
 * destination's phase fractions and range, and calculateHeightByTime evaluates them. Each
 * updateInternal tick can start a flight, advances Slot.Elapsed without crossing a phase boundary,
 * pays income for the height gained, and switches to the last state definition once the outbound
 * time is used up. While the current stage no longer climbs, or the slot is on its way back,
 * BackToStart runs until ResetFlight returns the slot to idle.
 */
using Melnovia;
using System;
using System.Linq;
using UnityEngine;

namespace IdleRocket
{
    public class RocketModel : StructureModel
    {
        /// <summary>
        /// Selects which of the three piecewise height formulas calculateHeightByTime evaluates.
        /// </summary>
        private enum FlightState
        {
            acceeleration,
            straightFlight,
            deceleration
        }

        /// <summary>
        /// Time units subtracted from the scaled flight duration to decide when IsLanding turns
        /// true.
        /// </summary>
        private const double LANDING_TIME = 7.5;
        public static float RocketSpeedMultiplier = 1f;
        public bool IsLanding { get; private set; }
        /// <summary>
        /// Slot time at which the acceleration phase ends and straight flight begins, set to
        /// currentDuration times the destination's AccelerationPhaseStart fraction.
        /// </summary>
        private double accelerationPhaseStart = 0d;
        private double velocity = 0d;
        private double acceleration = 0d;
        private double deceleration = 0d;
        /// <summary>
        /// Height and speed at the end of acceleration, then height at the start of deceleration;
        /// each later phase continues from these, so the curve has no jumps.
        /// </summary>
        private double accelerationPhaseEndHeight = 0d;
        private double accelerationPhaseEndVelocity = 0d;
        private double straightFlightEndHeight = 0d;
        /// <summary>
        /// Slot time at which deceleration begins.
        /// </summary>
        private double decelerationPhaseStart = 0d;
        private double returnAcceleration;
        private double landingPhaseStart;
        private double returnDeceleration;

        public RocketModel(IdleRocketGame game, int SlotIdx) : base(game, SlotIdx)
        {
            // Returns early when Slot.Destination is already current; updateStats on the next line
            // rebuilds the phase values either way.
            SetNewDestination(Slot.Destination);
            updateStats();
            currentStateDefinitionIndex = 0;
            StatsUpdated = true;
            // A zero-length step with unit boosts runs the start logic once, so a slot with
            // autostart set can begin its flight during construction.
            Update(0f, 1f, 1f, 1f);
        }

        protected override float updateInternal(float elapsed, float moneyBoost, float scienceBoost, float eventCurrencyBoost)
        {
            // Starting a flight sets stage index 1 and recomputes stats and income before the
            // first step.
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
            if (IsBusy && CurrentTarget > 0d)
            {
                // Without a current state definition the flight is reset to idle instead of
                // advanced.
                if (CurrentStateDefinition == null)
                {
                    ResetFlight();
                }
                else
                {
                    JustStarted = CurrentHeight == 0d;

                    if (CurrentStateDefinition.StartHeight < CurrentStateDefinition.EndHeight && !IsOnWayBack)
                    {
                        // Normal case: height has not dropped since the last tick, so the new
                        // height comes from the phase formulas.
                        if (lastHeight <= CurrentHeight)
                        {
                            lastHeight = CurrentHeight;

                            //Calculate height for this timeframe.
                            if (Slot.Elapsed < accelerationPhaseStart)
                            {
                                // The step is shortened to end exactly at the phase boundary; with
                                // Slot.Elapsed 19.9, elapsed 0.5 and the boundary at 20, elapsed
                                // becomes 0.1 and the next tick starts in the next phase.
                                if (Slot.Elapsed + elapsed > accelerationPhaseStart)
                                {
                                    elapsed = (float)(accelerationPhaseStart - Slot.Elapsed);
                                }
                                CurrentHeight = calculateHeightByTime(FlightState.acceeleration, Slot.Elapsed + elapsed);
                            }
                            else if (Slot.Elapsed >= decelerationPhaseStart && CurrentHeight < range)
                            {
                                // Deceleration applies only while height is below range, and its
                                // final step is clamped to end at currentDuration.
                                if (Slot.Elapsed + elapsed > currentDuration)
                                {
                                    elapsed = (float)(currentDuration - Slot.Elapsed);
                                }
                                CurrentHeight = calculateHeightByTime(FlightState.deceleration, Slot.Elapsed + elapsed);
                            }
                            else if (Slot.Elapsed <= decelerationPhaseStart)
                            {
                                if (Slot.Elapsed + elapsed > decelerationPhaseStart)
                                {
                                    elapsed = (float)(decelerationPhaseStart - Slot.Elapsed);
                                }
                                // This branch is reached at exactly decelerationPhaseStart only
                                // when height has already reached range, because otherwise the
                                // deceleration branch is taken. A fixed small step replaces the
                                // zero-length step so Slot.Elapsed keeps advancing.
                                if (decelerationPhaseStart == Slot.Elapsed)
                                {
                                    elapsed = 0.023f;
                                }
                                CurrentHeight = calculateHeightByTime(FlightState.straightFlight, Slot.Elapsed + elapsed);
                            }
                        }
                        else
                        {
                            // If height fell below lastHeight, it is nudged up by 0.1% of
                            // CurrentTarget instead of being recomputed, and lastHeight stays as
                            // it was.
                            CurrentHeight += 0.001 * CurrentTarget;
                        }
                        // Height snaps to range once its rounded value reaches the rounded range
                        // or target; with range 16000, a height of 15999.6 becomes exactly 16000.
                        if (Math.Round(CurrentHeight) >= Math.Round(range) || Math.Round(CurrentHeight) >= Math.Round(CurrentTarget))
                        {
                            CurrentHeight = range;
                        }
                        CalculateNewResourceLevels(lastHeight);
                        // Reaching the stage's end height pays that stage's rewards and moves to
                        // the next stage, at most one stage per tick.
                        if (CurrentHeight >= CurrentStateDefinition.EndHeight)
                        {
                            applyCurrentStageRewards(moneyBoost, scienceBoost, eventCurrencyBoost);
                            currentStateDefinitionIndex++;
                        }
                        // Once the outbound time is used up the return leg begins. Unless elapsed
                        // equals the destination's MaxDuration, the resource recorded as emptying
                        // at range gets zero current, keeping its total, usage and cap.
                        if (Slot.Elapsed >= currentDuration)
                        {
                            initiateReturnSequence();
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

                        // Income is paid per 1000 height units gained this tick: a climb from 2000
                        // to 2500 with CurrentIncome 10 adds 5 before the boost. Money and Science
                        // use their own boosts; any other income type uses the event boost and is
                        // paid only if Resources already has that key.
                        double income = (CurrentHeight - lastHeight) / 1000 * CurrentIncome;
                        if (CurrentDestinationDefinition.IncomeType.Equals("Money"))
                        {
                            Game.SaveData.Resources["Money"] += income * moneyBoost;
                        }
                        else if (CurrentDestinationDefinition.IncomeType.Equals("Science"))
                        {
                            Game.SaveData.Resources["Science"] += income * scienceBoost;
                        }
                        else if (Game.SaveData.Resources.ContainsKey(CurrentDestinationDefinition.IncomeType))
                        {
                            Game.SaveData.Resources[CurrentDestinationDefinition.IncomeType] += income * eventCurrencyBoost;
                        }

                        // Slot time advances by the possibly clamped step only after height and
                        // income are settled.
                        Slot.Elapsed += elapsed;
                    }
                    else
                    {
                        // On the way back BackToStart() keeps currentDuration, so the slot runs two
                        // seconds past it before resetting, and the final step is clamped to that end.
                        BackToStart();

                        if (Slot.Elapsed + elapsed > currentDuration + 2d)
                        {
                            elapsed = (float)(currentDuration + 2d - Slot.Elapsed);
                            ResetFlight();
                        }
                        else
                        {
                            Slot.Elapsed += elapsed;
                        }
                    }
                    // IsLanding holds only when range equals the full destination distance and
                    // elapsed is past 0.995 of currentDuration minus LANDING_TIME; with
                    // currentDuration 100 that threshold is 92.
                    IsLanding = (range == CurrentDestinationDefinition.Distance && Slot.Elapsed > 0.995 * currentDuration - LANDING_TIME);
                    if (!ReachedDestination && !IsOnWayBack)
                    {
                        // ReachedDestination latches true when elapsed falls between 0.995 and 1.1
                        // times MaxDuration, for example 199 to 220 when MaxDuration is 200, or
                        // when height reaches the destination distance. It is never cleared here.
                        if ((Slot.Elapsed >= (0.995 * CurrentDestinationDefinition.MaxDuration) && Slot.Elapsed < CurrentDestinationDefinition.MaxDuration * 1.1f) || CurrentHeight >= CurrentDestinationDefinition.Distance)
                        {
                            ReachedDestination = true;
                        }
                    }

                    if (!IsOnWayBack)
                    {
                        // The slot's best height is raised only on the outbound leg.
                        Slot.MaxHeightReached = Slot.MaxHeightReached < CurrentHeight ? CurrentHeight : Slot.MaxHeightReached;
                    }
                }
            }
            // Returns the step actually used, which can be shorter than the one passed in after
            // clamping, or the fixed small step set above.
            return elapsed;
        }

        public override void SetNewDestination(string newDestination)
        {
            // Choosing the current destination again does nothing, so progress is kept.
            if (newDestination.Equals(CurrentDestination))
            {
                return;
            }
            // Destinations whose name contains Mission never change the saved best money
            // destination; other destinations replace it only when their tier is strictly higher
            // and they pay Money.
            if (!newDestination.Contains("Mission"))
            {
                int bestTier = Definitions.GetDestinationDefinition(Game.SaveData.MaxRocketMoneyDestination).Tier;
                int newTier = Definitions.GetDestinationDefinition(newDestination).Tier;
                if (bestTier < newTier && Definitions.GetDestinationDefinition(newDestination).IncomeType.Equals("Money"))
                {
                    Game.SaveData.MaxRocketMoneyDestination = newDestination;
                }
            }
            base.SetNewDestination(newDestination);
            // Resetting afterwards rebuilds the flight phases from the new destination's data.
            ResetFlight();
        }

        /// <summary>
        /// Switches to the last state definition and rewrites that definition's start height to the
        /// height reached and its duration to half of currentDuration; the definition object itself
        /// is changed, so later reads of it see these values.
        /// </summary>
        private void initiateReturnSequence()
        {
            currentStateDefinitionIndex = currentStateDefinitions.Count - 1;
            CurrentStateDefinition.StartHeight = CurrentHeight;
            CurrentStateDefinition.Duration = currentDuration/2;
        }

        public override double CalcFullCycleIncome()
        {
            // The deceleration formula at currentDuration gives the top of the curve, which equals
            // range; a top of 16000 with CurrentIncome 10 gives 160 plus the stage bonuses.
            double maxHeight = calculateHeightByTime(FlightState.deceleration, currentDuration);
            return maxHeight / 1000d * CurrentIncome + CalcStateBoni(maxHeight, CurrentDestinationDefinition.IncomeType);
        }

        public override double CalcFullCycleIncomeForDestination(DestinationDefinition destination)
        {
            string emptyResource = null;

            // CalculateRange fills emptyResource by reference, but only the returned range is used
            // here; the per-1000 rate comes from the destination's Money, Science or generic
            // Income field, chosen by IncomeType.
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

        /// <summary>
        /// Evaluates the curve at an absolute slot time; the later phases read the end values that
        /// ResetAcceleration stores, so results are only meaningful after it has run.
        /// </summary>
        private double calculateHeightByTime(FlightState fs, double SlotElapsed)
        {
            double elapsed = 0;
            switch (fs)
            {
                case FlightState.acceeleration:
                    elapsed = SlotElapsed;
                    return acceleration * Math.Pow(SlotElapsed, 2) / 2; //Acceleration Phase.
                case FlightState.straightFlight:
                    elapsed = SlotElapsed - accelerationPhaseStart;
                    return accelerationPhaseEndHeight + accelerationPhaseEndVelocity * elapsed;
                case FlightState.deceleration:
                    elapsed = SlotElapsed - decelerationPhaseStart;
                    // With deceleration negative, speed falls from accelerationPhaseEndVelocity to
                    // zero at currentDuration; in the ResetAcceleration example, 14000 + 200*20 -
                    // 0.5*10*400 gives 16000.
                    return straightFlightEndHeight + 0.5 * deceleration * elapsed * elapsed + accelerationPhaseEndVelocity * elapsed;
            }
            return 0;
        }

        /// <summary>
        /// Returns the slot to idle at height zero and stage 0 with elapsed time cleared, then
        /// rebuilds the phase values so the next start uses current data.
        /// </summary>
        private void ResetFlight()
        {
            IsOnWayBack = false;
            CurrentHeight = 0d;
            lastHeight = 0d;
            currentStateDefinitionIndex = 0;
            Slot.Elapsed = 0d;
            IsBusy = false;
            ResetAcceleration();
            velocity = 0;
            GC.Collect();
        }

        public void ResetAcceleration()
        {
            currentDuration = CalculateTotalTimeForDestination(CurrentDestinationDefinition, range);
            // Both accelerationPhaseStart and the deceleration duration appear below as divisors,
            // so the destination's phase fractions must leave both nonzero.
            accelerationPhaseStart = currentDuration * CurrentDestinationDefinition.AccelerationPhaseStart;
            decelerationPhaseStart = currentDuration * CurrentDestinationDefinition.DecelerationPhaseStart;
            double decelerationPhaseDuration = currentDuration - decelerationPhaseStart;
            // Solved so that distance at currentDuration equals range and speed there is zero.
            // With currentDuration 100 and fractions 0.2 and 0.8, the boundaries are 20 and 80 and
            // deceleration lasts 20; the divisor is 20*(20+2*60+20) = 3200, so range 16000 gives
            // acceleration 10 and deceleration -10.
            acceleration = 2 * range / ((accelerationPhaseStart) * (accelerationPhaseStart + 2 * (currentDuration - accelerationPhaseStart - decelerationPhaseDuration) + decelerationPhaseDuration));
            deceleration = acceleration * accelerationPhaseStart / decelerationPhaseDuration * -1;
            // In that example the acceleration phase ends at height 2000 and speed 200; twice the
            // height over the time equals acceleration times time.
            accelerationPhaseEndHeight = acceleration * Math.Pow(accelerationPhaseStart, 2) / 2;
            accelerationPhaseEndVelocity = 2 * accelerationPhaseEndHeight / accelerationPhaseStart;
            // Straight flight adds speed times its length of 60, giving 14000 in the example.
            straightFlightEndHeight = accelerationPhaseEndHeight + accelerationPhaseEndVelocity * (currentDuration - decelerationPhaseDuration - accelerationPhaseStart);

            double returningPhaseStart = currentDuration + accelerationPhaseStart / 2;
            double returnePhaseDuration = currentStateDefinitions.ElementAt(currentStateDefinitions.Count - 1).Duration;

            landingPhaseStart = 2*currentDuration - returnePhaseDuration;
            returnAcceleration = range / (returningPhaseStart * (currentDuration + accelerationPhaseStart + 2 * (currentDuration / 2 - returningPhaseStart - returnePhaseDuration) + returnePhaseDuration));
            returnDeceleration = returnAcceleration * ((currentDuration / 2) + returningPhaseStart) / returnePhaseDuration;
        }

        /// <summary>
        /// Rebuilds base stats first, then income, then the phase values, which read range and the
        /// state definitions, and finally clears StatsUpdated.
        /// </summary>
        protected void updateStats()
        {
            base.updateStats();
            setCurrentIncome();
            ResetAcceleration();
            StatsUpdated = false;
        }
    }
}
