/*
 * Draws group progress as a ring of visibleCount equal segments, one per member, with a total fill
 * and a percentage label. Init must run first: it shows only the first visibleCount segments,
 * spreads them evenly and activates the layout at index visibleCount - 1. Update then sums segment
 * progress each frame into the fill and text.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ProgressSegmentController : MonoBehaviour {

	[System.Serializable]
	public class UserLayout {
		public GameObject layoutGameObject;
		public QuestUserInfo[] users;
	}
	
	public int visibleCount;
	public CircleSegment[] segments;
	public Image totalProgressImage;
	public Text percentageText;
	public UserLayout[] layouts;

	void Update () {
		float total = 0;
		for (int i = 0; i < visibleCount; i++) {
			float currentProgress = segments [i].GetProgress ();
			total += currentProgress;
		}

		totalProgressImage.fillAmount = total;
		UpdateMainProgressText (total);
	}

	public void Init () {
		SetUpProgressCircleSegments ();

		for (int i = 0; i < layouts.Length; i++) {
			layouts [i].layoutGameObject.SetActive (false);
		}

		layouts [visibleCount - 1].layoutGameObject.SetActive (true);
	}

	private void SetUpProgressCircleSegments () {
		float segmentProgressMax = 1f / visibleCount;

		// Hide segments that are not visible
		for (int i = 0; i < segments.Length; i++) {
			segments [i].gameObject.SetActive (i < visibleCount);
		}

		// Spread out segments
		float perSegmentAngle = 360f / visibleCount;
		// With visibleCount 4, segments start at 0, 90, 180 and 270 degrees, and each is given a
		// 0.25 share.
		float currentAngle = 0;
		for (int i = 0; i < visibleCount; i++) {
			segments [i].Initialize (currentAngle, segmentProgressMax);
			currentAngle += perSegmentAngle;
		}
	}

	public void UpdateMemberProgress(int userIndex, float progress) {
		segments [userIndex].SetProgress (progress);
	}

	private void UpdateMainProgressText (float total) {
		// The cast truncates, so a total of 0.456 shows 45%.
		int percent = (int)(total * 100);
		percentageText.text = percent.ToString () + "%";
	}

	public void UpdateMemberInformation(int userIndex, string userName) {
		// Indexes past the active layout's user slots are ignored.
		if (userIndex < layouts [visibleCount - 1].users.Length) {
			layouts [visibleCount - 1].users [userIndex].UpdateInfo (userName);
		}
	}
}
