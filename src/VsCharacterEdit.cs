/*
 * Runs a three-screen avatar editor: sex selection (Mode1), face, hair and colour editing (Mode2)
 * and confirmation (Mode3), switched by CharaEditInitialize, CharaModeEdit and CharaModeDecide.
 * One randomized parameter set per sex lives in the static avatarParams array, and curParam holds
 * the set being edited. When the slot index is below the avatar count, OnEnable seeds that set
 * from the existing avatar. Every button press goes through OnClickButton, which changes screen,
 * rebuilds the scrolling list for a category, or finishes. Picking a list entry writes its id into
 * curParam, re-sets the temporary model and redraws labels and check marks; OnFinishEdit then
 * copies curParam onto the player's avatar and acts according to the static editMode.
 */
using System;
using UnityEngine;

public class VsCharacterEdit : MonoBehaviour
{
    /// <summary>
    /// Which part the scrolling list edits; set by LoadButtonList and the sex branch of
    /// OnClickButton, and read by GetPartsId, SetAvatar and MyUpdateList.
    /// </summary>
    private enum Category
    {
        Face,
        Hair,
        HairColor,
        EyeColor,
    }

    /// <summary>
    /// The visible screen, one per Mode1/Mode2/Mode3 child; BackButtonClick steps back one mode at
    /// a time.
    /// </summary>
    private enum Mode
    {
        SexSelect,
        CharaEdit,
        Decide,
    }

    /// <summary>
    /// Chooses the header back button on the first screen, what OnFinishEdit does and where
    /// OnCancelEdit transits.
    /// </summary>
    public enum EditMode
    {
        Create,
        Add,
        Customize,
    }

    /// <summary>
    /// Names starting with this prefix take the sex-select and random-parts branches of
    /// OnClickButton.
    /// </summary>
    private const string BUTTON_NAME_HEADER_CHANGE = "Change";

    /// <summary>
    /// Passed to ListView.Initialize; listItemPanelSize.y equals listItemOffsetY (82), so row
    /// height and row step are the same.
    /// </summary>
    private const float listItemViewWidth = 288.0f;
    private const float listItemOffsetY = 82.0f;
    private static readonly Vector3 listItemPanelSize = new Vector3(listItemViewWidth, listItemOffsetY, 0.0f);

    /// <summary>
    /// Y of the first row; row i sits at -71 - 82 * i.
    /// </summary>
    private const float ListItemOffset = -71.0f;

    /// <summary>
    /// When null, Update applies GameManager.SetFont to this object every frame instead.
    /// </summary>
    private static Action updater;

    /// <summary>
    /// Static, so it outlives the component and is read from OnEnable onward through UpdateHeader;
    /// SetEditMode needs to be called before this object is enabled.
    /// </summary>
    private static EditMode editMode;

    private Mode mode;

    private Category category;

    /// <summary>
    /// Category tab sprites; UpdateCategoryButton turns exactly one ON.
    /// </summary>
    private GameObject faceSprite;
    private GameObject hairSprite;
    private GameObject hairColorSprite;
    private GameObject eyeColorSprite;

    private GameObject charaEditMode1;
    private GameObject charaEditMode2;
    private GameObject charaEditMode3;

    /// <summary>
    /// Selectable entries for the sex last passed to LoadCustomizeList; only the face and hair
    /// lists depend on sex.
    /// </summary>
    private ModelManager.FaceAndHairInfo[] faceList;
    private ModelManager.FaceAndHairInfo[] hairList;
    private ModelManager.ColorInfo[] hairColorList;
    private ModelManager.ColorInfo[] eyeColorList;

    /// <summary>
    /// Show curParam's current choices; refreshed by LoadAvatarSettingLabel.
    /// </summary>
    private UILabel faceLabel;
    private UILabel hairLabel;
    private UISprite hairColorPlate;
    private UISprite eyeColorPlate;

    /// <summary>
    /// Temporary models of the edited sex and of the other sex. A null currentPlayerModel tells
    /// CharaEditInitialize that the temporary models have not been set up since OnEnable.
    /// </summary>
    private ModelManager.PlayerModel currentPlayerModel;
    private ModelManager.PlayerModel anotherPlayerModel;

    /// <summary>
    /// One list view is reused for every category; CreateNewButtonList closes the open list before
    /// building the next.
    /// </summary>
    private readonly ListViewSingle<ListViewItem<VsPartsListInfo>> ListView = new ListViewSingle<ListViewItem<VsPartsListInfo>>();
    /// <summary>
    /// listCount and partsInfoList describe the open list; dataPartsList or dataColorList supplies
    /// its entries depending on category.
    /// </summary>
    private int listCount;
    private ModelManager.FaceAndHairInfo[] dataPartsList;
    private ModelManager.ColorInfo[] dataColorList;
    private VsPartsListInfo[] partsInfoList;
    private GameObject goPartsList;
    private GameObject refPartsButton;
    private GameObject refColorButton;
    private GameObject spacerTop;
    private GameObject spacerBottom;

    /// <summary>
    /// Empty set of scene names handed to SceneManager.DeferredRemove on enable.
    /// </summary>
    private static readonly string[] UnLoadSceneNameList = new string[]{};

    /// <summary>
    /// The set being edited; CharaEditInitialize writes it back into avatarParams at its sex so the
    /// sex-select preview shows the edits.
    /// </summary>
    private static ModelManager.PlayerModel.Param curParam;
    /// <summary>
    /// Parameters read from the existing avatar in OnEnable.
    /// </summary>
    private static ModelManager.PlayerModel.Param lastAvatarParam;

    /// <summary>
    /// One entry per sex, indexed by the Sex enum cast to int.
    /// </summary>
    private static ModelManager.PlayerModel.Param[] avatarParams = new ModelManager.PlayerModel.Param[2];

    /// <summary>
    /// Set on each enable; only the tutorial path of a Create finish clears it, which makes
    /// OnDisable leave the temporary models loaded.
    /// </summary>
    private static bool resetTmpPlayerModels;

    public static void SetEditMode(EditMode emode)
    {
        editMode = emode;
    }

    /// <summary>
    /// Builds default sets for both sexes and randomizes each. LoadCustomizeList must run before
    /// each SetRandom because SetRandom picks from the lists just loaded. Every list must be
    /// non-empty: Random.Range(0, 0) returns 0, and indexing an empty array throws.
    /// </summary>
    private void Awake()
    {
        avatarParams[(int)ModelManager.PlayerModel.Sex.Male] = ModelManager.PlayerModel.Param.DefaultParam((int)ModelManager.PlayerModel.Sex.Male, false);
        avatarParams[(int)ModelManager.PlayerModel.Sex.Female] = ModelManager.PlayerModel.Param.DefaultParam((int)ModelManager.PlayerModel.Sex.Female, false);

        curParam = avatarParams[(int)ModelManager.PlayerModel.Sex.Male];

        LoadCustomizeList((int)ModelManager.PlayerModel.Sex.Male);
        SetRandom(ref avatarParams[(int)ModelManager.PlayerModel.Sex.Male]);

        LoadCustomizeList((int)ModelManager.PlayerModel.Sex.Female);
        SetRandom(ref avatarParams[(int)ModelManager.PlayerModel.Sex.Female]);

        // Read again after randomizing, so the editor starts from the randomized male set.
        curParam = avatarParams[(int)ModelManager.PlayerModel.Sex.Male];
    }

    private void LoadCustomizeList(int _sex = 0)
    {
        faceList = ModelManager.GetUserSelectableFaceAndHairList(_sex, ModelManager.FaceAndHairInfo.Kind.Face);
        hairList = ModelManager.GetUserSelectableFaceAndHairList(_sex, ModelManager.FaceAndHairInfo.Kind.Hair);
        hairColorList = ModelManager.GetUserSelectableColorList(ModelManager.ColorInfo.Kind.Hair);
        eyeColorList = ModelManager.GetUserSelectableColorList(ModelManager.ColorInfo.Kind.Eye);
    }

    /// <summary>
    /// Names are looked up by id; colour plates use the entry's calcedColor.
    /// </summary>
    private void LoadAvatarSettingLabel()
    {
        faceLabel.text = ModelManager.GetFaceAndHairName(curParam.face);
        hairLabel.text = ModelManager.GetFaceAndHairName(curParam.hair);
        hairColorPlate.color = ModelManager.GetColorInfoById(curParam.hairColor).calcedColor;
        eyeColorPlate.color = ModelManager.GetColorInfoById(curParam.eyeColor).calcedColor;
    }

    /// <summary>
    /// Only a Create on the sex-select screen hides the back button and clears its delegate; every
    /// other state routes back to BackButtonClick.
    /// </summary>
    private void UpdateHeader()
    {
        MenuHeader.ShowPlayerStatus();

        MenuHeader.ShowHeader(true, true);
        
        if (editMode == EditMode.Create && mode == Mode.SexSelect)
        {
            MenuHeader.SetHeader("017_MenuLabel_CharaSettei", string.Empty, false);
            MenuHeader.SetBackButtonDelegate(null);
        }
        else
        {
            MenuHeader.SetHeader("017_MenuLabel_CharaSettei", string.Empty, true);
            MenuHeader.SetBackButtonDelegate(BackButtonClick);
        }
    }

    private void OnEnable()
    {
        ProgressBar.SetValue(1, 1, 1);

        // The editor always opens on sex selection, whatever screen it was on before being
        // disabled.
        mode = Mode.SexSelect;

        BgManager.SetBg(BgManager.CommonBg.fireVs);
        TopMenu.PlayBGM();

        // A slot index below the avatar count means an existing avatar is being edited. Its
        // parameters replace the random set for its sex and become curParam; a new slot keeps the
        // random sets from Awake.
        if (VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount)
        {
            PlayerVs.AvatarVs avatar = GameManager.playerVs.avatar;
            lastAvatarParam = ModelManager.PlayerModel.Param.ParamFromAvatarVs(avatar, false);
            curParam = avatarParams[avatar.Sex] = lastAvatarParam;
        }
        
        // Clearing both model references makes CharaEditInitialize run Setup on the temporary
        // models again.
        ModelManager.HideAllModels();
        resetTmpPlayerModels = true;
        currentPlayerModel = null;
        anotherPlayerModel = null;

        SceneManager.DeferredRemove(UnLoadSceneNameList);

        charaEditMode1 = this.gameObject.FindChild("Mode1");
        charaEditMode2 = this.gameObject.FindChild("Mode2");
        charaEditMode3 = this.gameObject.FindChild("Mode3");

        hairLabel = charaEditMode2.GetComponent<UILabel>("Menu/CurrentSelection/HairPlate/HairLabel");
        faceLabel = charaEditMode2.GetComponent<UILabel>("Menu/CurrentSelection/FacePlate/FaceLabel");
        hairColorPlate = charaEditMode2.GetComponent<UISprite>("Menu/CurrentSelection/HairColorPlate/Color");
        eyeColorPlate = charaEditMode2.GetComponent<UISprite>("Menu/CurrentSelection/EyeColorPlate/Color");

        hairSprite = charaEditMode2.FindChild("Menu/MenuHair0");
        faceSprite = charaEditMode2.FindChild("Menu/MenuFace0");
        hairColorSprite = charaEditMode2.FindChild("Menu/MenuHairColor0");
        eyeColorSprite = charaEditMode2.FindChild("Menu/MenuEyesColor0");
        
        goPartsList = charaEditMode2.FindChild("PartsList");
        refPartsButton = goPartsList.FindChild("ListRoot/Ref_PartsButton");
        refColorButton = goPartsList.FindChild("ListRoot/Ref_ColorButton");
        spacerTop = goPartsList.FindChild("ListRoot/SpacerTop");
        spacerBottom = goPartsList.FindChild("ListRoot/SpacerBottom");

        // The reference buttons stay hidden; CreatePartsButton clones them and activates each
        // clone.
        refPartsButton.SetActive(false);
        refColorButton.SetActive(false);

        DrawUtil.SetLabelFont(charaEditMode3, "Decide/DecidePanel/Label");

        CharaEditInitialize();
    }

    /// <summary>
    /// Temporary models are unloaded unless the tutorial path cleared resetTmpPlayerModels.
    /// </summary>
    private void OnDisable()
    {
        if (resetTmpPlayerModels)
        {
            ModelManager.HideNonPlayerModels();
            ModelManager.UnloadTmpPlayerModels();
        }

        currentPlayerModel = null;
        anotherPlayerModel = null;
    }

    /// <summary>
    /// Picks a uniformly random entry from each loaded list, so those lists must match param's sex.
    /// </summary>
    private void SetRandom(ref ModelManager.PlayerModel.Param param)
    {
        param.face = faceList[UnityEngine.Random.Range(0, faceList.Length)].id;
        param.hair = hairList[UnityEngine.Random.Range(0, hairList.Length)].id;
        param.hairColor = hairColorList[UnityEngine.Random.Range(0, hairColorList.Length)].id;
        param.eyeColor = eyeColorList[UnityEngine.Random.Range(0, eyeColorList.Length)].id;
    }

    private void CharaEditInitialize()
    {
        mode = Mode.SexSelect;

        UpdateHeader();

        charaEditMode1.SetActive(true);
        charaEditMode2.SetActive(false);
        charaEditMode3.SetActive(false);

        // Saves edits made in Mode2 before CharaModeEdit picks up the other sex's set.
        avatarParams[curParam.sex] = curParam;

        // On the first entry after OnEnable, both temporary models are set up from their sex's set
        // and shown in their Mode1 slots once setup calls back. Coming back from Mode2, they
        // already exist and are only shown again.
        if (currentPlayerModel == null)
        {
            ModelManager.GetTmpPlayerM().Setup(avatarParams[(int)ModelManager.PlayerModel.Sex.Male], true,
                new Action(() =>
                {
                    ModelManager.GetTmpPlayerM().Show(this.gameObject, "Mode1/avatar_M01");
                })
            );

            ModelManager.GetTmpPlayerF().Setup(avatarParams[(int)ModelManager.PlayerModel.Sex.Female], true,
                new Action(() =>
                {
                    ModelManager.GetTmpPlayerF().Show(this.gameObject, "Mode1/avatar_F01");
                })
            );
        }
        else
        {
            ModelManager.GetTmpPlayerM().Show(this.gameObject, "Mode1/avatar_M01");
            ModelManager.GetTmpPlayerF().Show(this.gameObject, "Mode1/avatar_F01");
        }

    }

    /// <summary>
    /// Chooses the temporary model that matches curParam.sex, shows it in the Mode2 slot and hides
    /// the other model.
    /// </summary>
    private void CharaModeEdit()
    {
        mode = Mode.CharaEdit;

        UpdateHeader();

        charaEditMode1.SetActive(false);
        charaEditMode2.SetActive(true);
        charaEditMode3.SetActive(false);

        currentPlayerModel = curParam.sex == (int)ModelManager.PlayerModel.Sex.Male ? ModelManager.GetTmpPlayerM() : ModelManager.GetTmpPlayerF();
        anotherPlayerModel = curParam.sex == (int)ModelManager.PlayerModel.Sex.Male ? ModelManager.GetTmpPlayerF() : ModelManager.GetTmpPlayerM();

        currentPlayerModel.Show(this.gameObject, "Mode2/avatar");
        anotherPlayerModel.Hide();
    }

    /// <summary>
    /// Same model choice as CharaModeEdit, shown in the Mode3 slot.
    /// </summary>
    private void CharaModeDecide()
    {
        mode = Mode.Decide;

        UpdateHeader();

        charaEditMode1.SetActive(false);
        charaEditMode2.SetActive(false);
        charaEditMode3.SetActive(true);

        currentPlayerModel = curParam.sex == (int)ModelManager.PlayerModel.Sex.Male ? ModelManager.GetTmpPlayerM() : ModelManager.GetTmpPlayerF();
        anotherPlayerModel = curParam.sex == (int)ModelManager.PlayerModel.Sex.Male ? ModelManager.GetTmpPlayerF() : ModelManager.GetTmpPlayerM();
        
        currentPlayerModel.Show(this.gameObject, "Mode3/avatar");
        anotherPlayerModel.Hide();
    }

    /// <summary>
    /// Writes curParam onto the player's avatar, first creating an empty AvatarParam if the avatar
    /// has none.
    /// </summary>
    private void SetCurrentParamToPlayerAvatar()
    {
        PlayerVs.AvatarVs avatar = GameManager.playerVs.avatar;
        if (avatar.GetAsParam() == null)
            avatar.SetAsParam(new PlayerVs.AvatarParam());

        if (avatar.Sex != curParam.sex)
        {
            avatar.Sex = curParam.sex;

            // 元の性別には着れない装飾を外しておく
            PlayerVs.Equip[] equipments = avatar.GetCurrentEquipments();
            foreach (PlayerVs.Equip equip in equipments)
            {
                // Null slots are skipped. Equipment whose GetSex is 2 or equals the new sex stays
                // equipped; all other equipment is taken off.
                if (equip != null && equip.GetSex() != 2 && equip.GetSex() != avatar.Sex)
                    avatar.PutOff(equip);
            }
        }
        avatar.Face = curParam.face;
        avatar.Hair = curParam.hair;
        avatar.EyeColor = curParam.eyeColor;
        avatar.HairColor = curParam.hairColor;
    }

    /// <summary>
    /// When an existing slot is being edited, the main player model is set up with curParam first
    /// and the transit runs from its completion callback. Otherwise the transit runs at once.
    /// </summary>
    private void Goto(String name)
    {
        Action goAction = new Action(() =>
        {
            SceneManager.Transit(name, false, null, null );
            InputCanceler.SetActiveInTransit();
        });
        
        if (VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount)
        {
            ModelManager.player.Setup(
                curParam,
                false,
                goAction
            );
        }
        else
        {
            goAction();
        }
    }

    /// <summary>
    /// The avatar is updated locally before any network call, so the request sends the edited
    /// values.
    /// </summary>
    private void OnFinishEdit()
    {
        SetCurrentParamToPlayerAvatar();
        
        switch (editMode)
        {
            case EditMode.Create:
                NetworkManager.Expand(
                    NetworkManager.ExpandType.Avatar,
                    NetworkManager.OnSuccess(() => {
                        // On the tutorial path no transit happens here, and the temporary models
                        // are kept for OnDisable.
                        if (VsScenario.Tutorial_VsStarting())
                        {
                            resetTmpPlayerModels = false;
                        }
                        else
                        {
                            Goto("VGoToTopMenu");
                        }
                    }));
                break;
            case EditMode.Add:
                if (GameManager.playerVs.IsAvatarSlotExpandable())
                {
                    if (VersusManager.CanFreeExpandChara2())
                    {
						// The expansion request runs only when the dialog invokes its callback;
						// the current slot count is one of the dialog's arguments.
						MessageDialog.Open("dlgFillRequirementAvatarlimit", () => NetworkManager.Expand(
								NetworkManager.ExpandType.Avatar,
								NetworkManager.OnSuccess( () => {
									VsMenu.bChangedAvatar = true;
									Goto("VGoToTopMenu");
								}) ), null, new int[]{ 0, GameManager.playerVs.GetAvatarSlotNum() }, false );
                    }
                    else
                    {
                        Action OnSuccess = () =>
                        {
                            VsMenu.bChangedAvatar = true;
                            Goto("VGoToTopMenu");
                        };
                        // The gem flow runs OnSuccess once the slot expansion succeeds.
                        UseGemProcessUtil.StartProcess(UseGemProcessUtil.UseGemMode.ExpandAvatarSlot, 0, OnSuccess);
                    }
                }
                else
                {
                    MessageDialog.Open("dlgAvatarlimitMax");
                }
                break;
            case EditMode.Customize:
                NetworkManager.SetAvatar(
                    NetworkManager.OnSuccess(() => {
                        // Records the gem cost held in VsMenu.needGemsForChangeAvatar before
                        // leaving.
                        Analyzer.TrackUseGem(Analyzer.DiaType.Other, "ChangeAvater", VsMenu.needGemsForChangeAvatar);
                        Goto("VGoToTopMenu");
                    }));
                break;
        }
    }
    
    /// <summary>
    /// Restores the main player model from the stored avatar, which the editor only changes in
    /// OnFinishEdit. BackButtonClick only calls this on the sex-select screen, where Create has no
    /// back button, so only Add and Customize reach it that way.
    /// </summary>
    private void OnCancelEdit()
    {
        if (VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount)
        {
            ModelManager.player.Setup(
                ModelManager.PlayerModel.Param.ParamFromAvatarVs(GameManager.playerVs.avatar),
                false,
                null
            );
        }

        // Cancelling on a new slot during Add clears the avatar parameters.
        if (editMode == EditMode.Add && VsAvatarSlot.slotIndex >= VsAvatarSlot.avatarCount)
        {
            // 追加キャンセル
            GameManager.playerVs.avatar.SetAsParam(null);
        }

        switch (editMode)
        {
            case EditMode.Add:
                SceneManager.Transit("VGoToTopMenu", false, null, null );
                break;
            case EditMode.Customize:
                SceneManager.Transit("VGoToTopMenu", false, null, null );
                break;
        }
        InputCanceler.SetActiveInTransit();
    }

    /// <summary>
    /// Each press moves one screen back; only the first screen leaves the editor.
    /// </summary>
    private void BackButtonClick()
    {
        switch (mode)
        {
            case Mode.SexSelect:
                OnCancelEdit();
                break;
            case Mode.CharaEdit:
                CharaEditInitialize();
                break;
            case Mode.Decide:
                CharaModeEdit();
                break;
        }
    }

    /// <summary>
    /// Names not listed here leave both category and list unchanged.
    /// </summary>
    private void LoadButtonList(string buttonName)
    {
        switch (buttonName)
        {
            case "MenuFace0":
                category = Category.Face;
                CreateNewButtonList(faceList);
                break;
            case "MenuHair0":
                category = Category.Hair;
                CreateNewButtonList(hairList);
                break;
            case "MenuHairColor0":
                category = Category.HairColor;
                CreateNewButtonList(hairColorList);
                break;
            case "MenuEyesColor0":
                category = Category.EyeColor;
                CreateNewButtonList(eyeColorList);
                break;
        }
    }

    /// <summary>
    /// Dispatches on the pressed button's name and plays the confirm sound, or the slide sound for
    /// names starting with "Menu".
    /// </summary>
    public void OnClickButton()
    {
        string ButtonName = UIButton.current.name;

        string se = "se_sys_kettei02";

        if (ButtonName == "Confirm")
        {
            CharaModeDecide();
        }
        else if ( ButtonName.StartsWith( BUTTON_NAME_HEADER_CHANGE ) )
        {
            if (ButtonName.Contains("Sex"))
            {
                // Index 1 for names containing "Female", otherwise 0.
                int sex = ButtonName.Contains("Female") ? 1 : 0;
                curParam = avatarParams[sex];
                // Lists are reloaded for the chosen sex before the face list is built from them.
                LoadCustomizeList(sex);
                LoadAvatarSettingLabel();
                CharaModeEdit();
                // Face is selected before its list is built, so the check marks compare against
                // the face id.
                category = Category.Face;
                CreateNewButtonList(faceList);
                UpdateCategoryButton(Category.Face);
            }
            else if (ButtonName.Contains("PartsRandom"))
            {
                // Ignored while any model is still loading.
                if (!ModelManager.PlayerModel.IsAnyLoading())
                {
                    SetRandom(ref curParam);
                    UpdateAvatar();
                    // Redraws check marks in the open list to match the new random picks.
                    MyUpdateList();
                }
            }
        }
        else if (ButtonName == "DecidePanel")
        {
            OnFinishEdit();
        }
        else // menu
        {
            faceSprite.SetSprite("154_CaraSet_CategoryButton_OFF");
            hairSprite.SetSprite("154_CaraSet_CategoryButton_OFF");
            hairColorSprite.SetSprite("154_CaraSet_CategoryButton_OFF");
            eyeColorSprite.SetSprite("154_CaraSet_CategoryButton_OFF");

            if (ButtonName.Contains("MenuFace0"))
            {
                UpdateCategoryButton(Category.Face);
            }
            else if (ButtonName.Contains("MenuHair0"))
            {
                UpdateCategoryButton(Category.Hair);
            }
            else if (ButtonName.Contains("MenuHairColor0"))
            {
                UpdateCategoryButton(Category.HairColor);
            }
            else if (ButtonName.Contains("MenuEyesColor0"))
            {
                UpdateCategoryButton(Category.EyeColor);
            }

            if(ButtonName.StartsWith("Menu")){
                se = "se_sys_slide";
            }

            // Names that match no category leave the current list unchanged.
            LoadButtonList(ButtonName);
        }

        GameManager.PlaySFX(se);
    }

    private void UpdateCategoryButton(Category category)
    {
        faceSprite.SetSprite("154_CaraSet_CategoryButton_OFF");
        hairSprite.SetSprite("154_CaraSet_CategoryButton_OFF");
        hairColorSprite.SetSprite("154_CaraSet_CategoryButton_OFF");
        eyeColorSprite.SetSprite("154_CaraSet_CategoryButton_OFF");
        switch (category)
        {
            case Category.Face:
                faceSprite.SetSprite("154_CaraSet_CategoryButton_ON");
                break;
            case Category.Hair:
                hairSprite.SetSprite("154_CaraSet_CategoryButton_ON");
                break;
            case Category.HairColor:
                hairColorSprite.SetSprite("154_CaraSet_CategoryButton_ON");
                break;
            case Category.EyeColor:
                eyeColorSprite.SetSprite("154_CaraSet_CategoryButton_ON");
                break;
        }
    }

    /// <summary>
    /// Runs updater each frame if one is set; otherwise applies the font to this object.
    /// </summary>
    private void Update()
    {
        if (updater != null)
        {
            updater();
        }
        else
        {
            GameManager.SetFont(this);
        }
    }

    /// <summary>
    /// Changes only curParam; the model and labels follow when UpdateAvatar runs.
    /// </summary>
    private void SetAvatar(Category selectType, int partsId)
    {
        switch (selectType)
        {
            case Category.Face:
                curParam.face = partsId;
                break;
            case Category.Hair:
                curParam.hair = partsId;
                break;
            case Category.HairColor:
                curParam.hairColor = partsId;
                break;
            case Category.EyeColor:
                curParam.eyeColor = partsId;
                break;
        }
    }

    /// <summary>
    /// Returns 0 for any category outside the four handled.
    /// </summary>
    private int GetPartsId(Category selectType)
    {
        switch (selectType)
        {
            case Category.Face:
                return curParam.face;
            case Category.Hair:
                return curParam.hair;
            case Category.HairColor:
                return curParam.hairColor;
            case Category.EyeColor:
                return curParam.eyeColor;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Re-sets the edited temporary model, so currentPlayerModel must already be chosen by
    /// CharaModeEdit.
    /// </summary>
    private void UpdateAvatar()
    {
        currentPlayerModel.Setup(curParam, true, null);

        LoadAvatarSettingLabel();
    }

    /// <summary>
    /// A non-null listRoot marks an open list, because CloseButtonList clears it. The factory
    /// clones refPartsButton for each row, OnLoad fills the rows, OnOpen handles a tap, and
    /// OnPostUpdate redraws. The list is then loaded and updated.
    /// </summary>
    private void CreateNewButtonList(ModelManager.FaceAndHairInfo[] list)
    {
        if (this.ListView.listRoot != null)
        {
            CloseButtonList();
        }

        dataPartsList = list;
        listCount = list.Length;
        partsInfoList = new VsPartsListInfo[listCount];
        this.ListView.listRoot = goPartsList.FindChild("ListRoot");
        this.ListView.scrollView = goPartsList.GetComponent<UIScrollView>();
        this.ListView.Initialize(
            listCount,
            new Func<int, GameObject>((idx) => CreatePartsButton(refPartsButton)),
            listItemViewWidth, listItemPanelSize.y, listItemOffsetY, "Base");
        this.ListView.OnPostUpdate += OnListPostUpdate;
        this.ListView.OnLoad += OnPartsListLoad;
        this.ListView.OnOpen += OnPartsListOpen;
        this.ListView.Load();
        this.ListView.Update(true, false);

    }

    /// <summary>
    /// Colour version of the list builder; rows are cloned from refColorButton and use the colour
    /// load and open handlers.
    /// </summary>
    private void CreateNewButtonList(ModelManager.ColorInfo[] list)
    {
        if (this.ListView.listRoot != null)
        {
            CloseButtonList();
        }
        dataColorList = list;
        listCount = list.Length;
        partsInfoList = new VsPartsListInfo[listCount];
        this.ListView.listRoot = goPartsList.FindChild("ListRoot");
        this.ListView.scrollView = goPartsList.GetComponent<UIScrollView>();
        this.ListView.Initialize(
            listCount,
            new Func<int, GameObject>((idx) => CreatePartsButton(refColorButton)),
            listItemViewWidth, listItemPanelSize.y, listItemOffsetY, "Base");
        this.ListView.OnPostUpdate += OnListPostUpdate;
        this.ListView.OnLoad += OnColorListLoad;
        this.ListView.OnOpen += OnColorListOpen;
        this.ListView.Load();
        this.ListView.Update(true, false);
    }

    /// <summary>
    /// Resets the scroll view and list view and clears the list state; the next CreateNewButtonList
    /// sets it again.
    /// </summary>
    private void CloseButtonList()
    {
        this.ListView.ResetScrollView(false);
        this.ListView.Reset();
        this.ListView.listRoot = null;
        this.ListView.scrollView = null;
        partsInfoList = null;
        listCount = 0;
    }

    /// <summary>
    /// Places the row, sets its name and marks it selected when its id equals the id held for the
    /// current category. Row 3 lands at -71 - 246 = -317.
    /// </summary>
    private void MyUpdatePartsListItem(int idx, VsPartsListInfo info, GameObject go)
    {
        go.SetActive(true);
        go.transform.localPosition = new Vector3(0f, ListItemOffset + idx * -listItemOffsetY, 0f);
        go.SetLabel("ListItem/Label", info.partsInfo.name);

        var bSelect = (info.partsInfo.id == GetPartsId(category));
        go.SetSprite("ListItem/Base", bSelect ? "154_CaraSet_TypeButton_Text_ON" : "154_CaraSet_TypeButton_Text_OFF");
        go.FindChild("ListItem/CheckMark").SetActive(bSelect);

    }

    /// <summary>
    /// Colour rows take their swatch colour from calcedColor; only the check mark shows the
    /// selection.
    /// </summary>
    private void MyUpdateColorListItem(int idx, VsPartsListInfo info, GameObject go)
    {
        go.SetActive(true);
        go.transform.localPosition = new Vector3(0f, ListItemOffset + idx * -listItemOffsetY, 0f);

        go.GetComponent<UISprite>("ListItem/Color").color = info.colorInfo.calcedColor;

        var bSelect = (info.colorInfo.id == GetPartsId(category));
        go.FindChild("ListItem/CheckMark").SetActive(bSelect);
    }

    /// <summary>
    /// Relies on ListView.listItems holding at least listCount entries in the same order as
    /// partsInfoList.
    /// </summary>
    private void MyUpdatePartsList()
    {
        for (int i = 0; i < listCount; i++)
        {
            MyUpdatePartsListItem(i, partsInfoList[i], this.ListView.listItems[i]);
        }
    }

    private void MyUpdateColorList()
    {
        for (int i = 0; i < listCount; i++)
        {
            MyUpdateColorListItem(i, partsInfoList[i], this.ListView.listItems[i]);
        }
    }

    /// <summary>
    /// Face and hair redraw as parts rows; hair and eye colours redraw as colour rows.
    /// </summary>
    private void MyUpdateList()
    {
        switch (category)
        {
            case Category.Face:
            case Category.Hair:
                MyUpdatePartsList();
                break;
            case Category.HairColor:
            case Category.EyeColor:
                MyUpdateColorList();
                break;
            default:
                break;
        }
    }

    private GameObject CreatePartsButton(GameObject refGo)
    {
        GameObject go = Instantiate(refGo) as GameObject;
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Only activates the row; MyUpdateList draws its content after each list update.
    /// </summary>
    private void UpdateListItem(ListViewItem<VsPartsListInfo> item, GameObject go)
    {
        go.SetActive(true);
    }

    /// <summary>
    /// Also fills partsInfoList, which the MyUpdate methods read back by index.
    /// </summary>
    private void OnPartsListLoad()
    {
        for (int i = 0; i < listCount; i++)
        {
            this.ListView.AddNormalItem(new ListViewItem<VsPartsListInfo>()
            {
                idx = i,
                item = (partsInfoList[i] = new VsPartsListInfo(i, dataPartsList[i])),
                onUpdate = UpdateListItem
            });
        }
    }

    private void OnColorListLoad()
    {
        for (int i = 0; i < listCount; i++)
        {
            this.ListView.AddNormalItem(new ListViewItem<VsPartsListInfo>()
            {
                idx = i,
                item = (partsInfoList[i] = new VsPartsListInfo(i, dataColorList[i])),
                onUpdate = UpdateListItem
            });
        }
    }

    /// <summary>
    /// The bottom spacer goes below the last row: with 5 rows, -82 * 5 - 41 - 15 = -466.
    /// </summary>
    private void OnListPostUpdate()
    {
        spacerTop.transform.localPosition = new Vector3(0f, 0f, 0f);
        spacerBottom.transform.localPosition = new Vector3(0f, -listItemPanelSize.y * listCount - 41f - 15f, 0f);
        MyUpdateList();
    }

    /// <summary>
    /// Stores the tapped part's id for the current category, reloads the model and moves the check
    /// mark.
    /// </summary>
    private void OnPartsListOpen(ListViewItem<VsPartsListInfo> selected)
    {
        VsPartsListInfo info = selected.item;

        GameManager.PlaySFX("se_sys_kettei02");
        SetAvatar(category, info.partsInfo.id);

        UpdateAvatar();
        MyUpdatePartsList();
    }

    /// <summary>
    /// Colour version of OnPartsListOpen.
    /// </summary>
    private void OnColorListOpen(ListViewItem<VsPartsListInfo> selected)
    {
        VsPartsListInfo info = selected.item;

        GameManager.PlaySFX("se_sys_kettei02");
        SetAvatar(category, info.colorInfo.id);

        UpdateAvatar();
        MyUpdateColorList();
    }
}
