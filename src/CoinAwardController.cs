/*
 * Shows coin and apple awards flying from popped bubbles to the counter, and keeps the on-screen
 * coin total in step with the user model. A coin award spawns a big coin labelled with its value
 * and tweens it to the counter. On completion it adds the value to uncountedCoins, which Update
 * drains every 0.1 seconds by starting one coroutine per coin that increments the label and
 * CoinCount. Apples tween to their target, then fade and grow before being destroyed.
 * doMonsterReward splits coin totals across bubbles and raises award events for the bubble system.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;
using Holoville.HOTween;

public class CoinAwardController : MonoBehaviour
{
	
	[SerializeField]
	private Text TotalCoinsLabel;
	public GameObject bigCoinSprite;
	public GameObject littleCoinSprite;
	public GameObject appleSprite;
	[SerializeField]
	public RectTransform tweenEndTarget;
	[SerializeField]
	public RectTransform appleTweenEndTarget;

	private int uncountedCoins;
	private Dictionary<GameObject,int> coinObjectToValueMap = new Dictionary<GameObject,int>();
	private float previousCheckedTime;
	private float timeToCheckForUpdatingCoins = 0.1f;
	
	private float coinTimeToTween = 0.52f;
	private float littleCoinDelayValue = 0.1f;
	private float coinAwardFadeTime = 0.2f;
	
	void Start()
	{
		GlobalDispatcher.ui.bubbleSystem.showAppleAward += onShowAppleAward;
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward += doMonsterReward;
		GlobalDispatcher.ui.bubbleSystem.showCoinCounter += onShowCoinCounter;
		GlobalDispatcher.ui.bubbleSystem.showCoinAward += onShowCoinAward;

		UserModel.CurrentUser.PropertyChanged += updateCoinValue;
		previousCheckedTime = Time.time;
	}

	void OnDestroy()
	{
		GlobalDispatcher.ui.bubbleSystem.showAppleAward -= onShowAppleAward;
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward -= doMonsterReward;
		GlobalDispatcher.ui.bubbleSystem.showCoinCounter -= onShowCoinCounter;
		GlobalDispatcher.ui.bubbleSystem.showCoinAward -= onShowCoinAward;

		UserModel.CurrentUser.PropertyChanged -= updateCoinValue;
	}

	void updateCoinValue(object changedObject, System.ComponentModel.PropertyChangedEventArgs propertyChanged)
	{
		UserModel user = changedObject as UserModel;
		int newCoinAmount = user.CoinCount;
		// The "#" format prints nothing for 0, so a zero total gives an empty label, which the
		// check below replaces with "0". 1234567 gives "1,234,567" with the current culture's
		// separator.
		TotalCoinsLabel.text = newCoinAmount.ToString("###,###,###");

		if (TotalCoinsLabel.text == string.Empty ||
			TotalCoinsLabel.text == " ") {
			TotalCoinsLabel.text = "0";
		}
		WearMessageHelper.SyncCoins(newCoinAmount);
	}
	
	void onShowCoinCounter()
	{
		gameObject.SetActive(true);
	}
	
	void onShowAppleAward(int apples, Vector3 pos)
	{
		GameObject apple = Instantiate(appleSprite);
		// Apples are parented under the coin target but fly to appleTweenEndTarget.
		apple.transform.SetParent(tweenEndTarget.transform);
		apple.transform.position = pos;
		apple.transform.localScale = Vector3.one;
		HOTween.To(apple.transform, coinTimeToTween, 
					new TweenParms()
					.Prop("position", appleTweenEndTarget.position)
					.OnComplete(fadeInCompleteApple, new object[]{apple}));

		GlobalDispatcher.ui.mainScreenButtons.leftButton.addLeftButtonCounter(1);
		
	}
	public void fadeInCompleteApple(TweenEvent evt)
	{
		
		GameObject apple = evt.parms[0] as GameObject;
		HOTween.To(apple.transform, coinTimeToTween,
		           new TweenParms().Prop("position", appleTweenEndTarget.position)
		           .OnComplete(growEffectApple, new object[]{apple}));
	}
	public void growEffectApple(TweenEvent evt){
		GameObject apple = (GameObject)evt.parms[0];
		// The fade to alpha 0 and the grow to 1.25 scale run in parallel over 0.2 seconds; the
		// object is destroyed when the fade completes.
		HOTween.To(apple.GetComponent<Image>(), 
		           coinAwardFadeTime, 
		           new TweenParms().Prop("alpha", 0)
		           .OnComplete(killEffectApple, new object[]{apple}));
		
		HOTween.To(apple.transform, 
		           coinAwardFadeTime, 
		           new TweenParms().Prop("localScale", (Vector3.one*1.25f)));
	}
	public void killEffectApple(TweenEvent evt){
		Destroy((GameObject)evt.parms[0]);
	}

	void onShowCoinAward(int value, Vector3 poppedBubblePos)
	{
		GameObject bigCoin = Instantiate(bigCoinSprite,
			Camera.main.WorldToViewportPoint(poppedBubblePos),
			Quaternion.identity);
				
		bigCoin.transform.SetParent(tweenEndTarget);
		bigCoin.transform.localScale = Vector3.one;
		
		Text text = bigCoin.transform.GetChild(0).GetComponent<Text>();
		text.text = value.ToString();
		
		// Each big coin is a new object, so its key is unique; killEffect reads the value back
		// through this map.
		coinObjectToValueMap.Add(bigCoin,value);
		HOTween.To(bigCoin.transform, coinTimeToTween,
		           new TweenParms().Prop("position", tweenEndTarget.position)
		           .OnComplete(killEffect, new object[]{bigCoin, new GameObject[0]}));
	}
	
	IEnumerator DoCoinRewardMagic(int value, GameObject coin)
	{
		if (coin.transform.position != tweenEndTarget.position)
		{
			coin.transform.position = tweenEndTarget.position;
			yield return new WaitForEndOfFrame();
		}
	}
	public void fadeInComplete(TweenEvent evt)
	{
	
		GameObject bigCoin = evt.parms[0] as GameObject;
		int value = coinObjectToValueMap[(GameObject)evt.parms[0]];
		
		// Creates one little coin per unit of value, each starting a step later: a value of 3
		// gives delays of 0.1, 0.2 and 0.3 seconds.
		GameObject[] littleCoins = new GameObject[value];
		
		for (int i = 0; i < value; i++) 
		{
			littleCoins[i] = Instantiate(littleCoinSprite);	
			littleCoins[i].transform.SetParent(tweenEndTarget.transform);

			littleCoins[i].transform.position = bigCoin.transform.position;

			littleCoins[i].transform.localScale = Vector3.one;
			HOTween.To(littleCoins[i].transform, coinTimeToTween,
			           new TweenParms()
			           .Prop("position", tweenEndTarget.transform.position)
			           .Delay(littleCoinDelayValue * (i + 1)));
		}
	}
	public void fadeInComplete(GameObject bigCoin)
	{
	
	}
	public void growEffect(TweenEvent evt){
	}
	public void killEffect(TweenEvent evt){
		
		// Only records the value here; Update turns it into per-coin increments.
		uncountedCoins += coinObjectToValueMap[(GameObject)evt.parms[0]];
		Destroy((GameObject)evt.parms[0]);
		GameObject[] littles = evt.parms[1] as GameObject[];
		
		for (int i = littles.Length - 1; i > -1; i--) 
		{
			Destroy(littles[i]);
		}
	}
	
	void Update()
	{
		// Runs at most about every 0.1 seconds, starting one counting coroutine per coin gathered
		// since the last run.
		if (Time.time > (previousCheckedTime + timeToCheckForUpdatingCoins)) 
		{
			previousCheckedTime = Time.time;
			for (int i = 0; i < uncountedCoins; i++){
				StartCoroutine(waitThenUpdateCoin(i));
			}
			uncountedCoins = 0;
		}
		
	}

	IEnumerator waitThenUpdateCoin(int coinTurn)
	{		
		// The first 7 coins are spread out by their turn times the coin sound's length times a
		// random 0.3 to 1. Turn 0 waits nothing, and turn 7 and later update at once.
		if (coinTurn < 7) {
			yield return new WaitForSeconds (coinTurn * (SoundManager.Get ().getSfxByName ("Coin").length*Random.Range(.3f,1f)));
		}
				
		// Parses the label instead of CoinCount, relying on the label keeping the
		// thousands-separated format written above.
		int currentTotalCoinValue = int.Parse(TotalCoinsLabel.text, NumberStyles.AllowThousands) + 1;
		TotalCoinsLabel.text = currentTotalCoinValue.ToString("###,###,###");
		UserModel.CurrentUser.CoinCount++;
		
		SoundManager.Get().playSfx("Coin");
	}
	
	private void doMonsterReward(string rewardMessage, int totalCoins, int totalApples)
	{
		if (totalCoins > 0)
		{
			//Convert total reward amount to an array of coin rewards, one for each bubble
			int[] coins = CoinsToBubbles.CalculateDistribution(
				totalCoins, 
				Random.Range(BubblesSystem.bubbleMinAward, BubblesSystem.bubbleMaxAwardBatch + 1)
			);
			GlobalDispatcher.ui.bubbleSystem.onAwardBubblesArray(coins);
			WearMessageHelper.AwardCoins (totalCoins);
		} else
		{
			//Alternatively (or surprise the user) let it drop out of the top with no value
			GlobalDispatcher.ui.bubbleSystem.onAwardBubbles(Random.Range(BubblesSystem.bubbleMinAward,BubblesSystem.bubbleMaxAwardBatch+1));
		}

		if (totalApples > 0){
			GlobalDispatcher.ui.bubbleSystem.awardAppleBubbles(totalApples);
		}
		// A single-argument message, so its display time follows from the text length.
		GlobalDispatcher.ui.dialog.showGenericDialog(new BubbleMessageObject(rewardMessage));
	}
}
