using UnityEngine;

/// <summary>
/// The monster's evolution. The tutorial holds it back (okayToEvolve false) until it has finished.
/// </summary>
public class EvolutionController : MonoBehaviour
{
	/// <summary>
	/// The monster's species, saved by number: AMOEBA (0) is every new monster's, MINI the form it
	/// becomes first (MonsterAvatarController.TransformAvatar).
	/// </summary>
	public enum MonsterModel
	{
		AMOEBA,
		MINI
	}

	public bool okayToEvolve = true;
}
