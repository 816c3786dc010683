using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// The main camera, the bubble system with its spawn box and view area, and the coin counter
	/// with its coin and apple sprites.
	/// </summary>
	static void BuildRewards()
	{
		GameObject camera = new GameObject("Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 0f, -10f);

		BubblesSystem bubbles = new GameObject("BubblesSystem").AddComponent<BubblesSystem>();
		bubbles.ed_camera = camera.GetComponent<Camera>();
		bubbles.ed_spawnParent = bubbles.gameObject;
		bubbles.ed_bubblePrefab = Resources.Load<GameObject>("Bubble");
		bubbles.ed_bubblePrefab.GetComponent<BubbleParticle>().ed_explodeParticlePrefab = Resources.Load<GameObject>("BubblePop");
		bubbles.ed_spawnBox = new GameObject("BubbleSpawnBox", typeof(BoxCollider));
		bubbles.ed_spawnBox.GetComponent<BoxCollider>().size = new Vector3(6f, 4f, 1f);
		bubbles.ed_bubbleViewArea = new GameObject("BubbleViewArea", typeof(BoxCollider));
		bubbles.ed_bubbleViewArea.GetComponent<BoxCollider>().size = new Vector3(11f, 20f, 2f);
		bubbles.ed_bubbleViewArea.GetComponent<BoxCollider>().isTrigger = true;

		GameObject counter = new GameObject("CoinCounter");
		CoinAwardController coins = counter.AddComponent<CoinAwardController>();
		Text label = new GameObject("TotalCoinsLabel").AddComponent<Text>();
		label.transform.SetParent(counter.transform, false);
		label.text = "0";
		SetField(coins, "TotalCoinsLabel", label);
		coins.bigCoinSprite = Resources.Load<GameObject>("BigCoin");
		coins.tweenEndTarget = (RectTransform)counter.transform;
		// Awarded apples fly to the main screen's apple button (BuildTutorial makes it their target).
		coins.appleSprite = Resources.Load<GameObject>("AppleAward");
	}
}
