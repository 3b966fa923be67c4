using Slash.Unity.DataBind.Core.Data;

namespace Melnovia
{
	/// <summary>
	/// A context that is advanced each frame by its owner (or a ContextHolderUpdater) with the
	/// elapsed seconds.
	/// </summary>
	public abstract class UpdatedContext : Context
	{
		/// <summary>
		/// False until a context says it is ready; the loading states wait on the root context's.
		/// </summary>
		public virtual bool Initialized
		{
			get { return false; }
		}

		public abstract void Update(float elapsed);
	}
}
