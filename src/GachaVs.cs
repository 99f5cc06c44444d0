/*
 * Runs a slot-machine style reward screen as a Unity MonoBehaviour. Callers store a list of equips
 * in the static getEquips before the object is enabled. OnEnable then builds an ordered list of
 * coroutine names, with one punch step per equip, and starts the first. Each state coroutine calls
 * GoToNextState when it is done (OnClickUiButton advances the punch-wait states), which stops the
 * current coroutine by name and starts the next, ending in a scene transit. RunningReel spins
 * three reels once per equip, steering them so a symbol matching the equip's rarity lands on a
 * randomly chosen line, then shows the equip's icon with an effect sized by rarity. Alongside
 * this, LightEffect calls whichever method effectUpdater_ holds once per frame, and a chain of
 * Monitor coroutines animates the display panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// ガチャ画面。
/// </summary>
public class GachaVs : MonoBehaviour
{
    /// <summary>
    /// One cell of a virtual reel strip: id_ is the symbol's index in RunningReel's symbolTable and
    /// spriteName_ the matching entry of spriteSeven; stop targeting and line matching compare id_
    /// only.
    /// </summary>
    private class Slot
    {
        public string spriteName_;
        public int    id_;
    }

    /// <summary>
    /// Values 0 to 3 match the order of RunningReel's reelState handlers (stopped,
    /// slowDownBehavior, glowRange, fix), which patternList stores as plain ints.
    /// </summary>
    private enum RS
    {
        STAT_STOP     = 0,
        STAT_SPINNING = 1,
        STAT_STOPPING = 2,
        STAT_FIX      = 3,
    }

    /// <summary>
    /// Hit effects indexed by the current equip's GetRarity(): indexes 0 to 2 are looked up by one
    /// path, 3 and 4 by another and 5 by a third, so neighbouring rarities share an effect object.
    /// </summary>
    private GameObject[]       gachaHitEffects         = new GameObject[6];
    /// <summary>
    /// Jingle per rarity index, parallel to gachaHitEffects; evalParam plays it.
    /// </summary>
    private readonly string[]  effectSfxs              =
            { "JINGLE_06", "JINGLE_06", "JINGLE_06", "JINGLE_07", "JINGLE_07", "JINGLE_08" };
    /// <summary>
    /// Seconds RunningReel waits after showing a result, indexed by GetRarity(); for example,
    /// rarity 5 keeps the result on screen for 7 seconds before the icon leaves.
    /// </summary>
    private readonly float[]   effectDurations         = { 2.5f, 2.5f, 2.5f, 3.5f, 3.5f, 7.0f };
    private GameObject         framePanel;
    private GameObject         uiPanel;
    private GameObject         effectRoot;
    private GameObject         gachaCrackerEffect;
    private GameObject         itemIcon;

    /// <summary>
    /// Punches left, shown in the HitNum label: SetupState sets it to the equip count and each
    /// ShakePuncher lowers it by one, so with three equips it reads 3, then 2, then 1.
    /// </summary>
    private int                punchCount              = 0;            // パンチ回数
    /// <summary>
    /// Current row of the light table used by effectUpdater_. It must go back to 0 whenever
    /// effectUpdater_ changes, because the welcome table has three rows and the others two, and a
    /// leftover 2 would index past a two-row table.
    /// </summary>
    private int                effectState             = 0;
    /// <summary>
    /// Frames since the lights last changed: LightEffect raises it every frame, and each effect
    /// method resets it to 0 when it applies a new row.
    /// </summary>
    private int                tickCountEffect_        = 0;

    /// <summary>
    /// Four corner lights. Each ...Light child below gets white, or black when its corner's color
    /// is black.
    /// </summary>
    private GameObject         panelLightLeftTop;
    private GameObject         panelLightRightTop;
    private GameObject         panelLightLeftBottom;
    private GameObject         panelLightRightBottom;
    private GameObject         panelLightLeftTopLight;
    private GameObject         panelLightRightTopLight;
    private GameObject         panelLightLeftBottomLight;
    private GameObject         panelLightRightBottomLight;

    /// <summary>
    /// Static, so the value set by SetGetItems is kept apart from any one instance and can be read
    /// back through GetGetItems.
    /// </summary>
    private static Dictionary<int, int>         getItems        = null;

    // ビジュアル→スロットシンボルへの変換テーブル
    private static Dictionary<string, int>      slotSymbolTable;

    /// <summary>
    /// Equips to reveal, set by SetGetEquips. It must be non-null before OnEnable because
    /// SetupState reads its count, and RunningReel reveals the equips in list order.
    /// </summary>
    private static List<PlayerVs.Equip>         getEquips       = null;

    /// <summary>
    /// Rows of corner colors (left-top, right-top, left-bottom, right-bottom) cycled by
    /// EffectWelcome; no entry is black, so the inner lights stay white.
    /// </summary>
    private Color[,]           lightEffectWelcome      =
            {
                { Color.blue,  Color.gray,  Color.gray, Color.blue  },
                { Color.red,   Color.blue,  Color.blue, Color.red   },
                { Color.gray,  Color.red,   Color.red,  Color.gray  }
            };
    private Color[,]           lightEffectFlash        =
            {
                { Color.gray, Color.gray, Color.blue, Color.blue },
                { Color.blue, Color.blue, Color.gray, Color.gray }
            };
    /// <summary>
    /// Hit rows alternate between all red and all black; on the black row the inner lights turn
    /// black too, giving a full blink.
    /// </summary>
    private Color[,]           lightEffectHit          =
            {
                { Color.red,   Color.red,   Color.red,   Color.red   },
                { Color.black, Color.black, Color.black, Color.black }
            };
    /// <summary>
    /// Light effect run once per frame by LightEffect. It must be set before LightEffect starts,
    /// because StartCoroutine runs the loop body up to its first yield at once.
    /// </summary>
    private Action             effectUpdater_          = null;

    /// <summary>
    /// GetRarity() - 1 of the equip being revealed. It is the target symbol id and indexes the
    /// five-entry sound tables and getSeSlow's 25-entry threshold tables, so GetRarity() must be 1
    /// to 5.
    /// </summary>
    private int                rareness                = 0;            // 当たりレア度
    /// <summary>
    /// Drawn from 0 to 4 per equip; it selects the row of patternTable for stop offsets and the
    /// four-row block of glowPattern that lights the winning line.
    /// </summary>
    private int                wayToSettle             = 0;            // 絵柄パターン
    /// <summary>
    /// Clicks made during RunningReel; OnEnable resets it to 0.
    /// </summary>
    private int                clickCount              = 0;
    private int                requireCancel           = 0;
    /// <summary>
    /// Index into stateNames of the running state coroutine; ResetState sets it to 0 and only
    /// GoToNextState advances it.
    /// </summary>
    private int                currentState            = 0;

    /// <summary>
    /// Reel row objects indexed [row, reel], four rows per reel; each holds a Seven sprite that
    /// reelConfigure refills.
    /// </summary>
    private GameObject[,]      spriteReel_             = new GameObject[4, 3];
    /// <summary>
    /// Names indexed [row, reel]: the first digit is reel + 1 and the second is the row, so
    /// reelNames_[2, 1] is "Reel22".
    /// </summary>
    private string[,]          reelNames_              =
            {
                { "Reel10", "Reel20", "Reel30" },
                { "Reel11", "Reel21", "Reel31" },
                { "Reel12", "Reel22", "Reel32" },
                { "Reel13", "Reel23", "Reel33" }
            };

    private static int         HIT_PATTERN_MAX         = 39;
    private static int         REEL_COLUMN             = 3;            // リール列数
    private static int         REEL_ROWS               = 4;            // リール行数
    /// <summary>
    /// Length of each reel strip. Positions wrap modulo this value, and the reel data must have at
    /// least this many rows.
    /// </summary>
    private static int         REEL_NUM                = 21;           // リール一列に含まれるスロットの数

    public static void SetGetItems(Dictionary<int, int> items)
    {
        getItems = items;
    }

    public static void SetGetEquips(List<PlayerVs.Equip> equips)
    {
        getEquips = equips;
    }

    public static Dictionary<int, int> GetGetItems()
    {
        return getItems;
    }

    public static List<PlayerVs.Equip> GetGetEquips()
    {
        return getEquips;
    }

    /// <summary>
    /// Loads the screen's textures, builds and starts the state sequence, starts the light and
    /// monitor animations, and hides the click button until MonitorStartHide shows it.
    /// </summary>
    private void OnEnable()
    {
        // texture
        DrawUtil.LoadCoveredTexture("Slot");
        DrawUtil.LoadCoveredTexture("SlotEffect");
        DrawUtil.LoadCoveredTexture("SlotPuncher");
        DrawUtil.LoadCoveredTexture("SlotVs");
        DrawUtil.LoadCoveredTexture(gameObject.GetComponent<UITexture>("Camera/Anchor/FramePanel/MainPanel"), "vs_slot_Chassis");

        // Order matters: SetupUiObjects caches framePanel and uiPanel, which SetupState uses, and
        // StartState starts the first name of the list SetupState builds.
        SetupHeaderAndBg();
        SetupUiObjects();
        SetupState();
        StartState();

        // ライトの演出を開始
        tickCountEffect_ = 0;
        // Welcome lights run until RunningReel switches to EffectFlash; with the counter at 0, the
        // first change comes 28 frames in.
        effectUpdater_   = EffectWelcome;
        effectState      = 0;
        StartCoroutine("LightEffect");

        // モニター演出を開始
        InitMonitor();

        clickCount = 0;

        MusicPlayer.Play(MusicPlayer.Musics.Scenario);

        uiPanel.FindChild("UiButton").SetActive(false);
    }

    /// <summary>
    /// Releases the textures OnEnable loaded, then stops the light loop and every state coroutine
    /// by name; name-based StopCoroutine matches coroutines started by name, which is how both are
    /// started here.
    /// </summary>
    private void OnDisable()
    {
        // texture
        DrawUtil.UnloadCoveredTexture("Slot");
        DrawUtil.UnloadCoveredTexture("SlotEffect");
        DrawUtil.UnloadCoveredTexture("SlotPuncher");
        DrawUtil.UnloadCoveredTexture("SlotVs");
        DrawUtil.UnloadCoveredTexture(gameObject.GetComponent<UITexture>("Camera/Anchor/FramePanel/MainPanel"));

        StopCoroutine("LightEffect");

        StopAllState();
    }

    private void SetupHeaderAndBg()
    {
        MenuHeader.HideHeader();
        MenuHeader.HidePlayerStatus();
        BgManager.SetBg(BgManager.CommonBg.none);
    }

    private void SetupUiObjects()
    {
        // パンチ機の初期画像
        GameObject.Find("PunchImage").SetSprite("slot_01_p06");

        framePanel = GameObject.Find("FramePanel");
        uiPanel    = GameObject.Find("UIPanel");
        effectRoot = GameObject.Find("gachaEffect/Camera/Anchor");

        // Result icon panel, kept inactive until evalParam shows an equip.
        itemIcon = framePanel.FindChild("Monitor/Result");
        itemIcon.SetActive(false);

        // 当たりエフェクト
        gachaHitEffects[0] = effectRoot.FindChild("HitEffectPanel/Root/HitEffectS");
        gachaHitEffects[1] = effectRoot.FindChild("HitEffectPanel/Root/HitEffectS");
        gachaHitEffects[2] = effectRoot.FindChild("HitEffectPanel/Root/HitEffectS");
        gachaHitEffects[3] = effectRoot.FindChild("HitEffectPanel/Root/HitEffectM");
        gachaHitEffects[4] = effectRoot.FindChild("HitEffectPanel/Root/HitEffectM");
        gachaHitEffects[5] = effectRoot.FindChild("HitEffectPanel/Root/HitEffectL");
        foreach (GameObject effect in gachaHitEffects)
        {
            effect.SetActive(false);
        }

        // クラッカーエフェクト
        gachaCrackerEffect = effectRoot.FindChild("CrackerEffectPanel/gacha_cracker01Effect");
        gachaCrackerEffect.SetActive(false);

        panelLightLeftTop         = GameObject.Find("LightEffect/LeftTop");
        panelLightRightTop        = GameObject.Find("LightEffect/RightTop");
        panelLightLeftBottom      = GameObject.Find("LightEffect/LeftBottom");
        panelLightRightBottom     = GameObject.Find("LightEffect/RightBottom");
        panelLightLeftTopLight    = GameObject.Find("LightEffect/LeftTop/LightEffect");
        panelLightRightTopLight   = GameObject.Find("LightEffect/RightTop/LightEffect");
        panelLightLeftBottomLight = GameObject.Find("LightEffect/LeftBottom/LightEffect");
        panelLightRightBottomLight= GameObject.Find("LightEffect/RightBottom/LightEffect");
    }

    /// <summary>
    /// Builds the state list from getEquips: one WaitForPunching per equip, a ShakePuncher before
    /// each one after the first, then the gacha states. With three equips the list is StartWait,
    /// SetupPuncher, WaitForPunching, ShakePuncher, WaitForPunching, ShakePuncher, WaitForPunching,
    /// StartGacha, RunningReel, GoToGachaVsResult.
    /// </summary>
    private void SetupState()
    {
        ResetState();

        AddState("StartWait");
        AddState("SetupPuncher");
        AddState("WaitForPunching");
        // Count() - 1 extra punches. With zero equips the loop is skipped and the list still holds
        // one WaitForPunching.
        for (int i = 0; i < getEquips.Count() - 1; i++)
        {
            AddState("ShakePuncher");
            AddState("WaitForPunching");
        }
        punchCount = getEquips.Count();
        // The counter and the guide start hidden; MonitorStartHide reveals them once the intro
        // finishes.
        framePanel.FindChild("Monitor/HitNum").SetActive(false);
        framePanel.SetLabel("Monitor/HitNum/Num", punchCount.ToString());
        uiPanel.transform.FindChild("PunchGuide").gameObject.SetActive(false);

        AddState("StartGacha");
        AddState("RunningReel");    // GoToNextState() 不可
        AddState("GoToGachaVsResult");
    }

    //---------------------------------------------------------------------//
    //                            ガチャ開始
    //---------------------------------------------------------------------//

    // パンチ直前
    private IEnumerator StartWait()
    {
        yield return new WaitForSeconds(1.2f);      // デモ画面表示時間

        // Runs alongside this state; the hide animation goes on after this state has moved to
        // SetupPuncher.
        StartCoroutine("MonitorWelcomeHide");

        yield return new WaitForSeconds(0.6f);      // デモ画面消去時間
        GoToNextState();
    }

    // パンチ機の準備
    private IEnumerator SetupPuncher()
    {
        // se_punch_start
        string[] images =
        {
            "slot_01_p06",
            "slot_01_p07",
            "slot_01_p08",
            "slot_01_p09",
            "slot_01_p10",
            "slot_01_p11",
            "slot_01_p12",
            "slot_01_p13",
            "slot_01_p14",
            "slot_01_p15",
            "slot_01_p16",
            "slot_01_p17",
            "slot_01_p00"
        };
        GameManager.PlaySFX("se_punch_start");
        // Shows one sprite per frame; the sequence ends on slot_01_p00, the pose ShakePuncher
        // starts from.
        foreach (string image in images)
        {
            GameObject.Find("PunchImage").SetSprite(image);
            yield return null;
        }

        GoToNextState();
    }

    // パンチを待っています
    private IEnumerator WaitForPunching()
    {
        // Never finishes on its own. It ends only when OnClickUiButton's default case calls
        // GoToNextState, which stops it by name.
        while (true)
        {
            yield return null;
        }
    }

    // パンチ中
    private IEnumerator ShakePuncher()
    {
        // se_punch_hit, Sys_Women01_002
        string[] images = { "slot_01_p00", "slot_01_p13", "slot_01_p00" };
        GameManager.PlaySFX("se_punch_hit");
        // Lowered before the animation so the label changes as soon as the punch plays.
        punchCount--;
        framePanel.SetLabel("Monitor/HitNum/Num", punchCount.ToString());

        foreach (string image in images)
        {
            GameObject.Find("PunchImage").SetSprite(image);
            yield return null;
        }
        GameManager.PlaySFX("Sys_Women01_002");

        GoToNextState();
    }

    // ガチャ中
    private IEnumerator StartGacha()
    {
        string[] images =
        {
            "slot_01_p00",
            "slot_01_p01",
            "slot_01_p02",
            "slot_01_p03",
            "slot_01_p04",
            "slot_01_p05",
            "slot_01_p06"
        };
        // Fades out the punch counter and guide, then brings up the Hantei monitor panel.
        StartCoroutine("HideGuide");
        GameManager.PlaySFX("se_punch_hit");
        foreach (string image in images)
        {
            GameObject.Find("PunchImage").SetSprite(image);
            yield return null;
        }

        // スプライトリールの取得
        for (int j = 0; j < spriteReel_.GetLength(1); j++)
        for (int i = 0; i < spriteReel_.GetLength(0); i++)
        {
            spriteReel_[i,j] = GameObject.Find(reelNames_[i,j]);
        }

        // スプライト名初期化
        for (int j = 0; j < REEL_COLUMN; j++)
        for(int i = 0; i < REEL_ROWS; i++)
        {
            // Clears the five plain sprites and the Seven sprite of all twelve reel cells. From
            // here on, reelConfigure and setGlow set only the Seven sprite, so the plain ones stay
            // blank.
            var gameObjs = new[]
            {
                GameObject.Find($"{reelNames_[i,j]}/Sprite0"),
                GameObject.Find($"{reelNames_[i,j]}/Sprite1"),
                GameObject.Find($"{reelNames_[i,j]}/Sprite2"),
                GameObject.Find($"{reelNames_[i,j]}/Sprite3"),
                GameObject.Find($"{reelNames_[i,j]}/Sprite4"),
                GameObject.Find($"{reelNames_[i,j]}/Seven")
            };
            gameObjs[0].GetComponent<UISprite>().spriteName = string.Empty;
            gameObjs[1].GetComponent<UISprite>().spriteName = string.Empty;
            gameObjs[2].GetComponent<UISprite>().spriteName = string.Empty;
            gameObjs[3].GetComponent<UISprite>().spriteName = string.Empty;
            gameObjs[4].GetComponent<UISprite>().spriteName = string.Empty;
            gameObjs[5].GetComponent<UISprite>().spriteName = string.Empty;
        }

        GoToNextState();
    }

    private int GetTicks()
    {
        // Milliseconds since the DateTime epoch. In the default unchecked context the cast to int
        // keeps only the low 32 bits; the value only seeds System.Random.
        return (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond);
    }

    //---------------------------------------------------------------------//
    //                              ガチャ開始
    //---------------------------------------------------------------------//

    // ガチャ転回
    private IEnumerator RunningReel()
    {
        // The reels run at frame rate: each frame, every reel's state handler moves it one step,
        // and the spin for an equip ends when all three handlers report 3.
        MusicPlayer.Play(MusicPlayer.Musics.VsTextInput);

        // スプライトリールの取得
        for (int j = 0; j < spriteReel_.GetLength(1); j++)
        for (int i = 0; i < spriteReel_.GetLength(0); i++)
        {
            spriteReel_[i,j] = GameObject.Find(reelNames_[i,j]);
        }

        // リール配列の読み込み
        var slots = new List<string[]>();
        // Each row the loader reports becomes one string array; row i describes strip position i
        // for all three reels.
        GameManager.InitFromResources("SlotReelVS", cols => slots.Add(cols.ToArray()));

        // 絵柄のスプライト名
        string[] spriteSeven = { "vs_slot_bell", "vs_slot_bar", "vs_slot_sevenWhite", "vs_slot_sevenRed", "vs_slot_sevenBlue", "vs_slot_cherry", "vs_slot_blank" };

        // sprite名と文字列の参照テーブル
        var symbolTable = new Dictionary<string, int>
        {
            { "ベル",     0 },
            { "BAR",      1 },
            { "白七",     2 },
            { "赤七",     3 },
            { "青七",     4 },
            { "チェリー", 5 },
            { "ハズレ",   6 },
        };

        // 抽選用スロット定義生成
        Slot[,] virtualReels = new Slot[REEL_NUM, REEL_COLUMN];
        // Builds the 21 x 3 symbol strip, indexed virtualReels[position, reel].
        for (int i = 0; i < REEL_NUM; i++)
        {
            for (int j = 0; j < REEL_COLUMN; j++)
            {
                virtualReels[i,j] = new Slot();
                // Columns 3 to 5 of each tab-separated row hold the symbol names for the left, middle and
                // right reels; a name missing from symbolTable throws KeyNotFoundException. The
                // table needs at least REEL_NUM rows.
                int slotSymbol = symbolTable[slots[i][j + 3]];
                virtualReels[i,j].spriteName_ = spriteSeven[slotSymbol];
                virtualReels[i,j].id_ = slotSymbol;
            }
        }

        // Seeded from the clock so each spin differs; reel 0's stop roll, the line draw and
        // getSeSlow all share it.
        var random        = new System.Random(GetTicks());
        // Strip index shown in each reel's row 0. It is not reset between equips, so each spin
        // starts where the last one stopped.
        var startPosition = new int[] { 0, 0, 0 };
        // Frames within the current one-slot scroll, per reel.
        var ticks         = new int[] { 0, 0, 0 };
        // Per reel, the index of its handler in reelState: 1 spinning, 2 stopping, 3 stopped.
        var patternList   = new int[] { 0, 0, 0 };

        wayToSettle = 0;
        rareness    = 0;

        var stepsToStop = new int[] { 0, 0, 0 };     // 停止までの残りコマ数
        // Row offset per reel for each wayToSettle value. The target symbol lands on display row
        // offset + 1, so rows 0 to 2 put it on row 1, 2 or 3 of every reel, and rows 3 and 4 make
        // the two diagonals.
        var patternTable = new int[,]
        {
            { 0, 0, 0 },
            { 1, 1, 1 },
            { 2, 2, 2 },
            { 2, 1, 0 },
            { 0, 1, 2 },
        };

        // Shifts all four row objects of one reel on y; a positive delta moves them down.
        Action<float, int> reelUpdate = (delta, reelId) =>
        {
            for (int row = 0; row < spriteReel_.GetLength(0); row++)
            {
                var position = spriteReel_[row, reelId].transform.localPosition;
                position.y -= delta;
                spriteReel_[row,reelId].transform.localPosition = position;
            }
        };

        // Refills every Seven sprite from the strip: row j of reel i shows position
        // (startPosition[i] + j) % 21, so startPosition 20 puts positions 20, 0, 1 and 2 on rows 0
        // to 3.
        Action reelConfigure = () =>
        {
            for (int j = 0; j < REEL_ROWS; j++)
            {
                for (int i = 0; i < REEL_COLUMN; i++)
                {
                    GameObject          sevenObj    = GameObject.Find(string.Format("{0}/Seven", reelNames_[j, i]));
                    int                 reelTop     = startPosition[i];
                    int                 iconIndex   = (reelTop + j) % REEL_NUM;

                    sevenObj.GetComponent<UISprite>().spriteName =
                        virtualReels[iconIndex, i].spriteName_;
                }
            }
        };

        // Does the same refill as reelConfigure and also sets alpha. With isOpacityDown, alpha
        // comes from block pattern of glowPattern (rows pattern * 4 to pattern * 4 + 3): row 0 is
        // hidden, winning cells get 1.0 and the rest 0.15. Otherwise every alpha returns to 1.0.
        Action<bool, int> setGlow =
            (bool isOpacityDown, int pattern) =>
            {
                // The 1.0 cells of each block sit where patternTable's offsets put the targets.
                // For example, pattern 3 has offsets 2, 1, 0, so the targets land on rows 3, 2, 1
                // of reels 0, 1, 2, and block 3 has 1.0 at exactly those cells.
                float[,] glowPattern =
                {
                    { 0.0f,  0.0f,  0.0f  },
                    { 1.0f,  1.0f,  1.0f  },
                    { 0.15f, 0.15f, 0.15f },
                    { 0.15f, 0.15f, 0.15f },

                    { 0.0f,  0.0f,  0.0f  },
                    { 0.15f, 0.15f, 0.15f },
                    { 1.0f,  1.0f,  1.0f  },
                    { 0.15f, 0.15f, 0.15f },

                    { 0.0f,  0.0f,  0.0f  },
                    { 0.15f, 0.15f, 0.15f },
                    { 0.15f, 0.15f, 0.15f },
                    { 1.0f,  1.0f,  1.0f  },

                    { 0.0f,  0.0f,  0.0f  },
                    { 0.15f, 0.15f, 1.0f  },
                    { 0.15f, 1.0f,  0.15f },
                    { 1.0f,  0.15f, 0.15f },

                    { 0.0f,  0.0f,  0.0f  },
                    { 1.0f,  0.15f, 0.15f },
                    { 0.15f, 1.0f,  0.15f },
                    { 0.15f, 0.15f, 1.0f  },
                };

                for (int row = 0; row < REEL_ROWS; row++)
                    for (int col = 0; col < REEL_COLUMN; col++)
                    {
                        // 7
                        GameObject      sevenObj = GameObject.Find(string.Format("{0}/Seven", reelNames_[row, col]));
                        // スロットの位置
                        int             top1stPos= startPosition[col];
                        int             iconIndex = (top1stPos + row) % REEL_NUM;

                        sevenObj.GetComponent<UISprite>().spriteName =
                            virtualReels[iconIndex, col].spriteName_;

                        if (isOpacityDown)
                        {
                            int                 rowOffset= pattern * 4;
                            sevenObj.GetComponent<UISprite>().alpha = glowPattern[rowOffset + row, col];
                        }
                        else
                        {
                            sevenObj.GetComponent<UISprite>().alpha = 1.0f;
                        }
                    }
            };

        // 停止前
        Func<int, int> stopped =
            (reelId) =>
            {
                return 0;
            };

        // 揃えるラインとレア度から停止までのコマ数を求める
        Action<int> calcStopDistance = (reelId) =>
        {
            // Walks the strip in the direction the spin moves, counting steps until it reaches a
            // symbol whose id equals rareness, then adds the line offset plus one. Example:
            // startPosition 5, target at 3, offset 1 gives distance 2 and stepsToStop 4; four
            // steps later startPosition is 1 and the target shows on row 3 - 1 = 2.
            int offset   = patternTable[wayToSettle, reelId];
            int distance = 0;
            int position = startPosition[reelId];
            // The reel's strip must hold a symbol whose id equals rareness, or this loop has no
            // exit.
            while (true)
            {
                if (virtualReels[position, reelId].id_ == rareness)
                {
                    distance += offset;
                    stepsToStop[reelId] = distance + 1;
                    break;
                }
                distance++;
                // Wraps from -1 to 20, matching how the spin moves startPosition.
                if (--position < 0)
                {
                    position = REEL_NUM - 1;
                }
            }
        };

        // 回転中：停止を始めるタイミングを決める
        Func<int, int> slowDownBehavior = (reelId) =>
        {
            // 32 units a frame for three frames is 96, exactly changeFactor, so at each slot
            // boundary the rows snap back one slot height while startPosition moves one step, and
            // the motion looks continuous.
            const float delta = 32.0f;
            const int switchInterval = 3;
            const float changeFactor = 96.0f;
            // Two extra laps for the right reel, so it keeps spinning past the slow-down sound and
            // can lose one lap in glowRange without reaching zero early.
            int extraSpinSteps = REEL_NUM * 2;

            // スクロールさせる
            reelUpdate(delta, reelId);

            // sliceの境界に到達まで待つ
            if (++ticks[reelId] >= switchInterval)
            {
                ticks[reelId] = 0;

                // Decremented before the stop roll, so calcStopDistance measures from the position
                // the reel has just reached.
                --startPosition[reelId];

                reelUpdate(-changeFactor, reelId);

                if (startPosition[reelId] < 0)
                {
                    startPosition[reelId] = REEL_NUM - 1;
                }

                // The left reel has a 2-in-10 chance to begin stopping at each slot boundary; the
                // middle and right reels begin only once the reel to their left reports 3.
                if (reelId == 0)
                {
                    var dice = random.Next(10);
                    if (dice < 2)
                    {
                        calcStopDistance(reelId);
                        return 2;
                    }
                }
                else
                {
                    if (patternList[reelId - 1] == 3)
                    {
                        calcStopDistance(reelId);
                        if (reelId == 2)
                            stepsToStop[reelId] += extraSpinSteps;
                        return 2;
                    }
                }
            }

            // Returning 1 keeps this reel in slowDownBehavior; returning 2 moves it to glowRange.
            return 1;
        };

        int patternShot        = 0;     // 左・中リールで揃ったライン数
        int patternTestEnd     = 0;     // リーチSEまでのコマ数
        int slowDownSECnt_     = 0;     // 追加SE抽選までのコマ数

        // 追加SEの抽選
        Func<string> getSeSlow = () =>
        {
            // Each rareness owns five entries starting at rareness * 5: four percent chances tried
            // in order for sounds 0 to 3, then a fallback index used when none hits. Example:
            // rareness 2 with patternShot other than 1 uses 50, 50, 0, 0, 2; a roll of 70 misses
            // index 0 and a roll of 30 then hits index 1, giving Sys_Women01_016.
            int[]              oneLineThresholds     = { 100, 0, 0, 0, 0, 100, 0, 0, 0, 0, 0, 100, 0, 0, 1, 0, 0, 100, 0, 2, 0, 0, 0, 100, 3 };
            int[]              otherThresholds     = { 100, 0, 0, 0, 0, 100, 0, 0, 0, 1, 50, 50, 0, 0, 2, 50, 0, 50, 0, 2, 20, 0, 0, 80, 3 };
            // "null" here is a plain string that means no sound; glowRange compares against it.
            string[]           extraSeNames = {"null", "Sys_Women01_016", "Sys_Women01_017", "Sys_Women01_018" };
            int                basis    = rareness * 5;

            int                result = -1;
            if (patternShot == 1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (random.Next() % 100 < oneLineThresholds[basis + i]) { result = i; break; }
                }
                if (result < 0) result = oneLineThresholds[basis + 4];
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    if (random.Next() % 100 < otherThresholds[basis + i]) { result = i; break; }
                }
                if (result < 0) result = otherThresholds[basis + 4];
            }
            return extraSeNames[result];
        };

        // 停止中：停止位置まで回し、リーチ演出のSEを鳴らす
        Func<int, int> glowRange = (reelId) =>
        {
            // Scrolls like slowDownBehavior but counts stepsToStop down. The right reel also plays
            // the reach voice three steps after the middle reel stops, and draws the slow-down
            // sound twenty steps after it.
            const float          delta           = 32.0f;
            const float          changeFactor    = 96.0f;

            // スクロールさせる
            reelUpdate(delta, reelId);

            // sliceの境界に到達まで待つ
            if (++ticks[reelId] >= 3)
            {
                reelUpdate(-changeFactor, reelId);

                ticks[reelId] = 0;
                --startPosition[reelId];
                if (startPosition[reelId] < 0)
                {
                    startPosition[reelId] = REEL_NUM - 1;
                }

                // Only the right reel's steps count down patternTestEnd and slowDownSECnt_; the
                // middle reel's stop sets both.
                if (reelId == 2)
                {
                    // The reach voice plays only for one or two matched lines; for zero, or three
                    // or more, nothing plays.
                    if (--patternTestEnd == 0)
                    {
                        if (patternShot == 1)
                        {
                            string[]  soundNameTable1 = { "Sys_Women01_003", "Sys_Women01_003", "Sys_Women01_006", "Sys_Women01_007", "Sys_Women01_008" };
                            GameManager.PlaySFX(soundNameTable1[rareness]);
                        }
                        else if (patternShot == 2)
                        {
                            string[]  soundNameTable2 = { "Sys_Women01_004", "Sys_Women01_004", "Sys_Women01_004", "Sys_Women01_004", "Sys_Women01_004" };
                            GameManager.PlaySFX(soundNameTable2[rareness]);
                        }
                    }
                    if (--slowDownSECnt_ == 0)
                    {
                        string soundName  = getSeSlow();
                        // Cutting a whole lap keeps the landing position, since 21 steps bring the
                        // strip back to the same index. With the two extra laps the count starts
                        // at 43 or more, so after 20 steps it is at least 24 and falls to at least
                        // 3, never past zero.
                        if (soundName != "null")
                        {
                            GameManager.PlaySFX(soundName);
                        }
                        else
                        {
                            // 追加SEがなければ一周分早く止める
                            stepsToStop[reelId] -= REEL_NUM;
                        }
                    }
                }

                // When this reel's count reaches zero it stops. When the middle reel stops, the
                // visible rows of the left and middle reels are compared to count lines.
                if (--stepsToStop[reelId] == 0)
                {
                    GameManager.PlaySFX("se_result_koumoku");

                    //2リール止め時：揃ったライン数を数える
                    if (reelId == 1)
                    {
                        patternTestEnd              = 3;
                        slowDownSECnt_              = 20;

                        // Ids indexed [visible row, reel] for the left and middle reels. The +1
                        // below skips row 0, which setGlow hides, so these are display rows 1 to
                        // 3.
                        int[,]     visibleSymbolIds = new int[3, 2];

                        // 左
                        {
                            int     top1stPos        = startPosition[0];
                            top1stPos++;
                            for (int row = 0; row < 3; row++)
                            {
                                visibleSymbolIds[row, 0] = virtualReels[(top1stPos + row) % REEL_NUM, 0].id_;
                            }
                        }
                        // 中
                        {
                            int top1stPos = startPosition[1];
                            top1stPos++;
                            for (int row = 0; row < 3; row++)
                            {
                                visibleSymbolIds[row, 1] = virtualReels[(top1stPos + row) % REEL_NUM, 1].id_;
                            }
                        }

                        // 横一致判定加点
                        patternShot = 0;
                        // Ids 5 and 6 never count. The checks cover the three rows and the two
                        // diagonals through the middle reel's centre row, so patternShot ranges
                        // from 0 to 5.
                        for (int row = 0; row < 3; row++)
                        {
                            if (visibleSymbolIds[row, 0] == visibleSymbolIds[row, 1] && visibleSymbolIds[row, 0] < 5)
                                patternShot++;
                        }

                        // 斜め判定加点
                        if (visibleSymbolIds[0, 0] == visibleSymbolIds[1, 1] && visibleSymbolIds[0, 0] < 5)
                            patternShot++;
                        if (visibleSymbolIds[2, 0] == visibleSymbolIds[1, 1] && visibleSymbolIds[2, 0] < 5)
                            patternShot++;
                    }
                    // Returning 3 moves the reel to fix, which holds it there.
                    return 3;
                }
            }

            return 2;
        };

        // SEセットアップ
        Action setupSE =
            () =>
            {
                // Announcement voice chosen by rareness alone, played after the winning line
                // lights up.
                string[]       soundNameTable = { "Sys_Women01_013", "Sys_Women01_012", "Sys_Women01_014", "Sys_Women01_010", "Sys_Women01_011" };
                GameManager.PlaySFX(soundNameTable[rareness]);
            };

        // Index of the equip being revealed; the for loop below advances it, and evalParam reads
        // it to draw the icon.
        int getItemCounter_ = 0;

        // 結果表示：アイテムアイコンとレア度に応じたエフェクト
        Func<int, int> evalParam =
            (reelId) =>
            {
                // evalParam's reelId argument receives the equip's GetRarity(); it picks the hit
                // effect, the cracker (only for values above 3) and the jingle.
                MusicPlayer.Stop();

                StartCoroutine("MonitorHanteiHide");
                itemIcon.SetActive(true);
                itemIcon.transform.localPosition = Vector3.zero;
                DrawItemIconVs.Draw(
                    itemIcon.FindChild("Icon"),
                    new DrawItemIconVs.DrawInfo
                    {
                        equip = getEquips[getItemCounter_], mode = DrawItemIconVs.Mode.iconAndFrame
                    }
                );
                DrawUtil.FadeInWithChildren(itemIcon, 4.0f, 0.3f, 0.0f, UITweener.Method.EaseOutBack);

                // レアに応じた当たりエフェクト
                if (!gachaHitEffects[reelId].activeSelf)
                {
                    gachaHitEffects[reelId].SetActive(true);
                }

                // レアならクラッカーエフェクト
                if (reelId > 3 && !gachaCrackerEffect.activeSelf)
                {
                    gachaCrackerEffect.SetActive(true);
                }

                // 当たりSE
                GameManager.PlaySFX(effectSfxs[reelId]);

                return 0;
            };

        // 停止済み
        Func<int, int> fix =
            (reelId) =>
            {
                return  3;
            };

        // Handlers in index order, so the value a handler returns is the index of the handler that
        // runs for that reel on the next frame.
        Func<int, int>[] reelState =
        {   
            stopped,
            slowDownBehavior, 
            glowRange,  
            fix
        };

        // リールの絵柄を反映
        reelConfigure();

        // One full spin and reveal per equip, in list order.
        for (; getItemCounter_ < getEquips.Count; getItemCounter_++)
        {
            PlayerVs.Equip item = getEquips[getItemCounter_];
            rareness = item.GetRarity() - 1;

            // 揃えるラインを抽選
            wayToSettle = random.Next(5);

            {
                // All reels start spinning. The left reel stops first, and each of the others
                // starts stopping only after its left neighbour.
                patternList[0] = patternList[1] = patternList[2] = 1;
            }
 
            effectUpdater_ = EffectFlash;
            effectState = 0;

            {
                // リールを回転させ、減速させる
                while (patternList.Count(r => r == 3) != 3)
                {
                    // 各リールの状態を更新
                    for (int i = 0; i < REEL_COLUMN; i++)
                    {
                        // Reels update left to right, so a reel that stops this frame is already
                        // seen as 3 when the next reel is checked in the same frame.
                        patternList[i] = reelState[patternList[i]](i);
                    }

                    // リールの絵柄を反映
                    reelConfigure();

                    // One scroll step per frame, so spin speed follows the frame rate.
                    yield return null;
                }

                // 停止後の点滅効果
                effectUpdater_ = EffectHit;
                effectState = 0;
                // Dims every cell except the winning line chosen by wayToSettle.
                setGlow(true, wayToSettle);

                yield return new WaitForSeconds(0.3f);
            }

            setupSE();
            yield return new WaitForSeconds(0.3f);

            // 結果のレア度に応じた待機時間
            evalParam(item.GetRarity());
            // Waits the time effectDurations gives for this rarity while the icon and effect are
            // shown.
            yield return new WaitForSeconds(effectDurations[item.GetRarity()]);

            // 結果アイコンの退場
            TweenPosition.Begin(itemIcon, 0.3f, new Vector3(-800.0f, 0.0f, 0.0f)).method = UITweener.Method.EaseIn;
            yield return new WaitForSeconds(0.3f);

            // エフェクトの撤去
            if (gachaHitEffects[item.GetRarity()].activeSelf)
            {
                // Indexes that share a path share this object, so deactivating it clears the
                // effect for all of them.
                gachaHitEffects[item.GetRarity()].SetActive(false);
            }
            if (gachaCrackerEffect.activeSelf)
            {
                gachaCrackerEffect.SetActive(false);
            }

            MusicPlayer.Play(MusicPlayer.Musics.VsTextInput);

            // Restores full alpha before the next spin.
            setGlow(false, wayToSettle);

            // The Hantei panel returns for every equip except the last.
            if (getItemCounter_ + 1 < getEquips.Count)
            {
                StartCoroutine("MonitorHanteiShow");
            }
        }

        // All equips revealed; moves on to GoToGachaVsResult.
        GoToNextState();

        yield return null;
    }

    //---------------------------------------------------------------------//
    //                        ガチャ完了 → リザルトへ
    //---------------------------------------------------------------------//

    private IEnumerator GoToGachaVsResult()
    {
        GoToResult();
        yield return null;
    }

    private void GoToResult()
    {
        // Leaves for the result scene; reached from the last state and from the seventh click
        // during RunningReel.
        SceneManager.Transit("VGoToGachaVsResult");
        InputCanceler.SetActiveInTransit();
    }

    //---------------------------------------------------------------------//
    //                               Button
    //---------------------------------------------------------------------//

    public void OnClickUiButton()
    {
        // Decides by state name what a click does: nothing in the animated states, the skip
        // counter in RunningReel, and advance in WaitForPunching and GoToGachaVsResult, where
        // GoToNextState does nothing because it is the last state.
        switch (stateNames[currentState])
        {
        case "StartWait":
        case "SetupPuncher":
        case "ShakePuncher":
        case "StartGacha":
            // nop
            break;

        case "RunningReel":
            // The post-increment compares the old count, so clicks one to six pass and the seventh
            // (old value 6) jumps to the result.
            if (clickCount++ > 5)
            {
                GoToResult();
            }
            requireCancel = 1;
            break;

        default:
            GoToNextState();
            break;
        }
    }

    //---------------------------------------------------------------------//
    //                              state manager
    //---------------------------------------------------------------------//

    List<string>  stateNames = new List<string>();

    private void ResetState()
    {
        stateNames.Clear();
        currentState = 0;
    }

    private void AddState(string state)
    {
        stateNames.Add(state);
    }

    private void StartState()
    {
        StartCoroutine(stateNames[currentState]);
    }

    private void GoToNextState()
    {
        // At the last state this returns, so calls from GoToGachaVsResult and extra clicks cannot
        // run past the list.
        if (currentState >= stateNames.Count - 1)
            return;

        // Stops every coroutine started under this name, which ends the waiting WaitForPunching
        // too; StartCoroutine then runs the next state up to its first yield before returning.
        StopCoroutine(stateNames[currentState]);
        StartCoroutine(stateNames[++currentState]);
    }

    private void StopAllState()
    {
        // Copies the list, then stops each name, including states that never started.
        foreach (string coroutineName in stateNames.ToArray())
            StopCoroutine(coroutineName);
    }

    //---------------------------------------------------------------------//
    //                               Monitor
    //---------------------------------------------------------------------//

    private void InitMonitor()
    {
        // Hides the three text panels, then starts the welcome panel; StartWait later triggers its
        // hide.
        DrawUtil.Hide(GameObject.Find("Monitor/Motomu").gameObject);
        DrawUtil.Hide(GameObject.Find("Monitor/Hajime").gameObject);
        DrawUtil.Hide(GameObject.Find("Monitor/Hantei").gameObject);
        StartCoroutine("MonitorWelcomeShow");
    }

    private IEnumerator MonitorWelcomeShow()
    {
        GameObject.Find("Monitor/Bg").GetComponent<UISprite>().spriteName = "013_Box3_Base";

        var scrollEffect = GameObject.Find("Monitor/ScrollEffect");
        scrollEffect.transform.localPosition = new Vector3(-200.0f, 0.0f, 0.0f);
        // Loops the scroll strip from x -200 to 200 every 0.5 s until MonitorStartShow restarts it
        // in the other direction.
        TweenPosition.Begin(scrollEffect, 0.5f, new Vector3(200.0f, 0.0f, 0.0f)).style = UITweener.Style.Loop;

        GameObject motomu = GameObject.Find("Monitor/Motomu");
        motomu.transform.localPosition = Vector3.zero;
        DrawUtil.Show(motomu);
        TweenAlpha.Begin(motomu, 0.2f, 0.0f).style = UITweener.Style.PingPong;

        yield return null;
    }

    private IEnumerator MonitorWelcomeHide()
    {
        GameObject motomu = GameObject.Find("Monitor/Motomu");

        var mask = GameObject.Find("Monitor/Mask");
        // The mask slides in from x 750 over 0.2 s, covers the panel while Motomu is hidden and
        // Hajime starts, then slides out to -750.
        mask.transform.localPosition = new Vector3(750.0f, 0.0f, 0.0f);
        TweenPosition.Begin(mask, 0.2f, Vector3.zero);
        yield return new WaitForSeconds(0.3f);

        DrawUtil.Hide(motomu);
        // Starts about 1.5 s after OnEnable. Hajime fades in 0.2 s later, MonitorStartHide follows
        // 1.2 s after that, and the click button appears 0.6 s later, at roughly 3.5 s.
        StartCoroutine("MonitorStartShow");
        TweenPosition.Begin(mask, 0.2f, new Vector3(-750.0f, 0.0f, 0.0f));
    }

    private IEnumerator MonitorStartShow()
    {
        GameObject.Find("Monitor/Bg").GetComponent<UISprite>().spriteName = "013_Box1_Base";

        GameObject scrollEffect = GameObject.Find("Monitor/ScrollEffect");
        scrollEffect.transform.localPosition = new Vector3(200.0f, 0.0f, 0.0f);
        TweenPosition.Begin(scrollEffect, 0.3f, new Vector3(-200.0f, 0.0f, 0.0f)).style = UITweener.Style.Loop;
        yield return new WaitForSeconds(0.2f);

        GameObject hajime = GameObject.Find("Monitor/Hajime");
        hajime.transform.localPosition = Vector3.zero;
        DrawUtil.FadeInWithChildren(hajime, 4.0f, 0.2f, 0.0f, UITweener.Method.EaseOutBack);
        yield return new WaitForSeconds(1.2f);

        StartCoroutine("MonitorStartHide");

        yield return null;
    }

    private IEnumerator MonitorStartHide()
    {
        GameObject hajime = GameObject.Find("Monitor/Hajime");

        TweenPosition.Begin(hajime, 0.3f, new Vector3(-400.0f, 0.0f, 0.0f));
        yield return new WaitForSeconds(0.3f);

        DrawUtil.Hide(hajime);

        // パンチテクスト表示、待機
        framePanel.FindChild("Monitor/HitNum").SetActive(true);
        uiPanel.FindChild("PunchGuide").SetActive(true);
        DrawUtil.FadeInWithChildren(framePanel.FindChild("Monitor/HitNum"),  2.0f, 0.3f, 0.0f, UITweener.Method.EaseOutBack);
        DrawUtil.FadeInWithChildren(uiPanel.FindChild("PunchGuide"),         2.0f, 0.3f, 0.0f, UITweener.Method.EaseOutBack);

        yield return new WaitForSeconds(0.3f);

        // The UiButton object becomes active only now, after the punch guide is shown.
        uiPanel.FindChild("UiButton").SetActive(true);

       //  パンチ開始SE
       GameManager.PlaySFX("Sys_Women01_002");
    }

    private IEnumerator HideGuide()
    {
        // Fades the punch counter and guide over 0.1 s; they are deactivated after the 0.5 s wait
        // below.
        DrawUtil.FadeOutWithChildren(framePanel.FindChild("Monitor/HitNum"),     1.0f, 0.1f, 0.0f, UITweener.Method.Linear);
        DrawUtil.FadeOutWithChildren(uiPanel.FindChild("PunchGuide"),            1.0f, 0.1f, 0.0f, UITweener.Method.Linear);

        yield return new WaitForSeconds(0.5f);

        framePanel.FindChild("Monitor/HitNum").SetActive(false);
        uiPanel.transform.FindChild("PunchGuide").gameObject.SetActive(false);

        StartCoroutine("MonitorHanteiShow");
    }

    private IEnumerator MonitorHanteiShow()
    {
        GameObject hantei = GameObject.Find("Monitor/Hantei");
        hantei.transform.localPosition = Vector3.zero;
        DrawUtil.FadeInWithChildren(hantei, 4.0f, 0.2f, 0.0f, UITweener.Method.EaseOutBack);
        yield return new WaitForSeconds(1.2f);

        GameObject hajime = GameObject.Find("Monitor/Hajime");
        DrawUtil.Hide(hajime);
        yield return null; 
    }

    private IEnumerator MonitorHanteiHide()
    {
        GameObject hantei = GameObject.Find("Monitor/Hantei");

        TweenPosition.Begin(hantei, 0.3f, new Vector3(-400.0f, 0.0f, 0.0f)).method = UITweener.Method.EaseOutBack;
        yield return new WaitForSeconds(0.3f);

        DrawUtil.Hide(hantei);
    }

    private IEnumerator LightEffect()
    {
        while (true)
        {
            // RunningReel may swap the delegate while this loop runs; the next frame then uses the
            // new one.
            effectUpdater_();
            tickCountEffect_++;
            yield return null;
        }
    }

    private void EffectWelcome()
    {
        // Changes every 28 frames: the counter must pass 27, and it is reset to 0 whenever a row
        // is applied.
        if (tickCountEffect_ <= 27)
            return;

        panelLightLeftTop.GetComponent<UISprite>().color            = lightEffectWelcome[effectState, 0];
        panelLightRightTop.GetComponent<UISprite>().color           = lightEffectWelcome[effectState, 1];
        panelLightLeftBottom.GetComponent<UISprite>().color         = lightEffectWelcome[effectState, 2];
        panelLightRightBottom.GetComponent<UISprite>().color        = lightEffectWelcome[effectState, 3];
        panelLightLeftTopLight.GetComponent<UISprite>().color       = lightEffectWelcome[effectState, 0] == Color.black ? Color.black : Color.white;
        panelLightRightTopLight.GetComponent<UISprite>().color      = lightEffectWelcome[effectState, 1] == Color.black ? Color.black : Color.white;
        panelLightLeftBottomLight.GetComponent<UISprite>().color    = lightEffectWelcome[effectState, 2] == Color.black ? Color.black : Color.white;
        panelLightRightBottomLight.GetComponent<UISprite>().color   = lightEffectWelcome[effectState, 3] == Color.black ? Color.black : Color.white;

        tickCountEffect_ = 0;
        effectState++;
        // Three rows, so the index wraps after 2.
        if (effectState > 2)
        {
            effectState = 0;
        }
    }

    private void EffectFlash()
    {
        // Changes every 2 frames, cycling the table's two rows.
        if (tickCountEffect_ <= 1)
            return;

        panelLightLeftTop.GetComponent<UISprite>().color            = lightEffectFlash[effectState, 0];
        panelLightRightTop.GetComponent<UISprite>().color           = lightEffectFlash[effectState, 1];
        panelLightLeftBottom.GetComponent<UISprite>().color         = lightEffectFlash[effectState, 2];
        panelLightRightBottom.GetComponent<UISprite>().color        = lightEffectFlash[effectState, 3];
        panelLightLeftTopLight.GetComponent<UISprite>().color       = lightEffectFlash[effectState, 0] == Color.black ? Color.black : Color.white;
        panelLightRightTopLight.GetComponent<UISprite>().color      = lightEffectFlash[effectState, 1] == Color.black ? Color.black : Color.white;
        panelLightLeftBottomLight.GetComponent<UISprite>().color    = lightEffectFlash[effectState, 2] == Color.black ? Color.black : Color.white;
        panelLightRightBottomLight.GetComponent<UISprite>().color   = lightEffectFlash[effectState, 3] == Color.black ? Color.black : Color.white;

        tickCountEffect_ = 0;
        effectState++;
        if (effectState > 1)
        {
            effectState = 0;
        }
    }

    private void EffectHit()
    {
        // Changes every 4 frames; each change tweens over 15/225 s (about 0.067 s) instead of
        // setting the color at once.
        if (tickCountEffect_ <= 3)
            return;

        TweenColor.Begin(panelLightLeftTop,      15.0f / 225.0f, lightEffectHit[effectState, 0]);
        TweenColor.Begin(panelLightRightTop,     15.0f / 225.0f, lightEffectHit[effectState, 1]);
        TweenColor.Begin(panelLightLeftBottom,   15.0f / 225.0f, lightEffectHit[effectState, 2]);
        TweenColor.Begin(panelLightRightBottom,  15.0f / 225.0f, lightEffectHit[effectState, 3]);

        // Inner lights turn black only on the all-black row of lightEffectHit.
        TweenColor.Begin(panelLightLeftTopLight,     15.0f / 225.0f, lightEffectHit[effectState, 0] == Color.black ? Color.black : Color.white);
        TweenColor.Begin(panelLightRightTopLight,    15.0f / 225.0f, lightEffectHit[effectState, 1] == Color.black ? Color.black : Color.white);
        TweenColor.Begin(panelLightLeftBottomLight,  15.0f / 225.0f, lightEffectHit[effectState, 2] == Color.black ? Color.black : Color.white);
        TweenColor.Begin(panelLightRightBottomLight, 15.0f / 225.0f, lightEffectHit[effectState, 3] == Color.black ? Color.black : Color.white);

        tickCountEffect_ = 0;
        effectState++;
        if (effectState > 1)
        {
            effectState = 0;
        }
    }
}
