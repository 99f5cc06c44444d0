/*
 * Runs the opening sequence. OnEnable hides the header, clears the background, turns on the burn
 * effect, hides the fifteen labels NA0 to NA14 behind an opaque mask, starts the intro music and
 * starts the StartOpening coroutine. The coroutine fades the mask away and fades the labels in
 * three groups with a sound effect for each group. Clicking skips the sequence after more than ten
 * clicks, or on any click once the last label is shown; otherwise the coroutine calls Exit by
 * itself. Exit stops the sequence and moves to help, character creation or the top menu.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

/*
 * Openingで使用するスクリプト
 */
public class Opening : MonoBehaviour {
    /// <summary>
    /// Static, so it keeps its value between enables; Exit reads it but never resets it.
    /// </summary>
    public static bool isHelp = false; // Helpから遷移してきた時用
    private bool isFinish = false;
    private GameObject[] labels = new GameObject[15];
    private GameObject mask;
    private int clickCount = 0;

    void OnEnable()
    {
        ProgressBar.SetValue(1f, 1, 1);
        MenuHeader.HidePlayerStatus();
        MenuHeader.HideHeader();

        BgManager.SetBg(BgManager.CommonBg.none);
        BgManager.SetBurn(true);
        // Reset so that a re-enabled screen counts its clicks from zero.
        clickCount = 0;
        for (int i = 0; i < 15; i++)
        {
            labels[i] = GameObject.Find("NA" + i);
			// A duration of 0 hides each label at once.
			TweenAlpha.Begin(labels[i], 0, 0);
        }
        mask = GameObject.Find("OpeningMask");
        mask.GetComponent<UISprite>().alpha = 1f;
        StartCoroutine("StartOpening");
		MusicPlayer.Play(MusicPlayer.Musics.BattleIntro);
    }
    
    void OnClick()
    {
        clickCount++;

        // The eleventh click skips the sequence; Exit clears isFinish, so the check below cannot
        // call Exit a second time on the same click.
        if (clickCount > 10) {
            // 一定クリックでスキップ
            Exit();
            
        } 
        if (isFinish)
        {
			Exit (); 
        }
    }
    
    private void Exit()
    {
        // Stopping by string name matches the string form used in StartCoroutine, which Unity
        // needs for this call to work.
        StopCoroutine("StartOpening");
        SoundManager.StopSFX();

        // Passed to the scene transition to turn off the burn effect that OnEnable turned on.
        System.Action action = new System.Action(() =>
        {
            BgManager.SetBurn(false);
        });
        if (isHelp)
        {
            // HelpからOpeningに来た場合
            SceneManager.Transit("VGoToHelp", false, action);
            InputCanceler.SetActiveInTransit();
        }
        else
        {
            // A player with no avatar slots goes to character creation.
            if (GameManager.playerVs.GetAvatarSlotNum() == 0)
            {
                // オープニング後はキャラクターメイキング
				VsCharacterEdit.SetEditMode(VsCharacterEdit.EditMode.Create);
				SceneManager.Transit("VGoToCharacterEdit", false, action);
            }
            else if (!VsScenario.Tutorial_VsStarting())
            {
                SceneManager.Transit("VGoToTopMenu", false, action);
            }
            InputCanceler.SetActiveInTransit();
        }
        // Reset so that clicks made during the transition start a fresh count.
        clickCount = 0;
        isFinish = false;
    }

    private IEnumerator StartOpening()
    {
        // Timeline: the mask fades at 1 s, labels 0–4 appear from 2 s to 12 s and fade at 15 s,
        // labels 5–7 appear from 16.5 s and fade at 24 s, labels 8–14 appear from 24.5 s to 33.7
        // s, isFinish is set at 34.7 s and Exit runs at 36.7 s.
        yield return new WaitForSeconds(1.0f);
		TweenAlpha.Begin(mask, 1.0f, 0);
        yield return new WaitForSeconds(1.0f);
        GameManager.PlaySFX("Sys_Men01_001");
		TweenAlpha.Begin(labels[0], 0.5f, 1);
        yield return new WaitForSeconds(2.50f);
		TweenAlpha.Begin(labels[1], 0.5f, 1);
        yield return new WaitForSeconds(2.50f);
		TweenAlpha.Begin(labels[2], 0.5f, 1);
        yield return new WaitForSeconds(3.00f);
		TweenAlpha.Begin(labels[3], 0.5f, 1);
        yield return new WaitForSeconds(2.00f);
		TweenAlpha.Begin(labels[4], 0.5f, 1);

        yield return new WaitForSeconds(3.00f);

		TweenAlpha.Begin(labels[0], 0.5f, 0);
		TweenAlpha.Begin(labels[1], 0.5f, 0);
		TweenAlpha.Begin(labels[2], 0.5f, 0);
		TweenAlpha.Begin(labels[3], 0.5f, 0);
		TweenAlpha.Begin(labels[4], 0.5f, 0);

        yield return new WaitForSeconds(1.50f);

        GameManager.PlaySFX("Sys_Men01_002");

		TweenAlpha.Begin(labels[5], 0.5f, 1);
        yield return new WaitForSeconds(1.0f);
		TweenAlpha.Begin(labels[6], 0.5f, 1);
        yield return new WaitForSeconds(3.00f);
		TweenAlpha.Begin(labels[7], 0.5f, 1);

        yield return new WaitForSeconds(3.50f);

		TweenAlpha.Begin(labels[5], 0.5f, 0);
		TweenAlpha.Begin(labels[6], 0.5f, 0);
		TweenAlpha.Begin(labels[7], 0.5f, 0);
        yield return new WaitForSeconds(0.5f);
        GameManager.PlaySFX("Sys_Men01_003");
		TweenAlpha.Begin(labels[8], 0.5f, 1);
        yield return new WaitForSeconds(2.00f);
		TweenAlpha.Begin(labels[9], 0.5f, 1);
        yield return new WaitForSeconds(2.00f);
		TweenAlpha.Begin(labels[10], 0.5f, 1);
        yield return new WaitForSeconds(2.50f);
		TweenAlpha.Begin(labels[11], 0.5f, 1);
        yield return new WaitForSeconds(0.6f);
		TweenAlpha.Begin(labels[12], 0.5f, 1);
        yield return new WaitForSeconds(0.6f);
		TweenAlpha.Begin(labels[13], 0.5f, 1);
        yield return new WaitForSeconds(1.50f);
		TweenAlpha.Begin(labels[14], 0.5f, 1);
        yield return new WaitForSeconds(1.0f);
		isFinish = true;

        yield return new WaitForSeconds(2.0f);

        Exit();
        
    }
}
