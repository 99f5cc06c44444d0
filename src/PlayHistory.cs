/*
 * Keeps three play counters (battles, wins and losses) in a static dictionary, written to prefs
 * under each enum name at every change. Init must run first, because the dictionary starts empty
 * and the accessors index it directly. Get, Set and Add first check whether the stored last-update
 * date is before VersusManager.GetStartDate(); when it is, only that date is rewritten to now and
 * the counter values are kept. SetHistory only raises a value, while AddHistory adds a signed
 * amount.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/***********************************************************************
 * バトル回数などの記録を管理するクラス
 * 更新はプレイヤーのデータ更新などで行う
 **********************************************************************/
public class PlayHistory
{
    // 記録の種類
    public enum PlayHistoryType{
		BattleCountAll,	   // 総バトル数
		WinCountAll,	   //　総勝利数
		LoseCountAll,	   // 総敗北数
	};
	
	private static Dictionary<PlayHistoryType, int> playHistory = new Dictionary<PlayHistoryType, int>();
	/// <summary>
	/// Used as the last-update date until prefs holds a stored one.
	/// </summary>
	private static DateTime playHistoryLastUpdateDate = DateTime.Now.AddDays(- VersusManager.RankingPeriod);
	
	/// <summary>
	/// 記録を初期化する
	/// </summary>
	public static void Init()
	{
		foreach (PlayHistoryType ph in System.Enum.GetValues(typeof(PlayHistoryType)))
		{
			// A counter with no saved key starts at 0.
			if (GameManager.PrefsHasKey(ph.ToString()))
			{
				playHistory[ph] = GameManager.PrefsGet<int>(ph.ToString());
			}
			else
			{
				playHistory[ph] = 0;
			}
		}
	}
	
	/// <summary>
	/// 記録の取得
	/// </summary>
	/// <param name="type">取得する事柄の種類を指定</param>
	/// <returns>記録されている回数や日数</returns>
	public static int GetHistory (PlayHistoryType type)
	{
		if(IsAfterCounting()){
			ResetWeeklyHist();	//保存し直して
		}
		// Throws KeyNotFoundException if Init has not filled the dictionary.
		return playHistory[type];
	}
	
	/// <summary>
	/// 記録の更新
	/// </summary>
	/// <param name="type">更新する記録の種類を指定</param>
	/// <param name="value">更新する値</param>
	public static void SetHistory (PlayHistoryType type, int value)
	{
		if(IsAfterCounting()){
			ResetWeeklyHist();
		}
		
		// Only raises the value: with 5 stored, a value of 3 leaves it at 5 and a value of 7 saves
		// 7.
		if (playHistory[type] < value)
		{
			SaveHistory(type, value);
		}
	}
	
	/// <summary>
	/// 記録の追加
	/// </summary>
	/// <param name="type">追加する記録の種類を指定</param>
	/// <param name="value">記録数をプラスするときは正の値、マイナスするときは負の値</param>
	public static void AddHistory (PlayHistoryType type, int value)
	{
		if(IsAfterCounting()){
			ResetWeeklyHist();
		}
		// No floor is applied: with 2 stored, adding -3 saves -1.
		SaveHistory(type, playHistory[type] + value);
	}
	
	/// <summary>
	/// 週明けの時に最終更新日を記録しなおす
	/// </summary>
	private static void ResetWeeklyHist()
	{
		//毎回週が明けた時に記録しなおせばいいやん
		SavePlayHistoryLastUpdate();
	}
	
	/// <summary>
	/// PlayHistoryの値を更新する
	/// </summary>
	/// <param name="type">記録の種類</param>
	/// <param name="value">更新する値</param>
	private static void SaveHistory (PlayHistoryType type, int value)
	{
		playHistory[type] = value;
		GameManager.PrefsSet<int>(type.ToString(), playHistory[type]);
	}
	
	/// <summary>
	/// 今が集計期間の後かどうか
	/// </summary>
	/// <returns>集計期間の後ならtrue</returns>
	private static bool IsAfterCounting ()
	{
		if(GameManager.PrefsHasKey("PlayHistoryLastUpdateDate")){
			// Reloaded from prefs on every call; without the key, the field keeps its current
			// value.
			playHistoryLastUpdateDate = GameManager.PrefsGet<DateTime>("PlayHistoryLastUpdateDate");
		}
		// True only when the date is strictly before the start date.
		return (playHistoryLastUpdateDate < VersusManager.GetStartDate());
	}
	
	/// <summary>
	/// PlayHistoryの最終更新日を今日に記録しなおす
	/// </summary>
	private static void SavePlayHistoryLastUpdate()
	{
		// Only prefs are updated here; the next IsAfterCounting call reloads the field from them.
		GameManager.PrefsSet<DateTime>("PlayHistoryLastUpdateDate", DateTime.Now);
	}
	
	//////////////////////
	/// デバッグ用
	//////////////////////
	
	public static void _DebugPrint(string action = "")
	{
		Debug.Log ("#### PlayHistory " + action + " ################");
		foreach (PlayHistoryType ph in System.Enum.GetValues(typeof(PlayHistoryType)))
		{
			Debug.Log (ph.ToString() + " = " + playHistory[ph]);
		}
		Debug.Log ("LastUpdateDate: " + playHistoryLastUpdateDate.ToString());
		Debug.Log ("########################################");
	}
	
	public static void _DebugClearHistory()
	{
		foreach (PlayHistoryType ph in System.Enum.GetValues(typeof(PlayHistoryType)))
		{
			playHistory[ph] = 0;
			// The in-memory date is not reset, so IsAfterCounting uses its last loaded value once
			// the key is deleted.
			GameManager.PrefsDeleteKey(ph.ToString());
		}
		GameManager.PrefsDeleteKey("PlayHistoryLastUpdateDate");
	}
	
};
