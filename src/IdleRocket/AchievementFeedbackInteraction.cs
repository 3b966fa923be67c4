/*
 * Hides the achievement feedback panel by moving it to (10000, 10000, 0), and hides it before
 * asking the game context to open achievements.
 */
#pragma warning disable 649
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
	public class AchievementFeedbackInteraction : MonoBehaviour {
		[SerializeField]
		public IdleRocketGameContext GameContext;

		public void Close() {
			transform.position = new Vector3(10000, 10000, 0);
		}

		public void OpenAchievements() {
			Close();
			GameContext.OpenAchievements();
		}
	}
}
