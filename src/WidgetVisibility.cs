/*
 * Slides a UI panel between shown and hidden pivot and anchored positions with DOTween, switching
 * an optional dismiss button and, if enabled, the monster's interaction. Deactivation is deferred:
 * the hide tween's completion sets a flag that LateUpdate acts on, and Show clears it, so a panel
 * reshown mid-hide stays active.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class WidgetVisibility : MonoBehaviour
{

	public RectTransform WidgetRect;
	public Vector2 ShowAnchoredPos;
	public Vector2 ShowPivot=new Vector2(0.5f,0.5f);
	public Vector2 HideAnchoredPos;
	public Vector2 HidePivot=new Vector2(0.5f,0.5f);
	public float Duration=0.1f;
	public bool HideAtStart=true;
	public Button DismissButton;
	public bool DeactivateOnHide=true;
	public bool PreventMonsterInteraction=true;

	private bool showing=false;
	private bool deactivateNextFrame=false;

	public bool Showing{
		get{
			return showing;
		}
		private set{
			showing=value;
		}
	}

	void Start()
	{
		if(HideAtStart)
		{
			WidgetRect.pivot=HidePivot;
			WidgetRect.anchoredPosition=HideAnchoredPos;
			if(DismissButton!=null)
			{
				DismissButton.interactable=false;
			}
			// Starting hidden skips the tween, so the flag is set directly and LateUpdate
			// deactivates the object on its first frame.
			deactivateNextFrame=DeactivateOnHide;
		}
	}

	public void Show()
	{
		// Activated first so the tweens and button run on a live object; a deactivation still
		// pending from an earlier hide is dropped.
		gameObject.SetActive(true);
		deactivateNextFrame=false;
		showing=true;
		if(PreventMonsterInteraction)
		{
			GlobalDispatcher.monster.to.disableInteraction();
		}
		DOTween.To(()=>WidgetRect.pivot, x=>WidgetRect.pivot=x, ShowPivot, Duration);
		WidgetRect.DOAnchorPos(ShowAnchoredPos,Duration);
		if(DismissButton!=null)
		{
			DismissButton.interactable=true;
		}
	}

	public void Hide()
	{
		showing=false;
		if(PreventMonsterInteraction)
		{
			GlobalDispatcher.monster.to.enableInteraction();
		}
		DOTween.To(()=>WidgetRect.pivot, x=>WidgetRect.pivot=x, HidePivot, Duration);
		WidgetRect.DOAnchorPos(HideAnchoredPos,Duration).OnComplete(HideComplete);
		if(DismissButton!=null)
		{
			DismissButton.interactable=false;
		}
	}

	public virtual void HideComplete()
	{
		// Checks showing again because Show may have been called while the hide tween was still
		// running.
		deactivateNextFrame=DeactivateOnHide&&!showing;
	}

	public void Toggle()
	{
		if(showing)
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	public bool IsVisible()
	{
		return showing;
	}

	void LateUpdate()
	{
		if(deactivateNextFrame)
		{
			// The flag is cleared first so a later reactivation doesn't get switched off again
			// straight away.
			deactivateNextFrame=false;
			gameObject.SetActive(false);
		}
	}
}
