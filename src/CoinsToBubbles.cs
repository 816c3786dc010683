using UnityEngine;

/// <summary>
/// Coins to bubbles calculates the distribution of coins for each bubble based off the total value of the reward
/// and the number of bubbles given from that reward.
/// </summary>
public static class CoinsToBubbles 
{
	/// <summary>
	/// Returns an array of integers with the same lenght as the number of bubbles requested as input.
	/// The reward passed in is distributed across the bubbles using harmonic
	/// weights
	/// </summary>
	/// <returns>The distribution.</returns>
	/// <param name="reward">Reward.</param>
	/// <param name="bubbles">Bubbles.</param>
	public static int[] CalculateDistribution(int reward, int bubbles){
		// bubbles must be non-negative; with zero bubbles an empty array returns and the coins are
		// dropped.
		int[] ret = new int[bubbles]; //Where to store the ouput values
		float weightSum = 0; //The sum of weights used in algorithm
		
		//Calculate the weight sum for the harmonic series with n = bubbles
		//For formula see http://en.wikipedia.org/wiki/Harmonic_series_(mathematics)
		for (int i=1; i<=bubbles; i++){
			weightSum += (100f/i);
		}
		
		int sum = 0; //The sum of the calculated reward values
		int value = 0; //value of a single wedge
		
		//Iterate the number of bubbles and calculate the value of 
		for (int i=1; i<=bubbles; i++) 
		{
			//First we calculate each value as a fraction of the reward
			//100/i/weightsum gives normalized taper percentage

			value = (int)Mathf.Ceil(reward * ((100f/i)/weightSum));	

			//Our wedge value, or the first or each value with a taper, which is then
			ret[i-1] = value;
			
			//Increment our sum by this proportion
			sum += value; 
		}
		
		//Adjust any excess generated with rounding
		//by iterating over all bubbles and removing any overages
		//we start from the end so we don't take any coins from
		//the first few big rewards

		for (int i=bubbles-1; sum != reward && i>=0; i--) 
		{
			if (ret[i] > 0){
				ret[i]--;
				sum --;
			}
		}

		return ret;
	}
}
