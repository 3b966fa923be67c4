/*
 * Runs a debug viewer that rebuilds one structure from chosen component tiers and plays a selected
 * animation on it. RocketTestApp binds a RocketTestAppContext to the ContextHolder on the same
 * object and builds the first structure. The context keeps a structure index and three tier
 * counters, one each for the top, center and lower positions. Each Next or Previous call moves one
 * counter or the index, rebuilds ActiveRocket through NewRocketByGlobalComponentNames and replays
 * the current animation.
 */
using System.Collections.Generic;
using UnityEngine;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Core.Data;
using IdleRocket;
using Slash.Unity.DataBind.UI.UnityUI;
using System.Linq;

namespace IdleRocket
{
    public class RocketTestApp : MonoBehaviour
    {
        private ContextHolder rocketContextHolder;
        private RocketTestAppContext context;

        public void Start()
        {
            // Needs a ContextHolder on the same GameObject.
            rocketContextHolder = GetComponent<ContextHolder>();
            context = new RocketTestAppContext();
            // The context is attached to the holder before SetupNewRocket, so the properties set
            // during setup are already bound.
            rocketContextHolder.Context = context;
            context.SetupNewRocket();
        }
    }

    public class RocketTestAppContext : Context
    {
        /// <summary>
        /// Bound properties: assigning through the wrappers below updates the data-bound view.
        /// </summary>
        private readonly Property<StructureContext> activeRocketProperty = new Property<StructureContext>();

        private readonly Property<string> currentAnimationProperty = new Property<string>();

        private readonly Property<string> currentCombinationProperty = new Property<string>();

        private string currentCommandName;
        private string currentEngineName;
        private string currentFinName;

        /// <summary>
        /// Tier counters for the three positions, reset to 0 whenever the structure changes.
        /// </summary>
        private int globalTierTop = 0;
        private int globalTierCenter = 0;
        private int globalTierLower = 0;

        private string[] structures;
        private int structureIndex = 0;

        /// <summary>
        /// Component types in these three tables are shown in the top, center or lower position. A
        /// structure's ComponentTypes entries 0, 1 and 2 are looked up in them.
        /// </summary>
        private static string[] topComponentTypes = new string[]{
            "RocketCommand", "ChimcalLab","Extraction",
            "Ho1","SolarColoniesComponent1","BlackHolesComponent1",
            "StarsOfOrionComponent1","BearsInSpaceComponent1","CassiopeiaComponent1","AquilaComponent1"
        };
        private static string[] centerComponentTypes = new string[]{
            "Engine","PhysicsLab","Processing",
            "Ho2","SolarColoniesComponent2","BlackHolesComponent2",
            "StarsOfOrionComponent2","BearsInSpaceComponent2","CassiopeiaComponent2","AquilaComponent2"
        };
        private static string[] lowerComponentTypes = new string[]{
            "Fins","EngineeringLab","Drilling",
            "Ho3","SolarColoniesComponent3","BlackHolesComponent3",
            "StarsOfOrionComponent3","BearsInSpaceComponent3","CassiopeiaComponent3","AquilaComponent3"
        };

        public RocketTestAppContext()
        {
            // Structures follow the key order of StructureDefinitions, without the event placeholders
            // that have no component types; structureIndex indexes this array.
            structures = Definitions.Instance.StructureDefinitions.Where(s => s.Value.ComponentTypes != null).Select(s => s.Key).ToArray();
         }

        public StructureContext ActiveRocket
        {
            get
            {
                return activeRocketProperty.Value;
            }

            set
            {
                activeRocketProperty.Value = value;
            }
        }

        public string CurrentAnimation
        {
            get
            {
                return currentAnimationProperty.Value;
            }

            set
            {
                currentAnimationProperty.Value = value;
            }
        }

        public string CurrentCombination
        {
            get
            {
                return currentCombinationProperty.Value;
            }

            set
            {
                currentCombinationProperty.Value = value;
            }
        }

        /// <summary>
        /// Starts on the first animation name, builds the structure at structureIndex 0 with all
        /// tiers at 0, then plays the animation.
        /// </summary>
        public void SetupNewRocket()
        {
            CurrentAnimation = Definitions.GetAnimationNames().First.Value;
            currentCommandName = Definitions.GetComponentsForType(Definitions.ComponentTypes.RocketCommand.ToString()).ToArray()[0];
            currentEngineName = Definitions.GetComponentsForType(Definitions.ComponentTypes.Engine.ToString()).ToArray()[0];
            currentFinName = Definitions.GetComponentsForType(Definitions.ComponentTypes.Fins.ToString()).ToArray()[0];
            // Overwrites the three names just read from the component-type lists with the
            // structure's own component types.
            NewRocketByGlobalComponentNames();
            ShowCurrentAnim();
        }

        /// <summary>
        /// Cycles forward and wraps from the last name to the first. CurrentAnimation must be in
        /// the list, because Find returns null otherwise. This only changes the property and does
        /// not replay the animation.
        /// </summary>
        public void GetNextAnim()
        {
            LinkedList<string> animationNames = Definitions.GetAnimationNames();
            string nextAnimationName = "";
            LinkedListNode<string> currentNode = animationNames.Find(CurrentAnimation);
            if (currentNode.Next == null)
            {
                nextAnimationName = animationNames.First.Value;
            }
            else
            {
                nextAnimationName = currentNode.Next.Value;
            }
            CurrentAnimation = nextAnimationName;
        }

        /// <summary>
        /// Mirror of GetNextAnim: it wraps from the first name to the last.
        /// </summary>
        public void GetPreviousAnim()
        {
            LinkedList<string> animationNames = Definitions.GetAnimationNames();
            string nextAnimationName = "";
            LinkedListNode<string> currentNode = animationNames.Find(CurrentAnimation);
            if (currentNode.Previous == null)
            {
                nextAnimationName = animationNames.Last.Value;
            }
            else
            {
                nextAnimationName = currentNode.Previous.Value;
            }
            CurrentAnimation = nextAnimationName;
        }

        /// <summary>
        /// Resets Animation to "None" before applying the current definition from time 0.
        /// </summary>
        public void ShowCurrentAnim()
        {
            ActiveRocket.Animation = "None";
            ActiveRocket.SetAnimation(Definitions.GetAnimationDefinition(CurrentAnimation), 0.0f);
        }

        /// <summary>
        /// The six position handlers differ only in the ComponentTypes entry used, 0, 1 or 2. Each
        /// steps a tier, rebuilds the structure and replays the animation.
        /// </summary>
        public void PreviousTop()
        {
            getPreviousComponentByType(Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[0]);
            NewRocketByGlobalComponentNames();
            ShowCurrentAnim();
        }

        public void NextTop()
        {
            getNextComponentByType(Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[0]);
            NewRocketByGlobalComponentNames();
            ShowCurrentAnim();
        }

        public void PreviousCenter()
        {
            getPreviousComponentByType(Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[1]);
            NewRocketByGlobalComponentNames();
            ShowCurrentAnim();
        }

        public void NextCenter()
        {
            getNextComponentByType(Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[1]);
            NewRocketByGlobalComponentNames();
            ShowCurrentAnim();
        }

        public void PreviousLower()
        {
            getPreviousComponentByType(Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[2]);
            NewRocketByGlobalComponentNames();
            ShowCurrentAnim();
        }

        public void NextLower()
        {
            getNextComponentByType(Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[2]);
            NewRocketByGlobalComponentNames();
            ShowCurrentAnim();
        }

        /// <summary>
        /// Stops at the last structure instead of wrapping. The animation is replayed either way.
        /// </summary>
        public void NextStructure()
        {
            if (this.structureIndex < this.structures.Length - 1)
            {
                this.structureIndex++;
                // Tiers reset because the counters are shared across all structures.
                globalTierTop = 0;
                globalTierCenter = 0;
                globalTierLower = 0;
                NewRocketByGlobalComponentNames();
            }
            ShowCurrentAnim();
        }

        public void PreviousStructure()
        {
            if (this.structureIndex > 0)
            {
                this.structureIndex--;
                globalTierTop = 0;
                globalTierCenter = 0;
                globalTierLower = 0;
                NewRocketByGlobalComponentNames();
            }
            ShowCurrentAnim();
        }

        /// <summary>
        /// Exact, case-sensitive linear search. A type found in none of the three tables matches no
        /// position.
        /// </summary>
        private bool isTopComponent(string type)
        {
            for(int i=0; i<topComponentTypes.Length; i++)
            {
                if (type.Equals(topComponentTypes[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private bool isCenterComponent(string type)
        {
            for (int i = 0; i < centerComponentTypes.Length; i++)
            {
                if (type.Equals(centerComponentTypes[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private bool isLowerComponent(string type)
        {
            for (int i = 0; i < lowerComponentTypes.Length; i++)
            {
                if (type.Equals(lowerComponentTypes[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Advances the position's tier counter past every tier whose visuals definition equals the
        /// current one under ==, stopping at MAX_TIER. Only the first component of the type is
        /// checked. For example, if tiers 0–2 share visuals A and tiers 3–5 share B, a call at tier
        /// 0 ends at tier 3.
        /// </summary>
        private void getNextComponentByType(string type)
        {
            ComponentVisualsDefinition actual = null;
            if (isTopComponent(type)){
                actual = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierTop);
            }else if(isCenterComponent(type)){
                actual = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierCenter);
            }else if (isLowerComponent(type))
            {
                actual = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierLower);
            }
            // If the type is in none of the tables, actual stays null and none of the loops can
            // change anything.
            ComponentVisualsDefinition neu = actual;
            // At most one of these three loops runs, because the membership checks select a single
            // counter.
            while (globalTierTop < Definitions.MAX_TIER && isTopComponent(type) && actual == neu)
            {
                globalTierTop++;
                neu = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierTop);
            }
            while (globalTierCenter < Definitions.MAX_TIER && isCenterComponent(type) && actual == neu)
            {
                globalTierCenter++;
                neu = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierCenter);
            }
            while (globalTierLower < Definitions.MAX_TIER && isLowerComponent(type) && actual == neu)
            {
                globalTierLower++;
                neu = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierLower);
            }
        }

        /// <summary>
        /// Walks the counter down to the first tier whose visuals differ, never below 0. This lands
        /// on the highest tier of the lower group: with the example above, a call at tier 5 checks
        /// 4 and 3 and stops at 2.
        /// </summary>
        private void getPreviousComponentByType(string type)
        {
            ComponentVisualsDefinition actual = null;
            if (isTopComponent(type))
            {
                actual = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierTop);
            }
            else if (isCenterComponent(type))
            {
                actual = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierCenter);
            }
            else if (isLowerComponent(type))
            {
                actual = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierLower);
            }
            ComponentVisualsDefinition neu = actual;
            while (globalTierTop > 0 && isTopComponent(type) && actual == neu)
            {
                globalTierTop--;
                neu = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierTop);
            }
            while (globalTierCenter > 0 && isCenterComponent(type) && actual == neu)
            {
                globalTierCenter--;
                neu = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierCenter);
            }
            while (globalTierLower > 0 && isLowerComponent(type) && actual == neu)
            {
                globalTierLower--;
                neu = Definitions.GetComponentVisualsDefinition(Definitions.GetComponentsForType(type)[0], globalTierLower);
            }
        }

        /// <summary>
        /// The current names hold component types, so the first component of that type supplies the
        /// resource name passed on.
        /// </summary>
        public void SetActiveResourceSlotTop()
        {
            ActiveRocket.SetActiveComponent(Definitions.GetComponentDefinition(Definitions.GetComponentsForType(currentCommandName)[0]).ResourceName);
        }

        public void SetActiveResourceSlotCenter()
        {
            ActiveRocket.SetActiveComponent(Definitions.GetComponentDefinition(Definitions.GetComponentsForType(currentEngineName)[0]).ResourceName);
        }

        public void SetActiveResourceSlotLower()
        {
            ActiveRocket.SetActiveComponent(Definitions.GetComponentDefinition(Definitions.GetComponentsForType(currentFinName)[0]).ResourceName);
        }

        /// <summary>
        /// Rebuilds ActiveRocket from the structure at structureIndex. It uses the first component
        /// of each of its three component types, at the current tier counters.
        /// </summary>
        private void NewRocketByGlobalComponentNames()
        {
            currentCommandName = Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[0];
            currentEngineName = Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[1];
            currentFinName = Definitions.GetStructureDefinition(structures[structureIndex]).ComponentTypes[2];
            // Produces, for example, "Top: 2\nCenter: 0\nLower: 1" for display.
            CurrentCombination = "Top: " + globalTierTop + "\nCenter: " + globalTierCenter + "\nLower: " + globalTierLower;
            List<IdleRocketSave.StructureComponent> comps = new List<IdleRocketSave.StructureComponent>();
            comps.Add(new IdleRocketSave.StructureComponent(Definitions.GetComponentsForType(currentCommandName)[0]));
            // Levels stay 0. Only tiers vary in this viewer.
            comps[0].Tier = globalTierTop;
            comps.Add(new IdleRocketSave.StructureComponent(Definitions.GetComponentsForType(currentEngineName)[0]));
            comps[1].Tier = globalTierCenter;
            comps.Add(new IdleRocketSave.StructureComponent(Definitions.GetComponentsForType(currentFinName)[0]));
            comps[2].Tier = globalTierLower;
            // Created with a null game context, then filled only through InitForDebug. Each
            // rebuild replaces the previous ActiveRocket.
            ActiveRocket = new StructureContext((IdleRocketGameContext)null, Definitions.GetStructureDefinition(structures[structureIndex]), 0);
            ActiveRocket.InitForDebug(comps);
        }
    }
}
