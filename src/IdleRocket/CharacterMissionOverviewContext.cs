/*
 * Keeps the bindable list of mission contexts in step with the save data's CharacterMissions. Each
 * Update adds a context for every saved mission that lacks one and sorts the list when something
 * was added or ForceSort was set. It then removes collected or expired entries and updates the
 * rest. The overview also exposes the unassigned character count and the contract resource
 * balance, which mission contexts and views read.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using System.Collections.Generic;
using System.Linq;

namespace IdleRocket {
    public class CharacterMissionOverviewContext : UpdatedContext {
        /// <summary>
        /// CharacterMissionContext.StartMission sets this, and SortMissions clears it.
        /// </summary>
        public bool ForceSort;

        protected readonly Property<Collection<CharacterMissionContext>> missionsProperty = new Property<Collection<CharacterMissionContext>>();
        protected readonly IntProperty missionsCountProperty = new IntProperty();

        protected readonly DoubleProperty contractResourceAmountProperty = new DoubleProperty();
        protected readonly Property<string> contractResourceIconProperty = new Property<string>();

        protected readonly IntProperty characterCountProperty = new IntProperty();

        protected IdleRocketGameContext gameContext;

        public const int MIN_CREW_MEMBER_COUNT = 12;

        public CharacterMissionOverviewContext(IdleRocketGameContext gameContext) {
            this.gameContext = gameContext;

            this.Missions = new Collection<CharacterMissionContext>();

            this.ContractResourceIcon = Definitions.GetResourceDefinition("ContractResource").Icon;
        }

        public Collection<CharacterMissionContext> Missions {
            get {
                return this.missionsProperty.Value;
            }
            set {
                this.missionsProperty.Value = value;
            }
        }

        public int MissionsCount {
            get {
                return this.missionsCountProperty.Value;
            }
            set {
                this.missionsCountProperty.Value = value;
            }
        }




        public double ContractResourceAmount {
            get {
                return this.contractResourceAmountProperty.Value;
            }
            set {
                this.contractResourceAmountProperty.Value = value;
            }
        }

        public string ContractResourceIcon {
            get {
                return this.contractResourceIconProperty.Value;
            }
            set {
                this.contractResourceIconProperty.Value = value;
            }
        }


        public int CharacterCount {
            get {
                return this.characterCountProperty.Value;
            }
            set {
                this.characterCountProperty.Value = value;
            }
        }



        public override void Update(float elapsed) {
            // CharacterMissionContext reads this count to set its EnoughCharacters flag.
            this.CharacterCount = this.gameContext.Model.Characters.UnassignedCount;

            // Do not update resource amount when displaying mission report
            if (!gameContext.CharacterMissionReportDisplayed) {
                this.ContractResourceAmount = this.gameContext.Model.SaveData.Resources["ContractResource"];
            }

            bool addedNewMission = false;

            // Double check for missions not in the collection
            for (int i = 0; i < this.gameContext.Model.SaveData.CharacterMissions.Count; i++) {
                // A saved mission counts as present when some context already has the same
                // MissionId, which prevents duplicate contexts.
                if (this.Missions.Where(x => x.GetMission().MissionId.Equals(this.gameContext.Model.SaveData.CharacterMissions[i].MissionId)).ToList().Count > 0) {
                    continue;
                }

                IdleRocketSave.CharacterMission mission = this.gameContext.Model.SaveData.CharacterMissions[i];

                if (mission.Started) {
                    // For a started mission, the crew is rebuilt from every character whose
                    // AssignedStructure equals the mission id.
                    CharacterManager.Character[] crew = this.gameContext.Model.Characters.AllCharacters.Where(x => x.AssignedStructure.Equals(this.gameContext.Model.SaveData.CharacterMissions[i].MissionId)).ToArray();

                    this.Missions.Add(new CharacterMissionContext(this.gameContext.Model.SaveData.CharacterMissions[i], this.gameContext, crew));
                } else {
                    this.Missions.Add(new CharacterMissionContext(this.gameContext.Model.SaveData.CharacterMissions[i], this.gameContext));
                }

                addedNewMission = true;
            }

            // Sorting happens before the removal pass below, so entries that pass is about to drop
            // are included in the sort.
            if (addedNewMission || this.ForceSort) {
                this.SortMissions();
            }

            // Counts the saved missions, including any that the loop below removes from Missions.
            this.MissionsCount = this.gameContext.Model.SaveData.CharacterMissions.Count;

            for (int i = 0; i < this.Missions.Count; i++) {
                if (Missions[i].Collected || Missions[i].GetMission().MissionDeleteTime < 0f) {
                    Missions.RemoveAt(i);
                    // Stepping i back makes the element that shifted into index i be checked too,
                    // instead of skipped.
                    i--;
                } else {
                    Missions[i].Update(elapsed);
                }
            }
        }

        /// <summary>
        /// Copies the list, sorts the copy through CharacterMissionContext.CompareTo and assigns it
        /// as a new Collection rather than reordering the existing one.
        /// </summary>
        public void SortMissions() {
            List<CharacterMissionContext> temp = Missions.ToList();

            temp.Sort();

            Missions = new Collection<CharacterMissionContext>(temp);

            ForceSort = false;
        }
    }
}
