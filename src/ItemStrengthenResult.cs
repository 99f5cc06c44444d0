/*
 * Plays the result sequence after an item is strengthened: the material icons merge into the base
 * item, a success banner appears, and then the base item's experience counts up to its new value.
 * ResetScene compares the item's stored experience with the pre-strengthen copy from
 * ItemStrengthen and sorts the gain into one of three success levels. SetupState queues five
 * coroutine names in a list, and each coroutine calls GoToNextState when it finishes, so the chain
 * runs in list order. The skip button either jumps straight to the experience count-up or finishes
 * that count at once. SetPrevBaseItem is static and is read by ResetScene for the item info.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemStrengthenResult : MonoBehaviour
{
    GameObject mainPanel;
    GameObject effectPanel;
    GameObject skipButtonPanel;
    GameObject effectRoot;
    GameObject baseItemRoot;    //結果画面でレベル数値表示とかがあるからResultMainPanel
    GameObject effectBaseItemIcon;  //演出用アイコンでEffectPanel
    /// <summary>
    /// Five slots to match the fixed five-iteration loops over the materials; slot i is the child
    /// named "SozaiItem" + i.
    /// </summary>
    GameObject[] effectSozaiItemIcon = new GameObject[5];   //演出用アイコンでEffectPanel
    GameObject levelUpEffect;   //レベルアップ時の演出ResultMainPanel
    GameObject updateStatusEffect;  //レベルアップ時の演出ResultMainPanel
    GameObject successLvEffect;
    /// <summary>
    /// Coroutine method names in play order; currentState indexes into this list, and coroutines
    /// are started and stopped by these strings.
    /// </summary>
    List<string> ienums = new List<string>();
    int currentState;
    /// <summary>
    /// Static so it can be set through SetPrevBaseItem without a reference to this component;
    /// ResetScene reads it on each enable.
    /// </summary>
    static PlayerVs.Equip prevBaseItem;     //強化前のベースのアイテム
    PlayerVs.Equip baseItem;
    PlayerVs.Equip[] sozaiItems = new PlayerVs.Equip[5];
    /// <summary>
    /// Set in ResetScene from the experience gain and used to pick which ShowSuccessLevel coroutine
    /// is queued.
    /// </summary>
    int successLv = 1;  //1 なら普通 2なら大成功 3なら超成功
    int diffExp;    //経験値の増分
    SuccessEffectParts successEffectParts;
    /// <summary>
    /// The base icon starts 800 units above centre and the material icons 800 below, and both tween
    /// to the origin in MergeItem.
    /// </summary>
    readonly Vector3 baseStartPos = new Vector3(0f, 800f, 0f);
    readonly Vector3 sozaiStartPos = new Vector3(0f, -800f, 0f);

    //スキップで最終状態にまで持って行くためのフラグ
    bool isSkip;
    /// <summary>
    /// Set when the count-up crosses at least one level; ShowBackButtonAndWaitForBack then fades
    /// out the status effect.
    /// </summary>
    bool isLevelUp;

    /// <summary>
    /// The eight children of EffectRoot used by the success banner; SetEffectPartsState takes its
    /// flags in this field order.
    /// </summary>
    class SuccessEffectParts
    {
        public GameObject BackGlow0;
        public GameObject BackGlow1;
        public GameObject BackGlowBig;
        public GameObject Circle;
        public GameObject FrontGlow;
        public GameObject SuccessLabel;
        public GameObject Thunder0;
        public GameObject Thunder1;

        public SuccessEffectParts(
            GameObject g0,
            GameObject g1,
            GameObject gb,
            GameObject cir,
            GameObject fg,
            GameObject sl,
            GameObject t0,
            GameObject t1
        )
        {
            BackGlow0 = g0;
            BackGlow1 = g1;
            BackGlowBig = gb;
            Circle = cir;
            FrontGlow = fg;
            SuccessLabel = sl;
            Thunder0 = t0;
            Thunder1 = t1;
        }
    }

    /// <summary>
    /// The order matters: ResetScene and the coroutines use the objects found in SetupGameObjects,
    /// and SetupState needs successLv from ResetScene to choose the banner coroutine.
    /// </summary>
    void OnEnable()
    {
        SetupGameObjects();
        ResetScene();
        SetupState();
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so these panels must be active when the
    /// component is enabled.
    /// </summary>
    void SetupGameObjects()
    {
        mainPanel = GameObject.Find("ResultMainPanel");
        effectPanel = GameObject.Find("EffectPanel");
        skipButtonPanel = GameObject.Find("SkipButtonPanel");
        baseItemRoot = GameObject.Find("ResultMainPanel/BaseItem");
        effectBaseItemIcon = GameObject.Find("EffectPanel/BaseItem");
        for (int i = 0; i < 5; i++)
        {
            effectSozaiItemIcon[i] = effectPanel.FindChild("SozaiItem" + i);
        }
        levelUpEffect = GameObject.Find("ResultMainPanel/LevelUpEffect");
        updateStatusEffect = GameObject.Find("ResultMainPanel/BaseItem/MidEffect");
        successLvEffect = mainPanel.FindChild("SuccessEffect");
        // The back button stays hidden until the last state shows it.
        mainPanel.FindChild("BackButton").SetActive(false);

        effectRoot = effectPanel.transform.FindChild("EffectRoot").gameObject;

        //大成功演出時に使う画像たち
        successEffectParts = new SuccessEffectParts(
            effectRoot.transform.FindChild("EffectBackGlow0").gameObject,
            effectRoot.transform.FindChild("EffectBackGlow1").gameObject,
            effectRoot.transform.FindChild("EffectBackGlowBig").gameObject,
            effectRoot.transform.FindChild("EffectBlueCircle").gameObject,
            effectRoot.transform.FindChild("EffectFrontGlow").gameObject,
            effectRoot.transform.FindChild("SuccessLabel").gameObject,
            effectRoot.transform.FindChild("Thunder0").gameObject,
            effectRoot.transform.FindChild("Thunder1").gameObject
        );

        mainPanel.SetLabelFont("BackButton/Button/Label");
        successLvEffect.SetLabelFont("LevelLabel");
        successLvEffect.SetLabelFont("LevelLabel/Shadow0");
        successLvEffect.SetLabelFont("LevelLabel/Shadow1");
        successLvEffect.SetLabelFont("LevelValue");
        successLvEffect.SetLabelFont("LevelValue/Shadow0");
        successLvEffect.SetLabelFont("LevelValue/Shadow1");
    }

    void ResetScene()
    {
        MenuHeader.HideHeader();
        MenuHeader.HidePlayerStatus();
        BgManager.SetBgImage("159_ItemKyouka_BG", false, false);
        // baseItem is the player's stored equipment after strengthening, while GetBaseItem still
        // holds the values from before, so their difference is the experience gained.
        baseItem = GameManager.playerVs.GetEquip(ItemStrengthen.GetBaseItem().id);
        sozaiItems = ItemStrengthen.GetSozaiItems();
        diffExp = baseItem.exp - ItemStrengthen.GetBaseItem().exp;

        // With an estimate of 1000, a gain up to 1000 is level 1, from 1001 to 1500 is level 2,
        // and above 1500 is level 3; a gain below the estimate still counts as level 1.
        if (diffExp <= Mathf.RoundToInt(ItemStrengthen.GetEstimatedGetExps() * 1f))
        {
            successLv = 1;
        }
        else if (diffExp <= Mathf.RoundToInt(ItemStrengthen.GetEstimatedGetExps() * 1.5f))
        {
            successLv = 2;
        }
        else
        {
            successLv = 3;
        }

        // successLv is always at least 1 after the branch above, so this event is tracked on every
        // result.
        if (successLv >= 1)
        {
            Analyzer.TrackEvent(Analyzer.Category.Menu, "Synthesis");
        }

        ItemInfoDialogVs.UpdateInfoFromItemStrengthen(baseItemRoot, prevBaseItem, false);
        // Levels 2 and 3 wrap the number in NGUI colour tags so that it shows red.
        if (successLv == 1)
        {
            mainPanel.SetLabel("Exps/GetExps/Value", diffExp.ToString());
        }
        else
        {
            mainPanel.SetLabel("Exps/GetExps/Value", "[FF0000]" + diffExp.ToString() + "[-]");
        }

        DrawItemIconVs.Draw(effectBaseItemIcon, new DrawItemIconVs.DrawInfo { equip = baseItem, mode = DrawItemIconVs.Mode.iconAndFrame });
        var uiSprites = effectBaseItemIcon.GetComponentsInChildren<UISprite>();
        // Raises every sprite of the base icon by 50 so it draws above the material icons; the
        // check on the first sprite stops a later enable from adding another 50.
        if (uiSprites[0].depth < 50)
        {
            foreach (var s in uiSprites)
                s.depth += 50;
        }

        // An empty slot hides its icon, and MergeItem skips the same null slots.
        for (int i = 0; i < 5; i++)
        {
            if (sozaiItems[i] != null)
            {
                effectSozaiItemIcon[i].SetActive(true);
                DrawItemIconVs.Draw(effectSozaiItemIcon[i], new DrawItemIconVs.DrawInfo { equip = sozaiItems[i], mode = DrawItemIconVs.Mode.iconAndFrame });
            }
            else
            {
                effectSozaiItemIcon[i].SetActive(false);
            }
        }

        // The effect panel shows first and the main panel stays hidden until ShowItemInfo fades it
        // in.
        DrawUtil.HideWithChildren(levelUpEffect);
        DrawUtil.HideWithChildren(updateStatusEffect);
        successLvEffect.SetActive(false);

        DrawUtil.Show(effectPanel);
        DrawUtil.Show(skipButtonPanel);
        DrawUtil.Hide(mainPanel);
    }

    //強化前のベースのアイテムを設定するための関数
    public static void SetPrevBaseItem(PlayerVs.Equip equip)
    {
        // Must be called before this component is enabled, because ResetScene reads the value
        // there.
        prevBaseItem = equip;
    }

    /// <summary>
    /// 演出のステートをすべて止めるための関数。
    /// </summary>
    void ShowLastResult()
    {
        StopAllState();
    }

    #region ステートマシン

    /// <summary>
    /// 各ステートをセットアップする
    /// </summary>
    void SetupState()
    {
        // Clearing first means that re-enabling the component does not append a second copy of the
        // states.
        ResetState();

        AddState("WaitForStart");
        AddState("MergeItem");
        // Builds a method name from the level, for example 2 gives "ShowSuccessLevel2"; starting
        // coroutines by string needs exact method names.
        AddState("ShowSuccessLevel" + successLv);
        AddState("ShowItemInfo");
        AddState("ShowBackButtonAndWaitForBack");

        StartState();
    }

    /// <summary>
    /// Snaps every icon to its start position with zero-length tweens, and shrinks the base icon to
    /// zero so the slide in MergeItem starts from nothing.
    /// </summary>
    IEnumerator WaitForStart()
    {
        Set(effectBaseItemIcon, baseStartPos);
        Scale(effectBaseItemIcon, 1f, 0f);

        for (int i = 0; i < 5; i++)
            Set(effectSozaiItemIcon[i], sozaiStartPos);

        // A one-element array applies its flag to all eight parts, so this hides the whole banner.
        SetEffectPartsState(new bool[] { false });

        MusicPlayer.Stop(false);
        MusicPlayer.Play(MusicPlayer.Musics.TextInput);

        yield return new WaitForSeconds(1f);
        GoToNextState();
    }

    /// <summary>
    /// The base icon slides in over 0.6 s. Each present material then flies to the centre in 0.3 s,
    /// the base grows by 0.1 per material merged so far, and the material snaps back off screen.
    /// Three materials give scales of 1.1, 1.2 and 1.3 and take 0.9 + 3 × 0.3 + 0.3 = 2.1 s.
    /// </summary>
    IEnumerator MergeItem()
    {
        int sozaiNum = 0;
        Move(effectBaseItemIcon, Vector3.zero, 0.6f, UITweener.Method.EaseOutBack);
        GameManager.PlaySFX("se_sys_efect01");
        yield return new WaitForSeconds(0.9f);

        for (int i = 0; i < 5; i++)
        {
            if (sozaiItems[i] == null)
            {
                continue;
            }
            sozaiNum++;
            Move(effectSozaiItemIcon[i], Vector3.zero, 0.3f, UITweener.Method.EaseIn);
            yield return new WaitForSeconds(0.3f);
            // sozaiNum counts only non-null slots, so gaps in the array do not skip a growth step.
            Scale(effectBaseItemIcon, 1f + (sozaiNum * 0.1f), 0.2f);
            Set(effectSozaiItemIcon[i], sozaiStartPos);
            GameManager.PlaySFX("se_shiritori_item_01");
        }
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Shrinks the icon to 0.8, then pops it up to 1.5, then shows the banner parts once the pop
    /// finishes.
    /// </summary>
    IEnumerator ShowSuccessLevel1()
    {
        Scale(effectBaseItemIcon, 0.8f, 0.6f, UITweener.Method.EaseOut);
        yield return new WaitForSeconds(0.6f);
        Scale(effectBaseItemIcon, 1.5f, 0.3f, UITweener.Method.EaseIn);
        yield return new WaitForSeconds(0.3f);

        SetEffectPartsState(new bool[] {
            true,   //BackGlow0
            true,   //BackGlow1
            false,   //BackGlowBig
            true,   //Circle
            true,   //FrontGlow
            true,   //SuccessLabel
            false,   //Thunder0
            false  //Thunder1
        });

        DrawUtil.FadeIn(effectRoot, 0f, 0.1f, 0f, UITweener.Method.EaseOut);
        // The front glow is reset to white each time and then tweens to black while it scales to
        // 10× over the same 0.4 s.
        successEffectParts.FrontGlow.GetComponent<UISprite>().color = Color.white;
        TweenColor.Begin(successEffectParts.FrontGlow, 0.4f, Color.black);
        Scale(successEffectParts.FrontGlow, 10f, 0.4f, UITweener.Method.EaseOut);

        successEffectParts.BackGlow0.SetSprite("efx_CompoItem_level01");
        successEffectParts.BackGlow1.SetSprite("efx_CompoItem_level01");
        // Resetting the rotation tweens makes the glows start from their first frame instead of
        // where an earlier run stopped.
        successEffectParts.BackGlow0.GetComponent<TweenRotation>().ResetToBeginning();
        successEffectParts.BackGlow1.GetComponent<TweenRotation>().ResetToBeginning();
        // Level 1 turns on only the Sei and Kou label children; level 2 adds Dai and Don; level 3
        // shows Cho instead of Dai.
        successEffectParts.SuccessLabel.transform.FindChild("Cho").gameObject.SetActive(false);
        successEffectParts.SuccessLabel.transform.FindChild("Dai").gameObject.SetActive(false);
        successEffectParts.SuccessLabel.transform.FindChild("Sei").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Kou").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Don").gameObject.SetActive(false);

        MusicPlayer.Stop(false);
        GameManager.PlaySFX("Sys_Women01_021"); // 合成に成功しました
        GameManager.PlaySFX("JINGLE_09", 0.8f * Settings.seVolume);
        yield return new WaitForSeconds(4f);
        // The skip button hides after the 4 s hold, so it is gone before ShowItemInfo starts.
        skipButtonPanel.SetActive(false);
        GoToNextState();
    }

    /// <summary>
    /// Same timing and steps as level 1; only the glow sprite, the label children, the voice and
    /// the jingle differ.
    /// </summary>
    IEnumerator ShowSuccessLevel2()
    {
        Scale(effectBaseItemIcon, 0.8f, 0.6f, UITweener.Method.EaseOut);
        yield return new WaitForSeconds(0.6f);
        Scale(effectBaseItemIcon, 1.5f, 0.3f, UITweener.Method.EaseIn);
        yield return new WaitForSeconds(0.3f);

        SetEffectPartsState(new bool[] {
            true,   //BackGlow0
            true,   //BackGlow1
            false,   //BackGlowBig
            true,   //Circle
            true,   //FrontGlow
            true,   //SuccessLabel
            false,   //Thunder0
            false  //Thunder1
        });

        DrawUtil.FadeIn(effectRoot, 0f, 0.1f, 0f, UITweener.Method.EaseOut);
        successEffectParts.FrontGlow.GetComponent<UISprite>().color = Color.white;
        TweenColor.Begin(successEffectParts.FrontGlow, 0.4f, Color.black);
        Scale(successEffectParts.FrontGlow, 10f, 0.4f, UITweener.Method.EaseOut);

        successEffectParts.BackGlow0.SetSprite("015_Effect01");
        successEffectParts.BackGlow1.SetSprite("015_Effect01");
        successEffectParts.BackGlow0.GetComponent<TweenRotation>().ResetToBeginning();
        successEffectParts.BackGlow1.GetComponent<TweenRotation>().ResetToBeginning();
        successEffectParts.SuccessLabel.transform.FindChild("Cho").gameObject.SetActive(false);
        successEffectParts.SuccessLabel.transform.FindChild("Dai").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Sei").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Kou").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Don").gameObject.SetActive(true);

        MusicPlayer.Stop(false);
        GameManager.PlaySFX("Sys_Women01_022"); // 大成功しました
        GameManager.PlaySFX("JINGLE_10", 0.8f * Settings.seVolume);
        yield return new WaitForSeconds(4f);
        skipButtonPanel.SetActive(false);
        GoToNextState();
    }

    /// <summary>
    /// A longer windup than the other levels (shrink to 0.5 over 0.9 s, then pop to 1.8), and
    /// BackGlowBig with both Thunder parts takes the place of BackGlow1 and Circle.
    /// </summary>
    IEnumerator ShowSuccessLevel3()
    {
        Scale(effectBaseItemIcon, 0.5f, 0.9f, UITweener.Method.EaseOut);
        yield return new WaitForSeconds(0.9f);
        Scale(effectBaseItemIcon, 1.8f, 0.3f, UITweener.Method.EaseIn);
        yield return new WaitForSeconds(0.3f);

        SetEffectPartsState(new bool[] {
            true,   //BackGlow0
            false,   //BackGlow1
            true,   //BackGlowBig
            false,   //Circle
            true,   //FrontGlow
            true,   //SuccessLabel
            true,   //Thunder0
            true  //Thunder1
        });

        DrawUtil.FadeIn(effectRoot, 0f, 0.1f, 0f, UITweener.Method.EaseOut);
        successEffectParts.FrontGlow.GetComponent<UISprite>().color = Color.white;
        TweenColor.Begin(successEffectParts.FrontGlow, 0.4f, Color.black);
        Scale(successEffectParts.FrontGlow, 10f, 0.4f, UITweener.Method.EaseOut);

        successEffectParts.BackGlow0.SetSprite("efx_CompoItem_level01");
        // Only BackGlow0 gets a sprite and a rotation reset here, since BackGlow1 stays off for
        // this level.
        successEffectParts.BackGlow0.GetComponent<TweenRotation>().ResetToBeginning();
        successEffectParts.BackGlowBig.GetComponent<TweenRotation>().ResetToBeginning();
        successEffectParts.SuccessLabel.transform.FindChild("Cho").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Dai").gameObject.SetActive(false);
        successEffectParts.SuccessLabel.transform.FindChild("Sei").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Kou").gameObject.SetActive(true);
        successEffectParts.SuccessLabel.transform.FindChild("Don").gameObject.SetActive(true);

        MusicPlayer.Stop(false);
        GameManager.PlaySFX("Sys_Women01_023"); // 超成功しました
        GameManager.PlaySFX("JINGLE_11", 0.8f * Settings.seVolume);
        yield return new WaitForSeconds(4f);
        skipButtonPanel.SetActive(false);
        GoToNextState();
    }

    IEnumerator ShowItemInfo()
    {
        skipButtonPanel.SetActive(false);
        DrawUtil.FadeOut(effectPanel, 0f);
        DrawUtil.FadeIn(mainPanel, 0f);
        MenuHeader.ShowPlayerStatus();

        TopMenu.PlayBGM();

        // Keeps the final value as the target and rewinds baseItem's experience to the
        // pre-strengthen value so the counter can climb. The loop below ends only once the value
        // matches newExp again.
        int newExp = baseItem.exp;
        baseItem.exp = ItemStrengthen.GetBaseItem().exp;
        // The step is computed at the rewound level, so the first level's span sets the first
        // speed.
        float step = CalcStep();
        float currentExp = ItemStrengthen.GetBaseItem().exp;
        int prevLevel = baseItem.GetLevel();

        // Only levels 2 and 3 show the success-level banner, which adds 1.4 s before the count-up
        // starts.
        if (successLv > 1)
        {
            if (successLv == 2)
            {
                successLvEffect.SetLabel("LevelLabel", "大成功！");
                successLvEffect.SetLabel("LevelLabel/Shadow0", "大成功！");
                successLvEffect.SetLabel("LevelLabel/Shadow1", "大成功！");
                successLvEffect.SetLabel("LevelValue", "1.5倍");
                successLvEffect.SetLabel("LevelValue/Shadow0", "1.5倍");
                successLvEffect.SetLabel("LevelValue/Shadow1", "1.5倍");
            }
            if (successLv == 3)
            {
                successLvEffect.SetLabel("LevelLabel", "超成功！");
                successLvEffect.SetLabel("LevelLabel/Shadow0", "超成功！");
                successLvEffect.SetLabel("LevelLabel/Shadow1", "超成功！");
                successLvEffect.SetLabel("LevelValue", "2.0倍");
                successLvEffect.SetLabel("LevelValue/Shadow0", "2.0倍");
                successLvEffect.SetLabel("LevelValue/Shadow1", "2.0倍");
            }
            yield return new WaitForSeconds(0.6f);
            successLvEffect.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            GameManager.PlaySFX("se_sys_vs_start");
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(0.9f);

        // Started by name so that StopCoroutine("PlayCounterSe") below can end it; Unity stops
        // string-started coroutines only by string.
        StartCoroutine("PlayCounterSe");

        // Shown again here so a second press sets isSkip and finishes the count at once.
        skipButtonPanel.SetActive(true);

        //ちょいちょいスキップ出来るのでフラグで制御
        isSkip = false;
        isLevelUp = false;
        // Adds one step per frame and stops at newExp, so it ends even when the last step
        // overshoots. A level span of 2000 gives a step of 50, which is 40 frames per level.
        do
        {
            if (isSkip == false)
            {
                currentExp += step;
                // The float accumulator keeps fractional steps; only the stored experience is
                // truncated to an int.
                baseItem.exp = (int)currentExp;
                //念のため上限で止める
                if (baseItem.exp > newExp)
                {
                    baseItem.exp = newExp;
                }
            }
            else
            {
                //スキップオプションのところでこっちに来るフラグを立てる
                baseItem.exp = newExp;
            }

            ItemInfoDialogVs.UpdateOnlyExp(baseItemRoot, baseItem);

            //レベルアップ時の特殊演出
            if (prevLevel != baseItem.GetLevel())
            {
                ItemInfoDialogVs.UpdateOnLevelUp(baseItemRoot, baseItem);
                StopCoroutine("ShowLevelUpEffect");
                StartCoroutine("ShowLevelUpEffect");
                step = CalcStep();
                prevLevel = baseItem.GetLevel();
                isLevelUp = true;
            }

            yield return null;
        } while (newExp != baseItem.exp);

        StopCoroutine("PlayCounterSe");

        GoToNextState();
    }

    /// <summary>
    /// Plays the count sound every 0.04 s until ShowItemInfo stops it by name. It is not in the
    /// state list, so StopAllState does not stop it.
    /// </summary>
    IEnumerator PlayCounterSe()
    {
        while (true)
        {
            GameManager.PlaySFX("se_sys_count");
            yield return new WaitForSeconds(0.04f);
        }
    }

    /// <summary>
    /// The differences are measured against the pre-strengthen item, so they add up across several
    /// level-ups: going from level 5 to level 7 shows "+2". A stat that did not rise gets an empty
    /// label.
    /// </summary>
    IEnumerator ShowLevelUpEffect()
    {
        DrawUtil.FadeInWithChildren(levelUpEffect, 1.5f, 0.3f, 0, UITweener.Method.EaseOutBack);
        DrawUtil.FadeInWithChildren(updateStatusEffect, 1.2f, 0.3f, 0, UITweener.Method.EaseIn);
        GameManager.PlaySFX("Sys_Women01_024");
        GameManager.PlaySFX("se_result_levelup");

        int diffLv = baseItem.GetLevel() - ItemStrengthen.GetBaseItem().GetLevel();
        int diffHp = baseItem.GetHitPoint() - ItemStrengthen.GetBaseItem().GetHitPoint();
        int diffAtk = baseItem.GetStrength() - ItemStrengthen.GetBaseItem().GetStrength();
        updateStatusEffect.SetLabel("LvValue", diffLv > 0 ? "+" + diffLv.ToString() : string.Empty);
        updateStatusEffect.SetLabel("LvValue/shadow", diffLv > 0 ? "+" + diffLv.ToString() : string.Empty);
        updateStatusEffect.SetLabel("HpValue", diffHp > 0 ? "+" + diffHp.ToString() : string.Empty);
        updateStatusEffect.SetLabel("HpValue/shadow", diffHp > 0 ? "+" + diffHp.ToString() : string.Empty);
        updateStatusEffect.SetLabel("AtkValue", diffAtk > 0 ? "+" + diffAtk.ToString() : string.Empty);
        updateStatusEffect.SetLabel("AtkValue/shadow", diffAtk > 0 ? "+" + diffAtk.ToString() : string.Empty);

        yield return new WaitForSeconds(1.2f);

        // Only the level-up banner fades here; the status effect stays until the last state fades
        // it.
        DrawUtil.FadeOutWithChildren(levelUpEffect, 1.0f, 0.1f, 0f, UITweener.Method.Linear);
    }

    //1フレームで増やす経験値の量
    float CalcStep()
    {
        // Splits the current level's experience span into 40 frames, with at least 1 per frame. A
        // span of 1000 gives 25; a span of 30 gives 0.75, which is raised to 1.
        return Mathf.Max(1f, (baseItem.GetMinimumExpForLevel(baseItem.GetLevel() + 1) - baseItem.GetMinimumExpForLevel(baseItem.GetLevel())) / 40f);
    }

    /// <summary>
    /// The last state never calls GoToNextState and waits for the back button; the status effect
    /// fades only if a level was gained.
    /// </summary>
    IEnumerator ShowBackButtonAndWaitForBack()
    {
        skipButtonPanel.SetActive(false);
        yield return new WaitForSeconds(0.6f);
        mainPanel.FindChild("BackButton").SetActive(true);
        DrawUtil.FadeInWithChildren(mainPanel.FindChild("BackButton"), 1.1f, 0.1f, 0f, UITweener.Method.EaseIn);
        GameManager.PlaySFX("se_result_word");
        yield return new WaitForSeconds(3f);

        if (isLevelUp == true)
        {
            DrawUtil.FadeOutWithChildren(updateStatusEffect, 1.0f, 0.1f, 0f, UITweener.Method.Linear);
        }
    }

    /// <summary>
    /// During ShowItemInfo a skip only makes the count jump to its target. In any other state every
    /// queued coroutine is stopped and ShowItemInfo starts directly.
    /// </summary>
    public void OnClickSkipButton()
    {
        switch (ienums[currentState])
        {
            case "ShowItemInfo":
                skipButtonPanel.SetActive(false);
                isSkip = true;
                break;
            default:
                StopAllState();
                StartCoroutine("ShowItemInfo");
                // 3 is ShowItemInfo's index in the order set by SetupState, so its GoToNextState
                // then moves to the back-button state; this number must change if that order
                // changes.
                currentState = 3;
                break;
        }
    }

    public void OnClickBackButton()
    {
        // Clears the stored materials before going back to the strengthen screen.
        ItemStrengthen.ResetSozaiItems();
        DrawUtil.SetScreenMaskNormal();
        SceneManager.Transit("VGoToItemStrengthen", false, null, null, null);
        InputCanceler.SetActiveInTransit();
        skipButtonPanel.SetActive(true);
        MenuHeader.headerIsEnable = false;
    }

    void ResetState()
    {
        ienums.Clear();
        // currentState goes back to the first entry, so StartState begins with WaitForStart.
        currentState = 0;
    }

    void AddState(string state)
    {
        ienums.Add(state);
    }

    void StartState()
    {
        // Starts the coroutine at currentState by name, which is how the chain begins after
        // SetupState.
        StartCoroutine(ienums[currentState]);
    }

    /// <summary>
    /// Does nothing at the last index, so the final state is never passed; otherwise it stops the
    /// current coroutine by name and starts the next one.
    /// </summary>
    void GoToNextState()
    {
        if (currentState >= ienums.Count - 1)
            return;
        StopCoroutine(ienums[currentState]);
        StartCoroutine(ienums[++currentState]);
    }

    void StopAllState()
    {
        // Stops every name in the list by string; coroutines started outside the list, such as
        // PlayCounterSe and ShowLevelUpEffect, keep running.
        foreach (string ienum in ienums.ToArray())
        {
            StopCoroutine(ienum);
        }
    }

    void Set(GameObject go, Vector3 pos)
    {
        // A zero-length tween places the object at the position at once.
        Move(go, pos, 0f, UITweener.Method.EaseOutBack, 0f);
    }

    void Move(GameObject go, Vector3 pos, float duration = 0.3f, UITweener.Method method = UITweener.Method.EaseOutBack, float deley = 0f)
    {
        // Starts a position tween on the object over the given duration and sets its easing
        // method.
        TweenPosition.Begin(go, duration, pos).method = method;
    }

    void Scale(GameObject go, float scale, float duration = 0.3f, UITweener.Method method = UITweener.Method.EaseOutBack)
    {
        // Scales x and y equally to the given value, with z set to 0.
        TweenScale.Begin(go, duration, new Vector3(scale, scale, 0)).method = method;
    }

    /// <summary>
    /// Takes either one flag for all eight parts or eight flags in the order of SuccessEffectParts'
    /// fields; any length other than one must supply all eight entries.
    /// </summary>
    void SetEffectPartsState(bool[] flags)
    {
        successEffectParts.BackGlow0.SetActive(flags.Length == 1 ? flags[0] : flags[0]);
        successEffectParts.BackGlow1.SetActive(flags.Length == 1 ? flags[0] : flags[1]);
        successEffectParts.BackGlowBig.SetActive(flags.Length == 1 ? flags[0] : flags[2]);
        successEffectParts.Circle.SetActive(flags.Length == 1 ? flags[0] : flags[3]);
        successEffectParts.FrontGlow.SetActive(flags.Length == 1 ? flags[0] : flags[4]);
        successEffectParts.SuccessLabel.SetActive(flags.Length == 1 ? flags[0] : flags[5]);
        successEffectParts.Thunder0.SetActive(flags.Length == 1 ? flags[0] : flags[6]);
        successEffectParts.Thunder1.SetActive(flags.Length == 1 ? flags[0] : flags[7]);
    }
    #endregion
}
