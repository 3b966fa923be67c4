/*
 * Lists the artefacts a character can equip and hands them to a paged selection view.
 * GetArtefactsForCharacter keeps an inventory entry only when its definition boosts at least one
 * skill of the character's current prestige. Each kept entry is built with the character attached,
 * so its Apply and Replace handlers act on that character. ToggleArtefactSelection rebuilds the
 * character's skills before closing the view.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System.Collections.Generic;


namespace IdleRocket
{
	public class ArtefactSelectionContext : UpdatedContext
	{
		protected IdleRocketGameContext gameContext;
		protected CharacterContext characterContext;

		private readonly Property<PageSelectionContext<ArtefactContext>> pageSelectionProperty = new Property<PageSelectionContext<ArtefactContext>>();

		public ArtefactSelectionContext(CharacterContext characterContext, IdleRocketGameContext gameContext)
		{
			this.characterContext = characterContext;
			this.gameContext = gameContext;

			// The candidate list is built once, when this context is created.
			PageSelection = new PageSelectionContext<ArtefactContext>(GetArtefactsForCharacter(characterContext, gameContext), 4, null);
			PageSelection.OnPageChanged = OnPageChanged;
			PageSelection.UpdateList();
		}

		public PageSelectionContext<ArtefactContext> PageSelection
		{
			get { return this.pageSelectionProperty.Value; }
			set { this.pageSelectionProperty.Value = value; }
		}

		public static List<ArtefactContext> GetArtefactsForCharacter(CharacterContext characterContext, IdleRocketGameContext gameContext)
		{
			List<ArtefactContext> artefacts = new List<ArtefactContext>();
			foreach (var item in gameContext.Model.SaveData.ArtefactInventory)
			{
				var characterArtefact = gameContext.Model.Artefacts.GetArtefact(item.Key);
				var definition = Definitions.Instance.GetArtefactDefinition(characterArtefact.Id);
				
				List<string> temp = characterContext.GetCharacter().Definition.RaritySkills[characterContext.GetCharacter().CharacterPrestige];
				for (int i = 0; i < temp.Count; i++)
				{
					// The break keeps an artefact that boosts several of the character's skills
					// from being added more than once.
					if (definition.BoostedSkills.ContainsKey(temp[i]))
					{
						artefacts.Add(new ArtefactContext(item.Key, item.Value, gameContext, characterContext));
						break;
					}
				}
			}
			return artefacts;
		}

		public override void Update(float elapsed)
		{
		}

		public void OnPageChanged()
		{
		}

		public void ToggleArtefactSelection()
		{
			characterContext.UpdateWithSkills();
			this.gameContext.CloseArtefactSelection();
		}
	}
}
