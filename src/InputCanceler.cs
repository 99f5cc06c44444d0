/*
 * Shows or hides one input-blocking object, found by name at Awake, from static state. The object
 * is visible while a plain or timed block is on, or while a transition block waits for
 * SceneManager to finish transitioning.
 */
using System.Diagnostics;
using UnityEngine;

public class InputCanceler : MonoBehaviour
{
    static GameObject canceler;
    static Stopwatch stopwatch = new Stopwatch();
    static bool isActive = false;
    static bool isActiveInTransit = false;
    static bool _isLock = false;
    static public bool isLock {
        get
        {
            return _isLock;
        }
        set
        {
            // Locking twice logs an error but still stores the value; while locked,
            // SetActive(false) and timer expiry leave the block on.
            if (value && _isLock == value){
                UnityEngine.Debug.LogError("Already Lock");
            }
            _isLock = value;
        }
    }

    static float activeTime = 0f;
    
    /// <summary>
    /// 入力キャンセラーが有効かどうかを返す。
    /// </summary>
    static public bool IsActive()
    {
        return isActive || isActiveInTransit;   // 画面遷移中かもチェック
    }
    
    void Awake()
    {
        canceler = GameObject.Find("InputCanceler");
        canceler.SetActive(false);
    }

    void Update()
    {
        if( IsActive() ){
            if( isActiveInTransit ){                // 画面遷移中の場合は画面遷移が終了するまで無効
                // Once no transition is reported, the transit block clears and visibility is
                // recomputed, which keeps the object shown if a plain block is still on.
                if( !SceneManager.IsTransitting() ){
                    isActiveInTransit = false;
                    UpdateCanceler();
                }
            }else{                                  // 遷移中状態でない場合
                // A zero activeTime means no timeout, as after SetActive(true); the timer is
                // checked only outside transit.
                if( 0f < activeTime && stopwatch.ElapsedMilliseconds > activeTime * 1000f ){
                    SetActive( false );             // 指定時間を超えてたらキャンセラーを無効化する
                }
            }
        }
    }

    private static void UpdateCanceler(){
        canceler.SetActive( IsActive() );
    }
    
    static public void SetActive(bool value)
    {
        if( value ){
            isActive = true;
        }else{
            if( !isLock ){
                isActive = false;
                activeTime = 0f;
            }
        }

        UpdateCanceler();
    }

    static public void SetActive(float time)
    {
        // Durations add up and the stopwatch restarts: SetActive(0.2f) twice gives 0.4 s counted
        // from the second call, until an unlocked SetActive(false) resets it.
        activeTime += time;
        isActive = true;
        stopwatch.Reset();
        stopwatch.Start();

        UpdateCanceler();
    }

    /// <summary>
    /// 画面遷移期間を跨いでキャンセラーを生成するメソッド
    /// </summary>
    static public void SetActiveInTransit(){
        isActiveInTransit = true;

        UpdateCanceler();
    }

    public void OnClick(){
        BattleVs.overkillCancelled = true;          // オーバーキルをキャンセルするフラグをオンにする
    }
}
