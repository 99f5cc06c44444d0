/// <summary>
/// Wraps NetworkManager for a two-player duel. A successful DuelMatching or JoinDuel calls
/// StartProc, which resets the session state and starts Proc, a coroutine that checks the
/// connection every frame until Reset or a disconnect longer than the limit. StartDuel, FinishDuel
/// and LeaveDuel run TryCallDuelAPI, which through Sync re-sends a request each frame and then
/// waits for both sides to agree, giving up when the opponent leaves or the limit passes.
/// </summary>
public class DuelUtil
{
	/// <summary>
	/// A disconnectStartTime of 0 means no disconnect is being timed; timeout, once set by
	/// CheckStatus, stays set until Reset.
	/// </summary>
	private struct Status
	{
		public bool timeout;

		public long disconnectStartTime;

		public void Reset()
		{
			timeout = false;
			disconnectStartTime = 0L;
		}
	}

	/// <summary>
	/// Disconnect and sync limit, compared against GameManager.GetTicks differences (whole seconds)
	/// in CheckStatus and Sync.
	/// </summary>
	private const int timeOutSeconds = 30;

	private static bool isPlayerStarted;

	private static bool isPlayerFinished;

	private static bool online;

	/// <summary>
	/// Set by Sync when the opponent misses the limit and cleared only by Reset; while it is set,
	/// IsAlone is true, so StartDuel and FinishDuel skip the network.
	/// </summary>
	private static bool timeout;

	private static Status playerStatus;

	/// <summary>
	/// Each of these is cleared right after it is invoked, and Reset clears all three, so handlers
	/// set before StartProc are lost.
	/// </summary>
	public static System.Action onDisconnected;

	public static System.Action onTimeOut;

	public static System.Action onEnemyLeaved;

	private static int enemyAttackIndex;

	public static string roomKey => NetworkManager.roomKey;

	public static PlayerVs.MatchParams matchParam => NetworkManager.matchParam;

	public static string EnemyName
	{
		get
		{
			if (GameManager.enemyVs != null)
			{
				return GameManager.enemyVs.GetName();
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Every other state property requires this, so all of them read false before StartProc, after
	/// Reset, or after the disconnect timeout.
	/// </summary>
	public static bool IsConnecting
	{
		get
		{
			if (online)
			{
				return !playerStatus.timeout;
			}
			return false;
		}
	}

	public static bool IsJoined
	{
		get
		{
			if (IsConnecting)
			{
				return NetworkManager.isJoined;
			}
			return false;
		}
	}

	public static bool IsEnemy
	{
		get
		{
			if (IsConnecting)
			{
				return NetworkManager.isOpponentJoined;
			}
			return false;
		}
	}

	public static bool IsEnemyStarted
	{
		get
		{
			if (IsConnecting && IsEnemy)
			{
				return NetworkManager.isDuelStarted;
			}
			return false;
		}
	}

	public static bool IsEnemyFinished
	{
		get
		{
			if (IsConnecting && IsEnemy)
			{
				return NetworkManager.isDuelFinished;
			}
			return false;
		}
	}

	public static bool IsOwner { get; private set; }

	public static bool IsPlayerStarted
	{
		get
		{
			if (IsConnecting)
			{
				return isPlayerStarted;
			}
			return false;
		}
	}

	public static bool IsPlayerFinished
	{
		get
		{
			if (IsConnecting)
			{
				return isPlayerFinished;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns false only when connecting, the opponent is present and no sync timeout has
	/// happened; in that branch playerStatus.timeout is already false, since IsConnecting required
	/// it.
	/// </summary>
	public static bool IsAlone
	{
		get
		{
			if (IsConnecting && IsEnemy && !IsTimeOut())
			{
				return playerStatus.timeout;
			}
			return true;
		}
	}

	public static bool SyncStartBattle
	{
		get
		{
			if (IsConnecting && IsPlayerStarted)
			{
				return IsEnemyStarted;
			}
			return false;
		}
	}

	public static bool SyncFinishBattle
	{
		get
		{
			if (IsConnecting && IsPlayerFinished)
			{
				return IsEnemyFinished;
			}
			return false;
		}
	}

	public static bool IsTimeOut()
	{
		return timeout;
	}

	/// <summary>
	/// Waits by how much the enemy's lead time exceeds the player's: player 3 and enemy 5 give 2;
	/// player 5 and enemy 3 give 0.
	/// </summary>
	public static int GetStartWaitTime()
	{
		int playerLeadTime = GameManager.playerVs.GetLeadTimeValue();
		int enemyLeadTime = GameManager.enemyVs.GetLeadTimeValue();
		int leadTimeDiff = playerLeadTime - enemyLeadTime;
		return UnityEngine.Mathf.Max(0, -leadTimeDiff);
	}

	/// <summary>
	/// Lead difference minus extended-time difference, floored at 0: leads 5 and 3 give 2, extended
	/// times 1 and 0 give 1, so the wait is 1.
	/// </summary>
	public static int GetEndWaitTime()
	{
		int playerLeadTime = GameManager.playerVs.GetLeadTimeValue();
		int enemyLeadTime = GameManager.enemyVs.GetLeadTimeValue();
		int leadTimeDiff = playerLeadTime - enemyLeadTime;
		int playerExtendedTime = GameManager.playerVs.GetExtendedTime();
		int enemyExtendedTime = GameManager.enemyVs.GetExtendedTime();
		int extendedTimeDiff = playerExtendedTime - enemyExtendedTime;
		return UnityEngine.Mathf.Max(0, leadTimeDiff + -extendedTimeDiff);
	}

	/// <summary>
	/// When called through EndProc, clearing online makes a running Proc loop exit on its next
	/// frame without calling onDisconnected.
	/// </summary>
	private static void Reset()
	{
		online = false;
		timeout = false;
		IsOwner = false;
		isPlayerStarted = false;
		isPlayerFinished = false;
		onDisconnected = null;
		onTimeOut = null;
		onEnemyLeaved = null;
		playerStatus.Reset();
	}

	/// <summary>
	/// While connected the start stays 0. The first disconnected call records the current ticks, T.
	/// Reconnecting before the limit resets the start to 0. A call more than 30 after T sets
	/// timeout, and the start then stays 0.
	/// </summary>
	private static void CheckStatus(ref Status status, bool NM_isConnecting)
	{
		if (status.timeout || NM_isConnecting)
		{
			status.disconnectStartTime = 0L;
		}
		else if (status.disconnectStartTime == 0L)
		{
			status.disconnectStartTime = GameManager.GetTicks();
		}
		else if (GameManager.GetTicks() - status.disconnectStartTime > timeOutSeconds)
		{
			status.timeout = true;
		}
	}

	private static System.Collections.IEnumerator Proc()
	{
		while (IsConnecting)
		{
			CheckStatus(ref playerStatus, NetworkManager.isConnecting);
			// Fires onEnemyLeaved on the first frame the opponent is absent; clearing it prevents
			// repeats.
			if (!NetworkManager.isOpponentJoined)
			{
				if (onEnemyLeaved != null)
				{
					onEnemyLeaved();
				}
				onEnemyLeaved = null;
			}
			yield return new UnityEngine.WaitForEndOfFrame();
		}
		// If online is still true here, the loop ended on the disconnect timeout, not through
		// Reset.
		if (online && playerStatus.timeout)
		{
			if (onDisconnected != null)
			{
				onDisconnected();
			}
			onDisconnected = null;
		}
		online = false;
	}

	private static void StartProc(bool owner)
	{
		Reset();
		online = true;
		IsOwner = owner;
		GameManager.StartCoroutine(Proc());
	}

	private static void EndProc()
	{
		Reset();
	}

	/// <summary>
	/// Checks synced once, then once per frame while the opponent stays. Past the limit it sets
	/// timeout; if the opponent leaves it just stops, so callers check IsEnemy and timeout
	/// afterwards.
	/// </summary>
	public static System.Collections.IEnumerator Sync(System.Func<bool> synced)
	{
		long startTime = GameManager.GetTicks();
		if (synced())
		{
			yield break;
		}
		while (IsEnemy)
		{
			if (GameManager.GetTicks() - startTime > timeOutSeconds)
			{
				timeout = true;
				break;
			}
			yield return null;
			if (synced())
			{
				break;
			}
		}
	}

	/// <summary>
	/// A registered onTimeOut replaces the default dialog and runs before action; otherwise action
	/// is handed to the sync-failed dialog.
	/// </summary>
	private static void TimeoutDialog(System.Action action = null)
	{
		if (onTimeOut != null)
		{
			onTimeOut();
			onTimeOut = null;
			if (action != null)
			{
				action();
			}
		}
		else
		{
			MessageDialog.Open("dlgDuelFailedSync", action);
		}
	}

	/// <summary>
	/// func is called with a null callback and its bool return is read as acceptance, so Sync
	/// re-sends the request each frame until it is accepted; isSuccess then waits for both sides.
	/// </summary>
	private static System.Collections.IEnumerator TryCallDuelAPI(System.Func<System.Action, bool> func, System.Func<bool> isSuccess, System.Action onFinish, bool bIcon = false)
	{
		if (bIcon)
		{
			SetActiveIcon(active: true);
		}
		// Captured first, so the timeout dialog appears only if a live opponent existed when the
		// call began.
		bool isAlreadyAlone = IsAlone;
		System.Action Exit = delegate
		{
			if (bIcon)
			{
				SetActiveIcon(active: false);
			}
			if (timeout && !isAlreadyAlone)
			{
				TimeoutDialog(onFinish);
			}
			else if (onFinish != null)
			{
				onFinish();
			}
		};
		yield return GameManager.StartCoroutine(Sync(() => func(null)));
		if (!IsEnemy || timeout)
		{
			Exit();
			yield break;
		}
		yield return GameManager.StartCoroutine(Sync(isSuccess));
		Exit();
	}

	private static System.Collections.IEnumerator TryCallAttackAPI(WordInfo word, System.Action onFinish)
	{
		yield return GameManager.StartCoroutine(Sync(() => NetworkManager.Attack(word)));
		if (onFinish != null)
		{
			onFinish();
		}
	}

	private static void RegistIdError()
	{
		NetworkManager.RegisterErrorHandler(6041, delegate
		{
			MessageDialog.Open("dlgDuelRoomCreateFailed", NetworkManager.ResetError);
		});
		NetworkManager.RegisterErrorHandler(6044, delegate
		{
			MessageDialog.Open("dlgDuelRoomMax", NetworkManager.ResetError);
		});
		NetworkManager.RegisterErrorHandler(6045, delegate
		{
			MessageDialog.Open("dlgDuelServerMaintenance", NetworkManager.ResetError);
		});
	}

	private static bool JoinError(int err)
	{
		switch (err)
		{
		case 6042:
			MessageDialog.Open("dlgDuelRoomMissing");
			return true;
		case 6043:
			MessageDialog.Open("dlgDuelRoomFull");
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Each part is locked after it is shown and unlocked before it is hidden, in reverse order.
	/// </summary>
	private static void SetActiveIcon(bool active)
	{
		if (active)
		{
			InputCanceler.SetActive(true);
			InputCanceler.isLock = true;
			LoadingIcon.Show();
			LoadingIcon.isLock = true;
		}
		else
		{
			LoadingIcon.isLock = false;
			LoadingIcon.Hide();
			InputCanceler.isLock = false;
			InputCanceler.SetActive(false);
		}
	}

	public static void DuelMatching(PlayerVs.MatchParams param, System.Action onFinish = null)
	{
		RegistIdError();
		bool isOwner = false;
		SetActiveIcon(active: true);
		NetworkManager.DuelMatching(isOwner, param, delegate
		{
			if (NetworkManager.GetLastErrorCode() == 0)
			{
				NetworkManager.JoinDuel(NetworkManager.roomKey, delegate
				{
					SetActiveIcon(active: false);
					StartProc(owner: true);
					if (onFinish != null)
					{
						onFinish();
					}
				}, delegate(int err)
				{
					SetActiveIcon(active: false);
					if (!IsJoined)
					{
						JoinError(err);
					}
					if (onFinish != null)
					{
						onFinish();
					}
				});
			}
			else
			{
				SetActiveIcon(active: false);
				if (onFinish != null)
				{
					onFinish();
				}
			}
		});
	}

	/// <summary>
	/// Starts no session; on failure any known join error is shown before onError.
	/// </summary>
	public static void KnockDuel(string roomId, System.Action onFinish = null, System.Action onError = null)
	{
		SetActiveIcon(active: true);
		NetworkManager.KnockDuel(roomId, delegate
		{
			SetActiveIcon(active: false);
			if (onFinish != null)
			{
				onFinish();
			}
		}, delegate(int err)
		{
			JoinError(err);
			SetActiveIcon(active: false);
			if (onError != null)
			{
				onError();
			}
		});
	}

	public static void JoinDuel(string roomId, System.Action onFinish = null)
	{
		SetActiveIcon(active: true);
		NetworkManager.JoinDuel(roomId, delegate
		{
			SetActiveIcon(active: false);
			StartProc(owner: false);
			if (onFinish != null)
			{
				onFinish();
			}
		}, delegate(int err)
		{
			SetActiveIcon(active: false);
			if (!IsJoined)
			{
				JoinError(err);
			}
		});
	}

	public static void LeaveDuel(System.Action onFinish = null)
	{
		// Succeeds once the player is no longer joined; EndProc runs after onFinish, so onFinish
		// still sees the session state.
		GameManager.StartCoroutine(TryCallDuelAPI(NetworkManager.LeaveDuel, () => !IsJoined, delegate
		{
			if (onFinish != null)
			{
				onFinish();
			}
			EndProc();
		}, bIcon: true));
	}

	public static void StartDuel(System.Action onFinish = null)
	{
		// The flag is set before any network call, so repeated calls do nothing.
		if (isPlayerStarted)
		{
			return;
		}
		isPlayerStarted = true;
		if (IsAlone)
		{
			if (onFinish != null)
			{
				onFinish();
			}
		}
		else
		{
			GameManager.StartCoroutine(TryCallDuelAPI(NetworkManager.StartDuel, () => SyncStartBattle, delegate
			{
				if (onFinish != null)
				{
					onFinish();
				}
			}, bIcon: false));
		}
	}

	public static void FinishDuel(System.Action onFinish = null)
	{
		if (isPlayerFinished)
		{
			return;
		}
		isPlayerFinished = true;
		if (IsAlone)
		{
			if (onFinish != null)
			{
				onFinish();
			}
		}
		else
		{
			GameManager.StartCoroutine(TryCallDuelAPI(NetworkManager.FinishDuel, () => SyncFinishBattle, delegate
			{
				// Switches the enemy to the rival models when both sides finished or the player is
				// alone, which includes the case after a sync timeout.
				if (SyncFinishBattle || IsAlone)
				{
					GameManager.enemyVs.avatar.SetModel(ModelManager.rival);
					if (GameManager.enemyVs.Companion != null)
					{
						GameManager.enemyVs.Companion.avatar.SetModel(ModelManager.rivals_friend);
					}
				}
				if (onFinish != null)
				{
					onFinish();
				}
			}, bIcon: false));
		}
	}

	public static void Attack(WordInfo word, System.Action onFinish = null)
	{
		GameManager.StartCoroutine(TryCallAttackAPI(word, delegate
		{
			if (onFinish != null)
			{
				onFinish();
			}
		}));
	}

	public static void ResetCheckEnemyAttack()
	{
		enemyAttackIndex = 0;
	}

	public static void CheckEnemyAttack()
	{
		PlayerVs enemyVs = GameManager.enemyVs;
		System.Collections.Generic.List<WordInfo> wordInfos = enemyVs.GetWordInfos();
		// TimeSpan ticks are 100 ns, so dividing by 10000 gives milliseconds.
		int elapsedMs = (int)(GameManager.stopwatch.Elapsed.Ticks / 10000);
		int count = wordInfos.Count;
		if (enemyAttackIndex >= count)
		{
			return;
		}
		// The scan does not stop at a future word, and the index moves past the last due word.
		// With index 0, word times 500 and 1200, and 800 ms elapsed, the first word is shown and
		// the index becomes 1.
		for (int i = enemyAttackIndex; i < count; i++)
		{
			WordInfo wordInfo = wordInfos[i];
			if (wordInfo.time <= elapsedMs)
			{
				ChatFukidashi.Show(ChatFukidashi.ChatType.duel, wordInfo.yomi, enemyVs);
				enemyAttackIndex = i + 1;
			}
		}
	}
}
