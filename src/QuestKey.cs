/// <summary>
/// The key a quest earns, one per gate. Saved by name, so names must not change.
/// </summary>
public enum QuestKey
{
	IceWorld,
	FruitForest,
	DinoBeach,
	AlienCity1,
	AlienCity2
}
