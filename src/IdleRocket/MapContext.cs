/*
 * Mirrors one Structure's flight toward its current destination as bindable map values. These are
 * heights in thousands, rounded; travel and max-reached fractions of the destination distance; a
 * mask fraction; and a new-record flag. The constructor builds the destination-selection and
 * flash-upgrade children and takes a snapshot of the max height. ChangeDestination then fills in
 * the destination graphics and map regions, and a first Update(0) runs. Update is called every
 * frame: it recomputes everything from the structure and passes elapsed on to each region and to
 * both child contexts. Opening and closing the destination selection is reported to the parent
 * game context as a popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
	public class MapContext : UpdatedContext
	{
		/// <summary>
		/// Max height in thousands, rounded to one decimal, as of the last record. Update compares
		/// it with MaxHeight so that a new record is detected only once.
		/// </summary>
		double lastMaxHeight;

		public MapContext(IdleRocketGame game, Structure structure, IdleRocketGameContext parentContext)
		{
			this.game = game;
			this.structure = structure;
			this.parentContext = parentContext;

			// Both children must exist before Update(0), because Update calls
			// DestinationSelection.Update and FlashUpgrade.Update. This replaces the placeholder
			// created by the field initializer.
			this.DestinationSelection = new DestinationSelectionContext(structure, this);
			// Example: 12345 becomes 12.345 and rounds to 12.3. This is the same rounding that
			// Update applies to MaxHeight, so the two values compare consistently.
			this.lastMaxHeight = Math.Round(structure.MaxHeightReached / 1000.0, 1);
			this.FlashUpgrade = new FlashUpgradeMapContext(this, structure);

			// ChangeDestination must run before Update(0), because it creates MapRegions, which
			// Update iterates and which is null until then.
			this.ChangeDestination();
			Update(0);
		}

		/// <summary>
		/// The -1 defaults exist only until the constructor's Update(0) overwrites them.
		/// </summary>
		private readonly DoubleProperty travelPercentProperty = new DoubleProperty(-1);

		public double TravelPercent
		{
			get { return this.travelPercentProperty.Value; }
			set { this.travelPercentProperty.Value = value; }
		}

		private readonly DoubleProperty overallTargetProperty = new DoubleProperty(-1);

		public double OverallTarget
		{
			get { return this.overallTargetProperty.Value; }
			set { this.overallTargetProperty.Value = value; }
		}

		private readonly DoubleProperty currentTargetProperty = new DoubleProperty(-1);

		public double CurrentTarget
		{
			get { return this.currentTargetProperty.Value; }
			set { this.currentTargetProperty.Value = value; }
		}

		private readonly DoubleProperty currentHeightProperty = new DoubleProperty(-1);

		public double CurrentHeight
		{
			get { return this.currentHeightProperty.Value; }
			set { this.currentHeightProperty.Value = value; }
		}

		private readonly DoubleProperty currentIncomeProperty = new DoubleProperty(-1);

		public double CurrentIncome
		{
			get { return this.currentIncomeProperty.Value; }
			set { this.currentIncomeProperty.Value = value; }
		}

		private readonly DoubleProperty progressPercentProperty = new DoubleProperty();

		public double ProgressPercent
		{
			get { return this.progressPercentProperty.Value; }
			set { this.progressPercentProperty.Value = value; }
		}

		private readonly DoubleProperty maxHeightProperty = new DoubleProperty(-1);

		public double MaxHeight
		{
			get { return this.maxHeightProperty.Value; }
			set { this.maxHeightProperty.Value = value; }
		}

		private readonly DoubleProperty maxHeightPercentProperty = new DoubleProperty(-1);

		public double MaxHeightPercent
		{
			get { return this.maxHeightPercentProperty.Value; }
			set { this.maxHeightPercentProperty.Value = value; }
		}

		private readonly DoubleProperty maxHeightPercentFullFormatProperty = new DoubleProperty(-1);

		/// <summary>
		/// Computed on each read as TravelPercent times 100, so 0.25 gives 25. It has no setter.
		/// </summary>
		public double MaxHeightPercentFullFormat => TravelPercent * 100;

		private readonly DoubleProperty maskPercentProperty = new DoubleProperty();

		public double MaskPercent
		{
			get { return this.maskPercentProperty.Value; }
			set { this.maskPercentProperty.Value = value; }
		}

		private readonly BoolProperty isMaxDisplayedProperty = new BoolProperty();

		public bool IsMaxDisplayed
		{
			get { return this.isMaxDisplayedProperty.Value; }
			set { this.isMaxDisplayedProperty.Value = value; }
		}

		private readonly BoolProperty isAutoStartProperty = new BoolProperty(false);

		public bool IsAutoStart
		{
			get { return this.isAutoStartProperty.Value; }
			set { this.isAutoStartProperty.Value = value; }
		}

		private readonly BoolProperty isNewRecordProperty = new BoolProperty(false);

		public bool IsNewRecord
		{
			get { return this.isNewRecordProperty.Value; }
			set { this.isNewRecordProperty.Value = value; }
		}

		private readonly Property<string> destinationProperty = new Property<string>();

		public string Destination
		{
			get { return this.destinationProperty.Value; }
			set { this.destinationProperty.Value = value; }
		}

		private readonly Property<string> mapDiscoveredGraphicProperty = new Property<string>();

		public string MapDiscoveredGraphic
		{
			get { return this.mapDiscoveredGraphicProperty.Value; }
			set { this.mapDiscoveredGraphicProperty.Value = value; }
		}

		private readonly Property<string> mapUndiscoveredGraphicProperty = new Property<string>();

		public string MapUndiscoveredGraphic
		{
			get { return this.mapUndiscoveredGraphicProperty.Value; }
			set { this.mapUndiscoveredGraphicProperty.Value = value; }
		}

		private readonly Property<string> groundGraphicProperty = new Property<string>();

		public string GroundGraphic
		{
			get { return this.groundGraphicProperty.Value; }
			set { this.groundGraphicProperty.Value = value; }
		}

		private IdleRocketGame game;

		private readonly BoolProperty activeFlightProperty = new BoolProperty(false);

		public bool ActiveFlight
		{
			get { return this.activeFlightProperty.Value; }
			set { this.activeFlightProperty.Value = value; }
		}

		private Structure structure;
		private IdleRocketGameContext parentContext;

		private readonly BoolProperty showDestinationSelectionProperty = new BoolProperty();

		public bool ShowDestinationSelection
		{
			get { return this.showDestinationSelectionProperty.Value; }
			set { this.showDestinationSelectionProperty.Value = value; }
		}

		private readonly Property<DestinationSelectionContext> destinationSelectionProperty =
			new Property<DestinationSelectionContext>(new DestinationSelectionContext());

		public DestinationSelectionContext DestinationSelection
		{
			get { return this.destinationSelectionProperty.Value; }
			set { this.destinationSelectionProperty.Value = value; }
		}

		/// <summary>
		/// This value is passed to every AreaContext built in ChangeDestination. Changing it later
		/// reaches new regions only once ChangeDestination runs again.
		/// </summary>
		private readonly DoubleProperty mapHeightProperty = new DoubleProperty(413);

		public double MapHeight
		{
			get { return this.mapHeightProperty.Value; }
			set { this.mapHeightProperty.Value = value; }
		}

		private readonly Property<Collection<AreaContext>> mapRegionsProperty =
			new Property<Collection<AreaContext>>();

		public Collection<AreaContext> MapRegions
		{
			get { return this.mapRegionsProperty.Value; }
			set { this.mapRegionsProperty.Value = value; }
		}

		private readonly Property<FlashUpgradeMapContext> flashUpgradeProperty = new Property<FlashUpgradeMapContext>();

		public FlashUpgradeMapContext FlashUpgrade
		{
			get { return this.flashUpgradeProperty.Value; }
			set { this.flashUpgradeProperty.Value = value; }
		}

		public void ChangeDestination()
		{
			// Floored, so a target of 1234.7 becomes 1234. The region filter below compares
			// against this floored value.
			this.CurrentTarget = Math.Floor(this.structure.CurrentTarget);
			this.Destination = this.structure.CurrentDestination;
			this.MapDiscoveredGraphic = this.structure.CurrentDestinationDefinition.MapDiscoveredGraphic;
			this.MapUndiscoveredGraphic = this.structure.CurrentDestinationDefinition.MapUndiscoveredGraphic;
			this.GroundGraphic = this.structure.CurrentDestinationDefinition.GroundGraphic;
			// Each call replaces all previous regions with a fresh collection.
			this.MapRegions = new Collection<AreaContext>();
			// The state definitions are copied into a new list first, so the Reverse below does
			// not change the structure's own sequence.
			var stateDefinitions = new List<FlightStateDefinition>(this.structure.GetCurrentStateDefinitions());
			stateDefinitions.Reverse();
			for (int i = 0; i < stateDefinitions.Count; i++)
			{
				var mapDef = stateDefinitions[i];
				// A state is kept only if it starts below the floored target and spans a positive
				// height. For example, start 5000 with end 5000 is skipped, as is a start equal to
				// the target.
				if (mapDef.StartHeight < this.CurrentTarget && mapDef.StartHeight < mapDef.EndHeight)
				{
					this.MapRegions.Add(new AreaContext(mapDef, this.MapHeight, this.structure));
				}
			}

			// Changing destination while the selection is shown also closes it and tells the
			// parent the popup closed.
			if (this.ShowDestinationSelection)
			{
				this.OnCloseDestinationSelection();
			}

			// Premium effects are reapplied after every destination change, including the first
			// one made in the constructor.
			this.game.ApplyExistingPremiumEffects();
		}
		public void OnOpenDestinationSelection()
		{
			// Any open menu or overview, or a parent that currently disallows auto popups, blocks
			// opening the selection.
			bool popupOpen = this.parentContext.MenuDisplayed || this.parentContext.AchievementOverviewDisplayed || this.parentContext.ShowOptions || this.parentContext.ShowOverview || this.parentContext.ShowCharacterOverview || this.parentContext.ItemShopDisplayed || !this.parentContext.CanOpenAutoPopup;
			// The ShowDestinationSelection check also stops a second OpenPopup call while the
			// selection is already shown.
			if (!popupOpen && !this.ShowDestinationSelection)
			{
				this.ShowDestinationSelection = true;
				this.parentContext.OpenPopup();
			}

			
		}

		public IdleRocketGameContext GetParentContext()
		{
			return parentContext;
		}

		public void OnCloseDestinationSelection()
		{
			this.ShowDestinationSelection = false;
			this.parentContext.ClosePopup();
		}

		public void OnUpgrade()
		{
			this.FlashUpgrade.UpgradeFlash();
		}

		public void OnDowngrade()
		{
			this.FlashUpgrade.UpgradeFlash();
		}


		public override void Update(float elapsed)
		{
			this.ActiveFlight = this.structure.IsBusy;
			this.IsAutoStart = this.structure.IsAutostart;
			// The record flag is cleared during the outbound part of a flight and stays as it is
			// during the way back and while idle.
			if (this.structure.IsBusy && !this.structure.IsOnWayBack)
			{
				this.IsNewRecord = false;
			}
			this.CurrentHeight = Math.Round(this.structure.CurrentHeight / 1000.0, 2);
			this.MaxHeight = Math.Round(this.structure.MaxHeightReached / 1000.0, 1);
			// A new record needs the rounded max height to grow and to equal the rounded Range.
			// Example: Range 20000 gives 20.0; a max of 20.0 against a last value of 19.4 sets the
			// flag and updates lastMaxHeight, so the flag is set only once for that height.
			if (this.lastMaxHeight < this.MaxHeight && this.MaxHeight == Math.Round(this.structure.Range / 1000.0, 1))
			{
				this.IsNewRecord = true;
				this.lastMaxHeight = this.MaxHeight;
			}
			// Example: height 2500 and distance 10000 give 0.25, so ProgressPercent is 25. Nothing
			// clamps these values: a MaxHeightPercent above 1 makes MaskPercent negative and
			// IsMaxDisplayed false.
			this.TravelPercent = this.structure.CurrentHeight / this.structure.CurrentDestinationDefinition.Distance;
			this.ProgressPercent = this.TravelPercent * 100;
			this.MaxHeightPercent = this.structure.MaxHeightReached / this.structure.CurrentDestinationDefinition.Distance;
			this.MaskPercent = 1 - this.MaxHeightPercent;
			this.IsMaxDisplayed = this.MaxHeightPercent < 1;
			// Regions and children are updated after this context's own values are recomputed,
			// with the same elapsed time.
			foreach (var mapRegion in this.MapRegions)
			{
				mapRegion.Update(elapsed);
			}
			this.DestinationSelection.Update(elapsed);
			this.FlashUpgrade.Update(elapsed);
		}

		/// <summary>
		/// Delegates to the parent's character overview, passing true.
		/// </summary>
		public void RefillGameCharacters()
		{
			this.parentContext.CharacterOverview.FillCharacters(true);
		}
	}

}
