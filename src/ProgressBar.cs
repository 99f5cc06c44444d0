using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダウンロードや解凍の進捗状況を表す表すプログレスバー
/// </summary>
public class ProgressBar : MonoBehaviour
{
	/// <summary> 処理種類 </summary>
	public enum ProcessType
	{
		/// <summary> ダウンロード </summary>
		Download,
		/// <summary> 解凍 </summary>
		Expand,
		/// <summary> ローカル処理 </summary>
		Local,
	}
	/// <summary> 起動時連続生成アニメに使われる処理種類 </summary>
	public enum StartUpProcessType
	{
		/// <summary> 辞書ダウンロード </summary>
		DicDownload,
		/// <summary> 辞書差分更新 </summary>
		DicDelete,
		/// <summary> 辞書置いて起動 </summary>
		DicWrite,
		/// <summary> 辞書置き終わってから起動 </summary>
		DicWrite2,
		/// <summary> デザインアセットダウンロード </summary>
		DesignAssetDownload,
		/// <summary> 共通アセットダウンロード </summary>
		CommmonAssetDownload,
		/// <summary> 全般 </summary>
		Total,
		/// <summary> 存在しない </summary>
		None,
	}
	/// <summary> 処理名対応表 </summary>
	static readonly Dictionary<ProcessType, string> warningTextTable = new Dictionary<ProcessType, string>() {
		{ ProcessType.Download , "をダウンロードしています…\n\nお使いの端末や通信環境によっては\n完了まで時間がかかります。" },
		{ ProcessType.Expand , "を展開しています…\n\nお使いの端末や通信環境によっては\n完了まで時間がかかります。" },
		{ ProcessType.Local , "を処理しています…\n\nお使いの端末や通信環境によっては\n完了まで時間がかかります。" }
	};
	/// <summary> 起動時連続生成処理名対応表 </summary>
	static readonly Dictionary<StartUpProcessType, float> startupProcessTimeTable = new Dictionary<StartUpProcessType, float>() {
		{ StartUpProcessType.DicDownload , 10 },
		{ StartUpProcessType.DicDelete , 10 },
		{ StartUpProcessType.DicWrite , 10 },
		{ StartUpProcessType.DicWrite2 , 10 },
		{ StartUpProcessType.DesignAssetDownload , 106 },
		{ StartUpProcessType.CommmonAssetDownload , 16 },
		{ StartUpProcessType.Total , 162 }
	};
	/// <summary> プログレスバー </summary>
	private static GameObject progressBar;
	/// <summary> 説明 </summary>
	private static UILabel text;
	/// <summary> プログレスバー:ゲージ </summary>
	private static GameObject bar;
	/// <summary> プログレスバー:数値 </summary>
	private static UILabel value;
	/// <summary> プログレスバー:個数 </summary>
	private static UILabel count;
	/// <summary> プログレスバーに表示するデータ名 </summary>
	private static string dataName = string.Empty;
	/// <summary> 前のターゲット </summary>
	private static float prevTarget = 0f;
	/// <summary> 有効フラグ </summary>
	private static bool isEnable = false;

	/// <summary>
	/// 初期化処理
	/// </summary>
	void Awake ()
	{
		// These references are static, so the static methods fail until some instance has run
		// Awake, and a later instance overwrites them.
		progressBar = GameObject.Find ("ProgressBar");
		text = GameObject.Find ("ProgressBar/Text").GetComponent<UILabel> ();
		bar = GameObject.Find ("ProgressBar/Base/Bar");
		value = GameObject.Find ("ProgressBar/Base/Value").GetComponent<UILabel> ();
		count = GameObject.Find ("ProgressBar/Base/Count").GetComponent<UILabel> ();

		// 初期生成でアルファを強制的に0にする
		DrawUtil.FadeOutWithChildren (progressBar, 1, 0, 0, UITweener.Method.Linear);

		SetDescription (ProcessType.Download, "ゲームデータ");
	}
	/// <summary>
	/// プログレスバー外観注意書き設定
	/// </summary>
	/// <param name="processType">処理種類</param>
	/// <param name="dataName">データ名</param>
	public static void SetDescription(ProcessType processType = ProcessType.Download, string dataName = "ゲームデータ")
	{
		text.text = dataName + warningTextTable[processType];
	}

	/// <summary>
	/// 起動時に複数生成される出現アニメ用指定
	/// </summary>
	/// <param name="type">ProcessType種別</param>
	/// <param name="target">対象数</param>
	/// <param name="currentNum">現在の生成枚数</param>
	/// <param name="allNum">総生成枚数</param>
	public static void SetValueForStartUp(StartUpProcessType type, float target, int currentNum = 1, int allNum = 1)
	{
		float preValue = 0;
		// Sums the weights of the steps enumerated before type.
		foreach(KeyValuePair<StartUpProcessType, float> itr in startupProcessTimeTable) {
			if(itr.Key == type)	break;
			preValue += itr.Value;
		}
		// This is the step's finished fraction times its weight. For example, DicDownload with
		// target 0.5 and item 1 of 1 gives preValue 0 and (0.5 + 0) / 1 * 10 = 5, so 5 / 162 ≈
		// 0.031 overall. None has no weight and throws here.
		float stepValue = ((target + currentNum - 1) / allNum) * startupProcessTimeTable[type];

		// Passes 1, 1 so the bar hides as soon as the overall ratio is exactly 1.
		SetValue ( (preValue + stepValue) / startupProcessTimeTable[StartUpProcessType.Total], 1, 1);
	}
	/// <summary>
	/// プログレスバー値変更処理
	/// </summary>
	/// <param name="target">値 0～1</param>
	/// <param name="currentNum">現在の処理数</param>
	/// <param name="allNum">総処理数</param>
	public static void SetValue (float target, int currentNum = 1, int allNum = 1)
	{
		// Repeating the previous value does nothing, except that it still shows a hidden bar, and a
		// full value on the last item still hides a shown one.
		bool last = target == 1 && currentNum == allNum;
		if (target != prevTarget || isEnable == last) {
			prevTarget = target;

			if (!isEnable) Show ();

			bar.transform.localScale = new Vector3 (target, 1, 1);
			value.text = string.Empty;
			// Shown as a percentage with two decimals, e.g. 0.3 gives 30.00 percent.
			count.text = target.ToString ("P2");

			// Hides only at full value on the last item.
			if (last) Hide ();
		}
	}

	/// <summary>
	/// プログレスバー可視化
	/// </summary>
	private static void Show ()
	{
		LoadingIcon.Show ();

		DrawUtil.FadeInWithChildren (progressBar, 1, 0.3f, 0, UITweener.Method.Linear);

		// Starts empty; SetValue then sets the real width right after Show returns.
		bar.transform.localScale = new Vector3 (0, 1, 1);
		value.text = "0%";
		// Hide empties the text, so a new showing restores the default notice unless
		// SetDescription ran in between.
		if (text.text == string.Empty)
			SetDescription (ProcessType.Download, "ゲームデータ");

		isEnable = true;
	}

	/// <summary>
	/// プログレスバー不可視化
	/// </summary>
	private static void Hide ()
	{
		LoadingIcon.Hide ();

		DrawUtil.FadeOutWithChildren (progressBar, 1, 0, 0, UITweener.Method.Linear);

		text.text = string.Empty;

		isEnable = false;
	}

	/// <summary>
	/// [Debug用]
	/// 値を入力する
	/// </summary>
	public void OnClick ()
	{
		if (UIButton.current.name == "PrgBarShow") {
			SetValue (0, 1, 1);
		}
		if (UIButton.current.name == "PrgBar30") {
			SetValue (0.3f, 1, 1);
		}
		if (UIButton.current.name == "PrgBar60") {
			SetValue (0.6f, 1, 1);
		}
		if (UIButton.current.name == "PrgBarFull") {
			SetValue (1, 1, 1);
		}
	}
}
