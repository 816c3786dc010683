/*
 * Owns the gems and starts them by id. PlayGemMovement indexes the array with the GemId value, so
 * the gems must be ordered blue, orange, green, red, yellow. Every gem is hidden on Start and
 * whenever the gate hides.
 */
using UnityEngine;

public class GemsController : MonoBehaviour {

	[SerializeField] private Gem[] gems;
	public Transform[] finalPositions;

	// Use this for initialization
	void Start () {
		HideAllGems();
	}

	public void HideAllGems()
	{
		for(int i = 0; i < gems.Length;i++)
		{
			gems[i].Hide();
		}
	}

	public void PlayGemMovement(Gem.GemId gem)
	{
		// Example: GemId.red is 3, so gems[3] starts moving.
		gems[(int)gem].Activate();
	}

	private void EndMovement(GameObject sender)
	{
		Gem gem = sender.GetComponent<Gem>();
		if (gem) 
		{
			sender.transform.position= finalPositions[(int)gem.id].position;

		}
	}

	/// <summary>
	/// Test Methods
	/// </summary>

	public void TestAllGems()
	{
		// The demo releases one gem every 2 s, in GemId order.
		Invoke("TestGem1",2f);
		Invoke("TestGem2",4f);
		Invoke("TestGem3",6f);
		Invoke("TestGem4",8f);
		Invoke("TestGem5",10f);
	}

	private void TestGem1()
	{
		PlayGemMovement(Gem.GemId.blue);
	}

	private void TestGem2()
	{
		PlayGemMovement(Gem.GemId.orange);
	}
	
	private void TestGem3()
	{
		PlayGemMovement(Gem.GemId.green);
	}
	
	private void TestGem4()
	{
		PlayGemMovement(Gem.GemId.red);
	}
	
	private void TestGem5()
	{
		PlayGemMovement(Gem.GemId.yellow);
	}
}
