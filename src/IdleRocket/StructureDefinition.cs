/*
 * Plain structure data: price, crew limit and crew slot unlocks, component types, unlock
 * transaction, type and id, visuals, event flag, two resources and a start resource.
 */
using System.Collections.Generic;
using Melnovia;

namespace IdleRocket
{
	public class StructureDefinition
	{
		public double Price;
		public int MaxCrew;
		public List<System.Tuple<int,int>> CrewSlotUnlock;

		public List<string> ComponentTypes;

		public string UnlockTransaction;

		public string Type;
		public string StructureId;

		public string Icon;
		public string IdleAnim;

		public bool ShowSpeedLines;

		public bool IsEventStructure;

		public string Resource1;
		public string Resource2;

		public string StartResource;
	}
}
