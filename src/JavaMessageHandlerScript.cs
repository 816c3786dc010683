/*
 * Receives messages from native Java code as method calls on this component. Some are only logged,
 * while monster text, apple counts and coin counts are relayed through static actions.
 */
using UnityEngine;

public class JavaMessageHandlerScript : MonoBehaviour
{
	/// <summary>
	/// Each action starts as an empty delegate, so raising it with no subscribers does nothing
	/// instead of throwing.
	/// </summary>
	public static System.Action<string> OnMonsterMessage = delegate {};
	public static System.Action<int>    OnAppleCountUpdate = delegate {};
	public static System.Action<int>    OnUpdateCoins = delegate {};


	public void MonsterMessageHandler(string message)
	{
		Debug.Log("Monster Message: " + message);
		OnMonsterMessage(message);
	}

	public void EatAppleHandler()
	{
		GlobalDispatcher.ui.mainScreenButtons.leftButton.onButtonClicked();
	}

	public void WatchStartedHandler()
	{
		Debug.Log ("Watch starting up");
	}

	public void LifelogHandler(string message)
	{
		Debug.Log ("LifeLog Message: " + message);
	}

	public void HabitHandler(string message)
	{
		Debug.Log ("Habit Message: " + message);
	}
		
	public void UpdateAppleCount(string message)
	{
		// The count is echoed as monster text before the count event fires; non-numeric text
		// throws before either.
		int appleCount = int.Parse(message);
		OnMonsterMessage("Apples: " + appleCount);
		OnAppleCountUpdate(appleCount);
	}

	public void UpdateCoinCount(string message)
	{
		int coinCount = int.Parse(message);
		OnMonsterMessage("Coins: " + coinCount);
		OnUpdateCoins(coinCount);
	}


		
}
