// Stand-in for Unity's UnityEngine.SocialPlatforms (IUserProfile, ILocalUser, LocalUser): the
// local user signs in as a local player when Authenticate is called.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public class LocalUser : ILocalUser
	{
		public string userName { get; private set; }
		public string id { get; private set; }
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			id = "local-player";
			userName = "Local Player";
			Debug.Log("[Social] Authenticated as " + userName + " (" + id + ")");
			callback(true);
		}
	}
}
