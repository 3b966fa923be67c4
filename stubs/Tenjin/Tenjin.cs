// Stand-in for the Tenjin attribution SDK (BaseTenjin, Tenjin): one instance per API key; opt-in,
// sessions and events are only logged, and the deferred deeplink answers with no attribution data
// (no Tenjin server here), which the game counts as organic.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseTenjin
{
	public abstract void OptIn();
	public abstract void OptOut();
	public abstract void Connect();
	public abstract void GetDeeplink(Action<Dictionary<string, string>> deferredDeeplinkDelegate);
	public abstract void SendEvent(string eventName, string eventValue);
}

public class Tenjin : BaseTenjin
{
	static readonly Dictionary<string, Tenjin> instances = new Dictionary<string, Tenjin>();

	readonly string apiKey;

	Tenjin(string apiKey)
	{
		this.apiKey = apiKey;
	}

	public static Tenjin getInstance(string apiKey)
	{
		Tenjin instance;
		if (!instances.TryGetValue(apiKey, out instance))
		{
			instance = new Tenjin(apiKey);
			instances[apiKey] = instance;
			Debug.Log("[Tenjin] getInstance " + apiKey);
		}
		return instance;
	}

	public override void OptIn()
	{
		Debug.Log("[Tenjin] OptIn");
	}

	public override void OptOut()
	{
		Debug.Log("[Tenjin] OptOut");
	}

	public override void Connect()
	{
		Debug.Log("[Tenjin] Connect " + apiKey);
	}

	public override void GetDeeplink(Action<Dictionary<string, string>> deferredDeeplinkDelegate)
	{
		Debug.Log("[Tenjin] GetDeeplink: no attribution data");
		deferredDeeplinkDelegate(new Dictionary<string, string>());
	}

	public override void SendEvent(string eventName, string eventValue)
	{
		Debug.Log("[Tenjin] SendEvent " + eventName + "=" + eventValue);
	}
}
