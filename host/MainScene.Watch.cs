using UnityEngine;

public static partial class MainScene
{
	/// <summary>
	/// The receiver of the watch's native callbacks (UnitySendMessage to this object by name).
	/// </summary>
	static void BuildWatch()
	{
		new GameObject("JavaMessageHandlerScript").AddComponent<JavaMessageHandlerScript>();
	}
}
