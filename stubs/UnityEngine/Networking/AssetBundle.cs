// Stand-in for Unity's UnityEngine.AssetBundle, CachedAssetBundle and Hash128: no asset bundle is
// ever loaded here, so a bundle holds nothing and finds nothing.
namespace UnityEngine
{
	public class AssetBundle
	{
		AssetBundle()
		{
		}

		public bool Contains(string name)
		{
			return false;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}

		public Object[] LoadAllAssets()
		{
			return new Object[0];
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public struct Hash128
	{
		public static Hash128 Parse(string hashString)
		{
			return new Hash128();
		}
	}

	public struct CachedAssetBundle
	{
		public CachedAssetBundle(string name, Hash128 hash)
		{
		}
	}
}
