/*
 * Queues requests to render an avatar through a given camera into a square RenderTexture,
 * processes them one at a time in a coroutine, and hands each texture to a callback. RequestRender
 * adds to a static pending list. Update snapshots that list into a RenderPhotos run, which takes
 * Interupt, then Fast, then the oldest request, and merges in requests added during the run. An
 * optional per-server-id cache, matched on model parameters, lets a request reuse an earlier
 * texture without rendering. CancelAllRequests sets a shared flag that ends the running coroutine
 * after its current request.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VsRenderManager : MonoBehaviour
{
    /// <summary>
    /// Holds one rendered texture together with the server id and model parameters it was rendered
    /// from.
    /// </summary>
    public class Cache
    {
        public Cache(string sid, ModelManager.PlayerModel.Param param, RenderTexture tex)
        {
            this.sid = sid;
            modelParam = param;
            renderTexture = tex;
        }

        public string sid { get; private set; }

        public ModelManager.PlayerModel.Param modelParam { get; private set; }

        public RenderTexture renderTexture { get; private set; }

        /// <summary>
        /// Releases the owned texture; afterwards the entry no longer has a usable texture.
        /// </summary>
        public void Destroy()
        {
            sid = string.Empty;
            Object.Destroy(renderTexture);
            renderTexture = null;
        }

        /// <summary>
        /// A hit needs equal parameters, so the same id with a changed appearance misses.
        /// </summary>
        public bool Equals(ModelManager.PlayerModel.Param param)
        {
            return modelParam.Equals(param);
        }
    }

    /// <summary>
    /// Keeps one entry per server id; storing for an id replaces that id's entry.
    /// </summary>
    public class CacheDic
    {
        private Dictionary<string, Cache> dic;

        public CacheDic(int capacity = 10)
        {
            dic = new Dictionary<string, Cache>(capacity);
        }

        public bool IsRegistered(string sid)
        {
            return dic.ContainsKey(sid);
        }

        public bool IsCached(string sid, ModelManager.PlayerModel.Param param)
        {
            // Checks registration first so that indexing an absent key never throws.
            return IsRegistered(sid) ? dic[sid].Equals(param) : false;
        }

        /// <summary>
        /// Linear scan over every entry, comparing texture references.
        /// </summary>
        public bool IsCached(Texture tex)
        {
            return dic.Values.FirstOrDefault(c => c.renderTexture == tex) != null;
        }

        /// <summary>
        /// Returns null both for an unknown id and for parameters that differ; a stale entry stays
        /// until it is replaced or removed.
        /// </summary>
        public Cache GetCache(string sid, ModelManager.PlayerModel.Param param)
        {
            if (IsRegistered(sid))
            {
                var cache = dic[sid];
                if (cache.Equals(param)) return cache;
            }
            return null;
        }

        public void SetCache(Cache c)
        {
            // Overwrites the entry without destroying the previous entry's texture, unlike the
            // other overload.
            dic[c.sid] = c;
        }

        public void SetCache(string sid, ModelManager.PlayerModel.Param param, RenderTexture tex)
        {
            // Destroys the previous texture for this id before storing the new one, so each id
            // owns at most one texture.
            RemoveCache(sid);
            dic[sid] = new Cache(string.Copy(sid), param, tex);
        }

        public void ReleaseTextureIfNotCached(Texture tex)
        {
            if (!IsCached(tex))
            {
                // A texture not held by any entry is destroyed here; a cached one is left for the
                // cache to release.
                Destroy(tex);
            }
        }

        private void RemoveCache(string sid)
        {
            if (IsRegistered(sid))
            {
                dic[sid].Destroy();
                dic.Remove(sid);
            }
        }

        public void RemoveUnuseCache()
        {
            // Entries survive only if their id belongs to a current friend or candidate.
            var needCh = FriendManager.GetFriends().Select(p => p.serverId).ToList();
            needCh.AddRange(FriendManager.GetCandidates().Select(p => p.serverId).ToList());
            var removeKeys = new List<string>();
            // Keys are gathered first because removing while enumerating dic.Keys would invalidate
            // the enumerator.
            foreach (var key in dic.Keys)
            {
                if (!needCh.Contains(key))
                    removeKeys.Add(key);
            }

            foreach (var key in removeKeys)
            {
                RemoveCache(key);
            }
        }
    }

    /// <summary>
    /// GetNext favours Interupt and then Fast; any other mode is taken in arrival order.
    /// </summary>
    public enum RequestMode
    {
        Normal,
        Fast,
        Interupt,
        TroppyRankingWinTop,
    }

    private class Request
    {
        // Common
        public RequestMode requestMode;
        /// <summary>
        /// The pending list's length at the moment of the call, which RequestRender returns to the
        /// caller.
        /// </summary>
        public int queueNumber;
        public GameObject gameObject;
        public int texSize;
        public Camera camera;
        public bool waitForRender;
        public ModelManager.PlayerModel avatarModel;

        // Cache
        public ModelManager.PlayerModel.Param modelParam;
        public string cameraAvatarNodeName;
        public bool bSetCache;
        public CacheDic cacheDic;
        public string sid;

        // Delegates
        public System.Func<ModelManager.PlayerModel> onSetup;
        public System.Action<GameObject, RenderTexture> onFinish;
    }

    /// <summary>
    /// True while a RenderPhotos coroutine runs; Update starts a new run only when this is false.
    /// </summary>
    public static bool bRendering { get; private set; }

    public static CacheDic cacheFriendsDic = new CacheDic(10);

    private const int rtDepth = 16;

    private static System.Collections.Generic.List<Request> requestList;

    /// <summary>
    /// Set in Start as 960 divided by the active root height; for example, a height of 1920 gives
    /// 0.5, which halves each camera's orthographic size during its render.
    /// </summary>
    private static float cameraScale = 1f;

    private static bool bRenderCancel = false;

    /// <summary>
    /// R8 marks the format as not yet chosen. The first render replaces it with ARGB4444 where
    /// supported, or ARGB32 otherwise, and that choice is kept.
    /// </summary>
    private static RenderTextureFormat rtFormat = RenderTextureFormat.R8;

    private void Awake()
    {
        requestList = new System.Collections.Generic.List<Request>();
    }

    private void Start()
    {
        cameraScale = 960f / DrawUtil.rootActiveHeight;
    }

    public static void CancelAllRequests()
    {
        // The flag is read only by a running coroutine; the next RequestRender clears it again.
        bRenderCancel = true;
        requestList.Clear();
    }

    public static int RequestRender(GameObject go, int texSize, Camera camera, bool waitForRender = false, PlayerVs playerVs = null, PlayerVs.AvatarParam avatarParam = null, bool mirroredAvatar = false, ModelManager.PlayerModel avatarModel = null, string cameraAvatarNodeName = "", bool bSetCache = false, CacheDic cacheDic = null, System.Func<ModelManager.PlayerModel> onSetup = null, System.Action<GameObject, RenderTexture> onFinish = null, RequestMode requestMode = RequestMode.Normal)
    {
        // Parameters come from avatarParam if given, else from playerVs's avatar, else defaults.
        // mirroredAvatar applies in each case.
        var modelParam = avatarParam != null ? ModelManager.PlayerModel.Param.ParamFromAvatarParam(avatarParam, mirroredAvatar) : playerVs != null ? ModelManager.PlayerModel.Param.ParamFromAvatarVs(playerVs.avatar, mirroredAvatar) : ModelManager.PlayerModel.Param.DefaultParam(0, mirroredAvatar);

        // Caching requires a dictionary and a non-empty server id; otherwise the request renders
        // without being stored.
        bSetCache = bSetCache && cacheDic != null && playerVs != null && !string.IsNullOrEmpty(playerVs.serverId);
        if (bSetCache)
        {
            var cache = cacheDic.GetCache(playerVs.serverId, modelParam);
            if (cache != null)
            {
                // On a hit the callback runs immediately and -1 is returned instead of a queue
                // number.
                onFinish(go, cache.renderTexture);
                return -1;
            }
        }

        var req = new Request();

        req.requestMode = requestMode;
        req.queueNumber = requestList.Count;
        req.gameObject = go;
        req.texSize = texSize;
        req.camera = camera;
        req.waitForRender = waitForRender;

        req.avatarModel = avatarModel;
        req.modelParam = modelParam;
        req.cameraAvatarNodeName = cameraAvatarNodeName;
        req.bSetCache = bSetCache;
        req.cacheDic = cacheDic;
        req.sid = playerVs != null ? playerVs.serverId : string.Empty;

        req.onSetup = onSetup;
        req.onFinish = onFinish;

        requestList.Add(req);

        // Any new request re-enables rendering after a cancel, including for a coroutine that is
        // still running.
        bRenderCancel = false;

        return req.queueNumber;
    }

    private void Update()
    {
        if (!bRendering && requestList.Count > 0)
        {
            // Copies pending requests into the run's own queue and clears the shared list, so
            // later requests collect separately until the run merges them.
            StartCoroutine(RenderPhotos(new List<Request>(requestList)));
            requestList.Clear();
        }
    }

    private Request GetNext(System.Collections.Generic.List<Request> queue)
    {
        if (queue != null && queue.Count > 0)
        {
            var req = queue.FirstOrDefault(r => r.requestMode == RequestMode.Interupt);
            if (req != null) return req;

            req = queue.FirstOrDefault(r => r.requestMode == RequestMode.Fast);
            if (req != null) return req;

            return queue[0];
        }
        return null;
    }

    private IEnumerator RenderPhotos(System.Collections.Generic.List<Request> queue)
    {
        bRendering = true;

        Request req = null;
        while ((req = GetNext(queue)) != null)
        {
            queue.Remove(req);

            var needRender = true;
            // Checks the cache again because an earlier request in the same run may already have
            // stored a texture for this id and these parameters.
            if (req.bSetCache && req.cacheDic != null)
            {
                var cache = req.cacheDic.GetCache(req.sid, req.modelParam);
                if (cache != null)
                {
                    req.onFinish(req.gameObject, cache.renderTexture);
                    needRender = false;
                }
            }

            if (needRender)
            {
                if (req.avatarModel != null)
                {
                    // Reloads the supplied model with this request's parameters and shows it under
                    // the camera's named node once setup completes.
                    req.avatarModel.Unload();
                    req.avatarModel.Setup(req.modelParam, false, () => req.avatarModel.Show(req.camera.gameObject, req.cameraAvatarNodeName));
                }

                if (req.onSetup != null)
                {
                    // onSetup supplies the model to render, replacing any passed in, and one frame
                    // is yielded after it.
                    req.avatarModel = req.onSetup();
                    yield return null;
                }

                // Waits until no PlayerModel reports that it is loading.
                while (ModelManager.PlayerModel.IsAnyLoading()) { yield return null; }

                // The camera's active state and orthographic size are saved here and restored
                // after the render.
                var lastCameraActive = req.camera.gameObject.activeSelf;
                req.camera.gameObject.SetActive(true);

                var lastCameraScale = req.camera.orthographicSize;
                req.camera.orthographicSize *= cameraScale;

                if (req.avatarModel != null) req.avatarModel.SetDefaultPose();

                if (rtFormat == RenderTextureFormat.R8)
                {
                    rtFormat = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB4444) ? RenderTextureFormat.ARGB4444 : RenderTextureFormat.ARGB32;
                }

                // A fresh texture is made per render. It passes to onFinish and, when caching, to
                // the cache, which destroys it on replacement or removal.
                var rt = new RenderTexture(req.texSize, req.texSize, rtDepth, rtFormat);
                rt.name = "RenderTexture";
                rt.antiAliasing = 1;
                rt.useMipMap = false;
                rt.filterMode = FilterMode.Bilinear;
                rt.Create();

                req.camera.targetTexture = rt;

                // Waits until the model reaches its default pose, unless the run is cancelled.
                while (!bRenderCancel && !req.avatarModel.IsDefaultPose()) { yield return null; }

                if (!bRenderCancel) req.camera.Render();

                // With waitForRender, the target stays attached until the end of the frame.
                if (!bRenderCancel && req.waitForRender) yield return new WaitForEndOfFrame();

                req.camera.targetTexture = null;
                req.camera.orthographicSize = lastCameraScale;
                req.camera.gameObject.SetActive(lastCameraActive);

                if (req.avatarModel != null) req.avatarModel.Unload();

                // After a cancel the texture is neither delivered nor cached.
                if (!bRenderCancel)
                {
                    req.onFinish(req.gameObject, rt);

                    if (req.bSetCache && req.cacheDic != null)
                    {
                        req.cacheDic.SetCache(req.sid, req.modelParam, rt);
                    }

                    yield return null;
                }
            }

            // A cancel drops the rest of this run and all pending requests, then ends the
            // coroutine. Otherwise new requests join this run and are ordered by GetNext together
            // with the remaining ones.
            if (bRenderCancel)
            {
                queue.Clear();
                requestList.Clear();
                break;
            }
            else if (requestList.Count > 0)
            {
                queue.AddRange(requestList);
                requestList.Clear();
            }
        }

        // Lets Update start a new run for requests that arrive later.
        bRendering = false;
    }
}
