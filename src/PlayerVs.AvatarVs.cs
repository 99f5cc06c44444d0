/*
 * Models a versus avatar's look and equipment in three forms. AvatarParam holds raw owned-item
 * ids, one per slot, plus appearance traits. AvatarVs turns those ids into per-slot Equip copies
 * taken from the owning PlayerVs's equips dictionary, and keeps the ids in param in step with the
 * slots. AvatarEquip is the transfer form, with an [id, eid, exp] triple per slot. The usual path
 * is AvatarEquip.GetAvatarParam, then AvatarVs.Set(AvatarParam), then Set(position, id), then
 * EquipCommon. The owner's dictionary must already hold an id for its slot to resolve; until then
 * the id is only recorded and the slot stays null.
 */
using System;
using System.Collections.Generic;
using static Help;
using System.Linq;
using GameConstants;
using UnityEngine;

public partial class PlayerVs {
    /// <summary>
    /// Ids here are owned-item ids, which are keys of the owner's equips dictionary, not catalog
    /// eids. An id that is not a key leaves the matching AvatarVs slot null.
    /// </summary>
    public class AvatarParam {
        public int sex = 0;
        public int face = 0;
        public int hair = 0;
        public int hairColor = 0;
        public int eyeColor = 0;

        public int head = 0;
        public int body = 0;
        public int accessory = 0;
        public int dictionary = 0;

        public int bg = 0;
        public int greeting = 0;
        public int cutins = 0;
        public int victory = 0;
        public int title = 0;

        public int wordBook = 0;

        /// <summary>
        /// Index 0..3 stands for Head, Body, Accessory and Dictionary in both arrays. SetAsParam
        /// and Set(position, id) use that order.
        /// </summary>
        public int[] sub = new int[4];
        public int[] appearance = new int[4];

        /// <summary>
        /// Returns 17 ids in a fixed order: head, body, accessory, dictionary, bg, greeting,
        /// cutins, victory, title, then sub[0..3], then appearance[0..3]. AvatarVs.Setup pairs ids
        /// with positions by index, and AvatarEquip.GetEquips uses the same order, so all three
        /// must change together.
        /// </summary>
        public IEnumerable<int> GetEquips() {
            return new int[] {head, body, accessory, dictionary, bg, greeting, cutins, victory, title,
                              sub[0], sub[1], sub[2], sub[3],
                              appearance[0], appearance[1], appearance[2], appearance[3]};
        }

        /// <summary>
        /// Joins every id with a trailing colon. For example, head 5 and body 7 with every other id
        /// 0 gives "5:7:0:...:0:". It is declared without override, so it only runs when called
        /// through an AvatarParam-typed reference.
        /// </summary>
        public string ToString() {
            return GetEquips().Aggregate(string.Empty, (s, i) => string.Format("{0}{1}:", s, i));
        }
    }

    /// <summary>
    /// Avatar with versus information.
    /// </summary>
    public class AvatarVs : Human.Avatar {
        /// <summary>
        /// Owning player. Its equips dictionary supplies every Equip this avatar holds, and its
        /// appearance flags and copied-accessory logic are consulted by the methods below.
        /// </summary>
        readonly PlayerVs vsMan;
        public AvatarVs(PlayerVs man, GameObject obj, bool isPlayer) : base(man, obj, isPlayer) {
            vsMan             = man;
            // Starts as an empty array rather than null because GetEnabledEquipments and
            // SkillDamage call Contains on it. SetupMatch replaces it per match.
            DisabledEquipments = new Equipment.Position[]{};
        }

        /// <summary>
        /// Held by reference. GetAsParam hands out this same object, and Set(AvatarVs) makes two
        /// avatars share one, so writes through any holder are seen by all of them.
        /// </summary>
        AvatarParam param = new AvatarParam();
        public AvatarParam GetAsParam() {
            return param;
        }

        /// <summary>
        /// Stores the reference, then routes every id through Set(position, id). That writes the
        /// same id back and rebuilds the slot's Equip copy from the owner's dictionary. With null,
        /// only the 17 slot properties are cleared; the trait getters then fall back to 0.
        /// </summary>
        public void SetAsParam(AvatarParam avatarParam) {
            param = avatarParam;
            if (param != null) {
                Set(Equipment.Position.Head, param.head);
                Set(Equipment.Position.Body, param.body);
                Set(Equipment.Position.Accessory, param.accessory);
                Set(Equipment.Position.Dictionary, param.dictionary);

                Set(Equipment.Position.Greeting, param.greeting);
                Set(Equipment.Position.Victory, param.victory);
                Set(Equipment.Position.Title, param.title);
                Set(Equipment.Position.BG, param.bg);
                Set(Equipment.Position.CutIn, param.cutins);

                Set(Equipment.Position.HeadSub, param.sub[0]);
                Set(Equipment.Position.BodySub, param.sub[1]);
                Set(Equipment.Position.AccessorySub, param.sub[2]);
                Set(Equipment.Position.DictionarySub, param.sub[3]);

                Set(Equipment.Position.HeadAppearance, param.appearance[0]);
                Set(Equipment.Position.BodyAppearance, param.appearance[1]);
                Set(Equipment.Position.AccessoryAppearance, param.appearance[2]);
                Set(Equipment.Position.DictionaryAppearance, param.appearance[3]);
            } else {
                Head                   = null;
                Body                   = null;
                Accessory              = null;
                Dictionary             = null;
                Greeting               = null;
                Victory                = null;
                Title                  = null;
                BackGround             = null;
                CutIn                  = null;
                HeadSub                = null;
                BodySub                = null;
                AccessorySub           = null;
                DictionarySub          = null;
                HeadAppearance         = null;
                BodyAppearance         = null;
                AccessoryAppearance    = null;
                DictionaryAppearance   = null;
            }
        }

        /// <summary>
        /// True when the avatar is player-flagged or owned by GameManager.playerVs or its
        /// companion, and never when owned by enemyVs or its companion, so enemy membership
        /// overrides IsPlayer. It reads the companion of both GameManager players, so both must be
        /// set.
        /// </summary>
        public bool IsPlayerSide() {
            return (IsPlayer
                    || vsMan == GameManager.playerVs || vsMan == GameManager.playerVs.companion)
                   && (vsMan != GameManager.enemyVs && vsMan != GameManager.enemyVs.companion);
        }

        public ModelManager.PlayerModel Model { get; private set; }

        /// <summary>
        /// Null until SetModel has run. The motion helpers further down dereference it, so a model
        /// must be attached before they are used.
        /// </summary>
        public ModelCharacter Character {
            get {
                return Model != null ? Model.Character : null;
            }
        }

        /// <summary>
        /// Owns the model and needUpdateModel set to false.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <param name="needUpdateModel">If set to <c>true</c> need update model.</param>
        public void SetModel(ModelManager.PlayerModel model, bool needUpdateModel = true) {
            // Model is assigned first because UpdateModel calls Model.Setup. When needUpdateModel
            // is false, the model keeps whatever setup it already had.
            Model = model;
            if (needUpdateModel) UpdateModel();
            // Takes the model's GameObject as root and replaces only the first Animators entry
            // with its Animator.
            root = model.go;
            Animators[0] = root.GetComponent<Animator>();
        }

        public void UpdateModel() {
            // Enemy-side avatars, including the enemy companion, are built with CPU parameters.
            // Player-side avatars are not.
            var cpu = !IsPlayerSide();
            Model.Setup(ModelManager.PlayerModel.Param.ParamFromAvatarVs(this, cpu), false);
        }

        /// <summary>
        /// Trait getters return 0 when param is null. The setters write straight into param, which
        /// may be shared with other holders.
        /// </summary>
        public int Sex {
            get {
                return param != null ? param.sex : 0;
            }
            set {
                param.sex = value;
            }
        }

        public int Face {
            get {
                return param != null ? param.face : 0;
            }
            set {
                param.face = value;
            }
        }

        public int Hair {
            get {
                return param != null ? param.hair : 0;
            }
            set {
                param.hair = value;
            }
        }

        public int HairColor {
            get {
                return param != null ? param.hairColor : 0;
            }
            set {
                param.hairColor = value;
            }
        }

        public int EyeColor {
            get {
                return param != null ? param.eyeColor : 0;
            }
            set {
                param.eyeColor = value;
            }
        }

        /// <summary>
        /// These ids are read-only here. They change only through the Set overloads, which update
        /// the slot Equip at the same time.
        /// </summary>
        public int GreetingId {
            get {
                return param != null ? param.greeting : 0;
            }
        }
        public int VictoryId {
            get {
                return param != null ? param.victory : 0;
            }
        }
        public int TitleId {
            get {
                return param != null ? param.title : 0;
            }
        }
        public int BackGroundId {
            get {
                return param != null ? param.bg : 0;
            }
        }
        public int CutInId {
            get {
                return param != null ? param.cutins : 0;
            }
        }
        /// <summary>
        /// An index into the owner's wordBooks array, which has WordBookSlotMax entries. It is not
        /// range-checked here.
        /// </summary>
        public int WordBook {
            get {
                return param != null ? param.wordBook : 0;
            }
            set {
                param.wordBook = value;
            }
        }

        #region Equip
        /// <summary>
        /// Each slot holds a copy built by EquipCommon with its Part set, not the dictionary's
        /// object. Changes to a slot copy, such as SetRuleEquip, do not reach the dictionary or
        /// param.
        /// </summary>
        public Equip Head        { get; private set; }
        public Equip Body        { get; private set; }
        public Equip Accessory   { get; private set; }
        public Equip Dictionary  { get; private set; }

        public Equip Greeting    { get; private set; }
        public Equip Victory     { get; private set; }
        public Equip Title     { get; private set; }
        public Equip BackGround  { get; private set; }
        public Equip CutIn       { get; private set; }

        public Equip HeadSub     { get; private set; }
        public Equip BodySub     { get; private set; }
        public Equip AccessorySub{ get; private set; }
        public Equip DictionarySub { get; private set; }

        public Equip HeadAppearance      { get; private set; }
        public Equip BodyAppearance      { get; private set; }
        public Equip AccessoryAppearance { get; private set; }
        public Equip DictionaryAppearance { get; private set; }

        /// <summary>
        /// 現在装備中の全ての装備
        /// </summary>
        public Equip[] GetCurrentEquipments() {
            // Lists all 17 slots in a fixed order, dropping empty ones. HP and strength totals,
            // rule-equip overrides and ToString all walk this list.
            return (new Equip[] { Head, Body, Accessory, Dictionary, Greeting, Victory, Title, BackGround, CutIn, HeadSub, BodySub, AccessorySub, DictionarySub, HeadAppearance, BodyAppearance, AccessoryAppearance, DictionaryAppearance }).Where(e => e != null).ToArray();
        }

        /// <summary>
        /// Only the six slots that can carry battle skills (head, body, accessory and their subs).
        /// Empty slots stay in as null, so callers must accept null entries.
        /// </summary>
        public Equip[] GetCurrentEquipmentsWithSkill() {
            return new [] {Head, Body, Accessory, HeadSub, BodySub, AccessorySub};
        }

        #region カプセル装備
        /// <summary>
        /// てきでにカプセルで使用不可な装備
        /// </summary>
        public Equipment.Position[] DisabledEquipments { get; set; }
        /// <summary>
        /// つかってもよい装備
        /// </summary>
        public Equip[] GetEnabledEquipments() {
            // Covers only the nine main slots; sub and appearance slots are never included. A slot
            // whose position is listed in DisabledEquipments is skipped, and nulls are dropped at
            // the end. For example, with Head disabled and Body empty, the result starts with the
            // copied accessory.
            var equips = new List<Equip>();
            if (!DisabledEquipments.Contains(Equipment.Position.Head))       equips.Add(Head);
            if (!DisabledEquipments.Contains(Equipment.Position.Body))       equips.Add(Body);
            // The accessory comes from the owner's GetCopiedAccessory, so a CopyCompanion
            // accessory can be replaced by the companion's or partner's accessory.
            if (!DisabledEquipments.Contains(Equipment.Position.Accessory))  equips.Add(vsMan.GetCopiedAccessory());
            if (!DisabledEquipments.Contains(Equipment.Position.Dictionary)) equips.Add(Dictionary);
            if (!DisabledEquipments.Contains(Equipment.Position.Greeting))   equips.Add(Greeting);
            if (!DisabledEquipments.Contains(Equipment.Position.Victory))    equips.Add(Victory);
            if (!DisabledEquipments.Contains(Equipment.Position.Title))      equips.Add(Title);
            if (!DisabledEquipments.Contains(Equipment.Position.BG))         equips.Add(BackGround);
            if (!DisabledEquipments.Contains(Equipment.Position.CutIn))      equips.Add(CutIn);

            return equips.Where(e => e != null).ToArray();
        }
        #endregion

        /// <summary>
        /// 指定部位の装備品を取得する
        /// </summary>
        public Equip GetEquip(Equipment.Position position) {
            // Maps each of the 17 positions to its slot. Any other position logs an error and
            // returns null.
            switch (position) {
            case Equipment.Position.Head:        return Head;
            case Equipment.Position.Body:        return Body;
            case Equipment.Position.Accessory:   return Accessory;
            case Equipment.Position.Dictionary:  return Dictionary;

            case Equipment.Position.BG:          return BackGround;
            case Equipment.Position.Greeting:    return Greeting;
            case Equipment.Position.Victory:     return Victory;
            case Equipment.Position.Title:       return Title;
            case Equipment.Position.CutIn:       return CutIn;

            case Equipment.Position.HeadSub:     return HeadSub;
            case Equipment.Position.BodySub:     return BodySub;
            case Equipment.Position.AccessorySub:  return AccessorySub;
            case Equipment.Position.DictionarySub: return DictionarySub;

            case Equipment.Position.HeadAppearance:         return HeadAppearance;
            case Equipment.Position.BodyAppearance:         return BodyAppearance;
            case Equipment.Position.AccessoryAppearance:    return AccessoryAppearance;
            case Equipment.Position.DictionaryAppearance: return DictionaryAppearance;

            default:
                Debug.LogError("Error: invalid position " + position.ToString());
                return null;
            }
        }

        public Equip GetAppearanceEquip(Equipment.Position position) {
            // Switches on the main position, so sub and appearance positions map to their group.
            // The appearance slot wins only when the owner's flag bit for that group is set, the
            // slot is filled and the item is not IsNoEquipPanel. For example, Body with
            // AppearanceEquipFlags = 2 and a filled BodyAppearance returns BodyAppearance; with
            // flags 0 it returns Body. Groups outside the four log an error and return null.
            switch (Equipment.GetMainPosition(position)) {
            case Equipment.Position.Head:
                return (vsMan.CanUseHeadAppearance() && HeadAppearance != null &&
                        !HeadAppearance.IsNoEquipPanel())
                       ? HeadAppearance
                       : Head;

            case Equipment.Position.Body:
                return (vsMan.CanUseBodyAppearance() && BodyAppearance != null &&
                        !BodyAppearance.IsNoEquipPanel())
                       ? BodyAppearance
                       : Body;

            case Equipment.Position.Accessory:
                return (vsMan.CanUseAccessoryAppearance() && AccessoryAppearance != null &&
                        !AccessoryAppearance.IsNoEquipPanel())
                       ? AccessoryAppearance
                       : Accessory;

            case Equipment.Position.Dictionary:
                return (vsMan.CanUseDictionaryAppearance() && DictionaryAppearance != null &&
                        !DictionaryAppearance.IsNoEquipPanel())
                       ? DictionaryAppearance
                       : Dictionary;

            default:
                Debug.LogError("Error: invalid position " + position.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns null when no background is equipped.
        /// </summary>
        public string GetBgImageName() {
            return BackGround == null ? null : BackGround.GetDataName();
        }

        public WordBook GetWordBook() {
            return vsMan.GetWordBook(WordBook);
        }
        #endregion

        /// <summary>
        /// Picks the first owned item, in the dictionary's enumeration order, that is a default
        /// item at the main position and has sex 2 or the avatar's sex. Sex 2 acts as fitting both
        /// sexes. It reads param.sex, so param must be set.
        /// </summary>
        Equip FindDefaultEquip(Equipment.Position position) {
            position = Equipment.GetMainPosition(position);
            return vsMan.equips.Values.FirstOrDefault(
                e => e.IsDefaultItem() && e.GetPosition() == position && (e.GetSex() == 2 || e.GetSex() == param.sex));
        }
        /// <summary>
        /// 指定部位の装備品をデフォルト装備品に変更する
        /// </summary>
        public void PutOff(Equipment.Position position) {
            // The default item goes into the requested position itself, so a default main item can
            // fill a sub or appearance slot. With no default, id 0 is written and the slot becomes
            // null unless 0 is an owned id.
            var defaultEquip = FindDefaultEquip(position);
            if (defaultEquip != null)
                Set(defaultEquip, position);
            else
                Set(position, 0);
        }

        /// <summary>
        /// Uses the item's Part to find the actual slot, so a Sub copy of a head item clears
        /// HeadSub, not Head.
        /// </summary>
        public void PutOff(Equip equip) {
            PutOff(equip.GetEquippedPosition());

        }

        /// <summary>
        /// Null is ignored. AddEquip keeps an existing entry with the same id, so the slot is then
        /// built from that dictionary entry rather than from the object passed in.
        /// </summary>
        public void Set(Equip equip, Equipment.Position position) {
            if (equip == null) return;
            vsMan.AddEquip(equip);
            Set(position, equip.id);
        }

        /// <summary>
        /// Set the specified avatar.
        /// </summary>
        /// <param name="avatar">Avatar.</param>
        public void Set(AvatarVs avatar) {
            // Shares the source avatar's param object, then re-adds each source item to this
            // owner's dictionary and rebuilds the slots. A null source slot is skipped, so this
            // avatar's slot keeps its previous Equip.
            param = avatar.param;
            Set(avatar.Head, Equipment.Position.Head);
            Set(avatar.Body, Equipment.Position.Body);
            Set(avatar.Accessory, Equipment.Position.Accessory);
            Set(avatar.Dictionary, Equipment.Position.Dictionary);
            Set(avatar.Greeting, Equipment.Position.Greeting);
            Set(avatar.Victory, Equipment.Position.Victory);
            Set(avatar.Title, Equipment.Position.Title);
            Set(avatar.BackGround, Equipment.Position.BG);
            Set(avatar.CutIn, Equipment.Position.CutIn);
            Set(avatar.HeadSub, Equipment.Position.HeadSub);
            Set(avatar.BodySub, Equipment.Position.BodySub);
            Set(avatar.AccessorySub, Equipment.Position.AccessorySub);
            Set(avatar.DictionarySub, Equipment.Position.DictionarySub);
            Set(avatar.HeadAppearance, Equipment.Position.HeadAppearance);
            Set(avatar.BodyAppearance, Equipment.Position.BodyAppearance);
            Set(avatar.AccessoryAppearance, Equipment.Position.AccessoryAppearance);
            Set(avatar.DictionaryAppearance, Equipment.Position.DictionaryAppearance);
        }

        /// <summary>
        /// Set the specified param.
        /// </summary>
        /// <param name="param">Parameter.</param>
        public void Set(AvatarParam param) {
            // Fills in missing sub or appearance arrays with four zeros before SetAsParam, because
            // SetAsParam and Set(position, id) index [0]..[3] directly. A null param goes through
            // to SetAsParam and clears all slots.
            if (param != null) {
                if (param.sub == null) {
                    param.sub = new int[4];
                }
                if (param.appearance == null) {
                    param.appearance = new int[4];
                }
            }
            SetAsParam(param);
        }

        /// <summary>
        /// Resolves param ids against the owner's dictionary after it has been filled, for example
        /// right after SetEquips. Set(equip, position) writes each found id back into param, and
        /// ids that are not found leave their slot untouched.
        /// </summary>
        public void Setup() {
            // Ids not in the table, or unknown to EquipmentManager, are skipped. Each found equip
            // goes to the slot matching its place in GetEquips.
            var positions = new[] {
                Equipment.Position.Head, Equipment.Position.Body, Equipment.Position.Accessory, Equipment.Position.Dictionary,
                Equipment.Position.BG, Equipment.Position.Greeting, Equipment.Position.CutIn, Equipment.Position.Victory, Equipment.Position.Title,
                Equipment.Position.HeadSub, Equipment.Position.BodySub, Equipment.Position.AccessorySub, Equipment.Position.DictionarySub,
                Equipment.Position.HeadAppearance, Equipment.Position.BodyAppearance, Equipment.Position.AccessoryAppearance, Equipment.Position.DictionaryAppearance
            };
            // The index advances for every id, skipped ones included, so each id stays paired with
            // its position.
            var index = 0;
            foreach (var id in param.GetEquips()) {
                var position = positions[index++];
                if (vsMan.equips.ContainsKey(id) && EquipmentManager.Exists(vsMan.equips[id])) {
                    Set(vsMan.equips[id], position);
                }
            }
        }

        #region AvatarAction

        /// <summary>
        /// These three helpers forward to Character and need a model set through SetModel.
        /// </summary>
        public bool IsFinishedMotion(string name) {
            return Character.IsFinishedMotion(name);
        }

        public void SetCharaMotionParam(string paramName, float paramValue) {
            Character.SetMotionParam(paramName, paramValue);
        }

        public void SetCharaMotion(string name, float duration = 0f) {
            Character.SetMotion(name, duration);
        }
        #endregion

        /// <summary>
        /// Joins the description of each filled slot with a trailing colon. It is declared without
        /// override, like AvatarParam.ToString.
        /// </summary>
        public string ToString() {
            return GetCurrentEquipments()
                    .Aggregate(string.Empty,
                               (current, e) => current + GetDesc(e) + ":");
        }

        static string GetDesc(Equip equip) {
            return equip == null ? string.Empty : equip.ToString();
        }

        /// <summary>
        /// Returns a new Equip copied from the owned entry with the given Part, or null when the id
        /// is not owned. The dictionary entry's own Part is left as it was.
        /// </summary>
        Equip EquipCommon(int id, Equip.Parts part) {
            if (!vsMan.equips.ContainsKey(id)) return null;
            return new Equip(vsMan.equips[id]) {Part = part};
        }

        /// <summary>
        /// Places an owned, catalog-known item at its catalog position. That is always a main
        /// position, never a sub or appearance slot.
        /// </summary>
        void Set(int id) {
            if (vsMan.equips.ContainsKey(id) && EquipmentManager.Exists(vsMan.equips[id])) {
                var equip = vsMan.equips[id];
                Set(equip, equip.GetPosition());
            }
        }

        /// <summary>
        /// Writes the id into param and rebuilds the matching slot copy. Main positions get
        /// Parts.Main, sub positions Parts.Sub, and appearance positions Parts.Appearance.
        /// Positions not listed are ignored. param and its arrays must not be null.
        /// </summary>
        void Set(Equipment.Position position, int id) {
            switch (position) {
            case Equipment.Position.Head:
                param.head = id;
                Head       = EquipCommon(id, Equip.Parts.Main);
                break;
            case Equipment.Position.Body:
                param.body = id;
                Body       = EquipCommon(id, Equip.Parts.Main);
                break;
            case Equipment.Position.Accessory:
                param.accessory = id;
                Accessory       = EquipCommon(id, Equip.Parts.Main);
                break;

            case Equipment.Position.Dictionary:
                param.dictionary = id;
                Dictionary       = EquipCommon(id, Equip.Parts.Main);
                break;

            case Equipment.Position.BG:
                param.bg   = id;
                BackGround = EquipCommon(id, Equip.Parts.Main);
                break;
            case Equipment.Position.Greeting:
                param.greeting = id;
                Greeting       = EquipCommon(id, Equip.Parts.Main);
                break;
            case Equipment.Position.Victory:
                param.victory = id;
                Victory       = EquipCommon(id, Equip.Parts.Main);
                break;
            case Equipment.Position.Title:
                param.title = id;
                Title       = EquipCommon(id, Equip.Parts.Main);
                break;
            case Equipment.Position.CutIn:
                param.cutins = id;
                CutIn        = EquipCommon(id, Equip.Parts.Main);
                break;

            case Equipment.Position.HeadSub:
                param.sub[0] = id;
                HeadSub      = EquipCommon(id, Equip.Parts.Sub);
                break;
            case Equipment.Position.BodySub:
                param.sub[1] = id;
                BodySub      = EquipCommon(id, Equip.Parts.Sub);
                break;
            case Equipment.Position.AccessorySub:
                param.sub[2]   = id;
                AccessorySub = EquipCommon(id, Equip.Parts.Sub);
                break;
            case Equipment.Position.DictionarySub:
                param.sub[3] = id;
                DictionarySub     = EquipCommon(id, Equip.Parts.Sub);
                break;

            case Equipment.Position.HeadAppearance:
                param.appearance[0] = id;
                HeadAppearance       = EquipCommon(id, Equip.Parts.Appearance);
                break;
            case Equipment.Position.BodyAppearance:
                param.appearance[1] = id;
                BodyAppearance      = EquipCommon(id, Equip.Parts.Appearance);
                break;
            case Equipment.Position.AccessoryAppearance:
                param.appearance[2]    = id;
                AccessoryAppearance = EquipCommon(id, Equip.Parts.Appearance);
                break;
            case Equipment.Position.DictionaryAppearance:
                param.appearance[3] = id;
                DictionaryAppearance     = EquipCommon(id, Equip.Parts.Appearance);
                break;
            }
        }
    }

    /// <summary>
    /// One equip.
    /// </summary>
    public class Equip {
        /// <summary>
        /// Records which kind of slot a copy sits in. GetEquippedPosition uses it to pick the sub
        /// or appearance slot, and GetHitPoint and GetStrength use it to choose or zero stats.
        /// </summary>
        public enum Parts {
            None = 0,
            Main = 1,
            Sub  = 2,
            Appearance = 3,
        }

        public Equip() { }

        /// <summary>
        /// id is the owned-item key in PlayerVs.equips, and eid is the catalog id passed to
        /// EquipmentManager.
        /// </summary>
        public Equip(int id, int eid, int exp, Equip.Parts part) {
            this.id = id;
            this.eid = eid;
            this.exp = exp;
            Part     = part;
        }

        public Equip(int id, int eid, int exp) : this(id, eid, exp, Parts.None) {}
        public Equip(Equip e) : this(e.id, e.eid, e.exp, e.Part) {}
        /// <summary>
        /// Items built from a RuleEquip or an Equipment get id 0, so they carry no owned-item id.
        /// </summary>
        public Equip(RuleEquip e) : this(0, e.eid, e.exp) {}

        public Equip(Equipment e) : this(0, e.id, e.exp) {}

        /// <summary>
        /// Expects at least three entries, [id, eid, exp], the same layout ToArray and the
        /// AvatarEquip triples produce.
        /// </summary>
        public Equip(IList<int> e) : this(e[0], e[1], e[2]) {}

        public int id { get; set; }
        public int eid { get; set; }
        /// <summary>
        /// Stored in an EncryptedInt. The getter relies on its implicit conversion to int, and the
        /// setter writes its value.
        /// </summary>
        public int exp {
            get { return encExp; }
            set {
                encExp.value = value;
            }
        }

        /// <summary>
        /// Compares owned ids only, not eid or exp. Two items built with id 0 are therefore equal.
        /// </summary>
        public bool IsEqual(Equip other) {
            return other != null && id == other.id;
        }

        readonly EncryptedInt encExp = new EncryptedInt(7324, 0);

        Equipment equipment;
        /// <summary>
        /// Caches the catalog entry after the first lookup. If the lookup returns null, it is
        /// retried on every call. Writing eid directly keeps the old cache, so SetRuleEquip clears
        /// it after changing eid.
        /// </summary>
        Equipment GetEquipment() {
            return equipment ?? (equipment = EquipmentManager.GetInfo(eid));
        }

        /// <summary>
        /// -1 means the rarity has not been loaded yet. ClearCache sets it back to -1.
        /// </summary>
        int rarity_ = -1;
        public void ClearCache() {
            rarity_ = -1;
            equipment = null;
        }

        /// <summary>
        /// A cut-in's catalog name is a comma list whose first element is the display name;
        /// PlayerVs.GetCutIn reads the later ones. With no catalog entry, a fallback text ending in
        /// the eid is returned.
        /// </summary>
        public string GetName() {
            var equip = GetEquipment();
            if (equip == null) return "存在しない:" + eid;
            var name = equip.name;
            return GetPosition() == Equipment.Position.CutIn ? name.Split(',')[0] : name;
        }

        #region Equpment parameters
        public Parts Part { get; set; }

        /// <summary>
        /// Returns the catalog position, which ignores Part. Use GetEquippedPosition to find the
        /// slot a copy actually occupies.
        /// </summary>
        public Equipment.Position GetPosition() {
            return GetEquipment().position;
        }

        /// <summary>
        /// Combines the catalog position with Part. For example, Head with Sub gives HeadSub, Head
        /// with Appearance gives HeadAppearance, and Head with Main or None stays Head. Positions
        /// outside the four groups are returned unchanged.
        /// </summary>
        public Equipment.Position GetEquippedPosition() {
            var position = GetEquipment().position;
            switch (position) {
            case Equipment.Position.Head: return Part == Parts.Sub ? Equipment.Position.HeadSub : Part == Parts.Appearance ? Equipment.Position.HeadAppearance : position;

            case Equipment.Position.Body: return Part == Parts.Sub ? Equipment.Position.BodySub : Part == Parts.Appearance ? Equipment.Position.BodyAppearance : position;

            case Equipment.Position.Accessory: return Part == Parts.Sub ? Equipment.Position.AccessorySub : Part == Parts.Appearance ? Equipment.Position.AccessoryAppearance : position;

            case Equipment.Position.Dictionary: return Part == Parts.Sub ? Equipment.Position.DictionarySub : Part == Parts.Appearance ? Equipment.Position.DictionaryAppearance : position;
            }
            return position;
        }

        public int GetSex() {
            return GetEquipment().sex;
        }

        public int GetRarity() {
            return rarity_ == -1 ? (rarity_ = EquipmentManager.GetRarity(eid)) : rarity_;
        }

        /// <summary>
        /// Rarity 0 items are always level 1, and GetMaxLevel also returns 1 for them, so they get
        /// full stats in the HP and strength formulas.
        /// </summary>
        public int GetLevel() {
            return GetRarity() == 0 ? 1 : EquipmentManager.GetLevel(GetRarity(), exp);
        }

        public int GetMaxLevel() {
            return GetRarity() == 0
                       ? 1
                       : EquipmentManager.GetMaxLevel(GetRarity());
        }

        public EquipSkill GetSkill() {
            return EquipmentManager.GetSkill(this);
        }

        public EquipSkillType GetSkillType() {
            return EquipmentManager.GetSkillType(this);
        }

        public EquipSkill GetSkill(Parts part) {
            return EquipmentManager.GetSkill(this, part);
        }

        public EquipSkillType GetSkillType(Parts part) {
            return EquipmentManager.GetSkillType(this, part);
        }

        /// <summary>
        /// Uses this copy's own Part, unlike GetSkillType(), which passes no part. It returns
        /// SkillTarget.None when no skill type is found.
        /// </summary>
        public SkillTarget GetSkillTarget() {
            var skill = EquipmentManager.GetSkillType(this, Part);
            return skill == null ? SkillTarget.None : skill.target;
        }

        public int GetPrice() {
            return GetEquipment().price;
        }

        public int GetRecylePoint() {
            return GetEquipment().recyclePoint;
        }

        public int GetSynthExp() {
            return GetEquipment().synthExp;
        }

        public int GetSortOrder() {
            return GetEquipment().sortOrder;
        }

        public string GetDataName() {
            return GetEquipment().dataName;
        }

        public string GetSprite() {
            return GetEquipment().sprite;
        }

        public string GetDescription() {
            return GetEquipment().description;
        }

        public Equipment.Type GetType() {
            return GetEquipment().type;
        }

        public bool IsDictionary() {
            return GetEquipment().type == Equipment.Type.Dictionary;
        }
        /// <summary>
        /// レアリティ0の装備の場合trueかつカスタム装備のtype（コンパニオンパーツ）の場合はfalse
        /// </summary>
        public bool IsLevelDrawable() {
            // False only for a Customize-type item with rarity 0 or below. Any positive rarity, or
            // any other type, is drawable.
            var rarity = GetRarity();
            return rarity > 0 ||
                   !(GetType() == Equipment.Type.Customize);
        }

        public bool IsDefaultItem()
        {
            return GetEquipment().IsDefaultItem();
        }

        public bool IsNoEquipPanel()
        {
            return GetEquipment().IsNoEquipPanel();
        }

        public bool IsCpuItem()
        {
            return GetEquipment().IsCpuItem();
        }

        public bool CanEquip(int sex) {
            return GetEquipment().CanEquip(sex);
        }

        #endregion
        #region Experience
        public int GetMinimumExpForLevel(int level) {
            return EquipmentManager.GetMinimumExpForLevel(GetRarity(), level);
        }

        public int GetLevelCommon(int exp) {
            return EquipmentManager.GetLevelCommon(GetRarity(), exp);
        }

        public int GetEstimatedLevel(int exp) {
            return EquipmentManager.GetEstimatedLevel(GetRarity(), exp);
        }

        public int GetExpToNextLevel() {
            return EquipmentManager.GetExpToNextLevel(GetRarity(), exp);
        }

        public float GetExpPercentageToNextLevel() {
            return EquipmentManager.GetExpPercentageToNextLevel(GetRarity(), exp);
        }
        #endregion

        /// <summary>
        /// The same grouping Set(position, id) applies: the nine main positions give Main, the four
        /// sub positions Sub, the four appearance positions Appearance, and anything else None.
        /// </summary>
        public static Parts GetPartsFromPosition(Equipment.Position position) {
            switch (position) {
            case Equipment.Position.Head:
            case Equipment.Position.Body:
            case Equipment.Position.Accessory:
            case Equipment.Position.Dictionary:
            case Equipment.Position.BG:
            case Equipment.Position.Greeting:
            case Equipment.Position.CutIn:
            case Equipment.Position.Victory:
            case Equipment.Position.Title:
                return Parts.Main;

            case Equipment.Position.HeadSub:
            case Equipment.Position.BodySub:
            case Equipment.Position.AccessorySub:
            case Equipment.Position.DictionarySub:
                return Parts.Sub;

            case Equipment.Position.HeadAppearance:
            case Equipment.Position.BodyAppearance:
            case Equipment.Position.AccessoryAppearance:
            case Equipment.Position.DictionaryAppearance:
                return Parts.Appearance;

            default:
                return Parts.None;
            }
        }

        /// <summary>
        /// Rule装備情報に対応するDB装備情報をセットアップする
        /// </summary>
        public void SetRuleEquip(int eid, int exp) {
            // Swaps the catalog item and exp but keeps id and Part, so the slot and its owned id
            // stay the same. The cache must be cleared so name, rarity and stats are read for the
            // new eid.
            this.eid = eid;
            this.exp = exp;
            // キャッシュをクリア
            ClearCache();
        }

        #region Hitpoint and Strength
        public int GetHitPoint() {
            return GetHitPoint(Part);
        }

        /// <summary>
        /// Appearance copies add no HP. Sub copies use subHitPoint, and everything else uses
        /// maxHitPoint, scaled by level over max level in integer math. For example, maxHitPoint
        /// 300 at level 3 of 10 gives 300*3/10 = 90. Math.Max keeps the divisor at least 1.
        /// </summary>
        public int GetHitPoint(Parts part) {
            if (part == Parts.Appearance) { return 0; };
            var info = GetEquipment();
            return info != null ? (part == Parts.Sub ? info.subHitPoint : info.maxHitPoint) * GetLevel() / Math.Max(GetMaxLevel(), 1) : 0;
        }

        public int GetStrength() {
            return GetStrength(Part);
        }

        /// <summary>
        /// Same scaling as GetHitPoint(Parts). For example, a Sub copy with subStrength 50 at level
        /// 7 of 10 gives 35.
        /// </summary>
        public int GetStrength(Parts part) {
            if (part == Parts.Appearance) { return 0; }
            var info = GetEquipment();
            return info != null ? (part == Parts.Sub ? info.subStrength : info.maxStrength) * GetLevel() / Math.Max(GetMaxLevel(), 1) : 0;
        }
        #endregion

        /// <summary>
        /// Cut-in voices are a comma list and idx is clamped to it. With "a,b,c", idx 5 gives "c"
        /// and idx -1 gives "a". Other positions return the whole string and ignore idx.
        /// </summary>
        public string GetVoice(int idx = 0) {
            var v = GetEquipment().voice;
            if (string.IsNullOrEmpty(v)) return string.Empty;
            return GetPosition() == Equipment.Position.CutIn
                       ? v.Split(',')[Mathf.Clamp(idx, 0, v.Split(',').Length - 1)]
                       : v;
        }

        public void PlayVoice(int idx = 0) {
            var v = GetVoice(idx);
            if (!string.IsNullOrEmpty(v))
                GameManager.PlaySFX(v);
        }

        /// <summary>
        /// Part uses placeholder {12} so it prints right after position. Max HP and strength are
        /// read from a fresh catalog lookup rather than the cache.
        /// </summary>
        public string ToString() {
            return string.Format(
                @"id:{0}, eid:{1}, exp:{2}, name:{3}, position:{4}, part:{12}, rarity:{5}, level:{6}, maxLevel:{7}, hp:{8}, maxHp:{9}, str:{10}, maxStr:{11}",
                id, eid, exp, GetName(), GetPosition(), GetRarity(), GetLevel(), GetMaxLevel(), GetHitPoint(), EquipmentManager.GetInfo(eid).maxHitPoint, GetStrength(), EquipmentManager.GetInfo(eid).maxStrength, Part);
        }

        /// <summary>
        /// The inverse of Equip(IList&lt;int&gt;).
        /// </summary>
        public int[] ToArray() {
            return new[] {id, eid, exp};
        }
    }

    /// <summary>
    /// In the triples built from a player, the first element is a fixed slot number from 1 to 17,
    /// not an original owned id. GetAvatarParam turns those numbers into param ids, and SetEquips
    /// uses them as dictionary keys, so Setup finds, for example, triple {1, eid, exp} as owned id
    /// 1 in Head.
    /// </summary>
    public class AvatarEquip {
        public int sex;
        public int face;
        public int hair;
        public int hairColor;
        public int eyeColor;

        public int[] head;
        public int[] body;
        public int[] accessory;
        public int[] dictionary;

        public int[] bg;
        public int[] greeting;
        public int[] cutins;
        public int[] victory;
        public int[] title;

        public int wordBook;

        public int[][] sub;
        public int[][] appearance;

        /// <summary>
        /// Allocates only the outer sub and appearance arrays. Every triple starts null, which
        /// GetId reads as id 0.
        /// </summary>
        public AvatarEquip() {
            sub = new int[4][];
            appearance = new int[4][];
        }

        /// <summary>
        /// Reads eid and exp from every slot of the player's current avatar, so all 17 slots must
        /// be filled.
        /// </summary>
        public AvatarEquip(PlayerVs player) {
            var avatar = player.avatar;

            sex = avatar.Sex;
            face = avatar.Face;
            hair = avatar.Hair;
            hairColor = avatar.HairColor;
            eyeColor = avatar.EyeColor;

            head      = new[] { 1, avatar.Head.eid      , avatar.Head.exp };
            body      = new[] { 2, avatar.Body.eid      , avatar.Body.exp };
            accessory = new[] { 3, avatar.Accessory.eid , avatar.Accessory.exp };
            dictionary      = new[] { 4, avatar.Dictionary.eid , avatar.Dictionary.exp };

            bg        = new[] { 5, avatar.BackGround.eid , avatar.BackGround.exp };
            greeting  = new[] { 6, avatar.Greeting.eid   , avatar.Greeting.exp };
            cutins    = new[] { 7, avatar.CutIn.eid      , avatar.CutIn.exp };
            victory   = new[] { 8, avatar.Victory.eid    , avatar.Victory.exp };
            title     = new[] { 9, avatar.Title.eid      , avatar.Title.exp };

            wordBook = avatar.WordBook;

            sub = new int[4][];
            sub[0] = new[] {10, avatar.HeadSub.eid, avatar.HeadSub.exp};
            sub[1] = new[] {11, avatar.BodySub.eid, avatar.BodySub.exp};
            sub[2] = new[] {12, avatar.AccessorySub.eid, avatar.AccessorySub.exp};
            sub[3] = new[] {13, avatar.DictionarySub.eid, avatar.DictionarySub.exp};

            appearance = new int[4][];
            appearance[0] = new[] { 14, avatar.HeadAppearance.eid, avatar.HeadAppearance.exp };
            appearance[1] = new[] { 15, avatar.BodyAppearance.eid, avatar.BodyAppearance.exp };
            appearance[2] = new[] { 16, avatar.AccessoryAppearance.eid, avatar.AccessoryAppearance.exp };
            appearance[3] = new[] { 17, avatar.DictionaryAppearance.eid, avatar.DictionaryAppearance.exp };
        }

        /// <summary>
        /// A missing triple becomes id 0.
        /// </summary>
        static int GetId(IList<int> array) {
            return ReferenceEquals(array, null) ? 0 : array[0];
        }

        /// <summary>
        /// Builds a fresh AvatarParam from the triples' first elements, with 0 for missing triples.
        /// The outer sub and appearance arrays must exist.
        /// </summary>
        public AvatarParam GetAvatarParam() {
            return new AvatarParam {
                sex         = sex,
                face        = face,
                hair        = hair,
                hairColor   = hairColor,
                eyeColor    = eyeColor,

                head        = GetId(head),
                body        = GetId(body),
                accessory   = GetId(accessory),
                dictionary  = GetId(dictionary),

                bg          = GetId(bg),
                greeting    = GetId(greeting),
                cutins      = GetId(cutins),
                victory     = GetId(victory),
                title       = GetId(title),

                wordBook    = wordBook,

                sub = new[] { GetId(sub[0]), GetId(sub[1]), GetId(sub[2]), GetId(sub[3]) },
                appearance = new[] { GetId(appearance[0]), GetId(appearance[1]), GetId(appearance[2]), GetId(appearance[3]) },
            };
        }

        /// <summary>
        /// Sets bit 1, 2, 4 or 8 when entry 0, 1, 2 or 3 has a non-zero eid. For example, a head
        /// and an accessory entry give 1|4 = 5. This matches the bits PlayerVs.CanUseHeadSub and
        /// the like test, and all four triples must be present.
        /// </summary>
        int GetEquipFlags(int[][] equips) {
            return (equips[0][1] == 0 ? 0 : 1) |
                   (equips[1][1] == 0 ? 0 : 2) |
                   (equips[2][1] == 0 ? 0 : 4) |
                   (equips[3][1] == 0 ? 0 : 8);
        }
        
        public int GetSubEquipFalgs() {
            return GetEquipFlags(sub);
        }

        public int GetAppearanceEquipFalgs() {
            return GetEquipFlags(appearance);
        }

        /// <summary>
        /// Same 17-slot order as AvatarParam.GetEquips. PlayerVs.SetEquips takes this array and
        /// skips null triples.
        /// </summary>
        public int[][] GetEquips() {
            return new[] {head, body, accessory, dictionary, bg, greeting, cutins, victory, title,
                          sub[0], sub[1], sub[2], sub[3],
                          appearance[0], appearance[1], appearance[2], appearance[3], };
        }

    }

    /// <summary>
    /// A catalog item and exp that replace the items in matching slots.
    /// PlayerVs.SetRuleEquipsToAvatars applies it.
    /// </summary>
    public class RuleEquip {
        public int eid;
        public int exp;
    }
}
