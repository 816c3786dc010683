/*
 * Lets each of Target's public methods be triggered from the inspector. The fields under each
 * header are that call's arguments, and the bool below them acts as a button. Update polls the
 * buttons every frame, clears each one it finds set, and makes the matching call.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestKeyQuestScreen : MonoBehaviour
{
	public KeyQuestScreen Target;

	[Header("SetScreenInformation()")]
	public string ScreenSquadName;
	public int ScreenMemberCount;
	public string ScreenEndTime;
	public int ScreenGoal;

	public bool SetScreenInformationNow;

	[Header("UpdateEndTime()")]
	public string EndTime;
	public bool UpdateEndTimeNow;

	[Header("SetMemberInformation()")]
	public string MemberName;
	public Image MemberImage;
	public int MemberPosition;

	public bool SetMemberInformationNow;

	[Header("UpdateSingleMemberProgress()")]
	public int SingleMemberPosition;
	/// <summary>
	/// Unity applies Range to each element when it is placed on an array.
	/// </summary>
	[Range(0, 1f)]
	public float IndividualProgress;

	public bool UpdateSingleMemberProgressNow;

	[Range(0, 1f)]
	[Header("UpdateAllMembersProgress()")]
	public float[] AllMembersProgress;

	public bool UpdateAllMembersProgressNow;

	[Header("SetNumberOfPlayers()")]
	public int NumberOfPlayers;

	public bool SetNumberOfPlayersNow;

	/// <summary>
	/// When several buttons are ticked in the same frame, the calls run in the order written below.
	/// </summary>
	void Update()
	{
		if (SetScreenInformationNow)
		{
			// Each flag is cleared before its call, so an exception in Target does not make the
			// call repeat every frame.
			SetScreenInformationNow = false;
			
			Target.SetScreenInformation(ScreenSquadName, ScreenMemberCount, ScreenEndTime, ScreenGoal);
		}

		if (UpdateEndTimeNow)
		{
			UpdateEndTimeNow = false;

			Target.UpdateEndTime(EndTime);
		}

		if (SetMemberInformationNow)
		{
			SetMemberInformationNow = false;

			Target.SetMemberInformation(MemberName, MemberPosition);
		}

		if (UpdateSingleMemberProgressNow)
		{
			UpdateSingleMemberProgressNow = false;

			Target.UpdateSingleMemberProgress(SingleMemberPosition, IndividualProgress);
		}

		if (UpdateAllMembersProgressNow)
		{
			UpdateAllMembersProgressNow = false;

			Target.UpdateAllMembersProgress(AllMembersProgress);
		}

		if (SetNumberOfPlayersNow)
		{
			SetNumberOfPlayersNow = false;

			Target.SetNumberOfPlayers(NumberOfPlayers);
		}
	}
}
