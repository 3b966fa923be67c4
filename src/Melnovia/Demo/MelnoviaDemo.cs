namespace Melnovia.Demo {
	public class MelnoviaDemo : MelnoviaMain<DemoSave> {
		/// <summary>
		/// Game must exist before OnInitGameContext, because the context reads its save data in its
		/// constructor.
		/// </summary>
		public override void OnInitGameModel() {
			//=== Init Game Model ==============
			Game = new DemoGame();
		}
		public override void OnInitGameContext() {
			//=== Init Data Bindings Context ==========
			GameContext = new MelnoviaDemoContext(Game as DemoGame);
		}
		public override void ShowPrivacyPolicy() {
			// do nothing
		}
	}
}
