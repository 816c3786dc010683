/// <summary>
/// The gates in front of the worlds; AlienCity has two, one per key.
/// </summary>
public enum Gate
{
	IceWorld,
	FruitForest,
	DinoBeach,
	AlienCity1,
	AlienCity2
}
