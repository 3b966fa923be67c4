/*
 * Turns a game-defined achievement level into an effect multiplier and reports newly reached
 * levels to the platform's social services. Subclasses supply the current level, the maximum and
 * the effect for a level. UpdateTo reads the level each tick, submits it when it exceeds the last
 * recorded one, and returns true only when EffectAmount changes, so the owning bonus manager knows
 * to recalculate. The last level passed to submitAchievement is kept so that ReSubmitAchievement
 * can replay it.
 */
using UnityEngine;

namespace Melnovia
{
	public class AchievementEffectDefinition : IEffectDefinition
	{
		/// <summary>
		/// Shared empty array, so a null id list needs no null checks later.
		/// </summary>
		static string[] NO_ACHIEVEMENTS = new string[0];

        public string Title;
        int effectIndex;
        int effectCategory;
        string[] socialAchievementIds;
        string socialLeaderboardId;
        /// <summary>
        /// Last level handed to submitAchievement. It starts at -1, so any level of 0 or more
        /// counts as new.
        /// </summary>
        int achievementValue = -1;
        /// <summary>
        /// Last level read in UpdateTo. The -1 start forces evaluation the first time any
        /// non-negative level is seen.
        /// </summary>
        int evaluatedValue = -1;

        public AchievementEffectDefinition(string title, int effectIndex, int effectCategory, string[] socialAchievementIds = null, string socialLeaderboardId = null)
        {
            Title = title;
            this.effectIndex = effectIndex;
            this.effectCategory = effectCategory;
            this.socialAchievementIds = socialAchievementIds ?? NO_ACHIEVEMENTS;
            this.socialLeaderboardId = socialLeaderboardId;
        }

        public int EffectIndex { get { return effectIndex; } }
        public int EffectCategory { get { return effectCategory; } }
        /// <summary>
        /// Starts at 0, so the first evaluation reports a change unless the effect for the level is
        /// also 0.
        /// </summary>
        public double EffectAmount { get; protected set; }

        protected void submitAchievement(int newValue) {
            // The value is stored before the sign-in and sign checks, so a level reached while
            // signed out can still be replayed by ReSubmitAchievement.
            achievementValue = newValue;

            if (UnityEngine.Social.localUser == null || !UnityEngine.Social.localUser.authenticated || newValue < 0) {
                Debug.Log("Ignoring submitAchievement " + Title);
                return;
            }

            // Each level unlocks one more id. Level 3 with five ids reports ids 0, 1 and 2 as
            // fully complete, and a level beyond the list length reports all of them. Empty slots
            // are skipped.
            for (int i = 0, s = System.Math.Min(newValue, socialAchievementIds.Length); i < s; i++) {
                var achievementId = socialAchievementIds[i];
                if (!string.IsNullOrEmpty(achievementId)) {
                    Debug.LogFormat("Submit achievement {0} {1} {2}", Title, achievementId, i);
                    UnityEngine.Social.ReportProgress(achievementId, 100, success => {
                        Debug.LogFormat("Reporting achievement done {0} {1}", achievementId, success);
                    });
                }
            }

            // The leaderboard receives the raw level as its score.
            if (!string.IsNullOrEmpty(socialLeaderboardId)) {
                Debug.LogFormat("Submit leaderboard {0} {1} {2}", Title, socialLeaderboardId, newValue);
                UnityEngine.Social.ReportScore(newValue, socialLeaderboardId, success => {
                    Debug.LogFormat("Reporting leaderboard done {0} {1}", socialLeaderboardId, success);
                });
            }
        }

        public void ReSubmitAchievement() {
            submitAchievement(achievementValue);
        }

        /// <summary>
        /// Returns true only when the level changed and the effect for the new level differs from
        /// the current amount. An unchanged level returns false without calling
        /// GetAchievementEffectForValue.
        /// </summary>
        public virtual bool UpdateTo(double absTimeInGame)
        {
            int newAchievementValue = GetCurrentAchievementValue();
            if (evaluatedValue != newAchievementValue) {
                evaluatedValue = newAchievementValue;
                // Only rises are submitted. A lower level still updates the effect amount below.
                if (newAchievementValue > achievementValue) {
                    submitAchievement(newAchievementValue);
                }

                double newValue = GetAchievementEffectForValue(newAchievementValue);
                if (EffectAmount != newValue) {
                    EffectAmount = newValue;
                    return true;
                }
            }
            return false;
        }

        public virtual int GetCurrentAchievementValue() {
            return 0;
        }

        public virtual int GetMaxAchievementValue() {
            return 1;
        }

        public virtual double GetAchievementEffectForValue(int newValue) {
            return 1;
        }
    }
}
