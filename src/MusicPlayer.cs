/*
 * Plays one looping background track at a time, fading the old track out before the queued one
 * starts. The static Play, Stop and SetVolume calls only change the shared state arrays,
 * currentMusic and playCue; Update does the fading and starting. Timer sets isUpdate every 0.05 s
 * and Update clears it, so fades move at most one step per tick whatever the frame rate. A queued
 * track starts only after no source is still fading, and a source that reaches zero volume is
 * marked Stop and its clip is unloaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicPlayer : MonoBehaviour {
	public enum Musics {
		TopMenu,
		TextInput,
		Battle,
		Boss,
		BattleResult,
		BattleIntro,
		Scenario,
		VsMenu,
		VsTextInput,
		VsBattleStart,
		
		COUNT
	}

	public static float bgmVolume = 1f;
	private enum PlayState {
		Stop,
		ReadyToPlay,
		Play,
		FadeOut,
		FastFadeOut
	}
	
	/// <summary>
	/// Equals Musics.COUNT and the length of bgmNames, because Musics values index all three arrays
	/// directly; adding a track needs all three to grow together.
	/// </summary>
	private const int MUSIC_NUM = 10;
	/// <summary>
	/// Set by Timer and cleared at the end of Update, so Update does its work at most once per 0.05
	/// s tick.
	/// </summary>
	private bool isUpdate = false;
	private static string[] bgmNames = {
		"BGM_01",  //トップメニュー曲
		"BGM_02",  //テキスト入力画面
		"BGM_03",  //戦闘
		"BGM_04",  //ボス
		"BGM_05",  //戦闘終了
		"BGM_06",  //戦闘開始
		"BGM_07",  //シナリオ
		"BGM_08",  //トップメニュー曲(Vs)
		"BGM_09",  //名前入力画面
        "BGM_10", //BATTLE(VS)
	};
	
	private static readonly AudioSource[] musicSources = new AudioSource[MUSIC_NUM];
	private static readonly PlayState[] musicStates = new PlayState[MUSIC_NUM];
	/// <summary>
	/// currentMusic is the track last asked for and playCue is the track waiting to start; -1 means
	/// none.
	/// </summary>
	private static int currentMusic = -1;
	private static int playCue = -1;
	
	// Use this for initialization
	void Awake () {
		
		for(int i = 0; i < MUSIC_NUM; i++) {
			// Each track has its own source, so an outgoing track can fade while the incoming one
			// waits.
			musicSources[i] = gameObject.AddComponent<AudioSource>();
            // Clips are loaded only when their track is about to start (see below), not here.
            musicSources[i].clip = null;
			musicSources[i].loop = true;
			musicSources[i].playOnAwake = false;
			musicStates[i] = PlayState.Stop;
		}
		StartCoroutine("Timer");
	}
	
	// Update is called once per frame
	void Update () {
		if(!isUpdate)
			return;
		// Set when any source is still above zero after this tick's step, which holds back the
		// queued track.
		bool isFading = false;
		//フェード
		for(int i = 0; i < MUSIC_NUM; i++) {
			if(musicStates[i] == PlayState.FadeOut || musicStates[i] == PlayState.FastFadeOut) {
                // A normal fade drops 0.1 per tick, so a full 0.8 volume takes 8 ticks, about 0.4
                // s; a fast fade drops half the playing level per tick (at least 0.1) and ends in 2 ticks.
                float decVol = (musicStates[i] == PlayState.FastFadeOut) ? Mathf.Max(bgmVolume * 0.8f * 0.5f, 0.1f) : 0.1f;
                float nextVol = musicSources[i].volume - decVol;
				if(nextVol <= 0f) {
					nextVol = 0f;
					musicStates[i] = PlayState.Stop;

					// The clip is released as soon as the track is silent, so it is loaded again
					// the next time it plays.
					GameManager.UnloadAudioClip(musicSources[i].clip);
					musicSources[i].clip = null;
				} else {
					isFading = true;
				}
				musicSources[i].volume = nextVol;
			}
		}
		
		// Because isFading is worked out in the same tick, the new track starts in the tick where
		// the last fade reaches zero.
		if(!isFading && playCue != -1) {
            if (musicSources[playCue].clip == null) {
                musicSources[playCue].clip = GameManager.GetAudioClipFromResource(bgmNames[playCue]);
            }
            // The playing level is 80% of bgmVolume; SetVolume uses the same factor.
            musicSources[playCue].volume = bgmVolume * 0.8f;
			musicSources[playCue].Play();
			musicStates[playCue] = PlayState.Play;
			playCue = -1;
		}
		
		isUpdate = false;
	}
	
	public static void Play(Musics music) {
		// A track that is already playing or already queued is ignored; otherwise the previous
		// current track fades and this one replaces the cue.
		if(musicStates[(int)music] != PlayState.Play && playCue != (int)music) {
			musicStates[(int)music] = PlayState.ReadyToPlay;
			if(currentMusic != -1) {
				musicStates[currentMusic] = PlayState.FadeOut;
			}
			currentMusic = (int)music;
			playCue = (int)music;
		}
	}
	
	public static void Stop(bool fastFadeOut = false) {
		if(currentMusic != -1) {
			// Clearing playCue means a track still waiting for a fade never starts.
			musicStates[currentMusic] = fastFadeOut ? PlayState.FastFadeOut : PlayState.FadeOut;
			currentMusic = -1;
			playCue = -1;
		}
	}

    public static float GetVolume()
    {
        return bgmVolume;
    }
	
	public static void SetVolume(float vol) {
        if (currentMusic != -1) {
            // Only the current source changes at once; a source that is fading keeps its level.
            musicSources[currentMusic].volume = vol * 0.8f;
        }
        bgmVolume = vol;
	}

    public static IEnumerable<string> GetBgmNames()
    {
        return bgmNames;
    }

	private IEnumerator Timer() {
		while(true) {
			isUpdate = true;
			yield return new WaitForSeconds(0.05f);
		}
	}
};
