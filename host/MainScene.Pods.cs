/*
 * Builds the team UI in code. One shared PodDisclosurePanel is built first, since every mate slot
 * on both the team screen and the map summary opens it. Then come the team screen with its player
 * list, friend invite panel and key quest progress, the map panel's summary, and the step meter's
 * quest button and team meter. Objects are kept inactive while their fields are set and switched
 * on afterwards. BuildPods must run after the objects named PodSummaryAndMapPanel and
 * StepMeterButton exist and are active, since GameObject.Find sees only active objects and a null
 * result would throw here.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// The team and its key quests: the pod summary on the map panel (a tap opens the team screen),
	/// the team screen (PodDetailView, a menu) with its player list (rename and invite buttons, the
	/// friend invite panel), the key quest progress its KeyQuestScreenController switches to and the
	/// quest button; the pod mate detail every mate slot opens; the main screen's quest button in
	/// place of the step meter, and the team meter on the step meter.
	/// </summary>
	static void BuildPods()
	{
		// The mate detail panel comes first because MateSlots wires every slot on both screens to
		// it.
		PodDisclosurePanel mate = new GameObject("PodDisclosurePanel").AddComponent<PodDisclosurePanel>();
		mate.DisplayInner = Radial(mate.gameObject, "DisplayInner");
		mate.DisplayOuter = Radial(mate.gameObject, "DisplayOuter");
		mate.Name = Part(mate.gameObject, "Name").AddComponent<Text>();
		mate.Message = Part(mate.gameObject, "Message").AddComponent<Text>();
		mate.Thumbnail = Part(mate.gameObject, "Thumbnail").AddComponent<Image>();
		// Each PodButton call returns the Button, kept here where the panel needs it and ignored
		// for the close button.
		mate.TakePictureButton = PodButton(mate.gameObject, "TakePictureButton", mate.ClickTakePicture);
		mate.SendMessageButton = PodButton(mate.gameObject, "SendMessageButton", mate.ClickSendMessageButton);
		mate.EditButton = PodButton(mate.gameObject, "EditButton", mate.ClickEditName);
		PodButton(mate.gameObject, "CloseButton", mate.HideMenu);

		// Inactive while built, so the views' Awake finds their slots and fields as a scene's would.
		GameObject team = new GameObject("PodDetailView");
		team.SetActive(false);
		PodDetailView detail = team.AddComponent<PodDetailView>();
		SetField(detail, "TeamNameTextField", Part(team, "TeamName").AddComponent<Text>());
		PodButton(team, "CloseButton", detail.HideMenu);
		GameObject list = Part(team, "PlayerListPanel");
		// Adds GamePodController.MaxPodSize name slots to the player list.
		MateSlots(list, mate);
		// The rename button also carries EditPodNameView on the same object.
		PodButton(list, "EditPodNameButton", detail.RenamePod).gameObject.AddComponent<EditPodNameView>();
		FriendInvitePanel invite = Part(list, "FriendInvitePanel").AddComponent<FriendInvitePanel>();
		invite.Table = Part(invite.gameObject, "Table").transform;
		// An inactive holder, so the template friend cell never shows or runs as a live cell.
		GameObject cells = new GameObject("FriendCellPrefabs");
		cells.SetActive(false);
		FriendCell cell = Part(cells, "FriendCell", typeof(Image)).AddComponent<FriendCell>();
		cell.PlayerImage = cell.GetComponent<Image>();
		cell.InPodImage = Part(cell.gameObject, "InPod").AddComponent<Image>();
		cell.PlayerNameText = Part(cell.gameObject, "Name").AddComponent<Text>();
		invite.FriendCellPrefab = cell.gameObject;
		PodButton(invite.gameObject, "InviteButton", detail.InviteToPod);

		GameObject quest = Part(team, "QuestProgressPanel");
		ProgressSegmentController progress = quest.AddComponent<ProgressSegmentController>();
		// Starts with only one segment visible.
		progress.visibleCount = 1;
		// One segment and one layout for each possible pod size.
		progress.segments = new CircleSegment[GamePodController.MaxPodSize];
		progress.layouts = new ProgressSegmentController.UserLayout[GamePodController.MaxPodSize];
		for (int i = 0; i < progress.segments.Length; i++)
		{
			CircleSegment segment = progress.segments[i] = Part(quest, "Segment" + i).AddComponent<CircleSegment>();
			segment.background = Part(segment.gameObject, "Background").AddComponent<Image>();
			segment.fill = Part(segment.gameObject, "Fill").AddComponent<Image>();
			segment.border = Part(segment.gameObject, "Border").AddComponent<Image>();
			// Layout i holds i+1 users. With a MaxPodSize of 4 there are layouts of 1, 2, 3 and 4
			// users, 10 QuestUserInfo in all. Layout names count from 1, while segment and user
			// names count from 0.
			progress.layouts[i] = new ProgressSegmentController.UserLayout { layoutGameObject = Part(quest, "Layout" + (i + 1)), users = new QuestUserInfo[i + 1] };
			for (int j = 0; j <= i; j++)
			{
				QuestUserInfo user = progress.layouts[i].users[j] = Part(progress.layouts[i].layoutGameObject, "User" + j, typeof(Text)).AddComponent<QuestUserInfo>();
				user.username = user.GetComponent<Text>();
			}
		}
		progress.totalProgressImage = Part(quest, "TotalProgress").AddComponent<Image>();
		progress.percentageText = Part(quest, "Percentage").AddComponent<Text>();
		// The controller gets both panels, so it can switch between the player list and the quest
		// progress.
		KeyQuestScreenController screen = team.AddComponent<KeyQuestScreenController>();
		screen.Screen = quest.AddComponent<KeyQuestScreen>();
		// progressController is non-public and is set through reflection.
		SetField(screen.Screen, "progressController", progress);
		screen.PlayerListPanel = list;
		screen.QuestProgressPanel = quest;
		QuestButton questButton = Part(team, "QuestButton", typeof(Button), typeof(Text)).AddComponent<QuestButton>();
		questButton.GetComponent<Button>().onClick.AddListener(questButton.StartQuestClicked);
		// Activated only after every field is set, so Awake sees the full view.
		team.SetActive(true);

		GameObject summary = new GameObject("PodSummary", typeof(Button));
		// Inactive until its view, name field and slots are in place, then activated on the last
		// line of this block.
		summary.SetActive(false);
		summary.transform.SetParent(GameObject.Find("PodSummaryAndMapPanel").transform, false);
		// A tap on the summary opens the team screen.
		summary.GetComponent<Button>().onClick.AddListener(detail.ShowMenu);
		PodSummaryView summaryView = summary.AddComponent<PodSummaryView>();
		summaryView.TeamNameTextField = Part(summary, "TeamName").AddComponent<Text>();
		summaryView.PodUserDetail = mate;
		MateSlots(summary, mate);
		summary.SetActive(true);

		GameObject stepMeter = GameObject.Find("StepMeterButton");
		// The team meter is a Slider added as a child of the step meter button.
		stepMeter.AddComponent<QuestStepMeterButton>().TeamMeter = Part(stepMeter, "TeamMeter").AddComponent<Slider>();
		MainScreenQuestButton startQuest = new GameObject("MainScreenQuestButton", typeof(Button)).AddComponent<MainScreenQuestButton>();
		// The main screen quest button is given the step meter object.
		SetField(startQuest, "StepMeter", stepMeter);
		startQuest.GetComponent<Button>().onClick.AddListener(startQuest.StartQuestClicked);
	}

	/// <summary>
	/// A slot for each pod mate: its name, and a tap that opens the mate's detail or an invite.
	/// </summary>
	static void MateSlots(GameObject parent, PodDisclosurePanel detail)
	{
		// Builds one slot for each possible mate, from Mate0 upward.
		for (int i = 0; i < GamePodController.MaxPodSize; i++)
		{
			GameObject slot = Part(parent, "Mate" + i, typeof(Text));
			GamePodMateView mate = slot.AddComponent<GamePodMateView>();
			// Both fields are non-public, so they are set through reflection.
			SetField(mate, "PlayerNameTextField", slot.GetComponent<Text>());
			SetField(mate, "PodUserDetail", detail);
			// The slot's Text shows the name, and its Button runs ClickPodMate.
			slot.AddComponent<Button>().onClick.AddListener(mate.ClickPodMate);
		}
	}

	/// <summary>
	/// A named child with a Button that calls click, returned for fields that keep it.
	/// </summary>
	static Button PodButton(GameObject parent, string name, UnityAction click)
	{
		Button button = Part(parent, name).AddComponent<Button>();
		button.onClick.AddListener(click);
		return button;
	}

	/// <summary>
	/// A radial display whose background Image sits on its own object and whose fill Image sits on
	/// a "Fill" child.
	/// </summary>
	static RadialDisplayScript Radial(GameObject parent, string name)
	{
		RadialDisplayScript radial = Part(parent, name).AddComponent<RadialDisplayScript>();
		radial.Background = radial.gameObject.AddComponent<Image>();
		radial.Fill = Part(radial.gameObject, "Fill").AddComponent<Image>();
		return radial;
	}
}
