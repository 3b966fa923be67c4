/*
 * Plain data record for a component-tier achievement: title and next-level text, owning structure
 * id, and arrays of average tiers, effect values, social achievement ids and icons.
 */
namespace IdleRocket
{
	public class ComponentTierAchievementDefinition
	{
		#region Instance Variables
		public string AchievementTitle;
		public string NextLevelText;
		public string StructureId;
		public int[] AverageTiers;
		public double[] EffectValues;
		public string[] SocialAchievementIds;
		public string SocialLeaderboardId;
		public string EffectIndex;
		public string[] Icon;
		#endregion
	}
}
