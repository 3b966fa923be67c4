/*
 * Holds the reward entries shown on the unlock screen; BoxContext creates one per opened box and
 * fills Unlocks, and OnClick toggles the parent's unlock screen. Update does nothing.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Utils;
using UnityEngine;

namespace IdleRocket {
	public class BoxOpeningContext : UpdatedContext {
		private IdleRocketGameContext parentContext;

		private readonly Property<Collection<UnlockedCharacterContext>> unlocksProperty = new Property<Collection<UnlockedCharacterContext>>();

		public BoxOpeningContext(IdleRocketGameContext parentContext) {
			this.parentContext = parentContext;
		}
		
		public Collection<UnlockedCharacterContext> Unlocks
		{
			get { return this.unlocksProperty.Value; }
			set { this.unlocksProperty.Value = value; }
		}
		
		public override void Update(float elapsed) {
		}

		public void OnClick() {
			parentContext.ToggleCharacterUnlock();
		}
	}
}
