using UnityEngine;

/// <summary>
/// Sanity checks in the form new Assert(value).IsNotNull(). Like Unity's own assertions, a failed
/// check is logged as an error and the game goes on.
/// </summary>
public class Assert
{
	private object value;
	private string message;

	public Assert(object value) : this(value, string.Empty)
	{
	}

	public Assert(object value, string message)
	{
		this.value = value;
		this.message = message;
	}

	public void IsNotNull()
	{
		// A destroyed Unity object counts as null, as it does for Unity's own == operator.
		Check(value != null && !(value is Object && (Object)value == null), "is null");
	}

	public void IsTrue()
	{
		Check(value is bool && (bool)value, "is not true");
	}

	public void IsLessThan(int bound)
	{
		Check((int)value < bound, "is not less than " + bound);
	}

	public void IsLessThanOrEqualTo(int bound)
	{
		Check((int)value <= bound, "is not less than or equal to " + bound);
	}

	private void Check(bool condition, string failure)
	{
		if (!condition)
		{
			Debug.LogError(string.Format("Assertion failed: {0} {1}. {2}", value, failure, message));
		}
	}
}
