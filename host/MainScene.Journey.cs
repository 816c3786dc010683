/*
 * Builds the journey's part of the main scene: the map panel with one balloon per world and a
 * cloud set for every world after the first, the journey event listener, and the gate with its
 * door, effects, five key slots and the five gems that fly to them. Part makes each child object,
 * and OnPath puts a mover on a gem or sparkle and a path beside it. Private fields are wired
 * through SetField as the inspector would.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// The journey's objects: the map panel (MapController, a balloon per world for ETABalloonView,
	/// the cloud sets over worlds 1 to 4 for CloudView), the journey log listener, and the gate
	/// (GateActionsController) with its door, effects, key slots and the gems that fly to them.
	/// </summary>
	static void BuildJourney()
	{
		GameObject map = new GameObject("PodSummaryAndMapPanel", typeof(MapController));
		ETABalloon[] balloons = new ETABalloon[JourneyController.NumberOfWorlds];
		// World 0 has no clouds, so cloud set i goes at index i - 1; with five worlds, Clouds1 to
		// Clouds4 fill indices 0 to 3.
		Animator[] clouds = new Animator[balloons.Length - 1];
		for (int i = 0; i < balloons.Length; i++)
		{
			balloons[i] = Part(map, "ETABalloon" + i).AddComponent<ETABalloon>();
			balloons[i].Label = Part(balloons[i].gameObject, "Label").AddComponent<Text>();
			if (i > 0) clouds[i - 1] = Part(map, "Clouds" + i).AddComponent<Animator>();
		}
		SetField(map.AddComponent<ETABalloonView>(), "etaBalloons", balloons);
		SetField(map.AddComponent<CloudView>(), "cloudSets", clouds);
		new GameObject("JourneyEventListener", typeof(JourneyEventListener));

		GameObject gate = new GameObject("Gate");
		GameObject door = Part(gate, "Door");
		GateGFX gfx = Part(gate, "GateGFX").AddComponent<GateGFX>();
		gfx.sparkles1 = Part(gfx.gameObject, "Sparkles1").AddComponent<ParticleSystem>();
		gfx.sparkles2 = Part(gfx.gameObject, "Sparkles2").AddComponent<ParticleSystem>();
		gfx.planeAnimator = Part(gfx.gameObject, "Plane").AddComponent<Animator>();
		gfx.appearSfx = gfx.gameObject.AddComponent<AudioSource>();
		gfx.timeSequence = new float[] { 1f, 0.5f, 2f };
		GemsController gems = Part(gate, "Gems").AddComponent<GemsController>();
		// Gem i and key slot i are a pair: the gem's id is (Gem.GemId)i, and its effect and final
		// position are that slot's.
		Gem[] gemList = new Gem[5];
		GateGemFillEfect[] slots = new GateGemFillEfect[5];
		for (int i = 0; i < gemList.Length; i++)
		{
			GameObject slot = Part(gate, "KeySlot" + i, typeof(MeshRenderer), typeof(AudioSource));
			GameObject sparkles = OnPath(Part(slot, "Sparkles"), Part(slot, "SparklePath"));
			slots[i] = slot.AddComponent<GateGemFillEfect>();
			SetField(slots[i], "_sparkleEffect", sparkles);
			SetField(slots[i], "sparklesSFX", slot.GetComponent<AudioSource>());
			gemList[i] = OnPath(Part(gems.gameObject, ((Gem.GemId)i).ToString()), Part(gems.gameObject, "Path" + i)).AddComponent<Gem>();
			// The mover that OnPath just added is switched off, so the gem does not set out along
			// its path when it is built.
			gemList[i].GetComponent<MoveObjectAlongPath>().enabled = false;
			gemList[i].id = (Gem.GemId)i;
			gemList[i].effect = slots[i];
			gemList[i].finalPosition = slot.transform;
		}
		SetField(gems, "gems", gemList);
		// Listed in slot order, so entry i is the same transform as gem i's finalPosition.
		gems.finalPositions = System.Array.ConvertAll(slots, s => s.transform);

		GateActionsController actions = gate.AddComponent<GateActionsController>();
		SetField(actions, "gateGameObject", door);
		SetField(actions, "gemController", gems);
		SetField(actions, "_animator", door.AddComponent<Animator>());
		SetField(actions, "keySlots", slots);
		SetField(actions, "gateGFX", gfx);
		SetField(actions, "openDoorSFX", gate.AddComponent<AudioSource>());
	}

	/// <summary>
	/// Unlike Child, this child stays active; it keeps its local transform under the parent.
	/// </summary>
	static GameObject Part(GameObject parent, string name, params System.Type[] components)
	{
		GameObject child = new GameObject(name, components);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// <summary>
	/// Puts a WhiteCat path on pathObject and a driver along it, with its mover, on mover.
	/// </summary>
	static GameObject OnPath(GameObject mover, GameObject pathObject)
	{
		mover.AddComponent<MoveObjectAlongPath>().GetComponent<WhiteCat.PathDriver>().path = pathObject.AddComponent<WhiteCat.Path>();
		return mover;
	}
}
