/*
 * Presents one saved character mission to the data-binding UI by copying its state into bindable
 * properties, which Update refreshes on every tick. Crew slots start out filled with placeholder
 * characters. ApplyCharacters and RemoveCharacter move characters between missions, using each
 * character's TempStructure as the marker of which mission holds it, and then recompute the
 * success chance and the progress on each attribute requirement. StartMission and CollectReward
 * pass the mission to the model's CharMissionManager and then show the outcome here.
 * CharacterMissionOverviewContext owns the list of these contexts, sorts it through CompareTo and
 * drops each entry once it is Collected.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IdleRocket {
    /// <summary>
    /// CharacterMissionOverviewContext.SortMissions calls List.Sort, which orders these contexts
    /// through CompareTo.
    /// </summary>
    public class CharacterMissionContext : UpdatedContext, System.IComparable<CharacterMissionContext> {
        protected readonly Property<string> titleProperty = new Property<string>();
        protected readonly Property<double> totalTimeProperty = new Property<double>();
        protected readonly Property<string> totalTimeStringProperty = new Property<string>();
        protected readonly Property<double> timeRunningProperty = new Property<double>();
        protected readonly Property<string> timeLeftStringProperty = new Property<string>();
        protected readonly Property<string> iconProperty = new Property<string>();

        protected readonly Property<Collection<CharacterBaseContext>> assignedCharactersProperty = new Property<Collection<CharacterBaseContext>>();
        protected readonly Property<Collection<RequirementContext>> requiredProgressProperty = new Property<Collection<RequirementContext>>();
        protected readonly Property<int> maxCharactersProperty = new Property<int>();

        protected readonly Property<double> progressProperty = new Property<double>();
        protected readonly Property<bool> runningProperty = new Property<bool>();
        protected readonly Property<bool> finishedProperty = new Property<bool>();
        protected readonly Property<bool> collectedProperty = new Property<bool>();

        /// <summary>
        /// Chance and BonusChance hold whole percentages. Chance is capped at 100 and BonusChance
        /// takes whatever lies above 100; both are set in setChanceForCrew.
        /// </summary>
        protected readonly DoubleProperty chanceProperty = new DoubleProperty();
        protected readonly DoubleProperty bonusChanceProperty = new DoubleProperty();

        /// <summary>
        /// Update recomputes this as Chance &gt; 0 on every tick.
        /// </summary>
        protected readonly BoolProperty canStartProperty = new BoolProperty();

        protected readonly Property<string> completedImageProperty = new Property<string>();
        protected readonly Property<string> bonusImageProperty = new Property<string>();

        protected readonly DoubleProperty contractResourceAmount1Property = new DoubleProperty();

        protected readonly Property<string> difficultyStringProperty = new Property<string>();

        protected readonly Property<ArtefactContext> completedArtefactProperty = new Property<ArtefactContext>();
        protected readonly Property<ArtefactContext> bonusArtefactProperty = new Property<ArtefactContext>();

        protected readonly IntProperty levelProperty = new IntProperty();

        /// <summary>
        /// Half the mission's slot count, using integer division.
        /// </summary>
        protected readonly IntProperty columnCountProperty = new IntProperty();

        protected readonly Property<string> timeToStartStringProperty = new Property<string>();

        /// <summary>
        /// Reflects the overview's count of unassigned characters, not the size of this mission's
        /// crew.
        /// </summary>
        protected readonly BoolProperty enoughCharactersProperty = new BoolProperty();

        protected IdleRocketGameContext gameContext;
        /// <summary>
        /// The save record itself; StartMission and assignCrew write Started and
        /// CharactersOnMission straight into it.
        /// </summary>
        protected IdleRocketSave.CharacterMission mission;

        /// <summary>
        /// One placeholder per slot index, separate from the placeholders first placed in
        /// AssignedCharacters. RemoveCharacter puts the placeholder for the freed index back into
        /// that slot.
        /// </summary>
        protected CharacterBaseContext[] noneCharacter;

        public CharacterMissionContext(IdleRocketSave.CharacterMission mission, IdleRocketGameContext gameContext) {
            this.mission = mission;
            this.gameContext = gameContext;

            this.Level = mission.MissionLevel;

            this.TotalTime = mission.TotalRuntimeInSeconds;
            this.TotalTimeString = LocaHelper.AsTimeString((float) this.TotalTime, true);

            // Both the number of placeholder slots and ColumnCount derive from this slot count.
            this.MaxCharacters = CharacterMissionManager.GetMissionCharacterSlotCount(mission.MissionSize);

            this.Title = mission.MissionTitle;

            CharacterMissionTypeDefinition typeDefinition = Definitions.Instance.GetCharacterMissionTypeDefinition();

            // Difficulties 0, 1 and 2 choose the easy, medium or hard icon; any other value leaves
            // Icon unset.
            if (mission.MissionDifficulty == 0) {
                this.Icon = typeDefinition.EasyIcon;
            } else if (mission.MissionDifficulty == 1) {
                this.Icon = typeDefinition.MediumIcon;
            } else if (mission.MissionDifficulty == 2) {
                this.Icon = typeDefinition.HardIcon;
            }

            this.DifficultyString = CharacterMissionManager.DifficultyLocaKeys[mission.MissionDifficulty];

            this.noneCharacter = new CharacterBaseContext[this.MaxCharacters];

            this.AssignedCharacters = new Collection<CharacterBaseContext>();
            for (int i = 0; i < this.MaxCharacters; i++) {
                // Every slot gets its own placeholder, whose character is built from the string
                // "None". GetCrewForCharacterContextCollection later drops these placeholders by
                // comparing the character Id with "None".
                this.AssignedCharacters.Add(new CharacterBaseContext(new CharacterManager.Character("None", new CharacterDefinition()), gameContext));

                this.noneCharacter[i] = new CharacterBaseContext(new CharacterManager.Character("None", new CharacterDefinition()), gameContext);
            }

            RequiredProgress = new Collection<RequirementContext>();

            // Each requirement starts with Amount 0, so its Progress starts at 0 unless its
            // required amount is 0, in which case Progress is 1.
            for (int i = 0; i < mission.RewardRequirements.Length; i++) {
                RequiredProgress.Add(new RequirementContext(mission.RewardRequirements[i].Attribute, mission.RewardRequirements[i].RequiredAmount));
            }

            this.ContractResourceAmount1 = mission.ContractResourceReward;

            // The bonus icon comes from the artefact definition looked up by the Key that
            // RevertLongArtefactId returns for ArtefactReward.
            this.BonusImage = Definitions.Instance.GetArtefactDefinition(ArtefactManager.RevertLongArtefactId(mission.ArtefactReward).Key).Icon;
            this.BonusArtefact = new ArtefactContext(mission.ArtefactReward, 1, gameContext, null);

            // For example, 6 slots give 3 columns and 5 slots give 2.
            this.ColumnCount = CharacterMissionManager.GetMissionCharacterSlotCount(mission.MissionSize) / 2;
        }

        /// <summary>
        /// Used for missions that are already running. assignCrew replaces the placeholders with
        /// exactly the given crew, so AssignedCharacters then holds crew.Length entries rather than
        /// MaxCharacters.
        /// </summary>
        public CharacterMissionContext(IdleRocketSave.CharacterMission mission, IdleRocketGameContext gameContext, CharacterManager.Character[] crew) : this(mission, gameContext) {
            assignCrew(crew);
        }

        #region properties

        public string Title {
            get {
                return this.titleProperty.Value;
            }
            set {
                this.titleProperty.Value = value;
            }
        }

        public double TotalTime {
            get {
                return this.totalTimeProperty.Value;
            }
            set {
                this.totalTimeProperty.Value = value;
            }
        }

        public string TotalTimeString {
            get {
                return this.totalTimeStringProperty.Value;
            }
            set {
                this.totalTimeStringProperty.Value = value;
            }
        }

        public double TimeRunning {
            get {
                return this.timeRunningProperty.Value;
            }
            set {
                this.timeRunningProperty.Value = value;
            }
        }

        public string TimeLeftString {
            get {
                return this.timeLeftStringProperty.Value;
            }
            set {
                this.timeLeftStringProperty.Value = value;
            }
        }

        public string Icon {
            get {
                return this.iconProperty.Value;
            }
            set {
                this.iconProperty.Value = value;
            }
        }


        public Collection<CharacterBaseContext> AssignedCharacters {
            get {
                return this.assignedCharactersProperty.Value;
            }
            set {
                this.assignedCharactersProperty.Value = value;
            }
        }

        public Collection<RequirementContext> RequiredProgress {
            get {
                return this.requiredProgressProperty.Value;
            }
            set {
                this.requiredProgressProperty.Value = value;
            }
        }

        public int MaxCharacters {
            get {
                return this.maxCharactersProperty.Value;
            }
            set {
                this.maxCharactersProperty.Value = value;
            }
        }


        public double Progress {
            get {
                return this.progressProperty.Value;
            }
            set {
                this.progressProperty.Value = value;
            }
        }

        public bool Running {
            get {
                return this.runningProperty.Value;
            }
            set {
                this.runningProperty.Value = value;
            }
        }

        public bool Finished {
            get {
                return this.finishedProperty.Value;
            }
            set {
                this.finishedProperty.Value = value;
            }
        }

        public bool Collected {
            get {
                return this.collectedProperty.Value;
            }
            set {
                this.collectedProperty.Value = value;
            }
        }
        

        public double Chance {
            get {
                return this.chanceProperty.Value;
            }
            set {
                this.chanceProperty.Value = value;
            }
        }
        public double BonusChance {
            get {
                return this.bonusChanceProperty.Value;
            }
            set {
                this.bonusChanceProperty.Value = value;
            }
        }


        public bool CanStart {
            get {
                return this.canStartProperty.Value;
            }
            set {
                this.canStartProperty.Value = value;
            }
        }


        public string CompletedImage {
            get {
                return this.completedImageProperty.Value;
            }
            set {
                this.completedImageProperty.Value = value;
            }
        }

        public string BonusImage {
            get {
                return this.bonusImageProperty.Value;
            }
            set {
                this.bonusImageProperty.Value = value;
            }
        }

        public double ContractResourceAmount1 {
            get {
                return this.contractResourceAmount1Property.Value;
            }
            set {
                this.contractResourceAmount1Property.Value = value;
            }
        }

        public string DifficultyString {
            get {
                return this.difficultyStringProperty.Value;
            }
            set {
                this.difficultyStringProperty.Value = value;
            }
        }

        public ArtefactContext CompletedArtefact {
            get {
                return this.completedArtefactProperty.Value;
            }
            set {
                this.completedArtefactProperty.Value = value;
            }
        }

        public ArtefactContext BonusArtefact {
            get {
                return this.bonusArtefactProperty.Value;
            }
            set {
                this.bonusArtefactProperty.Value = value;
            }
        }


        public int Level {
            get {
                return this.levelProperty.Value;
            }
            set {
                this.levelProperty.Value = value;
            }
        }


        public int ColumnCount {
            get {
                return this.columnCountProperty.Value;
            }
            set {
                this.columnCountProperty.Value = value;
            }
        }


        public string TimeToStartString {
            get {
                return this.timeToStartStringProperty.Value;
            }
            set {
                this.timeToStartStringProperty.Value = value;
            }
        }


        public bool EnoughCharacters {
            get {
                return this.enoughCharactersProperty.Value;
            }
            set {
                this.enoughCharactersProperty.Value = value;
            }
        }

        #endregion properties

        /// <summary>
        /// A completed mission is only flagged as finished. A started mission refreshes its elapsed
        /// time, time left and progress. A mission that has not started shows its MissionDeleteTime
        /// as a countdown.
        /// </summary>
        public override void Update(float elapsed) {
            if (this.mission.Completed) {
                this.Finished = true;
                this.Running = false;
            } else if (this.mission.Started) {
                this.TimeRunning = this.mission.RuntimeInSeconds;
                // For example, TotalTime 3600 and RuntimeInSeconds 900 give a time left of 2700
                // seconds.
                this.TimeLeftString = LocaHelper.AsTimeString((float) (this.TotalTime - this.TimeRunning), true);

                // A fraction from 0 upward: with the numbers above it is 900 / 3600 = 0.25.
                this.Progress = this.TimeRunning / this.TotalTime;
                this.Running = true;
                this.Finished = false;
            } else {
                // The overview removes this context once MissionDeleteTime drops below zero.
                this.TimeToStartString = LocaHelper.AsTimeString(this.mission.MissionDeleteTime, true);
            }

            this.CanStart = this.Chance > 0;

            this.EnoughCharacters = this.gameContext.CharacterOverview.MissionOverview.CharacterCount > 0;
        }

        public IdleRocketSave.CharacterMission GetMission() {
            return this.mission;
        }

        /// <summary>
        /// Gathers the real crew from the slots and skips placeholders. It then marks the mission
        /// started, hands the mission to the manager, rebinds the slots to that crew and asks the
        /// overview to re-sort.
        /// </summary>
        public void StartMission() {
            CharacterManager.Character[] crew = GetCrewForCharacterContextCollection(this.AssignedCharacters);

            Tracking.TrackEvent("ContractStarted");

            // Started must be true before assignCrew runs. setChanceForCrew then reads the stored
            // mission.Chance instead of recomputing it from the crew.
            this.mission.Started = true;

            this.gameContext.Model.CharMissionManager.StartMission(this.mission, crew);

            this.assignCrew(crew);

            // The overview re-sorts on its next Update, so this mission moves to its started
            // position.
            this.gameContext.CharacterOverview.MissionOverview.ForceSort = true;
        }
        /// <summary>
        /// Returns the characters from the given slots in slot order, skipping every placeholder
        /// whose Id equals "None"; an all-placeholder collection yields an empty array.
        /// </summary>
        public static CharacterManager.Character[] GetCrewForCharacterContextCollection(Collection<CharacterBaseContext> SelectedCharacters) {
            var characterList = new List<CharacterManager.Character>();

            for (int i = 0; i < SelectedCharacters.Count; i++) {
                if (!SelectedCharacters[i].GetCharacter().Id.Equals("None")) {
                    characterList.Add(SelectedCharacters[i].GetCharacter());
                }
            }

            return characterList.ToArray();
        }

        /// <summary>
        /// Rebuilds the slots and mission.CharactersOnMission from scratch so that both match the
        /// crew index for index. Any earlier ids are discarded.
        /// </summary>
        void assignCrew(CharacterManager.Character[] crew) {
            this.mission.CharactersOnMission = new string[crew.Length];
            this.AssignedCharacters = new Collection<CharacterBaseContext>();

            for (int i = 0; i < crew.Length; i++) {
                this.AssignedCharacters.Add(new CharacterBaseContext(crew[i], this.gameContext));

                this.mission.CharactersOnMission[i] = crew[i].Id;
            }

            // Refreshes Chance and BonusChance for the new crew, using the stored chance once the
            // mission has started or completed.
            this.setChanceForCrew(crew);
        }
        /// <summary>
        /// Asks the manager how much of each required attribute the current crew supplies.
        /// Assigning Amount makes RequirementContext recompute its Progress.
        /// </summary>
        void updateAttributeChances() {
            for (int i = 0; i < this.RequiredProgress.Count; i++) {
                this.RequiredProgress[i].Amount = CharacterMissionManager.GetCrewAttributeAmount(
                    this.gameContext.Model, this.RequiredProgress[i].Attribute, this.mission, CharacterMissionContext.GetCrewForCharacterContextCollection(this.AssignedCharacters));
            }
        }

        /// <summary>
        /// Chance is the fraction times 100, rounded down. For example, 1.357 gives 135, which
        /// splits into Chance 100 and BonusChance 35, while 0.424 gives Chance 42 and BonusChance
        /// 0.
        /// </summary>
        void setChanceForCrew(CharacterManager.Character[] crew) {
            this.Chance = Math.Floor((this.mission.Started || this.mission.Completed ? this.mission.Chance : CharacterMissionManager.GetCrewChance(this.gameContext.Model, this.mission, crew)) * 100f);
            this.BonusChance = 0f;
            if (this.Chance >= 100f) {
                this.BonusChance = this.Chance - 100f;
                this.Chance = 100;
            }
        }

        public void ApplyCharacters(Collection<CharacterBaseContext> selectedCharacters) {
            // Clear old temp structures
            foreach (CharacterBaseContext character in this.AssignedCharacters) {
                // Clearing the claims lets characters kept in the new selection be claimed again
                // through the null branch below, instead of being treated as held elsewhere.
                character.GetCharacter().TempStructure = null;
            }

            Tracking.TrackEvent("ContractStaffed");

            // Set new
            this.AssignedCharacters = selectedCharacters;

            // Find other contracts with these characters and recalculate state

            List<KeyValuePair<CharacterMissionContext, CharacterBaseContext>> crewRemoveList = new List<KeyValuePair<CharacterMissionContext, CharacterBaseContext>>();

            // A character with no claim is taken for this mission, and one already claimed by this
            // mission is left alone. Any other claim belongs to a different mission, which the
            // code below looks up.
            for (int i = 0; i < AssignedCharacters.Count; i++) {
                if (AssignedCharacters[i].GetCharacter().TempStructure == null) {
                    AssignedCharacters[i].GetCharacter().TempStructure = this.mission.MissionId;
                    continue;
                } else if (AssignedCharacters[i].GetCharacter().TempStructure.Equals(this.mission.MissionId)) {
                    continue;
                }

                // Finds the other mission's context by MissionId among the contexts the overview
                // currently holds.
                CharacterMissionContext currentMissionContext = this.gameContext.CharacterOverview.MissionOverview.Missions.FirstOrDefault(x => x.mission.MissionId.Equals(AssignedCharacters[i].GetCharacter().TempStructure));

                // If no context has that id, the character keeps the other id as its claim and no
                // mission releases it.
                if (currentMissionContext == null) {
                    continue;
                }

                crewRemoveList.Add(new KeyValuePair<CharacterMissionContext, CharacterBaseContext>(currentMissionContext, AssignedCharacters[i]));
            }

            // For example, if character A is claimed by mission X and selected here in Y,
            // X.RemoveCharacter puts a placeholder in A's slot and clears A's claim. A is then
            // claimed for Y, and X's chance is recomputed from its remaining crew.
            for (int i = 0; i < crewRemoveList.Count; i++) {
                KeyValuePair<CharacterMissionContext, CharacterBaseContext> removeItem = crewRemoveList[i];

                removeItem.Key.RemoveCharacter(removeItem.Value.GetCharacter().Id);
                // RemoveCharacter has just set TempStructure to null, so the claim is set to this
                // mission afterwards.
                removeItem.Value.GetCharacter().TempStructure = this.mission.MissionId;

                removeItem.Key.setChanceForCrew(CharacterMissionContext.GetCrewForCharacterContextCollection(removeItem.Key.AssignedCharacters));
            }

            // /Find other contracts

            setChanceForCrew(CharacterMissionContext.GetCrewForCharacterContextCollection(this.AssignedCharacters));

            // Only this mission's requirement amounts are refreshed here; each released mission
            // refreshed its own amounts inside RemoveCharacter.
            updateAttributeChances();
        }

        /// <summary>
        /// Completes the mission through the manager and tracks the reward events. It then opens
        /// the report with the chance values shown on this context and marks the context as
        /// collected.
        /// </summary>
        public void CollectReward() {
            // A second call returns at once, so the manager's CompleteMission runs at most once
            // per context.
            if (Collected) {
                return;
            }

            Tracking.TrackEvent("ContractRewarded");

            CharacterMissionManager.CharacterMissionReward reward = this.gameContext.Model.CharMissionManager.CompleteMission(this.mission);

            // Tracks the new rarity label of each upgraded character, then refills the character
            // overview so that the upgrades appear there.
            if (reward.UpgradedCharacters.Count > 0) {
                for (int i = 0; i < reward.UpgradedCharacters.Count; i++) {
                    var tempDictionary = new Dictionary<string, object>();

                    tempDictionary["newTier"] = this.gameContext.Model.Characters.GetCharacterById(reward.UpgradedCharacters[i]).RarityLocaString;

                    Tracking.TrackEvent("CharacterPrestiged", tempDictionary);
                }

                this.gameContext.CharacterOverview.FillCharacters(true);
            }

            if (reward.Bonus) {
                Tracking.TrackEvent("ArtefactCollected");
            }

            this.gameContext.CharacterMissionReport = new CharacterMissionReportContext(this, this.gameContext, this.AssignedCharacters, reward, this.Chance, reward.Completed, this.BonusChance, reward.Bonus, reward.ContractResource1, reward.ContractResource2);
            this.gameContext.ToggleCharacterMissionReport();

            // Set last. The overview's Update drops collected contexts on its next pass.
            Collected = true;
        }

        /// <summary>
        /// Finds the first slot whose character has the given id, releases that character and puts
        /// the slot's placeholder in its place.
        /// </summary>
        public void RemoveCharacter(string characterId) {
            int character = -1;

            // Get character index
            for (int i = 0; i < this.AssignedCharacters.Count; i++) {
                if (this.AssignedCharacters[i].GetCharacter().Id.Equals(characterId)) {
                    character = i;
                    break;
                }
            }

            if (character > -1) {
                (AssignedCharacters[character] as CharacterMissionSelectionCharacterContext).Selected = false;
                AssignedCharacters[character].GetCharacter().TempStructure = null;

                // Swap none character
                this.AssignedCharacters.RemoveAt(character);
                // Reusing the placeholder for the same index keeps the slot positions and the
                // number of slots unchanged.
                this.AssignedCharacters.Insert(character, this.noneCharacter[character]);
            }

            // Runs even when no slot matched, so the requirement amounts always reflect the
            // current slots.
            updateAttributeChances();
        }

        /// <summary>
        /// With List.Sort, a negative result places this context before the other one. The
        /// completion state is compared first, then the started state, then the mission level, then
        /// the contract reward.
        /// </summary>
        public int CompareTo(CharacterMissionContext other) {
            int result = 0;

            // Keep completed missions always at the bottom of the list, only sort active missions
            if (result == 0) {
                // The completion terms (±10) outweigh the start terms (±1). For example, if this
                // mission is completed and started and the other is neither, the result is -10 + 1
                // = -9. If only this mission is started, the result is +1, so this one sorts after
                // the other.
                result += this.mission.Completed ? -10 : 0;
                result += other.mission.Completed ? 10 : 0;

                result += this.mission.Started ? 1 : 0;
                result += other.mission.Started ? -1 : 0;
            }

            // Sort missions 3,2,1 then
            if (result == 0) {
                // Negating the comparison makes the order descending, so level 3 comes before 2
                // and 2 before 1.
                result = -this.mission.MissionLevel.CompareTo(other.mission.MissionLevel);
            }

            // Sort by reward then (tie breaker)
            if (result == 0) {
                // Also descending: a larger ContractResourceReward sorts earlier.
                result = -this.mission.ContractResourceReward.CompareTo(other.mission.ContractResourceReward);
            }

            return result;
        }

        /// <summary>
        /// Hands the current slots to a new selection context stored on the game context, then
        /// opens that view.
        /// </summary>
        public void OpenSelection() {
            this.gameContext.CharacterMissionSelection = new CharacterMissionSelectionContext(this, this.mission, this.gameContext, this.AssignedCharacters);
            this.gameContext.OpenCharacterMissionSelection();
        }

        /// <summary>
        /// Tracks one required attribute: how much the crew supplies (Amount), how much is needed
        /// (Required) and the resulting Progress.
        /// </summary>
        public class RequirementContext : Context {
            protected readonly Property<string> iconProperty = new Property<string>();
            protected readonly Property<string> attributeProperty = new Property<string>();
            protected readonly DoubleProperty progressProperty = new DoubleProperty();
            protected readonly DoubleProperty amountProperty = new DoubleProperty();
            protected readonly DoubleProperty requiredProperty = new DoubleProperty();

            /// <summary>
            /// The constructor writes the backing properties directly and computes Progress once,
            /// after both values are in place.
            /// </summary>
            public RequirementContext(string attribute, double required, double amount = 0) {
                this.Attribute = attribute;

                this.Icon = Definitions.GetResourceDefinition(attribute).Icon;

                this.requiredProperty.Value = required;
                this.amountProperty.Value = amount;

                this.Update();
            }

            public string Icon {
                get {
                    return this.iconProperty.Value;
                }
                set {
                    this.iconProperty.Value = value;
                }
            }

            public string Attribute {
                get {
                    return this.attributeProperty.Value;
                }
                set {
                    this.attributeProperty.Value = value;
                }
            }

            public double Progress {
                get {
                    return this.progressProperty.Value;
                }
                set {
                    this.progressProperty.Value = value;
                }
            }

            public double Amount {
                get {
                    return this.amountProperty.Value;
                }
                set {
                    this.amountProperty.Value = value;
                    // The Amount and Required setters both recompute Progress.
                    Update();
                }
            }

            public double Required {
                get {
                    return this.requiredProperty.Value;
                }
                set {
                    this.requiredProperty.Value = value;
                    Update();
                }
            }

            /// <summary>
            /// Progress is amount / required, clamped to 0..1, and is 1 when nothing is required.
            /// For example, 30 of 40 gives 0.75, 50 of 40 gives 1 and a negative amount gives 0.
            /// </summary>
            void Update() {
                if (this.requiredProperty.Value == 0) {
                    this.Progress = 1d;
                } else {
                    this.Progress = Math.Max(Math.Min(this.amountProperty.Value / requiredProperty.Value, 1d), 0d);
                }
            }
        }
    }
}
