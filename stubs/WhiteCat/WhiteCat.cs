// Stand-in for the WhiteCat path tool: a path is only its length; the driver's location runs along it.
using System;
using UnityEngine;

namespace WhiteCat
{
	public class Path : MonoBehaviour
	{
		/// <summary>Stand-in: the path's length in location units.</summary>
		public float length = 1f;
	}

	public class PathDriver : MonoBehaviour
	{
		public Path path;

		/// <summary>Distance along the path (0 = start).</summary>
		public float location { get; set; }
	}
}

/// <summary>WhiteCat's sample mover: drives the PathDriver's location at speed; raises EndMotion once on reaching the path's end.</summary>
[RequireComponent(typeof(WhiteCat.PathDriver))]
public class MoveObjectAlongPath : MonoBehaviour
{
	public float speed = 1f;
	public event Action<GameObject> EndMotion;

	private WhiteCat.PathDriver driver;
	private bool ended;

	private void Update()
	{
		if (driver == null) driver = GetComponent<WhiteCat.PathDriver>();
		float length = driver.path != null ? driver.path.length : 1f;
		if (driver.location < length)
		{
			ended = false;
			driver.location = Mathf.Min(length, driver.location + speed * Time.deltaTime);
		}
		if (driver.location >= length && !ended)
		{
			ended = true;
			EndMotion?.Invoke(gameObject);
		}
	}
}
