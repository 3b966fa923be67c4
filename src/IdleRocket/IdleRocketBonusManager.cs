/*
 * Builds and refreshes the bonus effects for money, science, event currency and the other
 * BonusEffect indices. The constructor registers boost effects, then turns each group of
 * achievement definitions into effect objects. It adds each effect under its index and evaluates
 * it at once. It finishes with prestige and premium multipliers for money and science. Each public
 * change method re-evaluates one group, so game code must call the matching one when the state
 * that group measures changes; until then the group keeps its last computed value.
 */
using Melnovia;
using System.Collections.Generic;

using UnityEngine;

namespace IdleRocket {
  public class IdleRocketBonusManager : BonusManagerBase {

    /// <summary>
    /// One list per achievement kind, so each change method can re-evaluate just that kind.
    /// </summary>
    public List<DestinationAchievementEffectDefinition> DestinationAchievements=new List<DestinationAchievementEffectDefinition>();
    public List<ResourceAchievementEffectDefinition> ResourceAchievements=new List<ResourceAchievementEffectDefinition>();
    public List<ComponentTierEffectDefinition> ComponentTierAchievements=new List<ComponentTierEffectDefinition>();
    public List<MissionsCompletedAchievementEffectDefinition> MissionsCompletedAchievements=new List<MissionsCompletedAchievementEffectDefinition>();
    public List<CrewAmountAchievementEffectDefinition> CrewAmountAchievements=new List<CrewAmountAchievementEffectDefinition>();
    public List<MaxCharacterLevelAchievementEffectDefinition> CharacterMaxLevelAchievements=new List<MaxCharacterLevelAchievementEffectDefinition>();
    /// <summary>
    /// Prestige and premium effects are held apart because PrestigeChange and PromoChange refresh
    /// them separately from the achievements.
    /// </summary>
    public PrestigeEffectDefinition MoneyPrestigeEffect;
    public PrestigeEffectDefinition SciencePrestigeEffect;
    public PremiumMultiplierDefinition MoneyPremiumMultiplierEffect;
    public PremiumMultiplierDefinition SciencePremiumMultiplierEffect;
    private IdleRocketGame game;

    /// <summary>
    /// Construction order is boost effects, achievements, then prestige and premium. Each
    /// achievement, prestige and premium effect is evaluated right after being added, so their
    /// values are current when the constructor returns.
    /// </summary>
    public IdleRocketBonusManager(IdleRocketGame game):base(7,4) {
      this.game=game;
      addBoostEffect((int)BonusEffect.GlobalMoney,"MoneyBoostEffect");
      addBoostEffect((int)BonusEffect.GlobalScience,"ScienceBoostEffect");
      addBoostEffect((int)BonusEffect.EventCurrency,"EventCurrencyBoostEffect");

      //Add achievements
      List<DestinationAchievementDefinition> destinationAchievementDefinitions=Definitions.GetDestinationAchievementDefinitions();
      for(int i=0;i<destinationAchievementDefinitions.Count;i++) {
        // An unknown effect name logs an error and yields -1. populateDestAchievements then
        // matches neither money nor science and adds no achievement.
        int effectIndex=getEffectIndexByEffectName(destinationAchievementDefinitions[i].EffectIndex);
        populateDestAchievements(destinationAchievementDefinitions[i].AchievementTitle,effectIndex,destinationAchievementDefinitions[i].TransactionIds,destinationAchievementDefinitions[i].EffectValues,destinationAchievementDefinitions[i].SocialAchievementId,destinationAchievementDefinitions[i].SocialLeaderboardId);
      }

      List<ResourceAchievementDefinition> resourceAchievementDefinitions=Definitions.GetResourceAchievementDefinitions();
      for(int i=0;i<resourceAchievementDefinitions.Count;i++) {
        // Resource achievements resolve by resource name rather than effect name, so only Money,
        // Science and EventCurrency map to an index.
        int effectIndex=getEffectIndexByResourceName(resourceAchievementDefinitions[i].Resource);
        ResourceAchievementEffectDefinition resourceMaxAchievement=new ResourceAchievementEffectDefinition(game,
          resourceAchievementDefinitions[i].AchievementTitle,resourceAchievementDefinitions[i].Resource,effectIndex, resourceAchievementDefinitions[i].ResourceAmounts, resourceAchievementDefinitions[i].EffectValues, resourceAchievementDefinitions[i].SocialAchievementIds, resourceAchievementDefinitions[i].SocialLeaderboardId);
        ResourceAchievements.Add(resourceMaxAchievement);
        AddEffect(effectIndex,resourceMaxAchievement);
        resourceMaxAchievement.UpdateAchievementValue();
      }

      List<ComponentTierAchievementDefinition> componentTierAchievementDefinitions=Definitions.GetComponentTierAchievementDefinitions();

      // The inner scan does not stop at a match, so if several structures share the id the last
      // one wins. With no match, or a match that is not a StructureModel, the effect receives
      // null.
      for(int i=0;i<componentTierAchievementDefinitions.Count;i++) { //Find the structure model by its structure id
        StructureModel structureModel = null;
        for (int j = 0; j < game.Structures.Count; j++) {
          StructureDefinition structureDefinition = game.Structures[j].GetStructureDefinition();
          if(structureDefinition.StructureId == componentTierAchievementDefinitions[i].StructureId) {
            structureModel = game.Structures[j] as StructureModel;
          }
        }
        int effectIndex=getEffectIndexByEffectName(componentTierAchievementDefinitions[i].EffectIndex);
        ComponentTierEffectDefinition componentTierEffect=new ComponentTierEffectDefinition(structureModel,componentTierAchievementDefinitions[i].AchievementTitle, effectIndex, componentTierAchievementDefinitions[i].AverageTiers, componentTierAchievementDefinitions[i].EffectValues, componentTierAchievementDefinitions[i].SocialAchievementIds, componentTierAchievementDefinitions[i].SocialLeaderboardId);
        ComponentTierAchievements.Add(componentTierEffect);
        AddEffect(effectIndex,componentTierEffect);
        componentTierEffect.UpdateAchievementValue();
      }
      //MissionsCompletedAchievements
      List<MissionsCompletedAchievementDefinition> missionsCompletedAchievementDefinition=Definitions.GetMissionsCompletedDefinitions();
      for(int i=0;i<missionsCompletedAchievementDefinition.Count;i++) {
        int effectIndex=getEffectIndexByEffectName(missionsCompletedAchievementDefinition[i].EffectIndex);
        // This group and the crew amount and max level groups below follow the same steps: build
        // from the definition, keep it in its list, add it under its index and evaluate it.
        MissionsCompletedAchievementEffectDefinition missionsCompletedAchievementEffectDefinition = new MissionsCompletedAchievementEffectDefinition(game, missionsCompletedAchievementDefinition[i].AchievementTitle, effectIndex, missionsCompletedAchievementDefinition[i].MissionsCompleted, missionsCompletedAchievementDefinition[i].EffectValues, missionsCompletedAchievementDefinition[i].SocialAchievementIds, missionsCompletedAchievementDefinition[i].SocialLeaderboardId);
        MissionsCompletedAchievements.Add(missionsCompletedAchievementEffectDefinition);
        AddEffect(effectIndex, missionsCompletedAchievementEffectDefinition);
        missionsCompletedAchievementEffectDefinition.UpdateAchievementValue();
      }
      //CrewAmountAchievements
      List<CrewAmountAchievementDefinition> crewAmountDefinitions = Definitions.GetCrewAmountAchievementDefinitions();
      for(int i=0;i<crewAmountDefinitions.Count;i++) {
        int effectIndex=getEffectIndexByEffectName(crewAmountDefinitions[i].EffectIndex);
        CrewAmountAchievementEffectDefinition crewAmountAchievementEffectDefinition = new CrewAmountAchievementEffectDefinition(game, crewAmountDefinitions[i].AchievementTitle, effectIndex, crewAmountDefinitions[i].CharacterAmounts, crewAmountDefinitions[i].EffectTransactions, crewAmountDefinitions[i].SocialAchievementIds, crewAmountDefinitions[i].SocialLeaderboardId);
        CrewAmountAchievements.Add(crewAmountAchievementEffectDefinition);
        AddEffect(effectIndex, crewAmountAchievementEffectDefinition);
        crewAmountAchievementEffectDefinition.UpdateAchievementValue();
      }
      //CharacterMaxLevelAchievements
      List<MaxCharacterLevelAchievementDefinition> maxCharacterLevelAchievementDefinition = Definitions.GetMaxCharacterLevelAchievementDefinitions();
      for(int i=0;i<maxCharacterLevelAchievementDefinition.Count;i++) {
        int effectIndex = getEffectIndexByEffectName(maxCharacterLevelAchievementDefinition[i].EffectIndex);
        MaxCharacterLevelAchievementEffectDefinition maxCharacterLevelAchievementEffectDefinition = new MaxCharacterLevelAchievementEffectDefinition(game, maxCharacterLevelAchievementDefinition[i].AchievementTitle, effectIndex, maxCharacterLevelAchievementDefinition[i].MaxLevels, maxCharacterLevelAchievementDefinition[i].EffectTransactions, maxCharacterLevelAchievementDefinition[i].SocialAchievementIds, maxCharacterLevelAchievementDefinition[i].SocialLeaderboardId);
        CharacterMaxLevelAchievements.Add(maxCharacterLevelAchievementEffectDefinition);
        AddEffect(effectIndex, maxCharacterLevelAchievementEffectDefinition);
        maxCharacterLevelAchievementEffectDefinition.UpdateAchievementValue();
      }

      //Prestige and Premium
      MoneyPrestigeEffect=new PrestigeEffectDefinition(string.Empty,(int)BonusEffect.GlobalMoney,2,game);
      SciencePrestigeEffect=new PrestigeEffectDefinition(string.Empty,(int)BonusEffect.GlobalScience,2,game);
      AddEffect((int)BonusEffect.GlobalMoney,MoneyPrestigeEffect);
      AddEffect((int)BonusEffect.GlobalScience,SciencePrestigeEffect);
      MoneyPrestigeEffect.UpdateAchievementValue();
      SciencePrestigeEffect.UpdateAchievementValue();
      MoneyPremiumMultiplierEffect=new PremiumMultiplierDefinition(string.Empty,(int)BonusEffect.GlobalMoney,3,game);
      SciencePremiumMultiplierEffect=new PremiumMultiplierDefinition(string.Empty,(int)BonusEffect.GlobalScience,3,game);
      AddEffect((int)BonusEffect.GlobalMoney,MoneyPremiumMultiplierEffect);
      AddEffect((int)BonusEffect.GlobalScience,SciencePremiumMultiplierEffect);
      MoneyPremiumMultiplierEffect.UpdateAchievementValue();
      SciencePremiumMultiplierEffect.UpdateAchievementValue();
    }
    /// <summary>
    /// Maps definition effect names to BonusEffect indices; an unknown name gives -1 plus an error
    /// log.
    /// </summary>
    private int getEffectIndexByEffectName(string name) {
      int index=-1;
      switch(name) {
        case "GlobalMoney":
          index=(int)BonusEffect.GlobalMoney;
          break;
        case "GlobalScience":
          index=(int)BonusEffect.GlobalScience;
          break;
        case "RocketAttribute":
          index=(int)BonusEffect.RocketAttribute;
          break;
        case "SpaceStationAttribute":
          index=(int)BonusEffect.SpaceStationAttribute;
          break;
        case "SpaceBaseAttribute":
          index=(int)BonusEffect.SpaceBaseAttribute;
          break;
        case "Other":
          index=(int)BonusEffect.Other;
          break;
        case "EventCurrency":
          index=(int)BonusEffect.EventCurrency;
          break;
        default:
          Debug.LogError(name+" not found in BonusEffects");
          break;
      }
      return index;
    }

    /// <summary>
    /// Covers only the three currencies that carry resource achievements; any other resource name
    /// falls to -1 with an error log.
    /// </summary>
    private int getEffectIndexByResourceName(string name) {
      int index=-1;
      switch(name) {
        case "Money":
          index=(int)BonusEffect.GlobalMoney;
          break;
        case "Science":
          index=(int)BonusEffect.GlobalScience;
          break;
        case "EventCurrency":
          index=(int)BonusEffect.EventCurrency;
          break;
        default:
          Debug.LogError(name+" not found in BonusEffects");
          break;
      }
      return index;
    }

    /// <summary>
    /// base.populateModifierValues runs for every index first. Only GlobalMoney and GlobalScience
    /// then get a destination achievement.
    /// </summary>
    protected void populateDestAchievements(string title,int effectIndex,string[] transactions,double[] effects,string[] socialAchievementIds,string socialLeaderboardId) {
      base.populateModifierValues(effectIndex);
      switch((BonusEffect)effectIndex) {
        case BonusEffect.GlobalMoney:
          addTransactionAchievement(title,effectIndex,transactions,effects,socialAchievementIds,socialLeaderboardId);
          break;
        case BonusEffect.GlobalScience:
          addTransactionAchievement(title,effectIndex,transactions,effects,socialAchievementIds,socialLeaderboardId);
          break;
      }
    }
    /// <summary>
    /// Reads the BoostFactor remote constant on each call and truncates it to int before building
    /// the boost effect for the index.
    /// </summary>
    private void addBoostEffect(int effectIndex,string transactionId) {
      int factor=(int)Constants.Instance.GetRemoteLong("BoostFactor",false,true);
      BoostEffectDefinition effectDefinition=new BoostEffectDefinition(effectIndex,0,transactionId,factor);
      AddBoostEffect(effectIndex,effectDefinition);
    }

    /// <summary>
    /// Builds one destination achievement, registers it under its index, records it for
    /// DestinationUnlocked and evaluates it immediately.
    /// </summary>
    private void addTransactionAchievement(string title,int effectIndex,string[] transactionIds,double[] effectValues,string[] socialAchievementIds=null,string socialLeaderboardId=null) {
      DestinationAchievementEffectDefinition achievement=new DestinationAchievementEffectDefinition(game,effectIndex,title,transactionIds,effectValues,socialAchievementIds,socialLeaderboardId);
      AddEffect(effectIndex,achievement);
      DestinationAchievements.Add(achievement);
      achievement.UpdateAchievementValue();
    }

    /// <summary>
    /// Re-evaluates every destination achievement; the other groups keep their values.
    /// </summary>
    public void DestinationUnlocked() {
      for(int i=0;i<DestinationAchievements.Count;i++) {
        DestinationAchievements[i].UpdateAchievementValue();
      }
    }
    /// <summary>
    /// Re-evaluates only the resource achievements.
    /// </summary>
    public void ResourceMaxChange() {
      for(int i=0;i<ResourceAchievements.Count;i++) {
        ResourceAchievements[i].UpdateAchievementValue();
      }
    }
    /// <summary>
    /// Re-evaluates only the component tier achievements.
    /// </summary>
    public void TierMinChange() {
      for(int i=0;i<ComponentTierAchievements.Count;i++) {
        ComponentTierAchievements[i].UpdateAchievementValue();
      }
    }

    /// <summary>
    /// Re-evaluates only the achievements built from missions completed definitions.
    /// </summary>
    public void MissionsCompletedChange() {
      for(int i=0;i<MissionsCompletedAchievements.Count;i++) {
        MissionsCompletedAchievements[i].UpdateAchievementValue();
      }
    }
    /// <summary>
    /// Re-evaluates only the crew amount achievements.
    /// </summary>
    public void CharacterAmountsChange() {
      for(int i=0;i<CrewAmountAchievements.Count;i++) {
        CrewAmountAchievements[i].UpdateAchievementValue();
      }
    }
    /// <summary>
    /// Re-evaluates only the max character level achievements.
    /// </summary>
    public void CharacterMaxLevelChange() {
      for(int i=0;i<CharacterMaxLevelAchievements.Count;i++) {
        CharacterMaxLevelAchievements[i].UpdateAchievementValue();
      }
    }
    /// <summary>
    /// Refreshes the money and science prestige effects, not the premium multipliers.
    /// </summary>
    public void PrestigeChange() {
      MoneyPrestigeEffect.UpdateAchievementValue();
      SciencePrestigeEffect.UpdateAchievementValue();
    }
    /// <summary>
    /// Refreshes the two premium multiplier effects, not the prestige effects.
    /// </summary>
    public void PromoChange() {
      MoneyPremiumMultiplierEffect.UpdateAchievementValue();
      SciencePremiumMultiplierEffect.UpdateAchievementValue();
    }
  }
}
