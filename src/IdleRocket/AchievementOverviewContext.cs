/*
 * Builds the bindable view models for the achievement screen: one collection of AchievementContext
 * wrappers for each achievement group held by the model's bonus manager, plus one row for each
 * sign-in method the platform manager reports. The constructor makes sure the shared model has a
 * bonus manager, wraps every achievement of every group in order, and then asks the HUD to refresh
 * its achievement influence info. Each Update forwards the elapsed time to every wrapper. When a
 * wrapper's level differs before and after its own update, a new feedback context is published
 * through ChangedAchievement. Auth rows are refreshed last, without elapsed time.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket
{
    public class AchievementOverviewContext : UpdatedContext
    {
        /// <summary>
        /// Each Property backs one public accessor below, so bound UI sees a new value only when it
        /// is assigned through that accessor rather than through the field.
        /// </summary>
        private readonly Property<Collection<AchievementContext>> destinationAchievementsProperty = new Property<Collection<AchievementContext>>();
        private readonly Property<Collection<AchievementContext>> resourceAchievementsProperty = new Property<Collection<AchievementContext>>();
        private readonly Property<Collection<AchievementContext>> componentTierAchievementsProperty = new Property<Collection<AchievementContext>>();
        private readonly Property<Collection<AchievementContext>> missionCompletedAchievementsProperty = new Property<Collection<AchievementContext>>();
        private readonly Property<Collection<AchievementContext>> crewAmountAchievementsProperty = new Property<Collection<AchievementContext>>();
        /// <summary>
        /// Backs MaxLevelCharacterAchievements, even though its name lacks the Property suffix the
        /// other fields use.
        /// </summary>
        private readonly Property<Collection<AchievementContext>> maxLevelCharacterAchievements = new Property<Collection<AchievementContext>>();
        
        private readonly Property<Collection<AuthProviderAchievementsContext>> authProviderAchievementsProperty = new Property<Collection<AuthProviderAchievementsContext>>();

        /// <summary>
        /// Holds only the latest achievement whose level changed; each change replaces it, so when
        /// several change in one Update the one processed last wins.
        /// </summary>
        private readonly Property<AchievementFeedbackContext> changedAchievementProperty = new Property<AchievementFeedbackContext>();

        /// <summary>
        /// Kept for the feedback contexts created in Update; the constructor also passes it into
        /// every achievement wrapper.
        /// </summary>
        private IdleRocketGameContext parentContext;

        public AchievementOverviewContext(IdleRocketGameContext parentContext)
        {
            DestinationAchievements = new Collection<AchievementContext>();
            ResourceAchievements = new Collection<AchievementContext>();
            ComponentTierAchievements = new Collection<AchievementContext>();
            MissionsCompletedAchievements = new Collection<AchievementContext>();
            CrewAmountAchievements = new Collection<AchievementContext>();
            MaxLevelCharacterAchievements = new Collection<AchievementContext>();
            AuthProviderAchievements = new Collection<AuthProviderAchievementsContext>();
            // Auth rows follow the order of ExistingAuthMethods, so the list is empty when the
            // platform reports none.
            for (int i = 0; i < MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods.Count; i++)
            {
                AuthProviderAchievements.Add(new AuthProviderAchievementsContext(MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods[i]));
            }
            this.parentContext = parentContext;
            // Creates the bonus manager on the shared model when it is missing. The loops below
            // read its lists and would fail on null, and storing the manager on the model lets
            // later readers use the same instance.
            if(parentContext.Model.BonusManager == null)
            {
                parentContext.Model.BonusManager = new IdleRocketBonusManager(parentContext.Model);
            }
           
            for (int i = 0; i < parentContext.Model.BonusManager.DestinationAchievements.Count; i++)
            {
                // EffectCategory is cast straight to BonusCategories, so its numbers must line up
                // with that enum's values.
                DestinationAchievements.Add(new AchievementContext(parentContext, parentContext.Model.BonusManager.DestinationAchievements[i], (BonusCategories)parentContext.Model.BonusManager.DestinationAchievements[i].EffectCategory));
            }
            for (int i = 0; i < parentContext.Model.BonusManager.ResourceAchievements.Count; i++)
            {
                ResourceAchievements.Add(new AchievementContext(parentContext, parentContext.Model.BonusManager.ResourceAchievements[i], (BonusCategories)parentContext.Model.BonusManager.ResourceAchievements[i].EffectCategory));
            }
            for (int i = 0; i < parentContext.Model.BonusManager.ComponentTierAchievements.Count; i++)
            {
                ComponentTierAchievements.Add(new AchievementContext(parentContext, parentContext.Model.BonusManager.ComponentTierAchievements[i], (BonusCategories)parentContext.Model.BonusManager.ComponentTierAchievements[i].EffectCategory));
            }
            for (int i = 0; i < parentContext.Model.BonusManager.MissionsCompletedAchievements.Count; i++)
            {
                MissionsCompletedAchievements.Add(new AchievementContext(parentContext, parentContext.Model.BonusManager.MissionsCompletedAchievements[i], (BonusCategories)parentContext.Model.BonusManager.MissionsCompletedAchievements[i].EffectCategory));
            }
            for (int i = 0; i < parentContext.Model.BonusManager.CrewAmountAchievements.Count; i++)
            {
                CrewAmountAchievements.Add(new AchievementContext(parentContext, parentContext.Model.BonusManager.CrewAmountAchievements[i], (BonusCategories)parentContext.Model.BonusManager.CrewAmountAchievements[i].EffectCategory));
            }
            // The model's CharacterMaxLevelAchievements list feeds the
            // MaxLevelCharacterAchievements collection.
            for (int i = 0; i < parentContext.Model.BonusManager.CharacterMaxLevelAchievements.Count; i++)
            {
                MaxLevelCharacterAchievements.Add(new AchievementContext(parentContext, parentContext.Model.BonusManager.CharacterMaxLevelAchievements[i], (BonusCategories)parentContext.Model.BonusManager.CharacterMaxLevelAchievements[i].EffectCategory));
            }

            // Runs only after every wrapper exists, so the HUD refresh sees the complete
            // achievement state.
            parentContext.RocketHUD.UpdateAchievementsInfluenceInfo();
        }
        public Collection<AchievementContext> DestinationAchievements
        {
            get { return destinationAchievementsProperty.Value; }
            set { destinationAchievementsProperty.Value = value; }
        }
        public Collection<AchievementContext> ResourceAchievements
        {
            get { return resourceAchievementsProperty.Value; }
            set { resourceAchievementsProperty.Value = value; }
        }
        public Collection<AchievementContext> ComponentTierAchievements
        {
            get { return componentTierAchievementsProperty.Value; }
            set { componentTierAchievementsProperty.Value = value; }
        }
        public Collection<AchievementContext> MissionsCompletedAchievements
        {
            get { return missionCompletedAchievementsProperty.Value; }
            set { missionCompletedAchievementsProperty.Value = value; }
        }
        public Collection<AchievementContext> CrewAmountAchievements
        {
            get { return crewAmountAchievementsProperty.Value; }
            set { crewAmountAchievementsProperty.Value = value; }
        }
        public Collection<AchievementContext> MaxLevelCharacterAchievements
        {
            get { return maxLevelCharacterAchievements.Value; }
            set { maxLevelCharacterAchievements.Value = value; }
        }
        public Collection<AuthProviderAchievementsContext> AuthProviderAchievements
        {
            get { return authProviderAchievementsProperty.Value; }
            set { authProviderAchievementsProperty.Value = value; }
        }

        public AchievementFeedbackContext ChangedAchievement
        {
            get { return changedAchievementProperty.Value; }
            set { changedAchievementProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            // Needs DestinationAchievements to hold at least one entry. The value read here is
            // only an initializer and is overwritten at the top of each loop before any
            // comparison.
            var levelBefore = DestinationAchievements[0].AchievementLevel;
            // The level is captured before and compared after each wrapper's own Update, so only a
            // change made during this call counts. For example, level 2 before and 3 after sets
            // ChangedAchievement to a new feedback context for that achievement, while 3 and 3
            // leaves it as it was.
            foreach (var a in DestinationAchievements)
            {
                levelBefore = a.AchievementLevel;
                a.Update(elapsed);
                if (levelBefore != a.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(a, parentContext);
                }
            }
            // The same before/after check repeats for every group. Because the groups run in a
            // fixed order, a change in a later group overrides one from an earlier group within
            // the same frame.
            foreach (var a in ResourceAchievements)
            {
                levelBefore = a.AchievementLevel;
                a.Update(elapsed);
                if (levelBefore != a.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(a, parentContext);
                }
            }
            foreach (var a in ComponentTierAchievements)
            {
                levelBefore = a.AchievementLevel;
                a.Update(elapsed);
                if (levelBefore != a.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(a, parentContext);
                }
            }
            foreach (var a in MissionsCompletedAchievements)
            {
                levelBefore = a.AchievementLevel;
                a.Update(elapsed);
                if (levelBefore != a.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(a, parentContext);
                }
            }
            foreach (var a in CrewAmountAchievements)
            {
                levelBefore = a.AchievementLevel;
                a.Update(elapsed);
                if (levelBefore != a.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(a, parentContext);
                }
            }
            foreach (var a in MaxLevelCharacterAchievements)
            {
                levelBefore = a.AchievementLevel;
                a.Update(elapsed);
                if (levelBefore != a.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(a, parentContext);
                }
            }

            // Auth rows take no elapsed time and never set ChangedAchievement.
            foreach (var a in AuthProviderAchievements)
            {
                a.Update();
            }
        }

        /// <summary>
        /// One row for each sign-in method; the string passed to the base constructor is what
        /// AuthMethod returns for the icon lookups and the open calls.
        /// </summary>
        public class AuthProviderAchievementsContext : AuthContext
        {
            private readonly Property<string> achievementIconProperty = new Property<string>();
            private readonly Property<string> leaderboardIconProperty = new Property<string>();

            public AuthProviderAchievementsContext(string authMethod) : base(authMethod)
            {
                // Both icons are resolved once here from the platform manager, keyed by this row's
                // AuthMethod.
                AchievementIcon = MelnoviaMain.Instance.PlatformManager.AchievementIcon(AuthMethod);
                LeaderboardIcon = MelnoviaMain.Instance.PlatformManager.LeaderboardIcon(AuthMethod);
            }
            public string AchievementIcon
            {
                get { return achievementIconProperty.Value; }
                set { achievementIconProperty.Value = value; }
            }
            public string LeaderboardIcon
            {
                get { return leaderboardIconProperty.Value; }
                set { leaderboardIconProperty.Value = value; }
            }
     

            /// <summary>
            /// Opens this row's own sign-in method, given by AuthMethod.
            /// </summary>
            public void OpenSocialAchievements()
            {
                MelnoviaMain.Instance.PlatformManager.OnAchievements(AuthMethod);
            }
            public void OpenSocialLeaderboards()
            {
                // Leaderboard counterpart of OpenSocialAchievements, passing the same AuthMethod
                // to the platform manager.
                MelnoviaMain.Instance.PlatformManager.OnLeaderboards(AuthMethod);
            }
        }
    }
}
