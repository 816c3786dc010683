/// <summary>
/// The customizer's closet view of the monster's inventory.
/// </summary>
public static class ClosetViewController
{
	/// <summary>
	/// The inventory entry for the asset, or null when it is not in the inventory.
	/// </summary>
	public static MonsterInventoryItem CheckInventory(string assetObjectId)
	{
		return GlobalDispatcher.parse.monsterInventory.Find(item => item.itemModel.ObjectId == assetObjectId);
	}
}
