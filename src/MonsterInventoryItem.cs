using UnityEngine;

/// <summary>
/// An owned customizer item in GlobalDispatcher.parse.monsterInventory: its asset, whether it is
/// worn, its instance on the avatar (null until built) and whether it is only being previewed.
/// </summary>
public class MonsterInventoryItem
{
	public ParseMonsterAsset itemModel;
	public bool isCurrentlyUsed;
	public GameObject instantiatedAsset;
	public bool isPreview;
}
