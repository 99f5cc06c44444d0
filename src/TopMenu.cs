/*
 * Drives the top menu screen. Awake caches child objects in static fields and hides every banner;
 * each OnEnable sets up the header, music and counters, then starts a chain of coroutines: login
 * bonus, then inbox, then friends, then the information dialog. OnFinishCheckAllStatus ends the
 * chain and clears IsBusy. When the information dialog closes, InitEventBanner fills Banner0,
 * Banner1 and so on from event data and polls until their downloads finish. UpdateBanners then
 * shows the banners whose time window is current, plus Banner99 and Banner98, and starts the
 * auto-slide and arrow coroutines. The counters and check times are static, so their values carry
 * over from one enable to the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TopMenu : MonoBehaviour
{
	/// <summary>
	/// Number of Banner0 to Banner23 child objects that SetupBanners hides; InitEventBanner takes
	/// names from the same sequence.
	/// </summary>
	private const int MaxBannerNum = 24;
	/// <summary>
	/// Starts true, so OnEnable calls UpdateBanners directly. InitEventBanner sets it false while
	/// downloads are pending, and WaitForBannerDownload sets it true again.
	/// </summary>
	private bool isBannerDownloaded = true;

	/// <summary>
	/// Scene names passed to SceneManager.Remove on every OnEnable.
	/// </summary>
	private readonly string[] UnLoadSceneNameForTopMenu = new string[] { "boot", "opening", "startUp", "settings", "help", "tutorial", "cutInEffect", "versusResult", "versusResultEffect", "battleResult" };
	/// <summary>
	/// True from the start of OnEnable until OnFinishCheckAllStatus runs at the end of the
	/// status-check chain.
	/// </summary>
	static public bool IsBusy
	{
		get;
		private set;
	}

	/// <summary>
	/// Each of these starts at DateTime.MinValue, which is earlier than any now-minus-ten-minutes,
	/// so the first mail and friend checks always run.
	/// </summary>
	private static System.DateTime lastMailCheckAt;
	private static System.DateTime lastFriendCheckAt;
	private static System.DateTime lastInformationAt;
	/// <summary>
	/// Static references filled in Awake; the static Update*Num and ShowBanners methods read them.
	/// </summary>
	static GameObject goRoot = null;
	public static GameObject goMenuPanel;
	public static GameObject goBannerPanel;
	static GameObject goBannerRoot;
	static GameObject goInfoCounter;
	static GameObject goMailCounter;
	static GameObject goFriendCounter;
	static GameObject goBannerFrame;

	/// <summary>
	/// Instance fields for the battle and boost event balloons under ModeSelectPanel, toggled by
	/// UpdateEventBattleBalloon.
	/// </summary>
	GameObject battleEventBalloon;
	GameObject battleEventButtonBalloon;
	GameObject battleEventDropBalloon;

	void Awake()
	{
		goRoot = GameObjectExtensions.FindChild(gameObject, "Camera/Anchor");
		goMenuPanel = GameObjectExtensions.FindChild(goRoot, "TopMenuPanel");
		goBannerPanel = GameObjectExtensions.FindChild(goRoot, "BannerPanel");
		goBannerRoot = GameObjectExtensions.FindChild(goBannerPanel, "Root/Banners");
		goInfoCounter = GameObjectExtensions.FindChild(goMenuPanel, "OpenInformation/Counter");
		goMailCounter = GameObjectExtensions.FindChild(goMenuPanel, "OpenMailBox/Counter");
		goFriendCounter = GameObjectExtensions.FindChild(goMenuPanel, "OpenFriend/Counter");
		goBannerFrame = GameObjectExtensions.FindChild(goBannerPanel, "BannerFrame");
		// The frame holding the arrows stays hidden until UpdateBanners shows it.
		goBannerFrame.SetActive(false);

		// バトルイベントの吹き出し
		battleEventBalloon = GameObjectExtensions.FindChild(goRoot, "ModeSelectPanel/Root/EventBalloon");
		battleEventButtonBalloon = GameObjectExtensions.FindChild(goRoot, "ModeSelectPanel/Root/ButtonBalloon");
		battleEventDropBalloon = GameObjectExtensions.FindChild(goRoot, "ModeSelectPanel/Root/DropBalloon");

		// Hides all banners and wires the click handlers for Banner98 and Banner99 once.
		SetupBanners();
	}
	
	void OnEnable()
	{
		IsBusy = true;
		ProgressBar.SetValue(1f);
		EquipLock.Init();

		DrawUtil.SetLabelFont("OpenInformation/Counter/Label");
		DrawUtil.SetLabelFont("OpenMailBox/Counter/Label");
		DrawUtil.SetLabelFont("OpenFriend/Counter/Label");

		SetupHeaderAndScene();

		// During the tutorial banners are left untouched; UpdateBanners would hide the frame
		// anyway.
		if (!IsTutorial())
		{
			if (!isBannerDownloaded)
			{
				// Resumes polling if an earlier download wait was stopped by OnDisable while
				// isBannerDownloaded was still false.
				StartCoroutine("WaitForBannerDownload");
			}
			else
			{
				UpdateBanners();
			}
		}

		UpdateInfoNum();
		UpdateMailNum();
		UpdateEventBattleBalloon();

		// Sets the friend badge from locally held counts before CheckFriendInfos may refresh them
		// from the server.
		friendNum = FriendManager.GetNewFriendCount() + FriendManager.GetNewAskingCount();
		UpdateFriendNum();

		StartCheckAllStatus();

        SceneManager.Remove(UnLoadSceneNameForTopMenu);

        _Debug_ShowHostName();
    }

	void OnDisable()
	{
		StopCoroutine("WaitForBannerDownload");
    }
	
	static int infoNum;
	static int mailNum;
	static int friendNum;
	/// <summary>
	/// While true, Update waits for the web view to become inactive, then replays the menu music
	/// and clears the flag.
	/// </summary>
	bool waitForCloseMoviePlayer = false;
	System.Action onFinishedInfoDialog;

	/// <summary>
	/// Polls each frame for deferred work. onFinishedInfoDialog runs when no web view instance
	/// exists or the web view is flagged inactive, and is then nulled so it fires only once.
	/// </summary>
	void Update()
	{
		if (onFinishedInfoDialog != null)
		{
			WebViewObject webview = WebView.GetInstance();
			if (webview == null || ServerMessageUtil.webViewIsActive == false)
			{
				onFinishedInfoDialog();
				onFinishedInfoDialog = null;
			}
		}
		if (waitForCloseMoviePlayer)
		{
			if (ServerMessageUtil.webViewIsActive == false)
			{
				PlayBGM();
				waitForCloseMoviePlayer = false;
			}
		}
	}

	void StartCheckAllStatus()
	{
		StartCoroutine("ShowLoginBonus");
	}

	/// <summary>
	/// Last step of the chain started by StartCheckAllStatus; reached either directly from
	/// ShowInformation or through Update after the information dialog closes.
	/// </summary>
	void OnFinishCheckAllStatus()
	{
		UpdateEventBattleBalloon();
		IsBusy = false;
	}

	public static void SetupHeaderAndScene()
	{
		MenuHeader.ShowPlayerStatus();
		MenuHeader.HideHeader();

		PlayBGM();
	}

	public static void PlayBGM()
	{
		MusicPlayer.Play(MusicPlayer.Musics.TopMenu);
	}

    private void SetupBanners()
	{
		for (int i=0; i<MaxBannerNum; ++i)
		{
			goBannerRoot.FindChild("Banner"+i).SetActive(false);
		}

		goBannerRoot.FindChild("Banner98").SetActive(false);
		// EventDelegate.Set replaces any existing handlers, so calling SetupBanners again does not
		// stack these clicks.
		EventDelegate.Set(goBannerRoot.FindChild("Banner98").GetComponent<UIButton>().onClick, OnClickBanner);
		goBannerRoot.FindChild("Banner99").SetActive(false);
		EventDelegate.Set(goBannerRoot.FindChild("Banner99").GetComponent<UIButton>().onClick, OnClickBanner);
	}

	/// <summary>
	/// First link of the chain. It runs only outside the tutorial and when the date has changed
	/// since the last bonus. It waits for any avatar post, then for the LoginBonus request, then
	/// until the bonus window closes. The wait loops also keep waiting while an error is flagged.
	/// </summary>
	IEnumerator ShowLoginBonus()
	{
		if (IsTutorial()==false)
		{
			if (GameManager.HasDateChanged(GameManager.lastLoginBonusDateTime))
			{
				if (VsMenu.PostUpdateAvatar())
				{
					while (NetworkManager.IsCommunicating() || NetworkManager.HasErrorOccurred())
					{
						yield return null;
					}
				}
				NetworkManager.LoginBonus();
				while (NetworkManager.IsCommunicating() || NetworkManager.HasErrorOccurred())
				{
					yield return null;
				}
				if (NetworkManager.IsCanceled() == false)
				{
					if (LoginBonus.IsShowToday())
					{
						LoginBonus.Show();
					}
				}
				// Recorded even when the request was canceled, so the bonus is not requested again
				// until the date changes.
				GameManager.lastLoginBonusDateTime = System.DateTime.Now;
				while (LoginBonus.isActive)
				{
					yield return null;
				}
			}
		}
		
		// Chained by name even during the tutorial, so the rest of the sequence always runs.
		StartCoroutine("GetMailAndUpdateNum");
	}

	/// <summary>
	/// Set through NeedUpdateInbox to force an inbox fetch despite the ten-minute throttle; cleared
	/// once the count is updated.
	/// </summary>
	static bool bNeedUpdateInbox = false;

	public static void NeedUpdateInbox()
	{
		bNeedUpdateInbox = true;
	}

	IEnumerator GetMailAndUpdateNum()
	{
		if (IsTutorial()==false)
		{
			// Example: last check at 10:00, now 10:05, threshold 9:55; 10:00 is not earlier than
			// 9:55, so the fetch is skipped unless bNeedUpdateInbox is set.
			if ((lastMailCheckAt < System.DateTime.Now.AddMinutes(-10)) || bNeedUpdateInbox)
			{
				if (VsMenu.PostUpdateAvatar())
				{
					while (NetworkManager.IsCommunicating() || NetworkManager.HasErrorOccurred())
					{
						yield return null;
					}
				}
				NetworkManager.Inbox();
				// Stamped when the request is sent, before its response arrives.
				lastMailCheckAt = System.DateTime.Now;
				while (NetworkManager.IsCommunicating() || NetworkManager.HasErrorOccurred())
				{
					yield return null;
				}
				// The mail badge shows the total number of inbox entries returned.
				mailNum = NetworkManager.GetInboxInformations().Length;
				UpdateMailNum();
				bNeedUpdateInbox = false;
			}
		}
		
		StartCoroutine("CheckFriendInfos");
	}

	IEnumerator CheckFriendInfos()
	{
		if (IsTutorial()==false)
		{
			if (lastFriendCheckAt < System.DateTime.Now.AddMinutes(-10))
			{
				if (VsMenu.PostUpdateAvatar())
				{
					while (NetworkManager.IsCommunicating() || NetworkManager.HasErrorOccurred())
					{
						yield return null;
					}
				}
				NetworkManager.FriendsInfo();
				while (NetworkManager.IsCommunicating() || NetworkManager.HasErrorOccurred())
				{
					yield return null;
				}
				friendNum = FriendManager.GetNewFriendCount() + FriendManager.GetNewAskingCount();
				UpdateFriendNum();
				// Unlike the mail check, this is stamped after the response has been waited for.
				lastFriendCheckAt = System.DateTime.Now;
			}
		}
		
		ShowInformation();
	}

	/// <summary>
	/// If the date changed since the last showing, opens the information dialog. Its callback does
	/// not finish the chain directly; it hands OnFinishCheckAllStatus to Update, which calls it
	/// once the web view is gone, and it builds the event banners. Otherwise the chain finishes at
	/// once.
	/// </summary>
	void ShowInformation()
	{
		if (GameManager.HasDateChanged(lastInformationAt))
		{
			ServerMessageUtil.OpenInfoDialog(true, () =>
			{
				onFinishedInfoDialog = OnFinishCheckAllStatus;
				InitEventBanner();
			});
			lastInformationAt = System.DateTime.Now;
		}
		else
		{
			OnFinishCheckAllStatus();
		}
	}

	void UpdateEventBattleBalloon()
	{
		// バトルイベントの吹き出し
		var eventList = EventMenu.GetCurrentBattleEvents();
		// Syuren and tutorial battle events are excluded; the balloon shows only if another
		// current battle event remains.
		var original = eventList.Where(e => e.IsSyuren() == false && e.IsTutorial() == false);	// イベント吹き出しは出さない
		var shownEvent = original.Count() > 0;
		battleEventBalloon.SetActive(shownEvent);

		// ブーストイベントの吹き出し
		var events = EventManager.GetCurrentEventInfos();
		// Each boost balloon shows if any current event has that boost type.
		battleEventButtonBalloon.SetActive(events.Any(e => e.IsDropButtonBoost()));
		battleEventDropBalloon.SetActive(events.Any(e => e.IsDropEquipBoost()));
	}
	
	/// <summary>
	/// While true, AutoSlideBanners keeps waiting in three-second steps instead of advancing.
	/// </summary>
	static bool pauseSlideBanners;

	public static void PauseSlideBanners(bool pause)
	{
		pauseSlideBanners = pause;
	}

	/// <summary>
	/// Pairs a banner object with its event id, click target and the window in which it is shown.
	/// </summary>
	struct EventBanner
	{
		public GameObject go;
		public int id;
		public string target;
		public System.DateTime start;
		public System.DateTime end;
	}
	
	/// <summary>
	/// banners[n] belongs to the object named Banner{n}, which OnClickBanner relies on.
	/// activeBanners holds the visible ones in display order: current event banners by sort order,
	/// then Banner99, then Banner98.
	/// </summary>
	List<EventBanner> banners = new List<EventBanner>();
	List<GameObject> activeBanners = new List<GameObject>();

	void InitEventBanner()
	{
		SetupBanners();
		banners.Clear();

		int bannerIndex = 0;

		var eventList = new List<EventManager.EventInfo>();
		eventList.AddRange(EventManager.GetEventInfos());
		// Ascending by the sort field, using subtraction as the comparison.
		eventList.Sort((EventManager.EventInfo sa, EventManager.EventInfo sb) => { return sa.sort - sb.sort; });

		foreach (EventManager.EventInfo eventInfo in eventList)
		{
			if (!string.IsNullOrEmpty(eventInfo.bannerImage))
			{
				// bannerIndex counts only events that have a banner image, keeping Banner{bannerIndex} aligned
				// with the banners list index used by OnClickBanner. More than MaxBannerNum (24)
				// such events would run past the child objects that exist.
				GameObject go = goBannerRoot.transform.FindChild("Banner" + (bannerIndex++)).gameObject;
				// Marker: WaitForBannerDownload treats a banner as pending while its texture name
				// is still this value.
				go.GetComponent<UITexture>().mainTexture.name = "isDownload";
				go.GetComponent<UITexture>().Download(eventInfo.bannerImage);
				EventDelegate.Add(go.GetComponent<UIButton>().onClick, OnClickBanner);
				
				EventBanner banner = new EventBanner();
				banner.go = go;
				banner.id = eventInfo.id;
				banner.target = eventInfo.bannerTarget;
				banner.start = eventInfo.GetStart();
				banner.end = eventInfo.GetEnd();
				banners.Add(banner);
			}
		}
		
		isBannerDownloaded = false;
		StartCoroutine("WaitForBannerDownload");

		EventManager.UpdateVsCoinRecoverSpeed();
	}
	
	/// <summary>
	/// Every 0.1 seconds, checks whether any banner texture still carries the marker. On the first
	/// pass where none do, it calls UpdateBanners once and sets the flag that ends the loop. An
	/// empty banners list finishes on the first pass.
	/// </summary>
	IEnumerator WaitForBannerDownload()
	{
		while (!isBannerDownloaded)
		{
			bool isFinish = true;
			foreach (EventBanner banner in banners)
			{
				if (banner.go.GetComponent<UITexture>().mainTexture.name == "isDownload")
				{
					isFinish = false;
				}
			}
			if (isFinish)
			{
				UpdateBanners();
				isBannerDownloaded = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	/// <summary>
	/// Rebuilds activeBanners, lays out the grid, centres the first visible banner and restarts the
	/// slide and arrow coroutines.
	/// </summary>
	void UpdateBanners()
	{
		if (IsTutorial())
		{
			goBannerFrame.SetActive(false);
			return;
		}

		activeBanners.Clear();
		foreach (EventBanner banner in banners)
		{
			if (IsUnderway(banner))
			{
				banner.go.SetActive(true);
				DrawUtil.FadeInWithChildren(banner.go);
				activeBanners.Add(banner.go);
			}
			else
			{
				banner.go.SetActive(false);
			}
		}
		// FindChild yields a GameObject, and Unity's implicit bool conversion skips this branch
		// when no such child exists.
		if (goBannerRoot.FindChild("Banner99"))
		{
			goBannerRoot.FindChild("Banner99").SetActive(true);
			DrawUtil.FadeInWithChildren(goBannerRoot.FindChild("Banner99"));
			activeBanners.Add(goBannerRoot.FindChild("Banner99"));
		}
		if (goBannerRoot.FindChild("Banner98"))
		{
			goBannerRoot.FindChild("Banner98").SetActive(true);
			DrawUtil.FadeInWithChildren(goBannerRoot.FindChild("Banner98"));
			activeBanners.Add(goBannerRoot.FindChild("Banner98"));
		}
		goBannerRoot.GetComponent<UIGrid>().Reposition();
		goBannerRoot.GetComponent<UICenterOnChild>().CenterOn(activeBanners[0].transform);

		// Stopping before starting keeps a single running instance when UpdateBanners is called
		// again.
		StopCoroutine("AutoSlideBanners");
		StartCoroutine("AutoSlideBanners");
		
		goBannerFrame.SetActive(true);
		StopCoroutine("UpdateBannerArrows");
		StartCoroutine("UpdateBannerArrows");
	}
	
	bool IsUnderway(EventBanner banner)
	{
		// Both bounds are strict, so a banner is hidden at the exact start or end instant.
		if (banner.start < System.DateTime.Now && banner.end > System.DateTime.Now)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Every three seconds, or later while paused, moves the centre to the banner after the centred
	/// one, wrapping to the first. The coroutine ends once one or no banner is active.
	/// </summary>
	IEnumerator AutoSlideBanners()
	{
		bool isActive = true;
		while (isActive)
		{
			if (activeBanners.Count > 1)
			{
				do
				{
					yield return new WaitForSeconds(3f);
				} while (pauseSlideBanners);

				for (int i=0; i<activeBanners.Count; ++i)
				{
					if (activeBanners[i] == goBannerRoot.GetComponent<UICenterOnChild>().centeredObject)
					{
						// With three banners: i = 2 is greater than 1, so id becomes 0; i = 1
						// gives id 2.
						int id = (i > activeBanners.Count-2) ? 0 : i + 1;
						goBannerRoot.GetComponent<UICenterOnChild>().CenterOn(activeBanners[id].transform);
						break;
					}
				}
			}
			else
			{
				isActive = false;
			}
		}
	}
	
	/// <summary>
	/// Every 0.1 seconds shows only the right arrow on the first banner, only the left on the last,
	/// and both in between. With one banner the first branch matches, so only the right arrow
	/// shows.
	/// </summary>
	IEnumerator UpdateBannerArrows()
	{
		GameObject arrowR = goBannerFrame.FindChild("ArrowR");
		GameObject arrowL = goBannerFrame.FindChild("ArrowL");
		while (true)
		{
			if (activeBanners[0] == goBannerRoot.GetComponent<UICenterOnChild>().centeredObject)
			{
				arrowL.SetActive(false);
				arrowR.SetActive(true);
			}
			else if (activeBanners[activeBanners.Count-1] == goBannerRoot.GetComponent<UICenterOnChild>().centeredObject)
			{
				arrowL.SetActive(true);
				arrowR.SetActive(false);
			}
			else if (activeBanners.Count == 0)
			{
				arrowL.SetActive(false);
				arrowR.SetActive(false);
			}
			else
			{
				arrowL.SetActive(true);
				arrowR.SetActive(true);
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	public void OnClickRightBannerArrow()
	{
		for (int i=0; i<activeBanners.Count; ++i)
		{
			if (activeBanners[i] == goBannerRoot.GetComponent<UICenterOnChild>().centeredObject)
			{
				// Same wrap as AutoSlideBanners: from the last banner this returns to the first.
				int id = (i > activeBanners.Count-2) ? 0 : i + 1;
				goBannerRoot.GetComponent<UICenterOnChild>().CenterOn(activeBanners[id].transform);
				break;
			}
		}
	}
	
	public void OnClickLeftBannerArrow()
	{
		for (int i=0; i<activeBanners.Count; ++i)
		{
			if (activeBanners[i] == goBannerRoot.GetComponent<UICenterOnChild>().centeredObject)
			{
				// Does not wrap: from the first banner it stays there.
				int id = (i == 0) ? 0 : i - 1;
				goBannerRoot.GetComponent<UICenterOnChild>().CenterOn(activeBanners[id].transform);
				break;
			}
		}
	}
	
	void OnClickBanner()
	{
		string objectName = UIButton.current.name;
		// The number comes from the object name, for example Banner7 gives 7, which indexes
		// banners directly.
		int targetID = int.Parse(objectName.Replace("Banner", string.Empty));
		GameManager.PlaySFX("se_sys_kettei02");
		if (targetID != 98 && targetID != 99)
		{
			EventBanner banner = banners[targetID];
			
			string target = banner.target;
			// Battle events go to the event menu whatever their target holds.
			if (EventManager.IsBattleEvent(banner.id))
			{
				GoToEventMenu();
			}
			else if (!string.IsNullOrEmpty(target))
			{
				if (target.StartsWith("http"))
				{
					ServerMessageUtil.ShowWebViewPanel(target);
				}
				else if (target.StartsWith("jump"))
				{
					// Only the prefix with "://" is removed; the rest names the transit passed to
					// DoTransit.
					target = target.Replace("jump://", string.Empty);
					DoTransit(target);
				}
				else
				{
					// Any other non-empty target is shown as plain text in a one-button dialog.
					MessageDialog.OneButton(string.Empty, target, "閉じる");
				}
			}
		}
		else
		{
			if (targetID == 98)
			{
				ServerMessageUtil.ShowBanchoTweets();
			}
			if (targetID == 99)
			{
				ServerMessageUtil.ShowPlayVideo();
			}
		}
	}
	
	public static void ShowBanners(bool bShow)
	{
		if (goBannerPanel!=null)
		{
			goBannerPanel.SetActive(bShow);
		}
	}
	
	public static void SetInfoNum(int num)
	{
		infoNum = num;
	}
	
	public static void SetMailNum(int num)
	{
		mailNum = num;
	}
	
	public static void SetFriendNum(int num)
	{
		friendNum = num;
	}
	
	/// <summary>
	/// Shows the badge with the number for counts above zero; zero or negative hides it.
	/// </summary>
	static void UpdateNumIcon(GameObject go, int count)
	{
		if (count > 0)
		{
			go.Show();
			go.SetLabel("Label", count.ToString());
		}
		else
		{
			go.Hide();
		}
	}
	
	public static void UpdateInfoNum()
	{
		UpdateNumIcon(goInfoCounter, infoNum);
	}
	
	public static void UpdateMailNum()
	{
		UpdateNumIcon(goMailCounter, mailNum);
	}

	public static void UpdateFriendNum()
	{
		UpdateNumIcon(goFriendCounter, friendNum);
	}

	public static bool IsTutorial()
	{
		// Tutorial mode lasts until every tutorial scenario has ended.
		return !VsScenario.IsEndAllTutorialScenarios();
	}

	void DoTransit(string transitName, bool bNetworkSync = false)
	{
		GameManager.PlaySFX("se_sys_kettei02");
		// The transit happens only in the callback, after the avatar post completes.
		VsMenu.PostUpdateAvatar(() =>
		{
			SceneManager.Transit(transitName, bNetworkSync);
			InputCanceler.SetActiveInTransit();
		});
	}

	void GoToEventMenu()
	{
		// The ranking-result flag passed to the callback is ignored; the menu always transits to
		// the event menu.
		VsMenu.WantToGoLeagueEvent((bool bShowRankingMatchResult) => {
			DoTransit("VGoToEventMenu");
		});
	}

	public static void ShowIsTutorialMessage()
	{
		MessageDialog.Open("dlgMenuClosed");
	}

	public void OnClickInformationButton()
	{
		if (IsTutorial())
		{
			ShowIsTutorialMessage();
			return;
		}
		ServerMessageUtil.OpenInfoDialog(false);
	}
	
	public void OnClickMailBoxButton()
	{
		if (IsTutorial())
		{
			ShowIsTutorialMessage();
			return;
		}
		// The mailbox opens only after the avatar post completes; the sound plays immediately.
		VsMenu.PostUpdateAvatar(() =>
		{
			MailBox.Open();
		});
		GameManager.PlaySFX("se_sys_kettei02");
	}
	
	public void OnClickGemStoreButton()
	{
		GemStoreDialog.OpenDialog();
		GameManager.PlaySFX("se_sys_kettei02");
	}
	
	public void OnClickFriendMenuButton()
	{
		if (IsTutorial())
		{
			ShowIsTutorialMessage();
			return;
		}

		DoTransit("VGoToFriendMenu");
	}

	public void OnClickSettingsButton()
	{
		DoTransit("VGoToSettings");
	}
	
	public void OnClickDebugSettingsButton()
	{
		DoTransit("VGoToDebugSettings");
	}

	public static void OpenAd()
	{
		NoahHandler.ShowBanner();
	}

	public static void CloseAd()
	{
		NoahHandler.CloseBanner();
	}

	private void _Debug_ShowHostName()
	{
		// Shows the connected host name only when it does not contain "prod".
		if(!NetworkManager.GetConnectingHost().Contains("prod"))
		{
			DrawUtil.SetLabel("TopMenuPanel/_debugHostName/Label", "HostName : " + NetworkManager.GetConnectingHost());
		}
	}
}
