/*
 * Plays a short cut-in effect for one side of a versus battle. Init records the rest positions of
 * two external HUD objects and copies the side background references held by BattleVs. Each Show
 * then runs DoShow as a coroutine, which turns on the cut-in cameras, background, level overlays
 * and speech bubble, and plays sound, voice and character motion. DoShow then zooms the shared
 * cameras and HUD in and back out through SetZoom, clears BattleVs' wait object and hides
 * everything again. While isActive is set, count advances tick and Update scrolls the overlay
 * textures by it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CutInEffectVs : MonoBehaviour {
  /// <summary>
  /// Pairs a scene object with the local position read at Init, so SetZoom can place it relative to
  /// that rest position instead of adding to its current one.
  /// </summary>
  struct Obj {
    public GameObject go;
    public Vector3 pos;
    public void Init(string path) {
      this.go = GameObject.Find(path);
      this.pos = this.go.transform.localPosition;
    }
  }

  private bool isActive;

  private GameObject goCutinCameraBg;
  private GameObject goCutinCameraMenu;
  private GameObject effectPanel;
  private GameObject frontPanel;
  private GameObject fukidashi;

  private GameObject bg;
  private GameObject bgLv1Add;
  private GameObject bgLv2Add;
  private GameObject bgEffect1;
  private GameObject bgEffect2;
  private GameObject bgEffect3;
  private UILabel fukidashiLabel;
  private UILabel fukidashiLabelShadow;
  private UITexture bgImageTex;

  /// <summary>
  /// These are static, so every instance shares them, and ResetActive leaves them alone; only
  /// UnloadTexture releases them.
  /// </summary>
  static ReffedObject roBgPlayer = null;
  static ReffedObject roBgEnemy = null;

  Camera commonCameraBg;
  Camera commonCameraChara;
  Obj objHudRoot;
  Obj objBattleFukidashi;

  private int tick;

  private float direction;

  /// <summary>
  /// Child paths are resolved once here. The closing ResetActive keeps the cut-in hidden and
  /// inactive until Show.
  /// </summary>
  void Awake() {
    goCutinCameraBg = gameObject.FindChild("CameraBg");
    goCutinCameraMenu = gameObject.FindChild("Camera");
    effectPanel = gameObject.FindChild("CameraBg/Anchor/EffectPanel");
    frontPanel  = gameObject.FindChild("Camera/Anchor/FrontPanel");
    fukidashi   = gameObject.FindChild("Camera/Anchor/Fukidashi");

    bg = effectPanel.FindChild("Bg");
    bgLv1Add    = effectPanel.FindChild("BgLvAdd1");
    bgLv2Add    = effectPanel.FindChild("BgLvAdd2");
    bgEffect1   = effectPanel.FindChild("BgEffect1");
    bgEffect2   = effectPanel.FindChild("BgEffect2");
    bgEffect3   = effectPanel.FindChild("BgEffect3");
    fukidashiLabel = fukidashi.GetComponent<UILabel>("Label");
    fukidashiLabelShadow = fukidashi.GetComponent<UILabel>("LabelShadow");
    DrawUtil.SetLabelFont(fukidashiLabel);
    DrawUtil.SetLabelFont(fukidashiLabelShadow);
    bgImageTex  = bg.GetComponent<UITexture>();

    commonCameraBg = GameObject.Find("common/CameraBg").GetComponent<Camera>();
    commonCameraChara = GameObject.Find("common/CameraChara").GetComponent<Camera>();

    ResetActive();
  }

  /// <summary>
  /// Clearing isActive also ends the count loop at its next check and stops Update's scrolling.
  /// </summary>
  private void ResetActive() {
    bg.SetActive(false);
    bgLv1Add.SetActive(false);
    bgLv2Add.SetActive(false);
    bgEffect1.SetActive(false);
    bgEffect2.SetActive(false);
    bgEffect3.SetActive(false);
    fukidashi.SetActive(false);
    goCutinCameraBg.SetActive(false);
    goCutinCameraMenu.SetActive(false);
    this.isActive = false;
  }


  /// <summary>
  /// Scroll offsets restart from zero whenever the component is enabled.
  /// </summary>
  void OnEnable() {
    tick = 0;
  }

  /// <summary>
  /// Must run before Show, because SetZoom uses objHudRoot.go and objBattleFukidashi.go, which stay
  /// null until these Init calls.
  /// </summary>
  public void Init() {
    objHudRoot.Init("battleVs/Camera/Anchor");
    objBattleFukidashi.Init("battleEffectVs/Camera/Anchor/FukidashiVsPanel");
    StartCoroutine("LoadTexture");
  }

  public void Release() {
    UnloadTexture();
  }

  /// <summary>
  /// The texture is detached from the UITexture before the references behind it are unloaded.
  /// </summary>
  private void UnloadTexture() {
    bgImageTex.SetTexture(null);

    if(roBgPlayer != null) {
      ResourceManager.UnloadResource(roBgPlayer);
      roBgPlayer = null;
    }
    if (roBgEnemy != null) {
      ResourceManager.UnloadResource(roBgEnemy);
      roBgEnemy = null;
    }
  }

  /// <summary>
  /// Unloading first means each Init holds at most one reference per side; the coroutine finishes
  /// in its first step without waiting.
  /// </summary>
  private IEnumerator LoadTexture() {
    UnloadTexture();

    roBgPlayer = (BattleVs.roBgPlayer != null) ? BattleVs.roBgPlayer.clone() : null;
    roBgEnemy = (BattleVs.roBgRival != null) ? BattleVs.roBgRival.clone() : null;

    yield break;
  }

  // 演出開始
  // INPUT
  //     :isPlyaer     | プレイヤー側か
  //     :isFriend     | フレンドサポーター側か (プレイヤー側、敵側のどちらかを必ず選択する必要がある)
  //     :level        | 演出Lv
  public void Show(bool isPlayer, bool isFriend, int level) {
    StartCoroutine(DoShow(isPlayer, isFriend, level));
  }


  /// <summary>
  /// t runs from 0 (rest) to 1 (full zoom). At t = 1, ratio is 2.5 and bgRatio is 2.2, so the
  /// character camera's orthographicSize is 0.4 and the background's is about 0.45. For the player
  /// (direction 1), pos is (-150, -100), and the background camera moves only 0.8 of that, (-120,
  /// -80). The HUD and bubble panel scale and shift with the character camera, and the bubble panel
  /// fades to alpha 0. At t = 0 every value returns to its rest state.
  /// </summary>
  private void SetZoom(float t) {
    float ratio  = 1f + 1.5f * t;
    float bgRatio = 1f + 1.2f * t;

    float scale  = 1f / ratio;
    float bgScale = 1f / bgRatio;
    Vector3 pos  = new Vector3(150f * -direction * t, -100f * t, 0);
    commonCameraBg.orthographicSize = bgScale;
    commonCameraBg.transform.localPosition = pos * 0.8f;
    commonCameraChara.orthographicSize = scale;
    commonCameraChara.transform.localPosition = pos;
    objHudRoot.go.transform.localScale = new Vector3(ratio, ratio, 1f);
    objHudRoot.go.transform.localPosition = objHudRoot.pos + pos;
    objBattleFukidashi.go.transform.localScale = new Vector3(ratio, ratio, 1f);
    objBattleFukidashi.go.transform.localPosition = objBattleFukidashi.pos + pos;
    objBattleFukidashi.go.GetComponent<UIPanel>().alpha = 1f - t;
  }

  // 演出
  private IEnumerator DoShow(bool isPlayer, bool isFriend, int level) {
    // Clears any layers left on by an earlier show before this one starts.
    ResetActive();
    this.isActive = true;

    PlayerVs sideVs = (isPlayer) ? GameManager.playerVs : GameManager.enemyVs;
    PlayerVs attackerVs = ((isFriend) ? sideVs.Companion : sideVs);

    // Out-of-range levels are pulled in, e.g. 0 becomes 1 and 5 becomes 3, so both switches always
    // match a case and index stays 0 to 2.
    level = Mathf.Clamp(level, 1, 3);
    // +1 for the player and -1 for the enemy; this mirrors the zoom offset, the bubble tilt and
    // its slide, and the overlay scroll.
    direction = isPlayer ? 1f : -1f;

    // Started by name so that StopCoroutine("count") at the end can stop it.
    StartCoroutine("count");

    goCutinCameraBg.SetActive(true);
    goCutinCameraMenu.SetActive(true);

    // A missing background only logs a warning; bg stays hidden and the rest of the effect still
    // plays.
    ReffedObject roTex = isPlayer ? roBgPlayer : roBgEnemy;
    Texture2D bgTex = (roTex != null && roTex.obj != null) ? roTex.obj as Texture2D : null;
    if (bgTex != null) {
      bgImageTex.SetTexture(bgTex);
      bg.SetActive(true);
    }
    else {
      Debug.LogWarning("No Bg");
    }

    switch (level) {
      case 1:
        bgLv1Add.SetActive(true);
        GameManager.PlaySFX("se_battle_cutin_lv01");
        break;
      case 2:
        bgLv2Add.SetActive(true);
        GameManager.PlaySFX("se_battle_cutin_lv02");
        break;
      case 3:
        bgEffect1.SetActive(true);
        bgEffect2.SetActive(true);
        bgEffect3.SetActive(true);
        GameManager.PlaySFX("se_battle_cutin_lv03");
        break;
    }

    // The zero-based index picks both the cut-in text and the voice for this level.
    int index = level - 1;
    string cutinText = attackerVs.GetCutIn(index);
    // The bubble is shown only when the attacker has text for this level.
    if (!string.IsNullOrEmpty(cutinText)) {
      string tateText = FukidashiVs.YokoToTate(cutinText);
      fukidashiLabel.text = fukidashiLabelShadow.text = tateText;

      fukidashi.SetActive(true);
      fukidashi.transform.localEulerAngles = new Vector3(0f, 0f, 8f * -direction);

      var fukidashiTween = fukidashi.GetComponent<TweenPosition>();
      // The bubble slides across the screen, from x = -640 to +640 for the player and the reverse
      // for the enemy.
      fukidashiTween.from = new Vector3(-640f * direction, 0f ,0f);
      fukidashiTween.to = new Vector3(640f * direction, 0f, 0f);
      fukidashiTween.ResetToBeginning();
      fukidashiTween.PlayForward();
      fukidashiTween.SetStartToCurrentValue();
    }


    attackerVs.PlayVoice(attackerVs.avatar.CutIn, index);

    // キャラモーション
    switch (level) {
      case 1: attackerVs.SetCharaMotion("cut_in01A", 0.05f); break;
      case 2: attackerVs.SetCharaMotion("cut_in01B", 0.05f); break;
      case 3: attackerVs.SetCharaMotion("cut_in01C", 0.05f); break;
    }

    // Each active overlay tweens to white over 0.15 s; overlays this level left off are skipped.
    effectPanel.FadeIn();
    if (bgLv1Add.activeSelf) {
      TweenColor.Begin(bgLv1Add, 0.15f, Color.white);
    }
    if (bgLv2Add.activeSelf) {
      TweenColor.Begin(bgLv2Add, 0.15f, Color.white);
    }
    if (bgEffect1.activeSelf) {
      TweenColor.Begin(bgEffect1, 0.15f, Color.white);
    }
    if (bgEffect2.activeSelf) {
      TweenColor.Begin(bgEffect2, 0.15f, Color.white);
    }
    if (bgEffect3.activeSelf) {
      TweenColor.Begin(bgEffect3, 0.15f, Color.white);
    }
    frontPanel.FadeIn();

    // Zooms in over five steps, t = 0.2, 0.4, 0.6, 0.8 and 1.0, waiting 0.02 s between them.
    for (int i = 0; i < 5; i++) {
      float t = (i + 1) / 5f;
      SetZoom(t);
      yield return new WaitForSeconds(0.02f);
    }

    {
      // Holds at full zoom for 0.9 s.
      float waitTime = 0.9f;
      yield return new WaitForSeconds(waitTime);
    }

    // Fades the panels out and tweens each active overlay to clear over 0.15 s.
    effectPanel.FadeOut();
    if (bgLv1Add.activeSelf) {
      TweenColor.Begin(bgLv1Add, 0.15f, Color.clear);
    }
    if (bgLv2Add.activeSelf) {
      TweenColor.Begin(bgLv2Add, 0.15f, Color.clear);
    }
    if (bgEffect1.activeSelf) {
      TweenColor.Begin(bgEffect1, 0.15f, Color.clear);
    }
    if (bgEffect2.activeSelf) {
      TweenColor.Begin(bgEffect2, 0.15f, Color.clear);
    }
    if (bgEffect3.activeSelf) {
      TweenColor.Begin(bgEffect3, 0.15f, Color.clear);
    }
    frontPanel.FadeOut();

    // Zooms out with t = 1.0, 0.8, 0.6, 0.4 and 0.2. The SetZoom(0f) after the loop then restores
    // the exact rest state.
    for (int i = 0; i < 5; i++) {
      float t = 1f - (i / 5f);
      SetZoom(t);
      yield return new WaitForSeconds(0.02f);
    }
    SetZoom(0f);

    // The wait object is turned off before the final 0.3 s pause, ahead of the cleanup.
    BattleVs.mustWaitCutinEffect.SetActive(false);
    yield return new WaitForSeconds(0.3f);
    StopCoroutine("count");
    ResetActive();
  }


  /// <summary>
  /// Example at tick 10: bgEffect1's V offset is -0.8, bgEffect3's is -1.2, and for the player both
  /// Lv overlays shift -2.0 in U.
  /// </summary>
  void Update() {
    if (isActive) {
      bgEffect1.GetComponent<UITexture>().uvRect = new Rect(0, -0.08f * tick, 1f, 1f);
      bgEffect3.GetComponent<UITexture>().uvRect = new Rect(0, -0.12f * tick, 1f, 1f);
      bgLv1Add.GetComponent<UITexture>().uvRect = new Rect(0.2f * -direction * tick, 0, 1f, 1f);
      bgLv2Add.GetComponent<UITexture>().uvRect = new Rect(0.2f * -direction * tick, 0, 1f, 1f);
    }
  }

  /// <summary>
  /// Adds one to tick about every 0.016 s. The loop ends by itself once ResetActive clears
  /// isActive.
  /// </summary>
  private IEnumerator count() {
    while (isActive) {
      tick++;
      yield return new WaitForSeconds(0.016f);
    }
  }
}
