// Stand-in for the game's asset types (Cute) and its resource loader (Cute.Toolbox).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Cute
{
	public class AssetObject
	{
		public string path;
		public Object obj;

		public AssetObject(string path, Object obj)
		{
			this.path = path;
			this.obj = obj;
		}
	}

	public class AssetBundleObject
	{
		public AssetBundle assetBundle;
		public List<AssetObject> objectArray;
	}
}

namespace Cute.Toolbox
{
	public static class ResourcesManager
	{
		/// <summary>
		/// The game's asset bundle dictionary, the one the host hands to the add-on.
		/// </summary>
		public static Dictionary<string, AssetBundleObject> AssetBundles = new Dictionary<string, AssetBundleObject>();
		/// <summary>
		/// Where the host keeps the game's text resources, one file per resource name.
		/// </summary>
		public static string TextFolder;

		public static Object LoadObject(string name, bool isServerResources, bool isIfFindLoad)
		{
			return LoadObject<Object>(name, isServerResources, isIfFindLoad);
		}

		/// <summary>
		/// Looks the name up in the asset bundles, then in the text folder; else a blank
		/// placeholder named after it.
		/// </summary>
		public static T LoadObject<T>(string name, bool isServerResources, bool isIfFindLoad) where T : Object, new()
		{
			AssetBundleObject bundle;
			if (AssetBundles.TryGetValue(name, out bundle))
			{
				T found = bundle.objectArray.Select(o => o.obj).OfType<T>().FirstOrDefault();
				if (found != null)
				{
					return found;
				}
			}
			if (TextFolder != null && File.Exists(Path.Combine(TextFolder, name)) && typeof(T).IsAssignableFrom(typeof(TextAsset)))
			{
				return (T)(Object)new TextAsset(File.ReadAllText(Path.Combine(TextFolder, name))) { name = name };
			}
			return new T { name = name };
		}
	}
}
