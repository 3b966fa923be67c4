// Stand-in for Unity's UnityEngine.WWW: nothing is downloaded or read here, so every load is done
// at once with a "not found" error and no asset bundle; EscapeURL escapes as a URL form does.
using System;
using System.Net;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url)
		{
			error = "Not found: " + url;
			Debug.Log("[WWW] " + error);
		}

		public static WWW LoadFromCacheOrDownload(string url, CachedAssetBundle cachedBundle, uint crc)
		{
			return new WWW(url);
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public override bool keepWaiting
		{
			get { return false; }
		}

		public string error { get; private set; }

		public AssetBundle assetBundle
		{
			get { return null; }
		}

		public void Dispose()
		{
		}
	}
}
