using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;

/// <summary>
/// The monster's wardrobe: an avatar body per species, and the customizer items ("MonsterAssets")
/// fetched from Parse when the closet starts, with their prefabs from their asset bundles.
/// </summary>
public class Closet : SA_Singleton<Closet>
{
	public static event Action OnClosetAssetsFetched;

	public static List<ParseMonsterAsset> CustomizerItems = new List<ParseMonsterAsset>();

	public static bool CustomizerItemsDownloaded { get; private set; }

	/// <summary>
	/// Asset-bundle prefabs by asset name, filled by ParseAssetBundleExtractor.
	/// </summary>
	public static Dictionary<string, GameObject> ItemNameToGameObjectMap = new Dictionary<string, GameObject>();

	/// <summary>
	/// Avatar prefabs in EvolutionController.MonsterModel order.
	/// </summary>
	public GameObject[] Avatars = new GameObject[0];

	void Start()
	{
		ParseCloudController.ParseQueryWithCallback(new ParseQuery<ParseMonsterAsset>(), t =>
		{
			CustomizerItems = t.Result.ToList();
			// Each item's prefab comes in an asset bundle: its "assetBundle" file, by "version".
			ParseAssetBundleExtractor bundles = new ParseAssetBundleExtractor();
			foreach (ParseMonsterAsset item in CustomizerItems.Where(item => item.ContainsKey("assetBundle")))
			{
				bundles.AddToDownloadQueue((item["assetBundle"] as ParseFile).Url.ToString(), item.modelName, item.ContainsKey("version") ? item.Get<int>("version") : 0, 0);
			}
			CustomizerItemsDownloaded = true;
			if (OnClosetAssetsFetched != null)
			{
				OnClosetAssetsFetched();
			}
		});
	}

	/// <summary>
	/// The fetched items with those ids; ids of items not fetched (yet) are left out.
	/// </summary>
	public List<ParseMonsterAsset> ConvertObjectIdsToParseMonsterAssets(List<string> objectIds)
	{
		return CustomizerItems.Where(asset => objectIds.Contains(asset.ObjectId)).ToList();
	}

	/// <summary>
	/// The avatar prefab for the species, or null when the closet has none.
	/// </summary>
	public GameObject GetAvatar(EvolutionController.MonsterModel model)
	{
		return (int)model < Avatars.Length ? Avatars[(int)model] : null;
	}
}
