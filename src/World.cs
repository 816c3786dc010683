/// <summary>
/// The five worlds of the journey, in travel order; the value is the world's index.
/// </summary>
public enum World
{
	FriendlyPasture = 0,
	IceWorld = 1,
	FruitForest = 2,
	DinoBeach = 3,
	AlienCity = 4
}
