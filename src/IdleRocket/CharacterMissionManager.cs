/*
 * Generates, times and settles crew missions kept in the save data. The constructor indexes the
 * saved missions by id. Update tops the list up to a size driven by unlocked characters, then
 * counts down the delete timer of unstarted missions and the runtime of started ones. StartMission
 * assigns a crew and stores the success chance from GetCrewChance. CompleteMission rolls success,
 * bonus and a possible promotion, pays rewards and drops the mission. Every add or remove touches
 * both CharacterMissionsById and game.SaveData.CharacterMissions, so the two hold the same mission
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace IdleRocket {
  public class CharacterMissionManager {
    /// <summary>
    /// Besides setting missions per unlocked character in Update, GetCrewChance uses this value as
    /// the factor applied for each unmet requirement.
    /// </summary>
    public const double MISSIONS_PER_CHARACTER = 1d / 3d;
    /// <summary>
    /// Compared with a uniform draw in CompleteMission to decide a promotion after success;
    /// GetContractResourceReward also uses it as the reward step per difficulty level.
    /// </summary>
    private const double CHARACTER_PRESTIGE_CHANCE = 1d / 4d;
    private const double BONUS_CHANCE_MAX = 0.71;
    private const int MIN_CHARACTERS_PER_MISSION = 3 * 2;
    private const double AVERAGE_CHARACTERS_PER_MISSION = 3.0;
    private const double BOOSTING_SKILL_MULTIPLIER=1.2;
    /// <summary>
    /// Lookup by MissionId over the same objects held in game.SaveData.CharacterMissions; any add
    /// or remove must touch both.
    /// </summary>
    public Dictionary<string, IdleRocketSave.CharacterMission> CharacterMissionsById;

    private IdleRocketGame game;

    public CharacterMissionManager(IdleRocketGame game) {
      this.game=game;
      CharacterMissionsById=new Dictionary<string, IdleRocketSave.CharacterMission>();
      // If two saved missions share an id, the later one wins in the dictionary while both stay in
      // the list.
      for(int i=0;i<game.SaveData.CharacterMissions.Count;i++) {
        CharacterMissionsById[game.SaveData.CharacterMissions[i].MissionId]=game.SaveData.CharacterMissions[i];
      }
    }

    public void Update(float elapsed) {
      // The target is the larger of 0.4 missions per unlocked character (1/3 times 1.2) and 3.
      // With 10 unlocked the target is 4.0, so missions are generated until there are 4; with 11
      // it is 4.4, so generation stops at 5. This loop only adds.
      while(game.SaveData.CharacterMissions.Count<
            Math.Max(MISSIONS_PER_CHARACTER*game.Characters.UnlockedCount*BOOSTING_SKILL_MULTIPLIER, AVERAGE_CHARACTERS_PER_MISSION)) {
        IdleRocketSave.CharacterMission mission=GenerateNewMission(game);
        CharacterMissionsById[mission.MissionId]=mission;
        game.SaveData.CharacterMissions.Add(CharacterMissionsById[mission.MissionId]);
      }

      for(int i=0;i<game.SaveData.CharacterMissions.Count;i++) {
        // A mission without an artefact reward gets a fallback id built from "Artefact1" with 1 as
        // second argument, so CompleteMission has one to register.
        if(string.IsNullOrEmpty(game.SaveData.CharacterMissions[i].ArtefactReward)) {
          game.SaveData.CharacterMissions[i].ArtefactReward=ArtefactManager.GetLongArtefactId("Artefact1",1);
        }
        if(!game.SaveData.CharacterMissions[i].Started) {
          // The delete timer runs only while the mission is unstarted, in the same seconds as
          // GetMissionDeleteTime.
          game.SaveData.CharacterMissions[i].MissionDeleteTime-=elapsed;
          if(game.SaveData.CharacterMissions[i].MissionDeleteTime<0) {
            // On expiry, any listed crew member still holding an assigned or temporary structure
            // is unassigned before the mission is dropped; empty and "None" slots are skipped.
            if(game.SaveData.CharacterMissions[i].CharactersOnMission!=null) {
              for(int j=0;j<game.SaveData.CharacterMissions[i].CharactersOnMission.Length;j++) {
                if(string.IsNullOrEmpty(game.SaveData.CharacterMissions[i].CharactersOnMission[j])||game.SaveData.CharacterMissions[i].CharactersOnMission[j].Equals("None")) { continue; }
                CharacterManager.Character character=game.Characters.GetCharacterById(game.SaveData.CharacterMissions[i].CharactersOnMission[j]);
                if(character!=null) {
                  if(!string.IsNullOrEmpty(character.AssignedStructure)||!string.IsNullOrEmpty(character.TempStructure)) {
                    //Free crew
                    character.SetAssignedStructure("None",game.Characters);
                    character.TempStructure=null;
                  }
                }
              }
            }
            CharacterMissionsById.Remove(game.SaveData.CharacterMissions[i].MissionId);
            game.SaveData.CharacterMissions.RemoveAt(i);
            // Step back so the mission that shifted into index i is not skipped.
            i--;
          }
        } else {
          if(!game.SaveData.CharacterMissions[i].Completed) {
            // Runtime accumulates until it reaches the total, then the mission is flagged
            // Completed and clamped so progress never exceeds the total. A completed mission stays
            // listed until CompleteMission removes it.
            game.SaveData.CharacterMissions[i].RuntimeInSeconds+=elapsed;
            if(game.SaveData.CharacterMissions[i].RuntimeInSeconds>=game.SaveData.CharacterMissions[i].TotalRuntimeInSeconds) {
              game.SaveData.CharacterMissions[i].Completed=true;
              game.SaveData.CharacterMissions[i].RuntimeInSeconds=game.SaveData.CharacterMissions[i].TotalRuntimeInSeconds;
            }
          }
        }
      }
    }
    /// <summary>
    /// Chance is computed once at start, so later changes to the crew's levels or skills do not
    /// alter the stored value.
    /// </summary>
    public void StartMission(IdleRocketSave.CharacterMission mission,CharacterManager.Character[] crew) {
      for(int i=0;i<crew.Length;i++) {
        crew[i].SetAssignedStructure(mission.MissionId,game.Characters);
      }
      mission.Started=true;
      mission.Chance=GetCrewChance(game,mission,crew);
    }

    public CharacterMissionReward CompleteMission(IdleRocketSave.CharacterMission mission) {
      CharacterMissionReward res=new CharacterMissionReward();
      bool completed=false;
      bool bonus=false;
      // Chance runs from 0 to 2. At 1 or more the mission succeeds and the excess is the bonus
      // chance: 1.5 gives a 50 percent bonus roll and 2 a certain bonus. Below 1 it is the success
      // probability, so 0.6 succeeds 60 percent of the time with no bonus possible.
      if(mission.Chance>=1) {
        completed=true;

        //Bonus Chance
        double bonusChance=mission.Chance-1;
        if(bonusChance>=1) {
          bonus=true;
        } else {
          bonus=UnityEngine.Random.Range(0f,1f)<bonusChance;
        }

      } else {//unlucky
        completed=UnityEngine.Random.Range(0f,1f)<mission.Chance;
      }

      // Crew are released whatever the outcome, before promotion; the promotion step looks the
      // characters up again by id.
      for(int i=0;i<mission.CharactersOnMission.Length;i++) {
        CharacterManager.Character character=game.Characters.GetCharacterById(mission.CharactersOnMission[i]);
        if(character==null||character.Id.Equals("None")) { continue; }
        character.SetAssignedStructure("None",game.Characters);
        character.TempStructure=null;
      }
      //Character promotion
      bool prestigeChar=completed&&UnityEngine.Random.Range(0f,1f)<=CHARACTER_PRESTIGE_CHANCE;
      if(prestigeChar) {
        List<CharacterManager.Character> possibleCharacters=new List<CharacterManager.Character>();
        for(int i=0;i<mission.CharactersOnMission.Length;i++) {
          CharacterManager.Character character=game.Characters.GetCharacterById(mission.CharactersOnMission[i]);
          if(character==null||character.Id.Equals("None")) { continue; }
          if(character.CanPrestige) {
            possibleCharacters.Add(character);
          }
        }
        List<string> upgradedCharacters=new List<string>();
        if(possibleCharacters.Count>0) {
          // Weighted pick: a draw from 0 to 100 is walked against the running sum of
          // PrestigeProbability. With weights 30 and 40, a draw of 55 promotes the second member,
          // while a draw of 80 exceeds the total of 70 and promotes nobody. At most one member is
          // promoted.
          double randomIndex=UnityEngine.Random.Range(0f,100);
          double threshold=0.0;
          for(int i=0;i<possibleCharacters.Count;i++) {
            threshold+=possibleCharacters[i].PrestigeProbability;
            if(randomIndex<=threshold) {
              game.Characters.PrestigeCharacter(possibleCharacters[i]);
              upgradedCharacters.Add(possibleCharacters[i].Id);
              break;
            }
          }
        }
        res.UpgradedCharacters=upgradedCharacters;
      } else {
        res.UpgradedCharacters=new List<string>();
      }
      res.Completed=completed;
      res.Bonus=bonus;
      // Both reward fields take the same mission value; ContractResource1 is credited only on
      // success, and the artefact only when the bonus also hit.
      res.ContractResource1=mission.ContractResourceReward;
      res.ContractResource2=mission.ContractResourceReward;
      if(completed) {
        game.SaveData.Resources["ContractResource"]+=res.ContractResource1;
        if(bonus) {
          string longId=game.Artefacts.RegisterArtefact(mission.ArtefactReward).GetLongId();
          game.Artefacts.AddArtefact(longId,1);
        }
      }
      // The mission is removed and the completed counter incremented whether or not it succeeded.
      CharacterMissionsById.Remove(mission.MissionId);
      game.SaveData.CharacterMissions.Remove(mission);
      game.SaveData.CharacterMissionsCompleted++;

      return res;
    }

    /// <summary>
    /// Returns the crew total for one attribute by summing what CompareFlightAttributes reports for
    /// each member.
    /// </summary>
    public static double GetCrewAttributeAmount(IdleRocketGame game,string attribute,IdleRocketSave.CharacterMission mission,CharacterManager.Character[] crew) {
      Dictionary<string,double> resourceAmounts=new Dictionary<string,double>();
      resourceAmounts.Add(attribute,0);
      List<CharacterManager.Character> countedCrew=new List<CharacterManager.Character>();
      List<CharacterManager.Character> remainingCrew=new List<CharacterManager.Character>(crew);
      for(int i=0;i<crew.Length;i++) {
        remainingCrew.Remove(crew[i]);
        // Each member is scored against the members already added (countedCrew), so the result can
        // depend on crew order.
        ResourceListContext rewardAmounts=game.Characters.CompareFlightAttributes(crew[i],null,countedCrew,resourceAmounts.Keys.ToList());
        for(int j=0;j<rewardAmounts.ResourceContexts.Count;j++) {
          resourceAmounts[rewardAmounts.ResourceContexts[j].Name]+=rewardAmounts.ResourceContexts[j].Amount;
        }
        countedCrew.Add(crew[i]);
      }
      return resourceAmounts[attribute];
    }

    /// <summary>
    /// No requirements returns 2. Otherwise start at 1, multiply by 1/3 per unmet requirement and
    /// by 1.2 per boosting skill held by any member, double, then scale by points over
    /// RequiredPoints capped at 1. Example: one of two requirements unmet and one boosting skill
    /// held gives 1/3*1.2*2 = 0.8; with 30 points against 40 required that becomes 0.6.
    /// </summary>
    public static double GetCrewChance(IdleRocketGame game,IdleRocketSave.CharacterMission mission,CharacterManager.Character[] crew) {
      Dictionary<string,double> resourceAmounts=new Dictionary<string,double>();
      for(int i=0;i<mission.RewardRequirements.Length;i++) {
        resourceAmounts[mission.RewardRequirements[i].Attribute]=0;
      }
      if(resourceAmounts.Count==0) { return 2.0; }

      Dictionary<string,int> boostingSkillAmounts=new Dictionary<string,int>();
      // Missions built by GenerateNewMission start with an empty BoostingSkills list, so for them
      // this factor stays 1.
      for(int i=0;i<mission.BoostingSkills.Count;i++) {
        boostingSkillAmounts[mission.BoostingSkills[i]]=0;
      }

      //Points
      int points=GetPointsForCrew(crew);


      List<CharacterManager.Character> countedCrew=new List<CharacterManager.Character>();
      List<CharacterManager.Character> remainingCrew=new List<CharacterManager.Character>(crew);
      for(int i=0;i<crew.Length;i++) {
        remainingCrew.Remove(crew[i]);
        // Attributes are accumulated the same way as in GetCrewAttributeAmount, so both give the
        // same totals for the same crew order.
        ResourceListContext rewardAmounts=game.Characters.CompareFlightAttributes(crew[i],null,countedCrew,resourceAmounts.Keys.ToList());
        for(int j=0;j<rewardAmounts.ResourceContexts.Count;j++) {
          resourceAmounts[rewardAmounts.ResourceContexts[j].Name]+=rewardAmounts.ResourceContexts[j].Amount;
        }

        //Boosting skills
        for(int j=0;j<crew[i].Skills.Count;j++) {
          if(boostingSkillAmounts.ContainsKey(crew[i].Skills[j])) {
            // Counts the members holding each boosting skill; below, only whether a count is above
            // zero matters.
            boostingSkillAmounts[crew[i].Skills[j]]++;
          }
        }
        countedCrew.Add(crew[i]);
      }
      int unCompletedRequirements=0;
      for(int i=0;i<mission.RewardRequirements.Length;i++) {
        // A requirement counts as met once the summed attribute reaches RequiredAmount.
        double percentCompleted=resourceAmounts[mission.RewardRequirements[i].Attribute]/mission.RewardRequirements[i].RequiredAmount;
        if(percentCompleted<1.0) {
          unCompletedRequirements++;
        }
      }

      double chanceOfSuccess=1.0;
      for(int i=0;i<unCompletedRequirements;i++) {
        chanceOfSuccess*=MISSIONS_PER_CHARACTER;
      }

      foreach(int amount in boostingSkillAmounts.Values) {
        if(amount>0) {
          chanceOfSuccess*=BOOSTING_SKILL_MULTIPLIER;
        }
      }

      double chance=2.0*chanceOfSuccess;

      //deviation
      if(mission.RequiredPoints>0) {
        chance*=(Math.Min(points/(double)mission.RequiredPoints,1));
      }
      // An empty crew has 0 points and therefore a 0 chance.
      if(points==0) { chance=0.0; }

      return Math.Max(Math.Min(chance,2),0);
    }
    /// <summary>
    /// Each member is worth 9 plus level, so levels 1, 3 and 5 give 10+12+14 = 36 points.
    /// </summary>
    public static int GetPointsForCrew(CharacterManager.Character[] crew) {
      int points=0;
      for(int i=0;i<crew.Length;i++) {
        points+=(9+crew[i].Level);
      }
      return points;
    }
    /// <summary>
    /// Easy, Normal and Hard map to 0.8, 1.0 and 1.2.
    /// </summary>
    public static double GetMissionDifficultyPointsMultiplier(MissionDifficulty difficulty) {
      return MissionDifficultyPointsMultipliers[(int)difficulty];
    }

    /// <summary>
    /// Rows are size indices 0 to 2, and the columns are minimum crew selected, slot count and
    /// requirement count. Size 1 needs 4 members, offers 8 slots and draws 2 attributes.
    /// </summary>
    public static int GetMissionMinCharactersSelected(int missionSize) { return MissionSizeParameters[missionSize,0]; }
    public static int GetMissionCharacterSlotCount(int missionSize) { return MissionSizeParameters[missionSize,1]; }
    public static int GetMissionAttributeCount(int missionSize) { return MissionSizeParameters[missionSize,2]; }

    //Mission Parameters
    public enum MissionDifficulty { Easy,Normal,Hard,Max };
    public static readonly string[] DifficultyLocaKeys = new string[] { "CharacterMissionDifficultyEasy","CharacterMissionDifficultyMedium","CharacterMissionDifficultyHard" };
    /// <summary>
    /// Percent weights summing to 100, read cumulatively: draws up to 42 give Easy, up to 75
    /// Normal, and the rest Hard.
    /// </summary>
    public static readonly float[] MissionDifficultyProbabilities = new float[] { 42.0f,33.0f,25.0f };
    public static readonly int[,] MissionSizeParameters =
      new int[,] { { 3,6,1 },
                   { 4,8,2 },
                   { 5,10,3 } };
    public static readonly double[] MissionDifficultyPointsMultipliers = new double[] { 0.8,1.0,1.2 };

    public static IdleRocketSave.CharacterMission GenerateNewMission(IdleRocketGame game) {
      MissionDifficulty difficulty=GetRandomDifficulty();
      // Level is the average crew level plus a whole offset from -5 to 5 (the int Range excludes
      // 6), floored at 1, so an average of 3 gives 1 to 8.
      int missionLevel=Math.Max(1,UnityEngine.Random.Range(-5,6)+(int)game.Characters.GetAverageCrewMemberLevel());
      int missionSize=GetRandomSize();
      int missionDuration=GetMissionTotalRuntime();

      string locaKey;
      CharacterMissionTypeDefinition characterMissionType=Definitions.Instance.GetCharacterMissionTypeDefinition();
      string missionTitle=string.Empty;
      // GetRandomDifficulty returns only Easy, Normal or Hard, so one of these branches always
      // sets the title.
      if(difficulty==MissionDifficulty.Easy) {
        locaKey=characterMissionType.EasyTitles[UnityEngine.Random.Range(0,characterMissionType.EasyTitles.Length)];
        missionTitle=locaKey;
      } else if(difficulty==MissionDifficulty.Normal) {
        locaKey=characterMissionType.MediumTitles[UnityEngine.Random.Range(0,characterMissionType.MediumTitles.Length)];
        missionTitle=locaKey;
      } else if(difficulty==MissionDifficulty.Hard) {
        locaKey=characterMissionType.HardTitles[UnityEngine.Random.Range(0,characterMissionType.HardTitles.Length)];
        missionTitle=locaKey;
      }

      double powerNeeded=1.0;
      // Above a level threshold that drops with difficulty, powerNeeded grows 0.1 per level and
      // 0.02 per 4 hours of runtime beyond 8, with integer division in the duration term. Hard,
      // level 10, 16 hours: 10-5 > 0, so 1 + (10-7)*0.1 + (4-2)*0.02 = 1.34.
      if(missionLevel-(9-(int)difficulty*2)>0) {
        powerNeeded=1.0+(missionLevel-(9-(int)difficulty)) * (0.1)+((missionDuration/60/60/4)-2) * (0.02);
      }
      // The fraction becomes a chance to round up: 1.34 yields 1, or 2 on a 34 percent roll; the
      // result is the second argument to GetLongArtefactId.
      double factor=powerNeeded-Math.Floor(powerNeeded);
      int bonusFactor=(int)powerNeeded;
      if(UnityEngine.Random.Range(0f,1f)<factor) {
        bonusFactor++;
      }

      List<string> artefactKeys=Definitions.GetAllArtefacts().Keys.ToList();
      // The artefact is drawn uniformly from all defined artefacts.
      string artefactKey=artefactKeys[(UnityEngine.Random.Range(0,Definitions.GetAllArtefacts().Count))];

      // RequiredPoints is (8 + level + difficulty) per slot. Normal level 5 with 6 slots needs
      // 14*6 = 84, exactly what six level-5 members score at 9+5 each.
      IdleRocketSave.CharacterMission mission=new IdleRocketSave.CharacterMission() {
        MissionId="Mission"+game.SaveData.CharacterMissionsGenerated,
        MissionTitle=missionTitle,
        MissionLevel=missionLevel,
        MissionDifficulty=(int)difficulty,
        MissionSize=missionSize,
        MissionDeleteTime=GetMissionDeleteTime(),
        TotalRuntimeInSeconds=missionDuration,
        ContractResourceReward=GetContractResourceReward(difficulty,missionLevel,missionDuration),
        //Check Artefacts
        ArtefactReward=ArtefactManager.GetLongArtefactId(artefactKey,bonusFactor),
        RuntimeInSeconds=0.0,
        BoostingSkills=new List<string>(),
        RequiredPoints=((8+missionLevel+(int)difficulty)) * GetMissionCharacterSlotCount(missionSize),
        RewardRequirements=GetRandomRequirements(difficulty,missionLevel,missionSize,game),
      };
      // MissionId uses the counter before this increment, so the next call builds the next number.
      game.SaveData.CharacterMissionsGenerated++;
      return mission;
    }

    //Mission Attributes depend on Difficulty
    private static int GetRandomSize() {
      // Uniform size index over the rows of MissionSizeParameters, 0 to 2.
      return UnityEngine.Random.Range(0,MissionSizeParameters.GetLength(0));
    }
    private static MissionDifficulty GetRandomDifficulty() {
      float missionRandom=UnityEngine.Random.Range(0f,100f);
      float currentChance=0;
      for(int i=0;i<MissionDifficultyProbabilities.Length;i++) {
        currentChance+=MissionDifficultyProbabilities[i];
        if(missionRandom<=currentChance) {
          return (MissionDifficulty)i;
        }
      }
      // Fallback in case the float draw passes the cumulative total.
      return MissionDifficulty.Normal;
    }
    private static IdleRocketSave.CharacterMission.Requirement[] GetRandomRequirements(MissionDifficulty difficulty,int missionLevel,int missionSize,IdleRocketGame game) {
      // Candidates are the distinct resource names of every component on every structure.
      List<string> availableResources=new List<string>();
      for(int i=0;i<game.Structures.Count;i++) {
        for(int j=0;j<game.Structures[i].Components.Count;j++) {
          string resourceName=Definitions.GetComponentDefinition(game.Structures[i].Components[j].ComponentId).ResourceName;
          if(!availableResources.Contains(resourceName)) { availableResources.Add(resourceName); }
        }
      }
      int attributeCount=GetMissionAttributeCount(missionSize);
      List<IdleRocketSave.CharacterMission.Requirement> requirements=new List<IdleRocketSave.CharacterMission.Requirement>();
      for(int i=0;i<attributeCount;i++) {
        // Drawn resources are removed so a mission never repeats an attribute. There must be at
        // least as many distinct component resources as the attribute count.
        int index=UnityEngine.Random.Range(0,availableResources.Count);
        // Each required amount is 25 times (difficulty + level), so Hard level 4 needs 150.
        requirements.Add(new IdleRocketSave.CharacterMission.Requirement(availableResources[index],25*((int)difficulty+missionLevel)));
        availableResources.RemoveAt(index);
      }
      return(requirements.ToArray());
    }
    public static long GetContractResourceReward(MissionDifficulty difficulty,int missionLevel,int missionDuration) {
      // (1 + 0.25 per difficulty step) * (700 + 300*level) * hours/24, times a random 90 to 110
      // percent, floored. Normal, level 2, 24 hours: 1.25 * 1300 = 1625, giving 1462 to 1787.
      return(long)Math.Floor((((int)difficulty*CHARACTER_PRESTIGE_CHANCE+1.0)*((700.0+300*missionLevel)*(missionDuration/3600.0)/24.0))*(UnityEngine.Random.Range(90f,110f)/100.0));
    }
    public static int GetMissionDeleteTime() {
      // The int Range excludes its maximum, so this yields 24, 36 or 48 hours in seconds.
      return UnityEngine.Random.Range(2,5)*12*60*60;//2-4 Half-Days
    }
    public static int GetMissionTotalRuntime() {
      // Always a multiple of 4 hours, which the powerNeeded term in GenerateNewMission counts in
      // 4-hour steps.
      return UnityEngine.Random.Range(2,11)*4*60*60;//8-40h runtime
    }

    private List<string> getRandomBoostingSkills() {
      // Candidates are skills with a boost effect or a positive first flight attribute effect; 1
      // or 2 distinct ones are picked, and each pick is removed from the pool.
      List<KeyValuePair<string,SkillDefinition>> possibleBoostingSkills=Definitions.Instance.SkillDefinitions.Where((x) => { return(x.Value.SkillBoostEffect!=null||  x.Value.FlightAttributeEffects.Values.ToArray()[0]>0); }).ToList();
      int boostingSkillCount=UnityEngine.Random.Range(1,3);
      List<string> boostingSkills=new List<string>();
      for(int i=0;i<boostingSkillCount;i++) {
        int index=UnityEngine.Random.Range(0,possibleBoostingSkills.Count);
        boostingSkills.Add(possibleBoostingSkills[index].Key);
        possibleBoostingSkills.RemoveAt(index);
      }
      return boostingSkills;
    }

    /// <summary>
    /// Outcome of CompleteMission; UpgradedCharacters holds the ids of promoted members and is an
    /// empty list, not null, when nobody was promoted.
    /// </summary>
    public class CharacterMissionReward {
      public List<string> UpgradedCharacters;
      public bool Completed;
      public bool Bonus;
      public double ContractResource1;
      public double ContractResource2;
    }
  }
}
