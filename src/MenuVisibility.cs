using UnityEngine;
using DG.Tweening;

/// <summary>
/// Fades a menu panel in and out through its CanvasGroup and counts the menus that are open, so
/// pet interaction can wait while any menu covers the screen. The object stays active while
/// hidden, so subclasses keep listening for the events that show them. Showing a menu refreshes
/// the screens on it (IRefreshable).
/// </summary>
public class MenuVisibility : MonoBehaviour
{
	public float FadeDuration = 0.25f;

	public static int NumMenusVisible { get; private set; }

	private bool visible;

	protected virtual void Start()
	{
	}

	private CanvasGroup Group
	{
		get
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			return group != null ? group : gameObject.AddComponent<CanvasGroup>();
		}
	}

	public void ShowMenu()
	{
		if (visible)
		{
			return;
		}
		visible = true;
		NumMenusVisible++;
		Group.interactable = true;
		Group.blocksRaycasts = true;
		foreach (IRefreshable screen in GetComponentsInChildren<IRefreshable>())
		{
			screen.Refresh();
		}
		Group.DOFade(1f, FadeDuration).OnComplete(ShowComplete);
	}

	public void HideMenu()
	{
		if (!visible)
		{
			return;
		}
		visible = false;
		NumMenusVisible--;
		Group.interactable = false;
		Group.blocksRaycasts = false;
		Group.DOFade(0f, FadeDuration);
	}

	public bool IsVisible()
	{
		return visible;
	}

	/// <summary>
	/// Called once the menu has faded in.
	/// </summary>
	public virtual void ShowComplete()
	{
	}
}
