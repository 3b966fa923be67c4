/*
 * View model for the crew screen. It holds XP, the lists of all characters and unlocked
 * characters, and the flags that choose which sub-panel is shown: crew, collection, mission
 * overview or box opening. FillCharacters builds or refreshes the CharacterContext wrappers from
 * the model and then re-sorts both lists by descending rarity. It skips that work when the
 * unlocked count is unchanged, unless forced. Update polls XP and the counts each frame, but
 * forwards time to the mission and set overviews only while their panels are visible. The Toggle
 * methods switch panels by setting one flag and clearing the others.
 */
using System;
using System.Linq;
using Melnovia;
using Lean;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket
{
    public class CharacterOverviewContext : UpdatedContext
    {
        private readonly DoubleProperty experienceProperty = new DoubleProperty();
        private readonly Property<ResourceContext> experienceContextProperty = new Property<ResourceContext>();
        private readonly Property<Collection<CharacterContext>> unlockedCharactersProperty = new Property<Collection<CharacterContext>>();
        private readonly Property<Collection<CharacterContext>> allCharactersProperty = new Property<Collection<CharacterContext>>();
        private readonly Property<int> characterCountProperty = new Property<int>();
        private readonly Property<int> unlockedCharacterCountProperty = new Property<int>();
        private readonly BoolProperty showCrewProperty = new BoolProperty();
        private readonly BoolProperty showCollectionProperty = new BoolProperty();
        private readonly BoolProperty showBoxOpeningProperty = new BoolProperty();
        private readonly BoolProperty iapDisplayedProperty = new BoolProperty();
        private readonly BoolProperty missionOverviewDisplayedProperty = new BoolProperty();
        private readonly BoolProperty characterMissionsUnlockedProperty = new BoolProperty();

        private readonly Property<CharacterMissionOverviewContext> missionOverviewProperty = new Property<CharacterMissionOverviewContext>();
        private readonly Property<CharacterSetOverviewContext> setOverviewProperty = new Property<CharacterSetOverviewContext>();

        /// <summary>
        /// -1 means no fill has run yet, so the first unforced FillCharacters still does work.
        /// </summary>
        int lastCharacterCount = -1;
        IdleRocketGameContext gameContext;

        public CharacterOverviewContext(IdleRocketGameContext gameContext)
        {
            this.gameContext = gameContext;
            ExperienceContext = new ResourceContext("UI-ResourceExperience", "Experience", MelnoviaMain.Instance.DataManager.GetItemAmount("XP"), -1);
            MissionOverview = new CharacterMissionOverviewContext(gameContext);
            // Forced, so both character lists and SetOverview exist before Update reads them.
            FillCharacters(true);
            UpdateCharacterMissionsUnlocked();
        }

        public double Experience
        {
            get { return experienceProperty.Value; }
            set { experienceProperty.Value = value; }
        }
        public ResourceContext ExperienceContext
        {
            get { return experienceContextProperty.Value; }
            set { experienceContextProperty.Value = value; }
        }
        public Collection<CharacterContext> UnlockedCharacters
        {
            get { return unlockedCharactersProperty.Value; }
            set { unlockedCharactersProperty.Value = value; }
        }
        public Collection<CharacterContext> AllCharacters
        {
            get { return allCharactersProperty.Value; }
            set { allCharactersProperty.Value = value; }
        }
        public int CharacterCount
        {
            get { return characterCountProperty.Value; }
            set { characterCountProperty.Value = value; }
        }
        public int UnlockedCharacterCount
        {
            get { return unlockedCharacterCountProperty.Value; }
            set { unlockedCharacterCountProperty.Value = value; }
        }
        public bool ShowCrew
        {
            get { return showCrewProperty.Value; }
            set { showCrewProperty.Value = value; }
        }
        public bool ShowCollection
        {
            get { return showCollectionProperty.Value; }
            set { showCollectionProperty.Value = value; }
        }
        public bool ShowBoxOpening
        {
            get { return showBoxOpeningProperty.Value; }
            set { showBoxOpeningProperty.Value = value; }
        }

        public bool IapDisplayed
        {
            get { return iapDisplayedProperty.Value; }
            set { iapDisplayedProperty.Value = value; }
        }
        public bool MissionOverviewDisplayed
        {
            get { return missionOverviewDisplayedProperty.Value; }
            set { missionOverviewDisplayedProperty.Value = value; }
        }
        public bool CharacterMissionsUnlocked
        {
            get { return characterMissionsUnlockedProperty.Value; }
            set { characterMissionsUnlockedProperty.Value = value; }
        }
        public CharacterMissionOverviewContext MissionOverview
        {
            get { return missionOverviewProperty.Value; }
            set { missionOverviewProperty.Value = value; }
        }
        public CharacterSetOverviewContext SetOverview
        {
            get { return setOverviewProperty.Value; }
            set { setOverviewProperty.Value = value; }
        }

        public void FillCharacters(bool force = false)
        {
            // The unlocked count serves as a cheap change check; any change that leaves the count
            // the same is picked up only with force.
            var amount = gameContext.Model.Characters.UnlockedCount;
            if (!force && lastCharacterCount == amount)
            {
                return;
            }
            lastCharacterCount = amount;

            // Both lists are created together on the first fill, and later fills reuse them.
            if (UnlockedCharacters == null)
            {
                UnlockedCharacters = new Collection<CharacterContext>();
                AllCharacters = new Collection<CharacterContext>();
            }

            int unlocked = 0;
            for (int i = 0; i < gameContext.Model.Characters.AllCharacters.Length; i++)
            {
                // ElementAtOrDefault returns null past the end, so the list grows until it matches
                // the model. Entries are matched by position only, and because the list is
                // re-sorted below, the wrapper refreshed at i is whichever one holds that
                // position.
                if (AllCharacters.ElementAtOrDefault(i) == null)
                {
                    AllCharacters.Add(new CharacterContext(gameContext.Model.Characters.AllCharacters[i], false, gameContext.RocketHUD.CrewSelection, gameContext.RocketHUD));
                }
                else
                {
                    AllCharacters[i].Update(0);
                }

                if (gameContext.Model.Characters.AllCharacters[i].Unlocked)
                {
                    // Existing unlocked wrappers are reused in order and pointed at the current
                    // character; extra ones are appended. For example, going from 3 to 4 unlocked
                    // reassigns the first three wrappers and adds a fourth.
                    if (unlocked >= UnlockedCharacters.Count)
                    {
                        UnlockedCharacters.Add(new CharacterContext(gameContext.Model.Characters.AllCharacters[i], false, gameContext.RocketHUD.CrewSelection, gameContext.RocketHUD));
                    }
                    else
                    {
                        UnlockedCharacters[unlocked].ReassignCharacter(gameContext.Model.Characters.AllCharacters[i]);
                    }
                    unlocked++;

                }
            }

            // Assigning new sorted collections, rather than sorting in place, gives the bound
            // properties new values. OrderByDescending is stable, so characters of equal rarity
            // keep their fill order.
            AllCharacters = new Collection<CharacterContext>(AllCharacters.OrderByDescending(x => x.Rarity));
            UnlockedCharacters = new Collection<CharacterContext>(UnlockedCharacters.OrderByDescending(x => x.Rarity));
            // Created only once; later fills leave the existing set overview in place.
            if (SetOverview == null)
            {
                SetOverview = new CharacterSetOverviewContext(gameContext, int.MaxValue);
            }
        }

        public override void Update(float elapsed)
        {
            Experience = MelnoviaMain.Instance.DataManager.GetItemAmount("XP");
            ExperienceContext.Amount = Experience;
            UnlockedCharacterCount = UnlockedCharacters.Count;
            CharacterCount = AllCharacters.Count;
            // The sub-overviews get elapsed time only while their panel is visible, so they are
            // not advanced while hidden.
            if (MissionOverviewDisplayed)
            {
                MissionOverview.Update(elapsed);
            }
            if (ShowCollection)
            {
                SetOverview.Update(elapsed);
            }
            // The in-app purchase display follows the data manager's cloud save setting.
            IapDisplayed = MelnoviaMain.Instance.DataManager.UseCloudSave;
        }

        /// <summary>
        /// Panel switches set exactly one display flag and clear the others.
        /// </summary>
        public void ToggleCrew()
        {
            ShowCrew = true;
            ShowCollection = false;
            MissionOverviewDisplayed = false;
            ShowBoxOpening = false;
        }
        /// <summary>
        /// Refreshes every wrapper with zero elapsed time. An unlocked character is wrapped in both
        /// lists, so it is refreshed twice.
        /// </summary>
        public void UpdateCharacters()
        {
            for (int i = 0; i < UnlockedCharacters.Count; i++)
            {
                UnlockedCharacters[i].Update(0);
            }
            for (int i = 0; i < AllCharacters.Count; i++)
            {
                AllCharacters[i].Update(0);

            }
        }
        /// <summary>
        /// Same pass as UpdateCharacters, but calls UpdateWithSkills on every wrapper in both
        /// lists.
        /// </summary>
        public void UpdateCharacterWithSKills()
        {
            for (int i = 0; i < UnlockedCharacters.Count; i++)
            {
                UnlockedCharacters[i].UpdateWithSkills();
            }
            for (int i = 0; i < AllCharacters.Count; i++)
            {
                AllCharacters[i].UpdateWithSkills();

            }
        }

        public void UpdateCharacterMissionsUnlocked()
        {
            // Needs at least MIN_CREW_MEMBER_COUNT unlocked characters and ownership of the slot
            // at index 2, so AllSlots must hold at least three entries.
            CharacterMissionsUnlocked = gameContext.Model.Characters.UnlockedCount >= CharacterMissionOverviewContext.MIN_CREW_MEMBER_COUNT && gameContext.AllSlots[2].IsOwned;
        }

        public void ToggleCollection()
        {
            ShowCollection = true;
            MissionOverviewDisplayed = false;
            ShowCrew = false;
            ShowBoxOpening = false;
        }

        public void ToggleMissionOverview()
        {
            // The cached flag is re-evaluated only while it is false; once it is true, later calls
            // skip the check.
            if (!CharacterMissionsUnlocked)
            {
                UpdateCharacterMissionsUnlocked();
                if (!CharacterMissionsUnlocked)
                {
                    // The popup text gets the required crew count, a localized location name and
                    // the current unlocked count, in that order.
                    gameContext.ShowGenericPopup("CharacterMissionLocked", "CharacterMissionLockedText", new object[] { CharacterMissionOverviewContext.MIN_CREW_MEMBER_COUNT, LeanLocalization.GetTranslationText("SpaceBaseMoon", true), gameContext.Model.Characters.UnlockedCount });
                    return;
                }
            }
            ShowCollection = false;
            ShowCrew = false;
            ShowBoxOpening = false;
            // Hides the town view and shows the character overview before UpdateBlockForPopup
            // runs, so that call sees the new panel state.
            gameContext.TownViewDisplayed = false;
            gameContext.ShowCharacterOverview = true;
            MissionOverviewDisplayed = true;
            gameContext.UpdateBlockForPopup();
        }
        public void ToggleBoxOpening()
        {
            // Toggles the character overview first, then opens the inventory when at least one
            // LootToken1 is held and the Pods shop otherwise; ShowBoxOpening is left unchanged.
            gameContext.ToggleCharacterOverview();
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("LootToken1") > 0)
            {
                gameContext.ToggleInventory();
            }
            else
            {
                gameContext.ToggleItemShop("Pods");
            }
        }
        public void ToggleCharacterOverview()
        {
            // Refreshes the wrappers before switching to the crew panel, so it opens with current
            // data.
            UpdateCharacters();
            ToggleCrew();
        }
        public void OpenXPIapShop()
        {
            // Opens the in-app purchase shop with the XP key.
            gameContext.ToggleIapShopContext("XP");
        }
    }
}
