// Stand-in for the Firebase SDK's Firebase.FirebaseApp and DependencyStatus: the dependency check
// completes at once with DependencyStatus.Available.
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available
	}

	public sealed class FirebaseApp
	{
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			Debug.Log("[Firebase] CheckAndFixDependenciesAsync: " + DependencyStatus.Available);
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
