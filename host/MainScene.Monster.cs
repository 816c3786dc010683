using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// The monster on the island (avatar, mood, behaviour states) and the closet with the avatar
	/// prefab of each species, in EvolutionController.MonsterModel order. The monster's photo: the
	/// main camera's CameraTestClean with the corners it frames around the avatar, monstieTest with
	/// its canvas and preview, WebCamTest's image, and the photo button that tells UIEvents of its
	/// click.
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

		Transform leftTop = Part(monster, "PhotoLeftTop").transform, rightBottom = Part(monster, "PhotoRightBottom").transform;
		leftTop.localPosition = new Vector3(-2.5f, 2.5f, 0f);
		rightBottom.localPosition = new Vector3(2.5f, -2.5f, 0f);
		CameraTestClean snapper = GameObject.Find("Main Camera").AddComponent<CameraTestClean>();
		SetField(snapper, "leftTop", leftTop);
		SetField(snapper, "rightBottom", rightBottom);
		GameObject canvas = new GameObject("MonstieCanvas", typeof(Canvas));
		monstieTest monstie = canvas.AddComponent<monstieTest>();
		SetField(monstie, "monstieCanvas", canvas.GetComponent<Canvas>());
		SetField(monstie, "preview", Part(canvas, "Preview", typeof(RawImage)).GetComponent<RawImage>());
		RawImage renderTest = Part(canvas, "RenderTest", typeof(RawImage)).GetComponent<RawImage>();
		SetField(renderTest.gameObject.AddComponent<WebCamTest>(), "RenderTest", renderTest);
		Part(canvas, "MonstieButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => UIEvents.instance.OnMonstieClicked());
	}
}
