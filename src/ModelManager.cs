/*
 * Builds and manages the 3D player avatars: the hair and eye colour table and the face and hair
 * table, read from CSV rows, plus a fixed pool of ten reusable PlayerModel slots. A PlayerModel
 * turns a Param (sex, face, hair, colours and equipment ids) into resource names in
 * SetupResourceName, then DoSetup preloads every texture and item model in parallel coroutines.
 * Once all of them report back, it applies the textures, the hair shader and the attached items to
 * the instantiated character. Model owns one instantiated GameObject and the resource reference it
 * came from, and Show and Hide move it under a parent node or out of it. ModelManager.Load must
 * run before any Param defaults or setup, since defaults come from the loaded tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class ModelManager {
    /// <summary>
    /// Path pieces joined in SetupResourceName; for sex 0 the avatar model becomes "Chara/" +
    /// "bnc_avt_" + "M01", and its textures sit under "Chara/bnc_avt_M01/" with file names starting
    /// "vsb_avt_".
    /// </summary>
    const string CharaFolder = "Chara/";
    const string AccessoryFolder = "CharaAcce/";
    const string DictionaryFolder = "CharaNote/";
    const string ModelPrefix = "bnc_avt_";
    const string TexturePrefix = "vsb_avt_";

    /// <summary>
    /// Data name that marks an empty slot: SelectTexName logs no error for it, and accessory and
    /// dictionary setup treat it as nothing equipped.
    /// </summary>
    const string strDummy = "Dummy";

    public class Model
    {
        /// <summary>
        /// Snapshot of a transform's local position, rotation and scale, captured from a freshly
        /// instantiated model so Show can put it back after reparenting.
        /// </summary>
        private struct ModelTransform {
            private Vector3 localPosition;
            private Quaternion localRotation;
            private Vector3 localScale;

            public void GetTransform(Transform t) {
                localPosition = t.localPosition;
                localRotation = t.localRotation;
                localScale = t.localScale;
            }

            public void SetTransform(Transform t) {
                t.localPosition = localPosition;
                t.localRotation = localRotation;
                t.localScale = localScale;
            }
        }

        /// <summary>
        /// Resource reference this Model holds and releases in Unload; instancedGameObject is the
        /// clone made from it and stays null when the resource had no object.
        /// </summary>
        private ReffedObject ro;
        private GameObject instancedGameObject;
        private ModelTransform initialTransform;

        public GameObject go { get { return instancedGameObject; } }
        /// <summary>
        /// True only while a resource is held and its name equals the given string; Load(string)
        /// uses this to skip reloading the same path.
        /// </summary>
        public bool IsCurrentModel(string name)
        {
            return (ro != null) && (ro.name == name);
        }

        /// <summary>
        /// Applied to every renderer under root: skinned meshes keep updating their bounds when off
        /// screen, and no renderer casts or receives shadows.
        /// </summary>
        public static void InitialModelSetup(GameObject root) {
            foreach (var obj in root.transform.GetComponentsInChildren<Renderer>()) {
                if (obj is SkinnedMeshRenderer) {
                    var r = obj as SkinnedMeshRenderer;
                    r.updateWhenOffscreen = true;
                }
                obj.receiveShadows = false;
                obj.castShadows = false;
            }
        }
        public void SetInitialTransform() {
            initialTransform.SetTransform(go.transform);
        }

        /// <summary>
        /// Returns the existing instance when the same path is already loaded; otherwise releases
        /// the current instance and resource, loads synchronously and instantiates through
        /// Load(ReffedObject).
        /// </summary>
        public virtual GameObject Load(string path) {
            if (IsCurrentModel(path)) {
                return go;
            }
            if (instancedGameObject != null) {
                Unload();
            }
            ro = ResourceManager.LoadResource(path);

            return Load(ro);
        }

        /// <summary>
        /// Takes ownership of ro and clones its object. The initial transform is captured before
        /// the instance is moved to local height 2000, so a later Show restores the prefab's own
        /// transform rather than that parked position. A null ro, or one without an object, leaves
        /// go null, and null is returned.
        /// </summary>
        public virtual GameObject Load(ReffedObject ro) {
            if (instancedGameObject != null) {
                Unload();
            }
            this.ro = ro;

            if (ro != null && ro.obj != null) {
                instancedGameObject = UnityEngine.Object.Instantiate(ro.obj) as GameObject;
            }
            if (go != null) {
                initialTransform.GetTransform(go.transform);
                InitialModelSetup(go);
                instancedGameObject.transform.localPosition = new Vector3(0, 2000f, 0);
            }
            return go;
        }

        /// <summary>
        /// Does nothing unless a resource is held. The field is cleared before Destroy so go reads
        /// null from then on; the resource is released with the flag true and ro is reset, so
        /// IsCurrentModel fails afterwards.
        /// </summary>
        public virtual void Unload() {
            if (ro != null) {
                Hide();
                GameObject gc = instancedGameObject;
                instancedGameObject = null;
                UnityEngine.Object.Destroy(gc);
                ResourceManager.UnloadResource(ro, true);
                ro = null;
            }
        }

        /// <summary>
        /// Resolves the parent by child name under goNode and forwards to Show(GameObject).
        /// </summary>
        public virtual void Show(GameObject goNode, string nodeName) {
            Show(goNode.FindChild(nodeName));
        }
        /// <summary>
        /// Activates the instance, reparents it, then reapplies the captured local transform so it
        /// sits relative to the new parent; with no instance it does nothing.
        /// </summary>
        public virtual void Show(GameObject parent) {
            GameObject go = this.go;
            if (go != null) {
                go.SetActive(true);
                go.transform.parent = parent.transform;
                SetInitialTransform();
            }
        }
        /// <summary>
        /// Detaches from any parent before deactivating, so a hidden model is left at the scene
        /// root and is not carried along with its former parent.
        /// </summary>
        public void Hide() {
            GameObject go = this.go;
            if (go != null) {
                go.transform.parent = null;
                go.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Avatar made of a base body model plus swappable part textures and two attached item models,
    /// the accessory and the dictionary, all built from a Param.
    /// </summary>
    public class PlayerModel : Model {
        public enum Sex { Male, Female };

        /// <summary>
        /// Appearance description. The int fields are table or equipment ids, and sex is 0 or 1.
        /// The nested model and tex structs hold resource names made by SetupResourceName, and the
        /// ReffedObjects filled in during preloading.
        /// </summary>
        public struct Param {
            public int sex;
            public int face;
            public int hair;
            public int hairColor;
            public int eyeColor;
            public int head;
            public int body;
            public int accessory;
            public int dictionary;
            public bool mirrored;

            /// <summary>
            /// Resource name plus the preloaded reference for that name; ClearPreloadedObject drops
            /// the reference once it has been handed over.
            /// </summary>
            public struct ObjInfo {
                public string name;
                public ReffedObject ro;
                public void ClearPreloadedObject() {
                    ro = null;
                }
            }
            public struct Model {
                public ObjInfo avatar;
                public ObjInfo acce;
                public ObjInfo note;
            }
            public struct Tex {
                public ObjInfo face;
                public ObjInfo eye;
                public ObjInfo head;
                public ObjInfo body;
                public ObjInfo eye_m;
                public ObjInfo head_m;
                public ObjInfo note;
            }
            public Model model;
            public Tex tex;

            /// <summary>
            /// Compares only the appearance ids and the mirrored flag; the resolved names and
            /// preloaded references in model and tex are ignored.
            /// </summary>
            public static bool Equals(Param p1, Param p2) {
                return
                    (p1.sex == p2.sex) &&
                    (p1.mirrored == p2.mirrored) &&
                    (p1.face == p2.face) &&
                    (p1.hair == p2.hair) &&
                    (p1.hairColor == p2.hairColor) &&
                    (p1.eyeColor == p2.eyeColor) &&
                    (p1.head == p2.head) &&
                    (p1.body == p2.body) &&
                    (p1.accessory == p2.accessory) &&
                    (p1.dictionary == p2.dictionary);
            }
            public bool Equals(Param p) {
                return Equals(this, p);
            }
            /// <summary>
            /// Defaults to male and unmirrored, with face, hair and colour ids from the loaded
            /// tables and all equipment slots 0.
            /// </summary>
            public static Param DefaultParam(int sex = (int)Sex.Male, bool mirrored = false) {
                var p = new Param();
                p.SetDefault(sex, mirrored);
                return p;
            }
            /// <summary>
            /// When avatarVs is null or has no parameter data, the result is an all-zero Param, not
            /// the defaults.
            /// </summary>
            public static Param ParamFromAvatarVs(PlayerVs.AvatarVs avatarVs, bool mirrored = false) {
                var p = new Param();
                if ((avatarVs != null) && (avatarVs.GetAsParam() != null)) {
                    p.SetupFromPlayerVs(avatarVs, mirrored);
                }
                return p;
            }
            public static Param ParamFromAvatarParam(PlayerVs.AvatarParam avatarParam, bool mirrored = false) {
                var p = new Param();
                if (avatarParam != null) {
                    p.SetupFromAvatarParam(avatarParam, mirrored);
                }
                return p;
            }
            /// <summary>
            /// Sex is reduced modulo 2 before indexing the per-sex defaults, so 2 becomes 0 and 3
            /// becomes 1.
            /// </summary>
            public void SetDefault(int sex, bool mirrored = false) {
                sex = (sex % 2);
                this.sex = sex;
                this.mirrored = mirrored;

                face = ModelManager.GetDefaultFaceInfo(sex).id;
                hair = ModelManager.GetDefaultHairInfo(sex).id;
                hairColor = ModelManager.GetDefaultHairColorInfo().id;
                eyeColor = ModelManager.GetDefaultEyeColorInfo().id;
                head = body = accessory = dictionary = 0;
            }
            /// <summary>
            /// Clears the head, accessory and dictionary slots; body is kept.
            /// </summary>
            public void DetachItems() {
                head = 0;
                accessory = 0;
                dictionary = 0;
            }
            /// <summary>
            /// A missing equipment entry maps to id 0.
            /// </summary>
            private int GetEquipIdFromEquip(PlayerVs.Equip equip) {
                return (equip != null) ? equip.eid : 0;
            }
            private void SetupFromPlayerVs(PlayerVs.AvatarVs avatarVs, bool mirrored = false) {
                if ((avatarVs == null) || (avatarVs.GetAsParam() == null)) {
                    return;
                }
                sex = avatarVs.Sex;
                this.mirrored = mirrored;
                face = avatarVs.Face;
                hair = avatarVs.Hair;
                eyeColor = avatarVs.EyeColor;
                hairColor = avatarVs.HairColor;
                head = GetEquipIdFromEquip(avatarVs.GetAppearanceEquip(Equipment.Position.Head));
                body = GetEquipIdFromEquip(avatarVs.GetAppearanceEquip(Equipment.Position.Body));
                accessory = GetEquipIdFromEquip(avatarVs.GetAppearanceEquip(Equipment.Position.Accessory));
                dictionary = GetEquipIdFromEquip(avatarVs.GetAppearanceEquip(Equipment.Position.Dictionary));
            }
            private void SetupFromAvatarParam(PlayerVs.AvatarParam avatarParam, bool mirrored = false) {
                if (avatarParam == null) {
                    return;
                }
                var p = avatarParam;
                sex = p.sex;
                this.mirrored = mirrored;
                face = p.face;
                hair = p.hair;
                eyeColor = p.eyeColor;
                hairColor = p.hairColor;
                head = p.head;
                body = p.body;
                accessory = p.accessory;
                dictionary = p.dictionary;
            }
            /// <summary>
            /// Tries each non-empty name in order and returns the first basePath+prefix+name that
            /// exists. Failing that, it returns null when there is no default, or else the default
            /// path without checking that it exists. The error is logged only when the first
            /// candidate was a real name and not "Dummy". Example: candidates {null, "capX",
            /// "hairY"} with only "hairY" present give resPath+"vsb_avt_hairY".
            /// </summary>
            private string SelectTexName(string basePath, string prefix, string[] nameList, string defaultName = "") {
                for (int i = 0; i < nameList.Length; i++) {
                    if (!string.IsNullOrEmpty(nameList[i])) {
                        string path = basePath + prefix + nameList[i];
                        if (ResourceManager.Exists(path)) {
                            return path;
                        }
                    }
                }
                if (string.IsNullOrEmpty(defaultName)) {
                    return null;
                }
                if (!string.IsNullOrEmpty(nameList[0]) && (nameList[0] != ModelManager.strDummy)) {
                    Debug.LogError("ERROR: Invalid character param: " + NetworkManager.ToJson(nameList) + ": " + defaultName);
                }
                return basePath + prefix + defaultName;
            }
            /// <summary>
            /// Fills model and tex names from the ids. The order of the blocks matters: the eye and
            /// head masks are derived from the already chosen eye and head texture names. Equipment
            /// slots with no entry, or with "Dummy", leave the accessory and dictionary names
            /// empty.
            /// </summary>
            public void SetupResourceName() {
                string sexStr = (sex == 1) ? "F01" : "M01";
                string basePath = ModelManager.CharaFolder;
                string resPath = ModelManager.CharaFolder + ModelManager.ModelPrefix + sexStr + "/";

                var faceInfo = ModelManager.GetFaceAndHairInfo(face);
                var hairInfo = ModelManager.GetFaceAndHairInfo(hair);
                var headInfo = EquipmentManager.GetInfo(head);
                var bodyInfo = EquipmentManager.GetInfo(body);

                model.avatar.name = basePath + ModelManager.ModelPrefix + sexStr;

                // Teturearが無ければ男女別の存在保障データ利用
                {
                    // A face id missing from the table gives a null key, so the sex-specific
                    // default face texture is chosen.
                    string faceKey = (faceInfo != null) ? faceInfo.dataName : null;
                    // The eye texture name follows the face key with "face" replaced by "eye",
                    // e.g. "faceA" becomes "eyeA".
                    var eyeKey = (faceKey != null) ? faceKey.Replace("face", "eye") : null;

                    tex.face.name = SelectTexName(resPath, ModelManager.TexturePrefix, new[] { faceKey }, sexStr + "_face001");
                    tex.eye.name = SelectTexName(resPath, ModelManager.TexturePrefix, new[] { eyeKey }, sexStr + "_eye001");
                    // Derives the mask texture name from the resolved eye path by dropping the folder and
                    // prefix and adding "_M". Passing no default means a missing mask yields null,
                    // so the eye shader then gets a null mask texture.
                    tex.eye_m.name = SelectTexName(resPath, ModelManager.TexturePrefix, new[] { tex.eye.name.Substring((resPath + ModelManager.TexturePrefix).Length) + "_M" });
                }

                // Teturearが無ければ優先順位に従って別の頭装備を付けるかデフォルトデータを利用
                {
                    // Head candidates, highest priority first: head-with-hair combination, bare
                    // head item, then the hair style.
                    string hairKey = (hairInfo != null) ? hairInfo.dataName : null;
                    string headKey = (headInfo != null) ? headInfo.dataName : null;
                    string headHairKey = null;

                    // A head dataName containing '@' can have a version per hair style: for
                    // "capX@" with hair "hairY", the combined key is "capX@hairY" and the plain
                    // key is cut back to "capX".
                    if ((headKey != null) && headKey.Contains("@")) {
                        headHairKey = headKey + hairKey;
                        headKey = headKey.Substring(0, headKey.IndexOf('@'));
                    }
                    tex.head.name = SelectTexName(resPath, ModelManager.TexturePrefix, new[] { headHairKey, headKey, hairKey }, sexStr + "_head001");
                    // The head texture always has a default, so its name is non-null and the
                    // Substring removes exactly resPath plus the prefix before "_M" is added; a
                    // missing mask leaves the name null.
                    tex.head_m.name = SelectTexName(resPath, ModelManager.TexturePrefix, new[] { tex.head.name.Substring((resPath + ModelManager.TexturePrefix).Length) + "_M" });
                }

                // Teturearが無ければ優先順位に従って別の体装備を付けるかデフォルトデータを利用
                {
                    string bodyKey = (bodyInfo != null) ? bodyInfo.dataName : null;
                    tex.body.name = SelectTexName(resPath, ModelManager.TexturePrefix, new[] { bodyKey }, sexStr + "_body001");
                }

                // Reset first so a previous accessory name never survives when the new slot is
                // empty or "Dummy".
                model.acce.name = string.Empty;

                Equipment eq = EquipmentManager.GetInfo(accessory);
                if (eq != null && eq.dataName != ModelManager.strDummy) {
                    model.acce.name = ModelManager.AccessoryFolder + ModelManager.ModelPrefix + eq.dataName;
                }

                model.note.name = string.Empty;
                tex.note.name = string.Empty;

                // 装備の辞書アイタムは部位のアイタムから
                eq = EquipmentManager.GetInfo(dictionary);
                // The dictionary model name is the part of dataName before '@'. The texture is
                // looked up in the dictionary folder with no prefix, and with no default, so a
                // missing texture yields null. When mirrored, the "_R" variant is tried first.
                if (eq != null && eq.dataName != ModelManager.strDummy) {
                    string noteObj = ModelManager.ModelPrefix + eq.dataName;
                    if (noteObj.Contains("@")) {
                        string[] noteObjSplited = noteObj.Split(new[] { '@' });
                        if (noteObjSplited.Length > 1) {
                            // A dataName without '@' sets only the model name and leaves
                            // tex.note.name empty, and Setup_Dictionary treats an empty texture
                            // name as no dictionary.
                            tex.note.name = SelectTexName(ModelManager.DictionaryFolder, string.Empty, mirrored ? new[] { noteObj + "_R", noteObj } : new[] { noteObj });
                        }
                        model.note.name = ModelManager.DictionaryFolder + noteObjSplited[0];
                    } else {
                        model.note.name = ModelManager.DictionaryFolder + noteObj;
                    }
                }
            }

            public override string ToString()
            {
                return NetworkManager.ToJson(this);
            }
        }

        public ModelCharacter Character { get; private set; }

        /// <summary>
        /// Part-name keys ("face", "eye", "eye_M", "head", "head_M", "body", "note") mapped to the
        /// texture reference currently applied. This object releases each entry when it is replaced
        /// or on Unload.
        /// </summary>
        private Dictionary<string, ReffedObject> partsTextures = new Dictionary<string, ReffedObject>();
        private Model modelAccessory = new Model();
        private Model modelDictionary = new Model();
        const string PoseMotionName = "reset01";
        /// <summary>
        /// Per-instance flag for a running DoSetup; LoadingCount is shared by every PlayerModel and
        /// counts setups in progress across all of them.
        /// </summary>
        private bool bLoading = false;
        public bool IsLoading() {
            return bLoading;
        }
        private static int LoadingCount = 0;
        public static bool IsAnyLoading() {
            return LoadingCount > 0;
        }

        /// <summary>
        /// Reloads only when the path differs, then caches the ModelCharacter component of the
        /// instance; the setup code that follows relies on Character being set.
        /// </summary>
        public override GameObject Load(string path)
        {
            if (!IsCurrentModel(path))
            {
                base.Load(path);
            }
            if (go == null)
            {
    Debug.LogError("Load Failed");
            }
            Character = go.GetComponent<ModelCharacter>();
            return go;
        }
        /// <summary>
        /// Starts an async load of the path and hands the result to the callback; nothing is
        /// instantiated and this model's state is unchanged.
        /// </summary>
        public virtual Coroutine LoadAsync(string path, Action<ReffedObject> onFinishLoad)
        {
            return ResourceManager.LoadResourceAsync(path, null, onFinishLoad);
        }
        /// <summary>
        /// Releases resources in dependency order: part textures first, then items detached from
        /// the character, then the accessory and dictionary models, and finally the base body
        /// instance.
        /// </summary>
        public override void Unload() {
            foreach (var tex in partsTextures.Values)
            {
                ResourceManager.UnloadResource(tex);
            }
            partsTextures.Clear();
            if (Character != null)
            {
                Character.DetachItems();
            }
            modelAccessory.Unload();
            modelDictionary.Unload();

            base.Unload();
        }
        /// <summary>
        /// Runs DoSetup on GameManager's coroutine runner and returns at once; onFinish is called
        /// once setup completes.
        /// </summary>
        public void Setup(Param param, bool withoutItems = false, Action onFinish = null) {
            GameManager.StartCoroutine (DoSetup(param, withoutItems, onFinish));
        }
        /// <summary>
        /// Param is a struct copy, so DetachItems, the resolved names and the preloaded references
        /// change only this copy, never the caller's value. Both counters are raised first and
        /// lowered just before onFinish.
        /// </summary>
        private IEnumerator DoSetup(Param param, bool withoutItems = false, Action onFinish = null) {
            bLoading = true;
            LoadingCount++;

            if (withoutItems) {
                param.DetachItems();
            }
            param.SetupResourceName();

            // The body model is loaded synchronously, and only when its path changed, before the
            // part loads start.
            Load(param.model.avatar.name);

            // Each count++ comes before its coroutine starts, because a part may call back
            // immediately, before its first yield, for example with an empty path or an already
            // held texture. The nine callbacks each lower the counter once, and they write into
            // this iterator's param copy.
            int count = 0;
            count++; GameManager.StartCoroutine(PreloadPartsTexture("face", param.tex.face.name, (ReffedObject ro) => {
                param.tex.face.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsTexture("eye", param.tex.eye.name, (ReffedObject ro) => {
                param.tex.eye.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsTexture("eye_M", param.tex.eye_m.name, (ReffedObject ro) => {
                param.tex.eye_m.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsTexture("head", param.tex.head.name, (ReffedObject ro) => {
                param.tex.head.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsTexture("head_M", param.tex.head_m.name, (ReffedObject ro) => {
                param.tex.head_m.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsTexture("body", param.tex.body.name, (ReffedObject ro) => {
                param.tex.body.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsModel(param.model.acce.name, (ReffedObject ro) => {
                param.model.acce.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsModel(param.model.note.name, (ReffedObject ro) => {
                param.model.note.ro = ro;
                count--;
            }));
            count++; GameManager.StartCoroutine(PreloadPartsTexture("note", param.tex.note.name, (ReffedObject ro) => {
                param.tex.note.ro = ro;
                count--;
            }));
            // Polls once per frame until every preload callback has run.
            while (count != 0) {
                yield return null;
            }
            // The model is forced active while materials are changed and restored to its earlier
            // active state at the end.
            bool lastActive = go.activeSelf;
            go.SetActive(true);
            // モデル切り替え時に正しく表示されないため注意深く更新

            // 装備変更はその時のHairColor情報を保持しないと強制的に変更されてしまう。
            ModelManager.ColorInfo eyeColorInfo = (ModelManager.GetColorInfoById(param.eyeColor) ?? ModelManager.GetDefaultEyeColorInfo());
            // An id missing from the colour table falls back to the default colour of that kind.
            ModelManager.ColorInfo hairColorInfo = (ModelManager.GetColorInfoById(param.hairColor) ?? ModelManager.GetDefaultHairColorInfo());

            // Base textures are applied first, so the eye and head entries in partsTextures hold
            // the textures that the hair shader reads back next.
            SetupPartsTexture("face", ref param.tex.face);
            SetupPartsTexture("eye", ref param.tex.eye);
            SetupPartsTexture("head", ref param.tex.head);
            SetupPartsTexture("body", ref param.tex.body);

            // A missing mask makes LoadPartsTexture release any previous mask and return null,
            // which is then passed to the shader as the mask.
            SetHairShader("eye", eyeColorInfo, GetPartsTexture("eye"), LoadPartsTexture("eye_M", ref param.tex.eye_m));
            SetHairShader("head", hairColorInfo, GetPartsTexture("head"), LoadPartsTexture("head_M", ref param.tex.head_m));

            Setup_Accessory(param);
            Setup_Dictionary(param);
            // Runs after all texture, shader and item changes so the list reflects the final
            // materials.
            Character.LoadMaterialShaderList();

            go.SetActive(lastActive);

            LoadingCount--;
            bLoading = false;
            if (onFinish != null) {
                onFinish();
            }
            yield break;
        }
        /// <summary>
        /// Param is a copy: one slot is replaced with the item's id based on its position, and
        /// setup runs with items included. A position not listed leaves the Param unchanged.
        /// </summary>
        public void SetupAsDummyModel(Param param, PlayerVs.Equip item, Action onFinish = null) {
            switch (item.GetPosition()) {
            case Equipment.Position.Head:
                param.head = item.eid;
                break;
            case Equipment.Position.Body:
                param.body = item.eid;
                break;
            case Equipment.Position.Accessory:
                param.accessory = item.eid;
                break;
            case Equipment.Position.Dictionary:
                param.dictionary = item.eid;
                break;
            }
            Setup(param, false, onFinish);
        }
        /// <summary>
        /// Calls onFinish exactly once: with a valid reference, or with null for an empty path or
        /// when both the async load and the synchronous fallback fail.
        /// </summary>
        private IEnumerator PreloadPartsModel(string path, Action<ReffedObject> onFinish) {
            if (!string.IsNullOrEmpty(path)) {
                ReffedObject ro = null;
                yield return ResourceManager.LoadResourceAsync(path, null, (o) => {
                    ro = o;
                });
                if ((ro == null) || (ro.obj == null)) {
                    ro = ResourceManager.LoadResource(path, null, null, false);
                    Debug.LogWarning("Load from Resources: " + path);
                }
                if ((ro != null) && (ro.obj != null)) {
                    onFinish(ro);
                    yield break;
                } else {
                    Debug.LogError("Error: Invalid parameter: " + path);
                }
            }
            onFinish(null);
        }
        /// <summary>
        /// Matches on the stored reference's name, so the same part with a different path counts as
        /// not loaded.
        /// </summary>
        private bool IsLoadedPartsTexture(string partsName, string path) {
            return partsTextures.ContainsKey(partsName)
                && partsTextures[partsName].name == path;
        }
        private Texture2D GetPartsTexture(string partsName) {
            return partsTextures.ContainsKey(partsName) ? partsTextures[partsName].obj as Texture2D : null;
        }
        /// <summary>
        /// Same flow as PreloadPartsModel, but when partsTextures already holds this exact path for
        /// the part, that reference is returned without loading again.
        /// </summary>
        private IEnumerator PreloadPartsTexture(string partsName, string path, Action<ReffedObject> onFinish) {
            if (!string.IsNullOrEmpty(path)) {
                if (IsLoadedPartsTexture(partsName, path)) {
                    onFinish(partsTextures[partsName]);
                    yield break;
                }
                ReffedObject ro = null;
                yield return ResourceManager.LoadResourceAsync(path, null, (o) => {
                    ro = o;
                });
                if ((ro == null) || (ro.obj == null)) {
                    ro = ResourceManager.LoadResource(path, null, null, false);
                    Debug.LogWarning("Load from Resources: " + path);
                }
                if ((ro != null) && (ro.obj != null)) {
                    onFinish(ro);
                    yield break;
                } else {
                    Debug.LogError("Error: Invalid parameter: " + partsName + ": " + path);
                }
            }
            onFinish(null);
        }
        /// <summary>
        /// Moves the preloaded reference into partsTextures. An invalid preload releases the
        /// current texture of that part and returns null. A different name replaces and releases
        /// the old entry, while the same name keeps the held entry.
        /// </summary>
        private Texture2D LoadPartsTexture(string partsName, ref Param.ObjInfo refObjInfo) {
            ReffedObject objNew = refObjInfo.ro;

            // Pre Loaded Objectsが無効か、指定ファイルでなければ破棄
            if ((objNew == null) || (objNew.obj == null))
            {
                UnloadPartsTexture(partsName);
                return null;
            }
            if (!IsLoadedPartsTexture(partsName, objNew.name))
            {
                UnloadPartsTexture(partsName);
                partsTextures[partsName] = objNew;
            }
            // Clears the preloaded reference through ref so it is not handed over a second time.
            refObjInfo.ClearPreloadedObject();

            return objNew.obj as Texture2D;
        }
        private void UnloadPartsTexture(string partsName) {
            if (partsTextures.ContainsKey(partsName))
            {
                ResourceManager.UnloadResource(partsTextures[partsName]);
                partsTextures.Remove(partsName);
            }
        }
        /// <summary>
        /// Only a successfully loaded texture is swapped into the materials matched by part name;
        /// on failure the material keeps whatever it had.
        /// </summary>
        private void SetupPartsTexture(string partsName, ref Param.ObjInfo refObjInfo) {
            Texture2D tex = LoadPartsTexture(partsName, ref refObjInfo);
            if (tex != null) {
                ModelBase.ChangeMaterial(go, partsName, tex);
            }
        }
        /// <summary>
        /// An accessory id with an equipment entry loads the preloaded model; a null reference
        /// unloads the previous accessory and makes Load return null, so the slot is detached.
        /// </summary>
        private void Setup_Accessory(Param param) {
            Equipment eq = EquipmentManager.GetInfo(param.accessory);
            if (eq != null) {
                ReffedObject objNew = param.model.acce.ro;
                if (modelAccessory.Load(objNew) != null) {
                    Character.AttachItem(modelAccessory.go, ModelCharacter.AttachPos.Accessory);
                    modelAccessory.go.GetComponent<ModelAccessory>().UnlitTransparentMaterial();
                } else {
                    Character.DetachItem(ModelCharacter.AttachPos.Accessory);
                }
            } else {
                Character.DetachItem(ModelCharacter.AttachPos.Accessory);
            }
        }
        /// <summary>
        /// Driven by the texture name, not the model name: the dictionary is attached only when the
        /// model instantiates and its texture loads. An empty texture name or a failed model load
        /// detaches the slot.
        /// </summary>
        private void Setup_Dictionary(Param param) {
            string texName = param.tex.note.name;
            if (!string.IsNullOrEmpty(texName)) {
                ReffedObject objNew = param.model.note.ro;
                if (modelDictionary.Load(objNew) != null) {
                    Texture2D tex = LoadPartsTexture("note", ref param.tex.note);
                    if (tex != null) {
                        ModelBase.ChangeMaterial(modelDictionary.go, tex);
                        Character.AttachItem(modelDictionary.go, ModelCharacter.AttachPos.Dictionary);
                        modelDictionary.go.GetComponent<ModelAccessory>().UnlitTransparentMaterial();
                    }
                } else {
                    Character.DetachItem(ModelCharacter.AttachPos.Dictionary);
                }
            } else {
                Character.DetachItem(ModelCharacter.AttachPos.Dictionary);
            }
        }

        public override void Show(GameObject goNode, string nodeName) {
            Show(goNode.FindChild(nodeName));
        }
        /// <summary>
        /// Sets the "DefaultBlend" parameter to 1, then blends into the "defaultBlend" motion over
        /// duration seconds.
        /// </summary>
        public void SetDefaultMotion(float duration = 0.5f)
        {
            Character.SetMotionParam("DefaultBlend", 1f);
            Character.SetMotion("defaultBlend", duration);
        }
        /// <summary>
        /// Jumps to the reset01 motion with zero blend time; IsDefaultPose checks for that same
        /// motion.
        /// </summary>
        public void SetDefaultPose()
        {
            Character.SetMotion(PoseMotionName, 0f);
        }
        public bool IsDefaultPose() {
            return Character.IsCurrentMotion(PoseMotionName);
        }
        public void ShowAndDefaultMotion(GameObject go, string nodeName)
        {
            Show(go, nodeName);
            SetDefaultMotion();
        }
        public void ShowAndDefaultMotion(GameObject go)
        {
            Show(go);
            SetDefaultMotion();
        }
        public void ShowAndDefaultPose(GameObject go, string nodeName) {
            Show(go, nodeName);
            SetDefaultPose();
        }
        /// <summary>
        /// Switching on applies the "Bancho/Beta" shader tinted with color, and does nothing when
        /// that shader is not found. Switching off calls RestoreMaterialsShader.
        /// </summary>
        public void FlashEffect(bool on, Color color)
        {
            if (on) {
                Shader shader = Shader.Find("Bancho/Beta");
                if (shader != null)
                {
                    Character.SetColoredShader(shader, color);
                }
            }
            else
            {
                Character.RestoreMaterialsShader();
            }
        }
        /// <summary>
        /// Assigns the "Bancho/Hair Color" shader to materials matched by keyword and sets the main
        /// texture, mask, colour, brightness and contrast from colorInfo. The shader is reassigned
        /// only when it differs. If the shader is not found, nothing changes.
        /// </summary>
        public void SetHairShader(string materialKeyword, ColorInfo colorInfo=null, Texture2D mainTex=null, Texture2D maskTex=null) {
            Shader shader = Shader.Find("Bancho/Hair Color");
            if (shader != null)
            {
                Character.ChangeMaterialsShader(shader, materialKeyword, delegate(Material m) {
                    if (m.shader != shader) {
                        m.shader = shader;
                    }
                    m.SetTexture("_MainTex", mainTex);
                    m.SetTexture("_MaskTex", maskTex);
                    m.SetColor("_HairColor", colorInfo.color);
                    m.SetFloat("_HairBrightness", colorInfo.brightness);
                    m.SetFloat("_HairContrast", colorInfo.contrast);
                    return false;
                });
            }
        }
    }

    /// <summary>
    /// One row of the colour table; kind marks it as a hair or an eye colour.
    /// </summary>
    public class ColorInfo {
        public enum Kind { Hair, Eye };
        /// <summary>
        /// Min and Max alias the first and last values for range checks.
        /// </summary>
        public enum UserSelectable {
            No, Possess, All,
            Min = No, Max = All,
        };

        public int id;
        public string name;
        public Color color;
        public float brightness;
        public float contrast;
        public Kind kind;
        public UserSelectable userSelectable;
        /// <summary>
        /// Expects columns: id, name, red, green and blue as 0–255 integers, brightness and
        /// contrast parsed with invariant culture, then Kind and UserSelectable names matched
        /// exactly by Enum.Parse.
        /// </summary>
        public ColorInfo(string[] csvCols) {
            id = int.Parse(csvCols[0]);
            name = csvCols[1];
            color = Color.white.SetFromRgb8(
                int.Parse(csvCols[2]), int.Parse(csvCols[3]), int.Parse(csvCols[4]));
            brightness = float.Parse(csvCols[5], CultureInfo.InvariantCulture);
            contrast = float.Parse(csvCols[6], CultureInfo.InvariantCulture);
            kind = (Kind)Enum.Parse(typeof(Kind), csvCols[7]);
            userSelectable = (UserSelectable)Enum.Parse(typeof(UserSelectable), csvCols[8]);
        }
        public bool CanUserSelect() {
            return userSelectable != UserSelectable.No;
        }
        /// <summary>
        /// The colour as shown on a colour plate: scaled by brightness, with contrast taken around
        /// 0.5 (the same rule as the top-level ColorInfo).
        /// </summary>
        public Color calcedColor {
            get {
                // Example for hair, with rate 85/255 ≈ 0.333, brightness 1.5 and contrast 2: a
                // channel of 1.0 gives 0.5, and 0.5 + (0.5 − 0.5) × 2 = 0.5. Results are clamped
                // to 0–1, and alpha is kept as it is.
                float rate = (kind == Kind.Hair) ? (85f / 255f) : (133f / 255f);
                Func<float, float> calc = v => Mathf.Clamp(0.5f + ((v * rate * brightness) - 0.5f) * contrast, 0f, 1f);
                return new Color(calc(color.r), calc(color.g), calc(color.b), color.a);
            }
        }
    }

    /// <summary>
    /// Colour ids sorted ascending, so index-based lookups run in id order; null until Load runs,
    /// so the index and count methods need Load first.
    /// </summary>
    private static int[] colorIndexList = null;
    private static Dictionary<int, ColorInfo> colorTable = new Dictionary<int, ColorInfo>();
    private static ColorInfo defaultHairColor;
    private static ColorInfo defaultEyeColor;

    /// <summary>
    /// Rows are keyed by their first column, so a repeated id overwrites the earlier row. The table
    /// needs at least one Hair and one Eye row, or indexing [0] for the defaults throws.
    /// </summary>
    private static void LoadColorTable(AssetBundle assetBundle=null) {
        GameManager.InitFromAssetBundleOrResources(assetBundle, "Color", (IEnumerable<string> cols) => {
            colorTable[int.Parse(cols.First())] = new ColorInfo(cols.ToArray());
        }, GameManager.SplitCol);
        colorIndexList = colorTable.Keys.ToArray();
        Array.Sort(colorIndexList);

        defaultHairColor = GetColorList(ColorInfo.Kind.Hair)[0];
        defaultEyeColor = GetColorList(ColorInfo.Kind.Eye)[0];
    }

    public static ColorInfo[] GetColorList(ColorInfo.Kind kind)
    {
        return colorTable.Values.Where(e => e.kind == kind).ToArray();
    }
    public static ColorInfo[] GetUserSelectableColorList(ColorInfo.Kind kind)
    {
        return GetColorList(kind).Where(e => e.CanUserSelect()).ToArray();
    }
    public static ColorInfo GetColorInfoById(int id)
    {
        return (colorTable.ContainsKey(id)) ? colorTable[id] : null;
    }
    public static ColorInfo GetColorInfoByIndex(int index)
    {
        // The uint cast turns a negative index into a large value, so one comparison rejects both
        // ends; -1 becomes 4294967295 and returns null.
        return ((uint)index < colorIndexList.Length) ? GetColorInfoById(colorIndexList[index]) : null;
    }
    public static string GetColorNameById(int id)
    {
        return colorTable.ContainsKey(id) ? GetColorInfoById(id).name : null;
    }
    public static string GetColorNameByIndex(int index)
    {
        return ((uint)index < colorIndexList.Length) ? GetColorNameById(colorIndexList[index]) : null;
    }
    public static int GetColorCount() {
        return colorIndexList.Length;
    }
    /// <summary>
    /// Any kind other than Hair returns the eye default.
    /// </summary>
    public static ColorInfo GetDefaultColorInfo(ColorInfo.Kind kind) {
        return (kind == ColorInfo.Kind.Hair) ? defaultHairColor : defaultEyeColor;
    }
    public static ColorInfo GetDefaultHairColorInfo() {
        return defaultHairColor;
    }
    public static ColorInfo GetDefaultEyeColorInfo() {
        return defaultEyeColor;
    }
    /// <summary>
    /// One row of the face and hair table; dataName is the texture key used in SetupResourceName.
    /// </summary>
    public class FaceAndHairInfo {
        public enum Kind { Face, Hair };

        public int id;
        public string name;
        public int sex; // 性差が存在しないものは男女構わずこれを共有
        public Kind kind;
        public ModelBase.OutlineWidthTag outlineWidth;
        public string dataName;

        public FaceAndHairInfo(string[] csvCols) {
            id = int.Parse(csvCols[0]);
            name = csvCols[1];
            sex = int.Parse(csvCols[2]);
            kind = (Kind)Enum.Parse(typeof(Kind), csvCols[3]);
            outlineWidth = (ModelBase.OutlineWidthTag)Enum.Parse(typeof(ModelBase.OutlineWidthTag), csvCols[4]);
            dataName = csvCols[5];
        }

        public bool CanUserSelect() {
            return UserSelectable;
        }

        /// <summary>
        /// Selectable only for ids below 200, so 150 is selectable and 200 is not.
        /// </summary>
        public bool UserSelectable { get { return id < 200; } }
    }

    private static Dictionary<int, FaceAndHairInfo> faceAndHairTable = new Dictionary<int, FaceAndHairInfo>();
    /// <summary>
    /// Indexed by sex 0 or 1; other values throw, which is why Param.SetDefault reduces sex modulo
    /// 2.
    /// </summary>
    private static FaceAndHairInfo[] defaultFace = new FaceAndHairInfo[2];
    private static FaceAndHairInfo[] defaultHair = new FaceAndHairInfo[2];

    /// <summary>
    /// Each sex needs at least one face and one hair row, counting shared rows, or the [0] default
    /// lookups throw.
    /// </summary>
    private static void LoadFaceAndHairTable(AssetBundle assetBundle=null) {
        GameManager.InitFromAssetBundleOrResources(assetBundle, "Face_Hair", (IEnumerable<string> cols) => {
            faceAndHairTable[int.Parse(cols.First())] = new FaceAndHairInfo(cols.ToArray());
        }, GameManager.SplitCol);
        defaultFace[0] = ModelManager.GetFaceAndHairList(0, FaceAndHairInfo.Kind.Face)[0];
        defaultFace[1] = ModelManager.GetFaceAndHairList(1, FaceAndHairInfo.Kind.Face)[0];
        defaultHair[0] = ModelManager.GetFaceAndHairList(0, FaceAndHairInfo.Kind.Hair)[0];
        defaultHair[1] = ModelManager.GetFaceAndHairList(1, FaceAndHairInfo.Kind.Hair)[0];
    }
    public static FaceAndHairInfo[] GetFaceAndHairList(int sex, FaceAndHairInfo.Kind kind) {
        // Rows with a sex value above 1 are shared and appear in both lists; others match only
        // their own sex.
        return faceAndHairTable.Values.Where(e => (e.kind == kind) && ((e.sex > 1) || (e.sex == sex))).ToArray();
    }
    public static FaceAndHairInfo[] GetUserSelectableFaceAndHairList(int sex, FaceAndHairInfo.Kind kind) {
        return GetFaceAndHairList(sex, kind).Where(e => e.CanUserSelect()).ToArray();
    }
    public static FaceAndHairInfo GetFaceAndHairInfo(int id) {
        return (faceAndHairTable.ContainsKey(id)) ? faceAndHairTable[id] : null;
    }
    public static string GetFaceAndHairName(int id) {
        return faceAndHairTable.ContainsKey(id) ? GetFaceAndHairInfo(id).name : null;
    }
    public static int GetFaceAndHairCount() {
        return faceAndHairTable.Count;
    }
    public static FaceAndHairInfo GetDefaultFaceAndHairInfo(int sex, FaceAndHairInfo.Kind kind) {
        return (kind == FaceAndHairInfo.Kind.Face) ? GetDefaultFaceInfo(sex) : GetDefaultHairInfo(sex);
    }
    public static FaceAndHairInfo GetDefaultFaceInfo(int sex) {
        return defaultFace[sex];
    }
    public static FaceAndHairInfo GetDefaultHairInfo(int sex) {
        return defaultHair[sex];
    }

    /// <summary>
    /// Ten shared slots; static fields initialise in textual order, so this array must stay above
    /// the named aliases below, which read its entries. The named fields alias these same objects,
    /// so UnloadAllModels covers them.
    /// </summary>
    private static PlayerModel[] models = new[] { new PlayerModel(), new PlayerModel(), new PlayerModel(), new PlayerModel(),
            new PlayerModel(), new PlayerModel(), new PlayerModel(), new PlayerModel(), new PlayerModel(), new PlayerModel()
            };

    // 本人格
    public static PlayerModel[] players = new[] { models[0], models[1], models[2] };
    // 味方仲間
    public static PlayerModel players_friend = models[3];

    // 対戦相手
    public static PlayerModel rival = models[4];
    // 対戦相手仲間
    public static PlayerModel rivals_friend = models[5];

    /// <summary>
    /// Picks one of the three own-avatar slots by GameManager.playerVs.currentAvatar.
    /// </summary>
    public static PlayerModel player {
        get { return players[GameManager.playerVs.currentAvatar]; }
    }

    // 各種演出や一斉輸送に使うコーナー
    private static PlayerModel tmpPlayerMain = models[6];
    private static PlayerModel tmpPlayerSub = models[7];
    // 個人アイテム装備ウインドウ用
    private static PlayerModel tmpPlayerForItemDialog = models[8];
    // 他人のステータス表示用
    private static PlayerModel tmpPlayerForPlayerDialog = models[9];
    /// <summary>
    /// Groups the four temporary slots for UnloadTmpPlayerModels.
    /// </summary>
    private static PlayerModel[] _tmp_players = new[] { tmpPlayerMain, tmpPlayerSub, tmpPlayerForItemDialog, tmpPlayerForPlayerDialog };

    private static string[] staticResourceFileList = new string[0];

    public static PlayerModel GetTmpPlayer() {
        return tmpPlayerMain;
    }
    public static PlayerModel GetTmpPlayerMain() {
        return tmpPlayerMain;
    }
    public static PlayerModel GetTmpPlayerSub() {
        return tmpPlayerSub;
    }
    public static PlayerModel GetTmpPlayerM() {
        return GetTmpPlayerMain();
    }
    public static PlayerModel GetTmpPlayerF() {
        return GetTmpPlayerSub();
    }
    /// <summary>
    /// Sex 0 gets the main temporary slot, and any other value gets the sub slot.
    /// </summary>
    public static PlayerModel GetTmpPlayer(int sex) {
        return (sex == 0) ? GetTmpPlayerMain() : GetTmpPlayerSub();
    }
    /// <summary>
    /// Both dialog getters ignore sex and always return their one dedicated slot.
    /// </summary>
    public static PlayerModel GetTmpPlayerForItemDialog(int sex) {
        return tmpPlayerForItemDialog;
    }
    public static PlayerModel GetTmpPlayerForPlayerDialog(int sex) {
        return tmpPlayerForPlayerDialog;
    }

    public static void Init(bool load = false) {
    }
    /// <summary>
    /// Fills the colour table and then the face and hair table, each from the asset bundle or
    /// Resources; both must be loaded before any Param default or setup.
    /// </summary>
    public static void Load(AssetBundle assetBundle = null) {
        LoadColorTable(assetBundle);
        LoadFaceAndHairTable(assetBundle);
    }

    /// <summary>
    /// Hides before unloading, so even a model with no loaded resource is detached and deactivated.
    /// </summary>
    static void HideAndUnload(PlayerModel model) {
        model.Hide();
        model.Unload();
    }
    public static void UnloadAllModels() {
        foreach (var m in models) {
            HideAndUnload(m);
        }
    }
	public static void UnloadTmpPlayerModels() {
		foreach (var m in _tmp_players)
		{
			HideAndUnload(m);
		}
	}
	/// <summary>
	/// Acts on the seven slots outside players: friend, rival, rival's friend and the four
	/// temporary ones. Membership is tested against the same object references.
	/// </summary>
	public static void UnloadNonPlayerModels()
	{
		foreach (var m in (from m in models where !players.Contains(m) select m))
		{
			HideAndUnload(m);
		}
	}
	public static void HideAllPlayers() {
		foreach (var m in players)
		{
			m.Hide();
		}
	}
	public static void HideNonPlayerModels()
	{
		foreach (var m in (from m in models where !players.Contains(m) select m))
		{
			m.Hide();
		}
	}
	public static void HideAllModels()
	{
		foreach (var m in models)
		{
			m.Hide();
		}
	}
}
