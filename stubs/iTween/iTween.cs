// Stand-in for iTween: RotateTo only, as an iTween component on the target that turns it in game time (ease is not applied: linear).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	private Vector3 from;
	private Vector3 to;
	private float time;
	private float elapsed;
	private bool pingPong;

	/// <summary>Turns target to the euler angles "x", "y", "z" given (others kept) over "time" seconds; "loopType" "pingPong" goes back and forth.</summary>
	public static void RotateTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.eulerAngles;
		tween.to = new Vector3(Angle(args, "x", tween.from.x), Angle(args, "y", tween.from.y), Angle(args, "z", tween.from.z));
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.pingPong = "pingPong".Equals(args["loopType"] as string, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>Pairs of key, value into a Hashtable.</summary>
	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	private static float Angle(Hashtable args, string key, float current)
	{
		return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : current;
	}

	private void Update()
	{
		elapsed += Time.deltaTime;
		float t = time <= 0f ? 1f : elapsed / time;
		if (pingPong)
		{
			// 0..1 then back 1..0, and again.
			t %= 2f;
			t = t > 1f ? 2f - t : t;
		}
		else if (t >= 1f)
		{
			t = 1f;
			Destroy(this);
		}
		transform.eulerAngles = new Vector3(Turn(from.x, to.x, t), Turn(from.y, to.y, t), Turn(from.z, to.z, t));
	}

	private static float Turn(float a, float b, float t)
	{
		float d = (b - a) % 360f;
		d = d > 180f ? d - 360f : d < -180f ? d + 360f : d;
		return a + d * t;
	}
}
