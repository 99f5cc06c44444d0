/*
 * Keeps one shared background panel in the scene and swaps its textures by scene id, named common
 * background or explicit path. LoadSceneTable fills a static table of SceneInfo rows; SetBg and
 * SetMatchingBg resolve a type and paths and hand them to _SetBgImage, which only starts the
 * ChangeBg coroutine when a path differs from the last one loaded. ChangeBg loads the new
 * textures, sizes the quads for the type, releases the previous ReffedObjects and shows the panel.
 * All state is static and filled in Awake, so the component must have woken before other static
 * methods run; position, scroll and shake helpers then move the image root or main texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SceneInfo
{
    public int id;
    public string name;
    public string filePath;
    public BgManager.Type type;

    public SceneInfo(IList<string> cols)
    {
        Set(cols);
    }

    public void Set(IList<string> cols)
    {
        // Rows need at least four columns, and the id column must parse as an int or Parse throws.
        id = int.Parse(cols[0]);
        name = cols[1];
        filePath = cols[2];
        string typeStr = cols[3];
        // Any type column containing versusBg becomes VersusBg; every other value becomes Main, so
        // Matching and None never come from the table.
        type = typeStr.Contains("versusBg") ? BgManager.Type.VersusBg : BgManager.Type.Main;
    }
}

public class BgManager : MonoBehaviour
{
    // 背景を管理
    public enum Type
    {
        None,
        Main,
        Matching,
        VersusBg,
    }

    public enum CommonBg
    {
        none,
        topMenu,
        fire,
        fireVs,
    }

    /// <summary>
    /// Z depth that SetPos and BeginTweenPos keep the image root at.
    /// </summary>
    private const float BaseZ = 1500f;
    /// <summary>
    /// Versus backgrounds are drawn at this size instead of the 640x1136 used for Main, leaving
    /// room to scroll sideways.
    /// </summary>
    private const int vsBattleBgWidth = 1280; //新しいバトル演出背景の横ピクセル数
    private const int vsBattleBgHeight = 1200; //新しいバトル演出背景の縦ピクセル数

    private const float margineVsBattleBg = 32f; //新しいバトル演出背景がはみ出す余白ピクセル数

    // スクロールさせられる境界
    private const float maxScrollRange = 288f;
    // 揺れ幅の上限
    private const float maxShakeRange = 32f;
    // 揺れの強さ、Max
    private const float maxShakePower = 32f;

    /// <summary>
    /// Static references filled by Awake; the static methods below rely on them.
    /// </summary>
    private static GameObject goBgPanel, goBgRoot;
    private static GameObject goTexMain, goTexSub;
    private static GameObject bgBurn;
    private static UITexture texMain, texSub;
    /// <summary>
    /// Paths of the textures now shown; _SetBgImage compares against them to skip reloading, and
    /// ChangeBg updates each only when a texture for it was loaded.
    /// </summary>
    private static string lastPathMain, lastPathSub;

    /// <summary>
    /// Handles for the textures now shown; ChangeBg unloads the old handle when replacing it.
    /// </summary>
    public static ReffedObject roMainTex;
    public static ReffedObject roSubTex;

    //既にデータが取れているシーンのリスト
    private static readonly Dictionary<int, SceneInfo> sceneTable = new Dictionary<int, SceneInfo>();

    public static string ResourcePathBg = "Bg/";
    public static string ResourcePathWallpaper = "VsWallpaper/";

    private static readonly string pathTopMenuBg = ResourcePathBg + "156_TopBG_01";
    private static readonly string pathFireBg = ResourcePathWallpaper + "VsWallpaper_Fire_001_Col1";
    private static readonly string pathFireVsBg = ResourcePathWallpaper + "VsWallpaper_Fire_001_Col2";

    /// <summary>
    /// Target of BeginTweenPos: the origin at BaseZ depth.
    /// </summary>
    private static Vector3 BasePos = new Vector3(0f, 0f, BaseZ);

    public static void LoadSceneTable(AssetBundle assetBundle = null)
    {
        GameManager.InitFromAssetBundleOrResources(assetBundle, "VS_Scene", cols =>
        {
            // The first column is the id; a later row with the same id updates the existing
            // SceneInfo in place, so references already handed out see the new values.
            var id = int.Parse(cols.First());
            if (sceneTable.ContainsKey(id))
            {
                //重複するIDのエントリがあったら上書き
                sceneTable[id].Set(cols.ToArray());
            }
            else
            {
                sceneTable[id] = new SceneInfo(cols.ToArray());
            }
        }, GameManager.SplitCol);
    }

    public static int GetSceneCount()
    {
        return sceneTable.Count;
    }

    public static SceneInfo GetSceneInfo(int id)
    {
        // 予選呪文バトル背景IDが渡ってきたら、特別に変換する
        if (id == 100) //100は選択リーグの背景ID
        {
            // 選択リーグの背景はバトルレベルによって変わる
            var league = GameManager.playerVs.League;

            //challengeLeagueシートのscene列は「400番台,500番台」のようにカンマを使って複数記載してあるためカンマで分割
            var scenes = league.scene.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Id 100 is swapped for the first entry of the league's comma-separated scene list,
            // e.g. "400,500" yields 400; an empty list leaves 100.
            if (scenes != null && scenes.Length > 0)
            {
                id = int.Parse(scenes[0]); //challengeLeagueシートのscene列が"400番台,500番台"ならこの場合は400番目の背景を選ぶ
            }
        }

        // Unknown ids return null; SetBg and LoadSceneTexture read fields of the result directly,
        // so they need an id present in the table.
        return sceneTable.ContainsKey(id) ? sceneTable[id] : null;
    }

    public static void LoadSceneTexture(int id, System.Action<ReffedObject> onFinish)
    {
        var scene = GetSceneInfo(id);
        ResourceManager.LoadResourceAsync(scene.filePath, null, onFinish);
    }

    private void Awake()
    {
        goBgPanel = GameObject.Find("CommonBgPanel");
        goBgRoot = goBgPanel.FindChild("Image");
        goTexMain = goBgRoot.FindChild("Main");
        goTexSub = goBgRoot.FindChild("Left");
        texMain = goTexMain.GetComponent<UITexture>();
        texSub = goTexSub.GetComponent<UITexture>();
        bgBurn = goBgPanel.FindChild("bgBurn");
        // Starts with the burn effect off and the image hidden until a background is set.
        bgBurn.SetActive(false);
        Hide();
    }

    public static void Show()
    {
        goBgRoot.SetActive(true);
    }

    public static void Hide()
    {
        goBgRoot.SetActive(false);
    }

    public static void FadeIn(float duration = 0.3f)
    {
        DrawUtil.FadeIn(goBgPanel, duration, 0f);
    }

    public static void FadeOut(float duration = 0.3f)
    {
        DrawUtil.FadeOut(goBgPanel, duration, 0f);
    }

    public static void SetBurn(bool active)
    {
        bgBurn.SetActive(active);
    }

    // Sceneから取得データをセット
    public static void SetBg(int sceneId)
    {
        SetBg(GetSceneInfo(sceneId));
    }

    public static void SetBg(SceneInfo sceneInfo)
    {
        _SetBgImage(sceneInfo.type, sceneInfo.filePath);
    }

    public static void SetBg(CommonBg commonBg)
    {
        switch (commonBg)
        {
            case CommonBg.none:
                _SetBgImage(Type.None);
                break;
            case CommonBg.topMenu:
                _SetBgImage(Type.Main, pathTopMenuBg);
                break;
            case CommonBg.fire:
                _SetBgImage(Type.Main, pathFireBg);
                break;
            case CommonBg.fireVs:
                _SetBgImage(Type.Main, pathFireVsBg);
                break;
        }
    }

    public static void SetMatchingBg(string playerBg, string enemyBg)
    {
        // The player's wallpaper goes on the main quad (at -160) and the enemy's on the sub quad
        // (at +160), both from the wallpaper folder.
        string pathMain = ResourcePathWallpaper + playerBg;
        string pathSub = ResourcePathWallpaper + enemyBg;
        _SetBgImage(Type.Matching, pathMain, pathSub);
    }

    // For SceneView　デザイン段階での背景設定用
    public static void SetBgImage(string filename = null, bool wallpaper = false, bool pathFromResources = false)
    {
        var pathMain = (wallpaper ? ResourcePathWallpaper : ResourcePathBg) + filename;
        _SetBgImage(Type.Main, pathMain);
    }

    // 背景変更
    private static void _SetBgImage(Type type, string pathMain = null, string pathSub = null)
    {
        // None only hides the root; loaded textures and last paths are kept, so setting the same
        // background again just reshows it.
        if (type == Type.None)
        {
            Hide();
            return;
        }

        // Either path differing triggers a reload; otherwise the image is only recentred and
        // shown.
        var bChanged = lastPathMain != pathMain || lastPathSub != pathSub;

        if (bChanged)
        {
            GameManager.StartCoroutine(ChangeBg(type, pathMain, pathSub));
        }
        else
        {
            ResetPos();
            Show();
        }
    }

    private static void SetRect(Type type)
    {
        switch (type)
        {
            // Main and any unlisted type fill a 640x1136 quad with the whole texture and hide the
            // sub quad.
            case Type.Main:
            default:
                texMain.uvRect = new Rect(0f, 0f, 1f, 1f);
                texMain.width = 640;
                texMain.height = 1136;
                texMain.gameObject.transform.localPosition = Vector3.zero;
                goTexSub.SetActive(false);
                break;
            case Type.VersusBg:
                //バトル演出背景は通常の背景と違って横幅が広い。そのため640ではなく1280幅で図を作るとともに、ライン002等が出現する際に左・右にスクロールして演出を見せる。そのためスクロールさせるための余白領域を残した大きな幅を作る
                texMain.uvRect = new Rect(0f, 0f, 1f, 1f);
                texMain.width = vsBattleBgWidth;
                texMain.height = vsBattleBgHeight;
                texMain.gameObject.transform.localPosition = Vector3.zero;
                goTexSub.SetActive(false);
                break;
            case Type.Matching:
                // Each quad shows the middle half of its texture (u from 0.25 to 0.75) at 320
                // wide, placed at -160 and +160 so together they span 640.
                texMain.uvRect = new Rect(0.25f, 0f, 0.5f, 1f);
                texSub.uvRect = new Rect(0.25f, 0f, 0.5f, 1f);
                texMain.width = 320;
                texSub.width = 320;
                texMain.height = 1136;
                texSub.height = 1136;
                texMain.gameObject.transform.localPosition = new Vector3(-160, 0, 0);
                texSub.gameObject.transform.localPosition = new Vector3(160, 0, 0);
                goTexSub.SetActive(true);
                break;
        }
    }

    public static bool IsChangingBg { get; private set; }

    private static IEnumerator ChangeBg(Type type, string pathMain, string pathSub)
    {
        // Waits for any earlier ChangeBg to finish so two changes never swap textures at once.
        while (IsChangingBg)
        {
            yield return null;
        }

        IsChangingBg = true;

        ReffedObject roLoadedMainTex = null;
        ReffedObject roLoadedSubTex = null;

        // Counts outstanding loads; each callback decrements it and the loop below waits for zero.
        // Only a path that differs from the last one and is non-empty is loaded.
        var loadCount = 0;
        if (lastPathMain != pathMain && !string.IsNullOrEmpty(pathMain))
        {
            loadCount++;
            ResourceManager.LoadResourceAsync(pathMain, null, ro =>
            {
                roLoadedMainTex = ro;
                loadCount--;
            });
        }
        if (lastPathSub != pathSub && !string.IsNullOrEmpty(pathSub))
        {
            loadCount++;
            ResourceManager.LoadResourceAsync(pathSub, null, ro =>
            {
                roLoadedSubTex = ro;
                loadCount--;
            });
        }

        while (loadCount > 0)
        {
            yield return null;
        }

        // Sizing and swapping happen after loading, so the old picture stays until the new one is
        // ready.
        SetRect(type);
        if (roLoadedMainTex != null)
        {
            // The old texture is released only once its replacement has arrived; if nothing came
            // back, the previous texture and its path stay.
            if (roMainTex != null)
            {
                ResourceManager.UnloadResource(roMainTex);
            }
            roMainTex = roLoadedMainTex;
            texMain.SetTexture(roMainTex.obj as Texture2D);
            lastPathMain = pathMain;
        }
        if (roLoadedSubTex != null)
        {
            if (roSubTex != null)
            {
                ResourceManager.UnloadResource(roSubTex);
            }
            roSubTex = roLoadedSubTex;
            texSub.SetTexture(roSubTex.obj as Texture2D);
            lastPathSub = pathSub;
        }

        ResetPos();
        Show();

        // Cleared last so waiting ChangeBg calls resume only after this one has shown its result.
        IsChangingBg = false;
    }

    public static void SetPos(float x, float y)
    {
        // X and Y move the image root; Z is always reset to BaseZ.
        goBgRoot.transform.localPosition = new Vector3(x, y, BaseZ);
    }

    public static void SetLeftPos()
    {
        SetPos(320, 0);
    }

    public static void ResetPos()
    {
        SetPos(0, 0);
    }

    public static void BeginTweenPos()
    {
        // Moves the root linearly to the origin over two seconds from wherever it is now.
        var tween = TweenPosition.Begin(goBgRoot, 2f, BasePos);
        tween.method = UITweener.Method.Linear;
    }

    public static void Reset()
    {
        ResetPos();
        DrawUtil.Show(goBgPanel);
    }

    public static void ScrollAdd(float addx, float duration = 0.3f)
    {
        // Relative to the current x, which may be mid-tween.
        var posx = goBgRoot.transform.localPosition.x + addx;
        ScrollTo(posx, duration);
    }

    public static void ScrollTo(float posx, float duration = 0.3f)
    {
        // 動かせる範囲は超えられない
        var pos = goBgRoot.transform.localPosition;
        // Target x is clamped to plus or minus 288, e.g. a request for 400 stops at 288; y and z
        // are kept.
        pos.x = Mathf.Clamp(posx, -maxScrollRange, maxScrollRange);
        TweenPosition.Begin(goBgRoot, duration, pos).method = UITweener.Method.EaseOut;
    }

    public static void BeginShake(float power = 0.02f, float duration = 0.3f)
    {
        // Power is capped at 32; the shake moves the main texture, not the root, so it adds to any
        // scroll.
        power = Mathf.Min(power, maxShakePower);
        iTween.ShakePosition(goTexMain,
            iTween.Hash(
                "amount", new Vector3(power, power, 0),
                "time", duration,
                "islocal", true
                ));
    }

    public static void PauseShake(bool pause)
    {
        // Pauses or resumes iTween animations on the main texture, including a shake in progress.
        if (pause)
        {
            iTween.Pause(goTexMain);
        }
        else
        {
            iTween.Resume(goTexMain);
        }
    }
}
