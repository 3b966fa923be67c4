/*
 * Loads Unity asset bundles in coroutines and serves sprites, audio clips and text assets from
 * them through static lookups. Awake indexes the sprites of the SpriteSheets atlases under
 * path-like keys, so LoadSprite checks that index before it searches any bundle. AddAssetBundle
 * builds a streaming-assets or https URL, marks the bundle name as pending and starts
 * downloadAssetBundle. That coroutine replaces any bundle already held under the same name, then
 * clears the pending mark whether the download worked or not. All bundle and sprite state is
 * static, so every instance of every subclass shares it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

namespace Melnovia
{
	public abstract class AssetBundleLoader : MonoBehaviour
	{
		public enum LocationType
		{
			StreamingAssets,
			Remote
		}

		/// <summary>
		/// Counts how many held bundles were replaced by a later download under the same name; a
		/// bundle's first load doesn't change it.
		/// </summary>
		public static int AssetsVersion { get; private set; }

		public SpriteAtlas[] SpriteSheets;
		/// <summary>
		/// True once every requested bundle has finished its coroutine, failed downloads included;
		/// also true before any bundle was requested.
		/// </summary>
		public static bool AreAllBundlesLoaded { get { return notYetLoadedBundles.Count == 0; } }
		private static Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
		private static List<string> notYetLoadedBundles = new List<string>();
		/// <summary>
		/// Keys are built in Awake from the atlas and sprite names, so LoadSprite callers must pass
		/// exactly that form.
		/// </summary>
		private static Dictionary<string, Sprite> spritesLoadedFromAtlas = new Dictionary<string, Sprite>();

		protected void Awake()
		{
			for (int i=0; i< SpriteSheets.Length; i++)
			{
				var atlas = SpriteSheets[i];

				var sprites = new Sprite[atlas.spriteCount];
				int spriteCount = atlas.GetSprites(sprites);

				// Example: atlas "UIAtlas" gives the prefix "Assets/UI-", and a sprite named
				// "Button(Clone)" then gets the key "Assets/UI-Button.png".
				string namePattern = "Assets/" + atlas.name.Replace("Atlas", string.Empty)+ "-";

				for (int j=0;j < spriteCount;j++)
				{
					Sprite sprite = sprites[j];
					string imagePath = namePattern + sprite.name.Replace("(Clone)", ".png");
					// Dictionary.Add throws if the key is already present, for example when two
					// atlases yield the same path or Awake runs on a second instance, because the
					// dictionary is static.
					spritesLoadedFromAtlas.Add(imagePath, sprite);
				}

			}
		}
		
		private WWW loadAssetBundle(string bundleName, string path, string hash, uint crc)
		{
			// With no hash the bundle is fetched directly with no caching. With a hash, Unity's
			// cache is keyed by bundle name and parsed hash, and crc is passed along for the
			// download check.
			if (string.IsNullOrEmpty(hash))
			{
				// Load without hash
				return new WWW(path);
			}
			else
			{
				CachedAssetBundle cachedBundle = new CachedAssetBundle(bundleName, Hash128.Parse(hash));
				return WWW.LoadFromCacheOrDownload(path, cachedBundle, crc);


			}
		}
		
		IEnumerator downloadAssetBundle(string bundleName, string path, string hash, uint crc)
		{
			Debug.Log("Downloading the asset bundle from " + path);
			// The using block disposes the WWW once the coroutine leaves it; by then the
			// AssetBundle reference is already stored in the dictionary.
			using (WWW www = loadAssetBundle(bundleName, path, hash, crc))
			{
				yield return www;
				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogError("WWW download had an error: " + www.error + ", " + path);
				}
				else
				{
					if (assetBundles.ContainsKey(bundleName))
					{
						// The previous bundle is unloaded before the new one is read, as a bundle
						// with the same files can't be loaded while it is, so there is no fallback.
						assetBundles[bundleName].Unload(true);
						assetBundles.Remove(bundleName);
						// Bumped only on replacement, before the new bundle is known to be valid.
						AssetsVersion++;
					}

					// A request can end without an error and still hold no bundle; then the name
					// stays unregistered, and any earlier bundle under it has already been
					// unloaded above.
					if (www.assetBundle != null)
					{
						assetBundles[bundleName] = www.assetBundle;
					}
					else
					{ 
						Debug.LogError("WWW download error: No asset bundle loaded!" + path);
					}
				}
			}

			Debug.Log("Downloading asset bundle from " + path + " complete!");
			// Runs after success and after each logged failure, so a failed download still counts
			// as finished for AreAllBundlesLoaded.
			notYetLoadedBundles.Remove(bundleName);
		}

		public bool AddAssetBundle(string bundleName, LocationType locationType, string bundlePath, string hash = "", uint crc = 0)
		{
			string path;

			if (locationType == LocationType.StreamingAssets)
				path = System.IO.Path.Combine(Application.streamingAssetsPath, bundlePath);
			else
				path = "https://" + bundlePath;


			if (!notYetLoadedBundles.Contains(bundleName))
			{
				notYetLoadedBundles.Add(bundleName);
				StartCoroutine(downloadAssetBundle(bundleName, path, hash, crc));

				return true;
			}

			return false;
		}

		static AssetBundle findBundleForFile(string path)
		{
			// Returns the first held bundle that contains the path. Dictionary order is not
			// defined, so if two bundles hold the same path either one may be returned; returns
			// null when none does.
			foreach(AssetBundle bundle in assetBundles.Values)
			{
				if (bundle.Contains(path))
				{
					return bundle;
				}
			}
			return null;
		}

		public static Sprite LoadSprite(string path)
		{
			// An atlas sprite indexed in Awake takes precedence over a bundle sprite with the same
			// path.
			if (spritesLoadedFromAtlas.ContainsKey(path))
				return spritesLoadedFromAtlas[path];

			AssetBundle bundle = findBundleForFile(path);
			return bundle != null ? bundle.LoadAsset<Sprite>(path) : null;
		}



		public static AudioClip LoadAudioClip(string path)
		{
			AssetBundle bundle = findBundleForFile(path);
			return bundle != null ? bundle.LoadAsset<AudioClip>(path) : null;
		}

		public static TextAsset LoadTextAsset(string path)
		{
			AssetBundle bundle = findBundleForFile(path);
			return bundle != null ? bundle.LoadAsset<TextAsset>(path) : null;
		}
	}
}
