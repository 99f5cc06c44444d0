/*
 * Plays a looping 16-frame lightning sprite animation after an optional delay, brightening it from
 * black over the first frames. OnEnable caches the sprite, paints it black and starts the
 * UpdateSprite coroutine by name; that coroutine swaps sprite names and colours at FrameRate
 * frames per second.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 稲光アニメーション
/// </summary>
public class ThunderEffectAnim : MonoBehaviour {

    public float FrameRate = 30f;       // 再生速度
    public float delay;                 // 発動までの待ち時間

    // プライベート参照
    private UISprite sprite;
	
    void OnEnable()
    {
        // 参照
        sprite = transform.GetComponent<UISprite>();
        // Black keeps the sprite dark while the delay runs; the coroutine lightens it afterwards.
        sprite.color = Color.black;

        // コルーチン起動（UpdateSpriteというメソッドをコルーチン処理する
        StartCoroutine("UpdateSprite");
    }

    /// <summary>
    /// スプライト描画用　コルーチン関数
    /// </summary>
    IEnumerator UpdateSprite()
    {
        // Frames run 1..16 and map to the suffixes "01".."16".
        int frame = 1;  // 現在のフレーム
        float color = 0.0f;

        // 開始までのディレイ
        yield return new WaitForSeconds(delay);

        
        // Unity stops the coroutine when the object is deactivated, and OnEnable restarts it from
        // frame 1 with a black sprite.
        while (true)
        {
            // 画像変えて２桁の連番にして画像の数だけ繰り返し
            sprite.spriteName = "efx_thunder01_" + frame.ToString("00");
            
            // 次のフレームへ
            frame++;
            if (frame > 16)
            {
                frame = 1;
            }

            // 色を少しずつ変えて表示させる
            if (color < 1.0f)
            {
                // The colour is applied before it is raised, so the first drawn frame is black,
                // then 0.2, 0.4 and so on; once it reaches 1 the last applied colour stays.
                sprite.color = new Color(color, color, color, 1.0f);
                color += 0.2f;
            }

            // フレームレートの逆数（1/30秒後）に次のコードを実行する
            yield return new WaitForSeconds(1f / FrameRate);
        }
    }
}
