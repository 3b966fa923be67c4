/*
 * Holds the cloud and local save outcomes for a result popup. CloseWindow clears the parent's
 * displayed flag before asking it to close the popup, and Update does nothing.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;


namespace IdleRocket
{
	public class CloudSaveResultContext : Melnovia.UpdatedContext
	{
		private readonly BoolProperty cloudSaveDoneProperty = new BoolProperty(false);
		private readonly BoolProperty localSaveDoneProperty = new BoolProperty(false);
		private IdleRocketGameContext parentContext;

		public CloudSaveResultContext(bool cloudSaveDone, bool localSaveDone, IdleRocketGameContext parentContext)
		{
			CloudSaveDone = cloudSaveDone;
			LocalSaveDone = localSaveDone;
			this.parentContext = parentContext;
		}

		public bool CloudSaveDone
		{
			get { return this.cloudSaveDoneProperty.Value; }
			set { this.cloudSaveDoneProperty.Value = value; }
		}

		public bool LocalSaveDone
		{
			get { return this.localSaveDoneProperty.Value; }
			set { this.localSaveDoneProperty.Value = value; }
		}

		public void CloseWindow()
		{
			this.parentContext.CloudSaveResultDisplayed = false;
			this.parentContext.ClosePopup();
		}

		public override void Update(float elapsed)
		{
		}
	}
}
