// Stand-in for Unity's UnityEngine.Resources: TextAssets from Resources/<path>.json|.txt beside the build, blank placeholders for other assets.
namespace UnityEngine
{
    using System;
    using System.IO;

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                foreach (string extension in new[] { ".json", ".txt" })
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
                    if (File.Exists(file))
                    {
                        return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                    }
                }
                return null;
            }
            // Any other type gets a new blank object named after the path, even when no asset
            // exists there, whereas Unity returns null.
            Object placeholder;
            if (systemTypeInstance == typeof(GameObject))
            {
                placeholder = new GameObject(Path.GetFileName(path), true);
            }
            else
            {
                placeholder = (Object)Activator.CreateInstance(systemTypeInstance, true);
            }
            placeholder.name = Path.GetFileName(path);
            return placeholder;
        }
    }
}
