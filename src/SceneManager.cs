/*
 * Keeps several Unity scenes loaded at once and switches between them by moving their root
 * objects. A hidden scene's root goes under an inactive holder below "_cache", and showing it
 * moves the holder's children back to the top level; scenes with no holder are loaded additively.
 * Transit picks a row from the "transitions" text resource by current scene and button name, then
 * runs the DoTransit coroutine, which fades out, may wait for networking, applies GoTo and the
 * overlay or preload commands, waits for loading and fades in, stepping transitPhase as it goes.
 * All state is static and shared. Update drains the deferred restart, hide and destroy lists each
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class SceneManager : MonoBehaviour {
    public enum TransitionType
    {
        none,
        fade,
        slideLeft
    };

    /// <summary>
    /// The order of these values matters, because IsTransitBeforeWaitLoading compares phases with
    /// &lt;=.
    /// </summary>
    public enum TransitPhase
    {
        None,
        FadeOut,
        WaitNetworking,
        WaitLoading,
        FadeIn
    }

    /// <summary>
    /// Holders are looked up by the path "/_cache/_&lt;scene&gt;", and Start creates this root if
    /// the scene lacks it.
    /// </summary>
    private const string RootCache = "_cache";

    /// <summary>
    /// Separates the destination column into scene names at spaces and commas.
    /// </summary>
    private static readonly char[] Delimiter = {' ', ','};
    /// <summary>
    /// Full type names that never get a Restart message in KickRestart, along with any type whose
    /// name starts with "UI".
    /// </summary>
    private static readonly string[] NgTypes = { "SceneTransitter", "TweenColor" };

    /// <summary>
    /// Maps a scene name to its holder; once a name has an entry, ShowScene shows that scene by
    /// reparenting instead of loading it.
    /// </summary>
    private static readonly Dictionary<string, GameObject> AllCache = new Dictionary<string, GameObject>();
    /// <summary>
    /// Holds the scene that was current before each overlay, so Unoverlay can restore it.
    /// </summary>
    private static readonly Stack<string> OverlayStack = new Stack<string>();
    /// <summary>
    /// Reused buffer, so children are reparented after the loop over the transform ends and the
    /// loop does not change the child list it is walking.
    /// </summary>
    private static readonly List<Transform> ChildrenList = new List<Transform>();

    /// <summary>
    /// Scenes left by a fading GoTo; Update hides them only after bUpdateBarrier clears, so the old
    /// screen stays up under the fade.
    /// </summary>
    private static readonly List<string> DeferredHideScenes = new List<string>();

    /// <summary>
    /// Preloads held with activation turned off; ShowNotExistScene releases each one and removes
    /// it.
    /// </summary>
    private static readonly Dictionary<string, AsyncOperation> Asyncs = new Dictionary<string, AsyncOperation>();

    /// <summary>
    /// Object names already sent Restart during the current barrier frame; it is keyed by object
    /// name, so only the first behaviour found on a given name gets the message.
    /// </summary>
    private static readonly HashSet<string> SentScripts = new HashSet<string>();
    /// <summary>
    /// Name and holder pairs that Update takes apart gradually.
    /// </summary>
    private static readonly List<KeyValuePair<string, GameObject>> DeferredDestroyScenes = new List<KeyValuePair<string, GameObject>>();

    //　フルスクリーンマスクモード移行時に遷移する画面リスト
    private static readonly string[] fullScreenMaskTransitList = new string[]
    {
        "VGoToStartUp",
        "VGoToOpening",
        "VGoToVsScenario",
        "VGoToTutorial",
        "VGoToGachaVs",
        "VGoToItemStrengthenResult",
        "VGoToBattleVs",
        "VGoToTextInput",
        "VGoToBattleResult"
    };

    //　フルスクリーンマスクモードフラグ
    private static bool isFullMaskMode = false;
    
    private static string currentName;
    /// <summary>
    /// Set whenever a scene is shown; while it is set, Update retries the restarts and holds back
    /// deferred hides.
    /// </summary>
    private static bool bUpdateBarrier;
    
    /// <summary>
    /// Every scene shown since the last GoTo, overlays included; Transit matches the table's
    /// from-column against it.
    /// </summary>
    private static List<string> currentNames = new List<string>();
    /// <summary>
    /// Shown scenes still waiting for Restart, because their root object is not in the hierarchy
    /// yet.
    /// </summary>
    private static List<string> deferredRestart = new List<string>();
    private static TransitPhase transitPhase = TransitPhase.None;

    /// <summary>
    /// While true, DoTransit stays after onEnable and before the fade-in.
    /// </summary>
    public static bool IsPauseTransit = false;

    /// <summary>
    /// Matching ignores case; unknown text logs an error and gives none, so that row switches
    /// without a fade.
    /// </summary>
    private static TransitionType ParseTransitionType(string text)
    {
        switch(text.ToUpper())
        {
            case "FADE"  : return TransitionType.fade;
            case "SLIDE" : return TransitionType.slideLeft;
            case "NONE"  : return TransitionType.none;
            default    : Debug.LogError("Invalid Parameter");
                         return TransitionType.none;
        }
    }

    public static bool IsTransitting()
    {
        return transitPhase != TransitPhase.None;
    }

    /// <summary>
    /// True during FadeOut, WaitNetworking and WaitLoading; false during FadeIn and when idle.
    /// </summary>
    public static bool IsTransitBeforeWaitLoading()
    {
        return IsTransitting() && transitPhase <= TransitPhase.WaitLoading;
    }

    /// <summary>
    /// One table row: the scene it applies from, the button name, the destination list and the fade
    /// kind.
    /// </summary>
    private class Transition {
        public readonly string sceneFrom;
        public readonly string buttonName;
        public readonly string[] sceneTo;
        public readonly TransitionType type;

        public Transition(string sceneFrom, string buttonName, string[] sceneTo, TransitionType type) {
            this.sceneFrom = sceneFrom;
            this.buttonName = buttonName;
            this.sceneTo = sceneTo;
            this.type = type;
        }

        /// <summary>
        /// Needs at least four columns. Empty pieces are dropped, so "home, !shop" gives the
        /// destinations "home" and "!shop".
        /// </summary>
        public Transition(string[] cols) {
            sceneFrom = cols[0];
            buttonName = cols[1];
            sceneTo = cols[2].Split(Delimiter).Where(o => o.Trim() != string.Empty).ToArray();
            type = SceneManager.ParseTransitionType(cols[3].Trim());
        }
    }

    private static Transition[] transitions;

    /// <summary>
    /// Parses the table only on the first call; later calls do nothing.
    /// </summary>
    private static void CreateTransitions() {
        if (transitions == null) {
            var asset = Resources.Load("transitions");
            var text = (TextAsset)UnityEngine.Object.Instantiate(asset);

            // Lines starting with "#" and blank lines are skipped, and repeated tabs produce no
            // empty columns.
            transitions = (from row in text.text.Split('\n') where !row.StartsWith("#") && row.Trim() != string.Empty
            select row.Split(new[] { "\t" }, StringSplitOptions.RemoveEmptyEntries) into cols
            select new Transition(cols)).ToArray();

            // Once it is parsed, only the array is kept: the copy is destroyed and the loaded
            // asset is unloaded.
            UnityEngine.Object.Destroy(text);
            Resources.UnloadAsset(asset);
        }
    }

    /// <summary>
    /// Returns null for a scene that has no holder yet.
    /// </summary>
    private static GameObject Find(string name) {
        GameObject result;
        AllCache.TryGetValue(name, out result);
        return result;
    }

    /// <summary>
    /// Reuses a holder that is already in the hierarchy, even when its cache entry was removed;
    /// otherwise it creates an inactive holder, which makes anything moved under it inactive.
    /// "_cache" must already exist.
    /// </summary>
    private static GameObject CreateCache(string name) {
        string holderName = "_" + name;
        var result = GameObject.Find(string.Format("/{0}/{1}", RootCache, holderName));
        if (result == null) {
            result = new GameObject(holderName);
            result.transform.parent = GameObject.Find(RootCache).transform;
            result.SetActive(false);
        }
        AllCache[name] = result;
        return result;
    }

    private static GameObject FindOrCreateCache(string name) {
        return Find(name) ?? CreateCache(name);
    }

    /// <summary>
    /// Null means the current scene. Every root-level object named after the scene is moved into
    /// its holder, and the name is dropped from currentNames.
    /// </summary>
    private static void HideScene(string name = null) {
        if (name == null) {
            name = currentName;
        }
        currentNames.Remove(name);

        Transform cache = FindOrCreateCache(name).transform;
        var gameObjects = FindObjectsOfType(typeof(GameObject)).Cast<GameObject>();
        foreach (var go in gameObjects.Where(go => go.name == name && go.transform.parent == null)) {
            go.transform.parent = cache;
        }

        GC.Collect();
    }

    /// <summary>
    /// Returns false while the scene root cannot be found, so Update keeps the name and retries on
    /// the next frame.
    /// </summary>
    private static bool KickRestart(string sceneName) {
        GameObject scene = GameObject.Find("/" + sceneName);
        if (scene == null) {
            return false;
        }

        var childs = scene.GetComponentsInChildren<MonoBehaviour>();
        foreach (var s in (childs.Where(s =>
            { 
                var type = s.GetType().ToString(); 
                return !SentScripts.Contains(s.name) && !type.StartsWith("UI") && !NgTypes.Contains(type);
            }))) {

            s.SendMessage("Restart",SendMessageOptions.DontRequireReceiver);
            SentScripts.Add(s.name);
        }
        return true;
    }

    /// <summary>
    /// A preloaded scene is activated and the current name is pushed onto the overlay stack; any
    /// other scene starts an additive load.
    /// </summary>
    private static void ShowNotExistScene(string sceneName) {
        if (Asyncs.ContainsKey(sceneName)) {
            Asyncs[sceneName].allowSceneActivation = true;
            Asyncs.Remove(sceneName);
            OverlayStack.Push(currentName);
        } else {
            Application.LoadLevelAdditive(sceneName);
        }
    }

    private static void ShowExistScene(GameObject scene) {
        ChildrenList.Clear();
        foreach (Transform child in scene.transform) {
            ChildrenList.Add(child);
        }
        foreach (var child in ChildrenList) {
            child.parent = null;
        }
    }

    /// <summary>
    /// For example, showing a cached "shop" while "home" is current moves the children of "_shop"
    /// to the root and makes "shop" current. Showing the scene that is already current only records
    /// it and schedules its Restart.
    /// </summary>
    private static void ShowScene(string sceneName) {
        currentNames.Add(sceneName);
        if (currentName != sceneName) {
            var scene = Find(sceneName);
            if (scene == null) {
                ShowNotExistScene(sceneName);
                currentName = sceneName;
                return;
            }

            ShowExistScene(scene);
            currentName = sceneName;
        }
        bUpdateBarrier = true;
        deferredRestart.Add(sceneName);
    }

    /// <summary>
    /// The placeholders PLAYER, ENEMY and BG become scene names read from game state; other names
    /// pass through unchanged.
    /// </summary>
    private static string ConvertName(string sceneName)
    {
        switch (sceneName)
        {
            case "PLAYER" : return GameManager.player.status.filename;
            case "ENEMY"  : return GameManager.enemy.status.filename;
            case "BG"     : return QuestManager.GetQuest().scene;
            default       : return sceneName;
        }
    }

    public static void Overlay(string sceneName)
    {
        var name = ConvertName(sceneName);
        OverlayStack.Push(currentName);
        ShowScene(name);
    }

    /// <summary>
    /// The overlay stack must not be empty, because Stack.Pop throws InvalidOperationException when
    /// it is.
    /// </summary>
    public static void Unoverlay() {
        HideScene();
        currentName = OverlayStack.Pop();
    }

    /// <summary>
    /// Starts a preload only when the scene has no holder; the scene stays unactivated until
    /// ShowScene releases it.
    /// </summary>
    public static void PreLoad(string sceneName) {
        var name = ConvertName(sceneName);
        if (Find(name) == null) {
            GameManager.StartCoroutine(StartPreLoad(name));
        }
    }

    private static IEnumerator StartPreLoad(string sceneName) {
        var ao = Application.LoadLevelAdditiveAsync(sceneName);
        ao.allowSceneActivation = false;
        Asyncs[sceneName] = ao;
        yield return ao;
    }

    /// <summary>
    /// Unlike Overlay, it neither sets bUpdateBarrier nor queues a Restart, and an uncached scene
    /// loads with activation allowed.
    /// </summary>
    public static void OverlayAsync(string sceneName) {
        string name = ConvertName(sceneName);
        OverlayStack.Push(currentName);
        currentNames.Add(name);
        currentName = name;
        var scene = Find(name);
        if (scene == null) {
            GameManager.StartCoroutine(StartLoadAsync(name));
        } else {
            ShowExistScene(scene);
        }
    }

    private static IEnumerator StartLoadAsync(string sceneName) {
        var ao = Application.LoadLevelAdditiveAsync(sceneName);
        yield return ao;
    }

    /// <summary>
    /// Walks to the first leaf down the first-child path and destroys it. As a result, each call
    /// from Update removes one object, which spreads a scene's teardown over many frames.
    /// </summary>
    private static bool Traverse(Transform transform) {
        if (transform.childCount == 0) {
            Destroy(transform.gameObject);
            return false;
        }

        foreach (Transform child in transform) {
            if (!Traverse(child)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Destroys cached holders at once and forgets them; names without a holder are skipped, and
    /// objects at the root are not touched.
    /// </summary>
    public static void Remove(params string[] sceneNames) {
        foreach (string name in new List<string>(sceneNames).Where(name => AllCache.ContainsKey(name))) {
            Destroy(Find(name));
            AllCache.Remove(name);
        }
    }

    /// <summary>
    /// Only queues holders for Update. Calling it twice for the same name queues the pair twice.
    /// </summary>
    public static void DeferredRemove(params string[] sceneNames)
    {
        foreach (var name in new List<string>(sceneNames).Where(name => AllCache.ContainsKey(name))) {
            DeferredDestroyScenes.Add(new KeyValuePair<string, GameObject>(name, Find(name)));
        }
    }

    /// <summary>
    /// Unwinds every overlay, hiding each one. The old scene is then hidden right away for a
    /// transition of type none, or kept until Update for a fade. Nothing is hidden when the target
    /// is already current.
    /// </summary>
    private static void GoTo(string sceneName, TransitionType type) {
        currentNames.Clear();
        while (OverlayStack.Any()) {
            Unoverlay();
        }

        if (currentName != sceneName)
        {
            if (type == TransitionType.none)
            {
                HideScene();
            }
            else
            {
                bUpdateBarrier = true;
                DeferredHideScenes.Add(currentName);
            }
        }

        ShowScene(sceneName);
    }

    /// <summary>
    /// A first destination of "#" changes no scene and returns null. Otherwise the first entry is
    /// the GoTo target, and each later one is a command: "!" preloads, "$" overlays asynchronously,
    /// and a plain name overlays. For example, "home !shop $BG" goes to home, preloads shop and
    /// overlays the quest's scene.
    /// </summary>
    private static string[] DoTransitBody(Transition transition) {
        string[] scenes = null;
        // 特殊遷移ではない場合はシーン表示更新
        if (transition.sceneTo[0] != "#")
        {
            scenes = transition.sceneTo;
            GoTo(scenes[0], transition.type);
            // コマンド記述
            foreach (var sceneName in scenes.Skip(1))
            {
                switch (sceneName[0])
                {
                    case '!': PreLoad(sceneName.Substring(1, sceneName.Length - 1)); break;
                    case '$': OverlayAsync(sceneName.Substring(1, sceneName.Length - 1)); break;
                    default: Overlay(sceneName); break;
                }
            }
        }
        return scenes;
    }


    private static IEnumerator DoTransit(Transition transition, bool bNetworkSync, Action onFadeOut = null, Action onEnable = null, Action onFinish = null) {
        string[] scenes = null;
        //　標準のマスクに戻す
        if (isFullMaskMode)
        {
            DrawUtil.SetScreenMaskFull();
            isFullMaskMode = false;
        }
        // 画面が動く遷移の場合はフェードアウト待ち
        if (transition.type != TransitionType.none) {
            transitPhase = TransitPhase.FadeOut;
            float duration = SceneChangeEffect.FadeOut(transition.type);
            yield return new WaitForSeconds(duration);
        }
        if (bNetworkSync)
        {
            transitPhase = TransitPhase.WaitNetworking;
            // If the request was cancelled, no scene changes, but the callbacks and fades below
            // still run.
            while (NetworkManager.IsCommunicating(true) || NetworkManager.HasErrorOccurred())
                yield return null;

            // キャンセルされた場合は、Transitを処理しない
            if (!NetworkManager.IsCanceled())
            {
                scenes = DoTransitBody(transition);
            }
        } 
        else
        {
            scenes = DoTransitBody(transition);
        }

        if (onFadeOut != null) {
            onFadeOut.Invoke();
        }
        // 即時バッファを消してみる
        ResourceManager.DeferredUnloadObjects();
        // 画面遷移が入る場合のみ、負荷が膨れ上がる可能性があるのでメモリ処理を行う
        if (transition.type != TransitionType.none) { 
            // Transitions of type none skip the loading waits, the pause and the fade-in, and
            // finish within this call.
            yield return null;

            // ロード待ち(モデル読み込みもここでする)
            transitPhase = TransitPhase.WaitLoading;
            while (ModelManager.PlayerModel.IsAnyLoading())
                yield return null;
            while (ResourceManager.IsLoading())
                yield return null;
            while (BgManager.IsChangingBg)
                yield return null;

            transitPhase = TransitPhase.FadeIn;
            if (scenes != null) {
                // 読み込みオブジェクト一つ一つチェック
                foreach (var scene in scenes.Where(n => n[0] != '!').Select(n => ConvertName(n.TrimStart('$')))) {
                    while (GameObject.Find(scene) == null) {
                        yield return null;
                    }
                }

                // メモリ抑制
                yield return null;
            }

            if (onEnable != null) {
                onEnable.Invoke();
            }
            // 一時停止できる
            while (IsPauseTransit) {
                yield return null;
            }

            // The fade-in is skipped when the destinations include "battle" or "battleVs".
            if (scenes == null || !(scenes.Contains("battle") || scenes.Contains("battleVs"))) {
                // シーン切り替え
                float duration = SceneChangeEffect.FadeIn(transition.type);
                yield return new WaitForSeconds(duration);
            }
        }
        // The phase is cleared before onFinish, so a Transit started from onFinish runs at once
        // instead of being queued.
        transitPhase = TransitPhase.None;

        if (onFinish != null) {
            onFinish.Invoke();
        }
        // 画面マスクをblackMaskに戻す
        if (!Array.Exists(fullScreenMaskTransitList, e => e == transition.buttonName))
        {
            DrawUtil.SetScreenMaskNormal();
        }
    }

    /// <summary>
    /// While another transit is running, the request is queued. A name with no matching row is
    /// treated as a scene name with a fade. The full-mask flag is set even for queued calls.
    /// </summary>
    public static void Transit(string buttonOrSceneName, bool bNetworkSync = false, Action onFadeOut = null, Action onEnable = null, Action onFinish = null) {
        //　フルスクリーンマスクモード移行フラグ
        if (Array.Exists(fullScreenMaskTransitList, e => e == buttonOrSceneName))
        {
            isFullMaskMode = true;
        }
        if (IsTransitting()) {
            GameManager.StartCoroutine(TransitAfterLastTransit(buttonOrSceneName, bNetworkSync, onFadeOut, onEnable, onFinish));
            return;
        }

        // Puts the current scene back in the list when it is empty, so the table lookup can still
        // match it.
        if (!currentNames.Any()) {
            currentNames.Add(currentName);
        }

        var transition = transitions.FirstOrDefault(t => currentNames.Contains(t.sceneFrom) && t.buttonName == buttonOrSceneName) ?? new Transition(string.Empty, string.Empty, new[] { buttonOrSceneName }, TransitionType.fade);
        GameManager.StartCoroutine(DoTransit(transition, bNetworkSync, onFadeOut, onEnable, onFinish));
    }

    /// <summary>
    /// Calls Transit again, so if another transit starts first, this request is queued once more.
    /// </summary>
    private static IEnumerator TransitAfterLastTransit(string buttonOrSceneName, bool bNetworkSync = false, Action onFadeOut = null, Action onEnable = null, Action onFinish = null) {
        while (IsTransitting()) {
            yield return null;
        }
        SceneManager.Transit(buttonOrSceneName, bNetworkSync, onFadeOut, onEnable, onFinish);
    }

    /// <summary>
    /// Bypasses the table and uses the full mask, with the menu header hidden.
    /// </summary>
    public static void GoToBoot() {
        DrawUtil.SetScreenMaskFull();
        MenuHeader.HideHeader();
        MenuHeader.HidePlayerStatus();
        var transition = new Transition(string.Empty, string.Empty, new[] { "boot" }, TransitionType.fade);
        GameManager.StartCoroutine(DoTransit(transition, false));
    }

    public static void PrintScenes() {
        currentNames.ForEach(Debug.Log);
    }

    public static string GetCurrentSceneName()
    {
        return currentName;
    }

    public static bool IfCurrentIs(string sceneName)
    {
        return currentNames.Contains(sceneName);
    }

    void Awake()
    {
        // Runs before Start, so the first ShowScene compares against the level that was loaded.
        currentName = Application.loadedLevelName;
    }

    /// <summary>
    /// Must run before any Transit, because it builds the transition table and the "_cache" root.
    /// </summary>
    void Start() {
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        var rootCache = GameObject.Find(RootCache) ?? new GameObject(RootCache);
        CreateTransitions();
        ShowScene(GameManager.firstScene);
    }

    void Update() {
        // とっておきのシーンをバツグンに削除
        var nonCurrentScenes = DeferredDestroyScenes.FindAll(scene => scene.Key != currentName);
        foreach (var scene in nonCurrentScenes) {
            Traverse(scene.Value.transform);
        }
        // A holder counts as empty only once its children have actually been destroyed. Its cache
        // and queue entries are then dropped.
        var emptiedScenes = DeferredDestroyScenes.FindAll(scene => scene.Value.transform.childCount == 0);
        foreach (var scene in emptiedScenes) {
            AllCache.Remove(scene.Key);
        }
        DeferredDestroyScenes.RemoveAll(scene => scene.Value.transform.childCount == 0);

        // Deferred hides run only on a frame with no restart outstanding.
        if (!bUpdateBarrier) {
            foreach (var sceneName in DeferredHideScenes) {
                HideScene(sceneName);
            }
            DeferredHideScenes.Clear();
        } else {
            SentScripts.Clear();
            // Keeps only scenes whose root is still missing; the barrier clears once every scene
            // has been restarted.
            deferredRestart = deferredRestart.Where(s => !KickRestart(s)).ToList();
            if (!deferredRestart.Any()) {
                bUpdateBarrier = false;
            }
        }
    }
}
