namespace Melnovia
{
	/// <summary>
	/// The game's top context, held by MelnoviaMain's GameContextHolder; told when the app is
	/// suspended or resumed.
	/// </summary>
	public abstract class RootContext : UpdatedContext
	{
		public virtual void OnSuspend(bool suspend)
		{
		}
	}
}
