/*
 * Mirrors the saved artefact inventory as a bound collection of ArtefactContext items, one per
 * entry and none tied to a character. RefreshArtefacts rebuilds the list from the save data.
 * Update lets each item reread its count and removes items whose count is 0.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class ArtefactInventory : UpdatedContext
	{
		private IdleRocketGameContext gameContext;

		private readonly Property<Collection<ArtefactContext>> artefactsProperty = new Property<Collection<ArtefactContext>>();

		public ArtefactInventory(IdleRocketGameContext gameContext)
		{
			this.gameContext = gameContext;
			RefreshArtefacts();
		}

		public Collection<ArtefactContext> Artefacts
		{
			get { return this.artefactsProperty.Value; }
			set { this.artefactsProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			// i holds the live count. After RemoveAt, both j and i step back so the item shifted
			// into slot j is checked next. For example, removing index 1 of 3 rechecks the old
			// index 2 at position 1, with i now 2.
			for (int i = Artefacts.Count, j = 0; j < i; j++)
			{
				Artefacts[j].Update(elapsed);
				if (Artefacts[j].Amount == 0)
				{
					Artefacts.RemoveAt(j);
					j--;
					i--;
				}
			}
		}

		public void RefreshArtefacts()
		{
			// The existing collection is cleared rather than replaced once it exists, so bindings
			// keep the same instance.
			if (Artefacts == null)
			{
				Artefacts = new Collection<ArtefactContext>();
			}
			else
			{
				Artefacts.Clear();
			}

			foreach (var item in this.gameContext.Model.SaveData.ArtefactInventory)
			{
				Artefacts.Add(new ArtefactContext(item.Key, item.Value, gameContext));
			}
		}
	}
}
