using System.Collections.Generic;
using Parse;

/// <summary>
/// A customizer item: the prefab it instantiates ("modelName"), the body mesh it hides when worn
/// ("replacesMesh", may be null) and whether it can be worn at all.
/// </summary>
[ParseClassName("MonsterAssets")]
public class ParseMonsterAsset : ParseProxyObject
{
	public string modelName
	{
		get { return ContainsKey("modelName") ? this["modelName"] as string : null; }
	}

	public string replacesMesh
	{
		get { return ContainsKey("replacesMesh") ? this["replacesMesh"] as string : null; }
	}

	/// <summary>
	/// The "assetBundle" file as the object cache keeps it (ParseProxyObject).
	/// </summary>
	public SerializedParseFile SerializedAssetBundle { get; set; }

	public bool IsItemWearable()
	{
		return ContainsKey("wearable") && Get<bool>("wearable");
	}

	/// <summary>
	/// Whether the current user's monster wears the asset.
	/// </summary>
	public static bool IsItemWorn(ParseMonsterAsset asset)
	{
		foreach (ParseMonsterAsset worn in UserModel.CurrentUser.Monster.EquippedAssets)
		{
			if (worn.ObjectId == asset.ObjectId)
			{
				return true;
			}
		}
		return false;
	}
}
