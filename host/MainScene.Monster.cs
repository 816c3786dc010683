using UnityEngine;

public static partial class MainScene
{
	/// <summary>
	/// The monster on the island (avatar, mood, behaviour states) and the closet with the avatar
	/// prefab of each species, in EvolutionController.MonsterModel order.
	/// </summary>
	static void BuildMonster()
	{
		Closet closet = new GameObject("Closet").AddComponent<Closet>();
		closet.Avatars = new[] { Resources.Load<GameObject>("Avatars/amoeba"), Resources.Load<GameObject>("Avatars/mini") };

		GameObject monster = new GameObject("monster");
		MonsterAvatarController avatar = monster.AddComponent<MonsterAvatarController>();
		avatar.MonsterCloset = closet;
		avatar.moodController = monster.AddComponent<MonsterMoodController>();
		monster.AddComponent<MonsterStateController>();
		monster.AddComponent<InteractionController>();
		avatar.Screen = new GameObject("EvolutionScreen");
		avatar.Screen.SetActive(false);
	}
}
