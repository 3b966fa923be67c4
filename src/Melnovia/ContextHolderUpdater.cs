/*
 * Each frame, passes the elapsed frame time to the holder's context when that context is an
 * UpdatedContext.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Presentation;

namespace Melnovia
{
	public class ContextHolderUpdater : MonoBehaviour
	{
		public ContextHolder Holder; 

		public void Update()
		{
			var context = Holder.Context as UpdatedContext;
			if (context != null)
				context.Update(Time.deltaTime);
		}
	}
}
