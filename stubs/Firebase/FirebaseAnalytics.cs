// Stand-in for the Firebase SDK's Firebase.Analytics (FirebaseAnalytics, Parameter): user
// properties, the user id and events are only logged.
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		readonly string name;
		readonly object value;

		public Parameter(string parameterName, string parameterValue)
		{
			name = parameterName;
			value = parameterValue;
		}

		public Parameter(string parameterName, long parameterValue)
		{
			name = parameterName;
			value = parameterValue;
		}

		public Parameter(string parameterName, double parameterValue)
		{
			name = parameterName;
			value = parameterValue;
		}

		public override string ToString()
		{
			return name + "=" + value;
		}
	}

	/// <summary>
	/// Each method only writes a line to the Unity console. Firebase's own FirebaseAnalytics
	/// instead passes user properties, the user id and events to the native SDK, which sends them
	/// to Google Analytics for Firebase.
	/// </summary>
	public static class FirebaseAnalytics
	{
		public static void SetUserProperty(string name, string property)
		{
			Debug.Log("[FirebaseAnalytics] SetUserProperty " + name + "=" + property);
		}

		public static void SetUserId(string userId)
		{
			Debug.Log("[FirebaseAnalytics] SetUserId " + userId);
		}

		public static void LogEvent(string name)
		{
			Debug.Log("[FirebaseAnalytics] LogEvent " + name);
		}

		public static void LogEvent(string name, string parameterName, string parameterValue)
		{
			Debug.Log("[FirebaseAnalytics] LogEvent " + name + " " + parameterName + "=" + parameterValue);
		}

		public static void LogEvent(string name, string parameterName, double parameterValue)
		{
			Debug.Log("[FirebaseAnalytics] LogEvent " + name + " " + parameterName + "=" + parameterValue);
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			Debug.Log("[FirebaseAnalytics] LogEvent " + name + " " + string.Join(", ", (object[])parameters));
		}
	}
}
