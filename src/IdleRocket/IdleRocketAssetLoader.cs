/*
 * Declares an IdleRocket subclass of AssetBundleLoader that adds no members.
 */
using UnityEngine;
using Melnovia;

namespace IdleRocket
{
    public class IdleRocketAssetLoader : AssetBundleLoader
    {
    }
}
