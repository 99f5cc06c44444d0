/*
 * Tints and scrolls the top and bottom background strips of the text input screen according to the
 * seconds left. Each strip has a main object and two effect children, found by path in OnEnable
 * together with their UvScrollAnim components. All state is static, so OnEnable must have run
 * before Pause, SetBgEffect or SetSpeed is called. SetBgEffect picks colors from a 41-entry table
 * and computes a scroll speed, SetSpeed applies that speed to the four effect children, and Pause
 * also stops the two main strips.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 制限時間残り時間によって変化する北欧バージョンの背景エフェクト
/// </summary>
public class TextInputBgEffect : MonoBehaviour {
	static GameObject topMain;
	static GameObject topSub1;
	static GameObject topSub2;
	static GameObject bottomMain;
	static GameObject bottomSub1;
	static GameObject bottomSub2;

	static UvScrollAnim topMainAnim;
	static UvScrollAnim topSubAnim1;
	static UvScrollAnim topSubAnim2;
	static UvScrollAnim bottomMainAnim;
	static UvScrollAnim bottomSubAnim1;
	static UvScrollAnim bottomSubAnim2;

	/// <summary>
	/// ポーズ中か
	/// </summary>
	static bool pause = false;
	
	/// <summary>
	/// uvアニメの速度
	/// </summary>
	static float speed;

	/// <summary>
	/// アニメの速度のオリジナル値（2本アニメ）
	/// </summary>
	static float initialTopSpeed;

	/// <summary>
	/// アニメの速度のオリジナル値（5本アニメ）
	/// </summary>
	static float initialBottomSpeed;

	/// <summary>
	/// 背景の色配列
	/// </summary>
	private readonly static Color[] bgColorTable = new [] {
		new Color(1.0f, 0.4f, 0.0f),new Color(1.0f, 0.4f, 0.0f),new Color(1.0f, 0.4f, 0.0f),new Color(1.0f, 0.4f, 0.0f),
		new Color(1.0f, 0.4f, 0.0f),new Color(1.0f, 0.4f, 0.0f),new Color(1.0f, 0.4f, 0.0f),new Color(1.0f, 0.4f, 0.0f),
		new Color(1.0f, 0.4f, 0.0f),
		new Color(1.0f, 0.56f, 0.0f),new Color(1.0f, 0.5f, 0.0f),new Color(1.0f, 0.55f, 0.0f),new Color(1.0f, 0.61f, 0.0f),
		new Color(1.0f, 0.65f, 0.0f),new Color(1.0f, 0.7f, 0.0f),new Color(1.0f, 0.74f, 0.0f),new Color(1.0f, 0.78f, 0.0f),
		new Color(0.95f, 0.8f, 0.0f),new Color(0.87f, 0.82f, 0.0f),new Color(0.8f, 0.85f, 0.0f),new Color(0.75f, 0.88f, 0.0f),
		new Color(0.7f, 0.91f, 0.0f),new Color(0.64f, 0.94f, 0.0f),new Color(0.6f, 0.97f, 0.0f),new Color(0.56f, 1.0f, 0.0f),
		new Color(0.51f, 0.99f, 0.1f),new Color(0.48f, 0.98f, 0.18f),new Color(0.42f, 0.97f, 0.35f),new Color(0.34f, 0.97f, 0.51f),
		new Color(0.26f, 0.96f, 0.68f),new Color(0.16f, 0.96f, 0.79f),new Color(0.08f, 0.95f, 0.9f),new Color(0.0f, 0.95f, 1.0f),
		new Color(0.01f, 0.8f, 1.0f),new Color(0.03f, 0.6f, 1.0f),new Color(0.05f, 0.5f, 1.0f),new Color(0.07f, 0.4f, 1.0f),
		new Color(0.09f, 0.3f, 1.0f),new Color(0.13f, 0.2f, 1.0f),new Color(0.16f, 0.1f, 1.0f),new Color(0.19f, 0.0f, 1.0f)
	};

	void OnEnable() {
		topMain = GameObject.Find("TextInputBgEffect/Top");
		topSub1 = GameObject.Find("TextInputBgEffect/Top/Effect1");
		topSub2 = GameObject.Find("TextInputBgEffect/Top/Effect2");
		bottomMain = GameObject.Find("TextInputBgEffect/Bottom");
		bottomSub1 = GameObject.Find("TextInputBgEffect/Bottom/Effect1");
		bottomSub2 = GameObject.Find("TextInputBgEffect/Bottom/Effect2");

		topMainAnim = topMain.GetComponent<UvScrollAnim>();
		topSubAnim1 = topSub1.GetComponent<UvScrollAnim>();
		topSubAnim2 = topSub2.GetComponent<UvScrollAnim>();
		bottomMainAnim = bottomMain.GetComponent<UvScrollAnim>();
		bottomSubAnim1 = bottomSub1.GetComponent<UvScrollAnim>();
		bottomSubAnim2 = bottomSub2.GetComponent<UvScrollAnim>();
		
		// The main strips' starting speeds are kept so that Pause can put them back when
		// unpausing.
		initialTopSpeed = topMainAnim.uSpeed;
		initialBottomSpeed = bottomMainAnim.uSpeed;
	}

	/// <summary>
	/// 背景エフェクトをポーズする
	/// </summary>
	/// <param name="_pause"></param>
	public static void Pause(bool _pause) {
		// Only a change of state does anything, so repeated calls with the same value are ignored.
		if (pause != _pause) {
			pause = _pause;
			if (pause) {
				topMainAnim.uSpeed = 0;
				bottomMainAnim.uSpeed = 0;
				SetSpeed(0);
			} else {
				topMainAnim.uSpeed = initialTopSpeed;
				bottomMainAnim.uSpeed = initialBottomSpeed;
				SetSpeed(speed);
			}
		}
	}

	/// <summary>
	/// 制限時間の残り時間から、背景エフェクトのパラメータ設定を行う
	/// </summary>
	/// <param name="leftTime">制限時間の残り時間</param>
	public static void SetBgEffect(int leftTime) {
		// Clamping to 0..40 matches the table's 41 entries. Indices 0 to 8 are the same orange,
		// and higher indices move through yellow and green to blue.
		leftTime = Mathf.Min(leftTime, 40);
		leftTime = Mathf.Max(leftTime, 0);

		var bgColor = bgColorTable[leftTime];
		// The second effect layer trails eight steps behind. With 20 seconds left, the main layers
		// use entry 20 and the second layers use entry 12.
		var bg2Color = bgColorTable[Mathf.Max(leftTime - 8, 0)];
		TweenColor.Begin(topMain, 0.3f, bgColor);
		TweenColor.Begin(topSub1, 0.3f, bgColor);
		TweenColor.Begin(bottomMain, 0.3f, bgColor);
		TweenColor.Begin(bottomSub1, 0.3f, bgColor);

		TweenColor.Begin(topSub2, 0.3f, bg2Color);
		TweenColor.Begin(bottomSub2, 0.3f, bg2Color);

		float _speed = 0;
		if (GameManager.stopwatch.IsRunning) {
			// The speed grows more negative, and so faster, as time runs down: 40 seconds gives
			// -0.002 and 0 seconds gives -0.015. While the stopwatch is stopped, the speed is 0.
			_speed = -0.015f + 0.000325f * leftTime;
		}
		
		SetSpeed(_speed);
	}

	/// <summary>
	/// 色設定済みの背景エフェクトのスピードだけ変更したい場合はこちら
	/// </summary>
	/// <param name="_speed"></param>
	public static void SetSpeed(float _speed) {
		speed = _speed;

		// Only the effect children are set here; the main strips keep their own speed except under
		// Pause.
		topSubAnim1.uSpeed = topSubAnim2.uSpeed = speed;
		bottomSubAnim1.uSpeed = bottomSubAnim2.uSpeed = speed;
	}

    int prevTime = 40;
	public int DebugLeftTime = 40;

    void Update()
    {
        // Editing DebugLeftTime in the inspector runs SetBgEffect once per change. Both fields
        // start at 40, so nothing runs until the value is changed.
        if (DebugLeftTime != prevTime)
        {
            SetBgEffect(DebugLeftTime);
            prevTime = DebugLeftTime;
        }
    }
}
