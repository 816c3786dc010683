/*
 * Typed properties over the monster row's keys. Name and Model can be read back, while Active,
 * User and EquippedAssets can only be written.
 */
using System.Collections.Generic;
using Parse;

/// <summary>
/// A player's monster on Parse. Its "user" points to the owning account.
/// </summary>
[ParseClassName("Monsters")]
public class ParseMonsterObject : ParseObject
{
	public string Name
	{
		get { return ContainsKey("name") ? this["name"] as string : null; }
		set { this["name"] = value; }
	}

	public EvolutionController.MonsterModel Model
	{
		// Model is stored as its int value, so a stored 1 reads as MINI, and a row with no "model"
		// key reads as AMOEBA.
		get { return ContainsKey("model") ? (EvolutionController.MonsterModel)Get<int>("model") : EvolutionController.MonsterModel.AMOEBA; }
		set { this["model"] = (int)value; }
	}

	public bool Active
	{
		set { this["active"] = value; }
	}

	public ParseUserObject User
	{
		set { this["user"] = value; }
	}

	public List<ParseMonsterAsset> EquippedAssets
	{
		set { this["equippedAssets"] = value; }
	}
}
