/*
 * Drives first launch and login as a chain of dialog callbacks. OnEnable calls LoginOrCreate,
 * which initializes the managers and either logs in an existing player or, with no uid, opens the
 * game-start dialog. One path runs terms, sex and name entry to account creation; the other
 * restores data from a check number and password, moves the account in and calls LoginOrCreate
 * again. Both reach WaitForLogin, which settles pending server work one item per pass, re-entering
 * itself after each, then loads the dictionary and asset bundles and picks the first scene.
 */
using System;
using UnityEngine;

public class StartUp : MonoBehaviour
{
    /// <summary>
    /// Set true once a restore has completed.
    /// </summary>
    private static bool hasMovedIn = false;
	private static bool isCreateAccount = false;

	/// <summary>
	/// Taken from the restore input and used by GetAccountInfo and then MoveIn.
	/// </summary>
	private static string password = string.Empty;

	/// <summary>
	/// These delegates refer to one another, which works in any textual order because a lambda
	/// reads the static fields when invoked, not when its initializer runs.
	/// </summary>
	private static readonly Action<string> OnGameStartDialog = ( noUse ) => {
		InputDialog.GameStart( OnShowEula, OnRestoreDialog );
	};

	private static readonly Action<string> OnRestoreDialog = ( noUse ) => {
		InputDialog.DataRestore( OnRestoreCheck, OnGameStartDialog );
	};

	/// <summary>
	/// Expects digits, a slash, then the password: "123456789/abc" gives support id 123.456.789 and
	/// password abc; fewer than nine digits or no slash makes Substring or the index throw.
	/// </summary>
	private static readonly Action<string> OnRestoreCheck = ( info ) => {
		string 
		checkNumber = info.Split('/')[0];
		GameManager.player.supportId = checkNumber.Substring(0, 3) + "." + checkNumber.Substring(3, 3)
                                     + "." + checkNumber.Substring(6, 3);

		password = info.Split('/')[1];

		// Registered before the request, so these error codes return the user to the restore
		// dialog.
		NetworkManager.RegisterErrorHandler(4003, () => { NetworkManager.ResetError(); MessageDialog.Open( "dlgErrorExpiredPassword", OpenRestoreDialog, null ); } );
		NetworkManager.RegisterErrorHandler(4004, () => { NetworkManager.ResetError(); MessageDialog.Open( "dlgErrorNoPlayData", OpenRestoreDialog, null ); } );

		NetworkManager.GetAccountInfo( password, NetworkManager.OnSuccess( OnGetAccountInfo ), true );
	};

	private static readonly Action<string> OnShowEula = ( noUse ) => {
		InputDialog.EulaCheck( OnEulaCheck );
	};

	private static readonly Action<string> OnEulaCheck = ( noUse ) => {
		InputDialog.SexSetting( OnMaleSetting, OnFemaleSetting, OnUnknownSetting );
	};

	private static readonly Action<string> OnMaleSetting = ( noUse ) => {
		// Sex codes are 0, 1 and 2 for the three buttons; each then opens name entry.
		GameManager.player.sex = 0;
		OpenNameSetting();
	};

	private static readonly Action<string> OnFemaleSetting = ( noUse ) => {
		GameManager.player.sex = 1;
		OpenNameSetting();
	};

	private static readonly Action<string> OnUnknownSetting = ( noUse ) => {
		GameManager.player.sex = 2;
		OpenNameSetting();
	};

	private static readonly Action<string> OnNameSetting = ( name ) => {
		// The name goes into both player records before the server check.
		GameManager.player.name = GameManager.playerVs.name = name;
		NetworkManager.CheckName( OnChecked, true );
	};

	private static void OpenRestoreDialog() {
		InputDialog.DataRestore( OnRestoreCheck, OnGameStartDialog );
	}

	private static void OnGetAccountInfo() {
		NetworkManager.RegisterErrorHandler(4202, () => { NetworkManager.ResetError(); MessageDialog.Open( "dlgErrorNoPlayData", OpenRestoreDialog, null ); } );

		// The move-in runs only after the user confirms the shown name; cancel reopens restore.
		Action ok = () => NetworkManager.MoveIn( password, NetworkManager.OnSuccess( OnRestore ), true );
		MessageDialog.Open( "dlgPlayDataTakeoverCheck", ok, OpenRestoreDialog, new[] { GameManager.player.GetName() } );
	}

	private static void OnRestore() {
		Analyzer.TrackEvent(Analyzer.Category.Menu, "TakeOverCode_Input");
		VsScenario.ForceSetClearedTutorialScenarioHistory();
		hasMovedIn = true;
		// Closing the finish dialog reruns LoginOrCreate.
		MessageDialog.Open( "dlgPlayDataTakeoverFinish", LoginOrCreate, null );
	}

	private static void OpenNameSetting() {
		InputDialog.NameSetting( GameManager.player.GetName(), OnNameSetting );
	}

	private static void OnChecked() {
		// On the review-version code the check is repeated instead of reading a result.
		if (NetworkManager.GetLastErrorCode() == NetworkManager.ERROR_REVIEW_VER) {
			NetworkManager.CheckName(OnChecked, true);
			return;
		}

		switch( NetworkManager.GetCheckNameResult() )
		{
			case NetworkManager.NameCheckResult.Ok :
			// A duplicated name is handled like Ok: confirm, then create the account; cancel
			// reopens name entry.
			case NetworkManager.NameCheckResult.Duplicated : {
				Action create = () => NetworkManager.Create( () => {
					isCreateAccount = true;
					Analyzer.TrackEvent(Analyzer.Category.Progress_01, "MakeAccount");
					WaitForLogin();
				}, true );
				MessageDialog.Open(
					"dlgNameCheck", create, OpenNameSetting, new[] { GameManager.player.GetName() } );
				break;
			}

			case NetworkManager.NameCheckResult.Unavailable :
				MessageDialog.Open( "dlgNameForbid", OpenNameSetting, null );
				break;
		}
	}

	/// <summary>
	/// Error codes are checked first, then pending work; a pending gem purchase or unsent quest
	/// data is sent and WaitForLogin runs again, so each item is cleared before the final branch.
	/// </summary>
	private static void WaitForLogin() {
		if (NetworkManager.GetLastErrorCode() == NetworkManager.ERROR_REVIEW_VER) {
			NetworkManager.Login(WaitForLogin, true);
			return;
		}
		else if (NetworkManager.GetLastErrorCode() == NetworkManager.ERROR_MAINTENANCE) {
			SceneManager.GoToBoot();
			return;
		}
		else if (NetworkManager.GetLastErrorCode() == 1004) {
			OpenNameSetting();
			return;
		}
		else if (NetworkManager.GetLastErrorCode() == 1007) {
			SceneManager.GoToBoot();
			return;
		}
		// gem bought with unsent server process
		else if ( GameManager.PrefsHasKey( "GemOrderNum" ) ) {
			int num = GameManager.PrefsGet<int>( "GemOrderNum" );
			string orderId = GameManager.PrefsGet<string>( "GemOrderId" );
			string validId = GameManager.PrefsGet<string>( "GemValidationId" );
			
			// The three purchase keys are deleted in the completion callback, then login is
			// checked again.
			NetworkManager.BuyGem( num, orderId, validId, () => { GameManager.PrefsDeleteKey("GemOrderNum", "GemOrderId", "GemValidationId"); WaitForLogin(); }, true );
		}
		// quest
		else if ( QuestManager.IsAnythingUnsent() ) {
			NetworkManager.QuestTimeout( ()	=> {
				QuestManager.ClearUsed();
				WaitForLogin();
			}, true );
		}
		else {
			// Reached only with no handled error and nothing pending: records the login time,
			// connects with the player uid, then initializes the dictionary and asset bundles.
			GameManager.lastLoginAt = DateTime.Now;
			NoahHandler.SetGUID( GameManager.player.uid );
			NoahHandler.Connect();

			Dictionary.Init( OnInitDictionary );
		}
	}

	private static void OnInitDictionary() {
		ResourceManager.InitAssetBundle( OnInitAssetBundle );
	}

	private static void OnInitAssetBundle() {
		Debug.Log("OnInitAssetBundle comm:" + NetworkManager.IsCommunicating(false));

		Action goNext = () => {
			GameManager.InitAssetBundle();

			LoadingIcon.SetMasking(true);
			// check before goto title
			QuestManager.SelectStage(1);

			// No avatar slots goes to the opening; when Tutorial_VsStarting returns true no
			// transit happens here; otherwise the top menu.
			if ( GameManager.playerVs.GetAvatarSlotNum() == 0 ) {
				SceneManager.Transit( "VGoToOpening", true );		// first
			}
			else if ( VsScenario.Tutorial_VsStarting() )
			{
			}
			else {
				SceneManager.Transit( "VGoToTopMenu", true );
			}
		};

		if ( hasMovedIn ) {
			goNext();
		}
		else {
			goNext();
		}
	}

	private static void LoginOrCreate() {
		QuestManager.Init ( null );
		EventManager.Init();
		MissionManager.Init();
		PlayHistory.Init();
		Ticker.Init();
		FriendManager.LoadCheckedLists();
		Teacher.Init();
		VsScenario.Init();
		_DebugInfo.Init();

		// A null uid marks a new player, so tutorial prefs and scenario history are cleared before
		// the game-start dialog.
		if ( GameManager.player.uid == null ) {
			Tutorial.DeleteTutorialPref();
			VsScenario.ClearScenarioHistory();
			
			InputDialog.GameStart( OnShowEula, OnRestoreDialog );
		}
		else {
			NetworkManager.Login( WaitForLogin, true );
		}
	}


	private void OnEnable()
	{
		// Each enable restarts the whole startup sequence.
		LoginOrCreate();
	}
}
