/*
 * Shows a teacher character with a speech balloon after a league grade change, and holds the
 * league message table that the text is picked from. LoadTeacherMessage must run first: it parses
 * rows into Message objects and fills the static messages array and the fallback sets that
 * GetMessageCommon and the other lookups read. ShowGradeUpDown maps the grade result to a
 * condition id, picks a random matching Message and starts the Open coroutine on the instance set
 * in Awake; a click on the panel then runs Close. The static isActive flag blocks a second open
 * from the start of Open until Close has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Teacher : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, and every static entry point goes through it, so a Teacher must be awake in
    /// the scene before ShowGradeUpDown is called.
    /// </summary>
    private static Teacher instance;
    public static bool isActive = false;

    private GameObject goPanel;
    private GameObject goChara;
    private GameObject goFukidashi;

    private Vector3 posChara;
    /// <summary>
    /// Off-screen start and end point for the slide: the resting position moved 640 units to the
    /// right in Awake.
    /// </summary>
    private Vector3 posCharaOut;

    /// <summary>
    /// Handle of the character texture loaded in Open; Close clears the texture and then unloads
    /// this handle through ResourceManager.
    /// </summary>
    private ReffedObject roTexChara;
    private Message message;
    private string fukidashiText;

    /// <summary>
    /// One row of the message table. Its message array holds two text variants, and the low bit of
    /// the player's avatar sex picks between them in Open and in ChoiceAndReplaceVariableMessage.
    /// </summary>
    public class Message
    {
        public enum Type
        {
            None,
            VsLeagueEvent,        //!< VSリーグイベント
            LeagueRankingResult   //!< リーグランキングの結果
        }
        public string[] message = new string[2];
        public int id;
        public int leagueId;
        public int conditionId;
        public string characterData;
        public string sceneName;
        public Type type;
        
        /// <summary>
        /// Expects at least seven columns in this order: id, leagueId, conditionId, character data,
        /// scene name and the two texts. int.Parse throws on a non-numeric number column. A scene
        /// name other than the two known ones is logged and gives Type.None, which no lookup in
        /// this class asks for.
        /// </summary>
        public Message(IList<string> cols)
        {
            id = int.Parse(cols[0]);  
            leagueId = int.Parse(cols[1]); 
            conditionId = int.Parse(cols[2]);
            characterData = cols[3];
            sceneName = cols[4];
            message[0] = Util.String.ReplaceCR(cols[5]); 
            message[1] = Util.String.ReplaceCR(cols[6]); 

            switch (sceneName)
            {
                case "VsLeagueEvent":
                    type = Type.VsLeagueEvent;
                    break;
                case "LeagueRankingResult":
                    type = Type.LeagueRankingResult;
                    break;
                default:
                    Debug.LogError("Invalid type");
                    type = Type.None;
                    break;
            }
        }
    }

    private static Message[] messages;
    private static Message[] defaultMessage_forVsLeagueEvent;
    private static Message[] defaultMessage_forLeagueRankingResult;


    void Awake()
    {
        instance = this;

        goPanel = GameObject.Find("TeacherPanel");
        goChara = goPanel.transform.FindChild("Chara").gameObject;
        goFukidashi = goPanel.transform.FindChild("Fukidashi").gameObject;
        DrawUtil.UnloadCoveredTexture(goPanel.GetComponent<UITexture>("Fukidashi"));

        posChara = goChara.transform.localPosition;
        posCharaOut = posChara;
        posCharaOut.x = posChara.x + 640.0f;

        // This collider receives the click that closes the panel; it stays off until Open has
        // finished its animations.
        gameObject.GetComponent<BoxCollider>().enabled = false;
        
        DrawUtil.Hide(goPanel);
    }
    
    public static void ShowGradeUpDown(int newClassId, int newGradeId, VersusManager.UpDownStatus status, bool isNewClass)
    {
        // A call made while a panel is open or closing is dropped, not queued.
        if(isActive == false)
            instance.StartCoroutine(instance.Open(ChoiceMessage(GetGradeUpDownMessage(newClassId, newGradeId, status, isNewClass))));   
    }
    
    private System.Collections.IEnumerator Open(Teacher.Message message)
    {
        isActive = true;
        InputCanceler.SetActive(true);

        DrawUtil.LoadCoveredTexture(goPanel.GetComponent<UITexture>("Fukidashi"), "041_LoginBonus_Balloon");

        ResourceManager.LoadResourceAsync("LoginBonus/" + message.characterData,
                                          null,
                                          ro => roTexChara = ro);
        // Waits until ResourceManager reports nothing loading at all, not just this request; if
        // the callback gave no object, the character is shown with a null texture.
        while (ResourceManager.IsLoading())
            yield return null;

        Texture2D texChara = roTexChara != null ? (roTexChara.obj as Texture2D) : null;
        goChara.GetComponent<UITexture>().SetTexture(texChara);
        // The low bit of the avatar sex selects message[0] or message[1], so any value maps into
        // the two-element array; <username> is replaced before the text is set.
        DrawUtil.SetLabel(goFukidashi, "Text", ReplaseVariable(message.message[(GameManager.playerVs.GetAvatarSex() & 0x01)]));
        
        DrawUtil.Show(goPanel);
        DrawUtil.Hide(goChara);
        DrawUtil.Hide(goFukidashi);

        float duration = 0.3f;

        // キャラ移動
        DrawUtil.Show(goChara);
        // Starts from posCharaOut so that the tween slides the character in from the right to its
        // resting point.
        goChara.transform.localPosition = posCharaOut;
        TweenPosition.Begin(goChara, duration, posChara);
        GameManager.PlaySFX("se_sys_slide");

        // Input stays blocked for about 0.7 s in total: the 0.3 s slide, this 0.2 s pause, then
        // the 0.2 s balloon fade.
        yield return new WaitForSeconds(duration);
        yield return new WaitForSeconds(0.2f);

        // 吹き出し登場
        duration = 0.2f;
        DrawUtil.FadeIn(goFukidashi, 0.0f, duration, 0.0f, UITweener.Method.EaseOutBack);

        yield return new WaitForSeconds(duration);
        
        // Only from here can a click reach OnClick; the InputCanceler held since the start of Open
        // is released.
        gameObject.GetComponent<BoxCollider>().enabled = true;
        InputCanceler.SetActive(false);
    }

    private void OnClick()
    {
        Hide();
    }

    /// <summary>
    /// Close disables the collider as its first step, which keeps further clicks from starting
    /// another Close while this one runs.
    /// </summary>
    private static void Hide()
    {
        if (isActive == true)
            instance.StartCoroutine("Close");
    }

    private System.Collections.IEnumerator Close()
    {
        InputCanceler.SetActive(true);
        gameObject.GetComponent<BoxCollider>().enabled = false;

        GameManager.PlaySFX("se_sys_back");

        float duration = 0.2f;
        float durationMoveOut = 0.3f;

        DrawUtil.FadeOut(goFukidashi, 0.0f, duration, 0.0f, UITweener.Method.EaseOut);
        // The balloon fades out over 0.2 s while the character slides out over 0.3 s; the wait
        // below covers the longer of the two before the panel is hidden.
        TweenPosition.Begin(goChara, durationMoveOut, posCharaOut);
        
        yield return new WaitForSeconds(durationMoveOut);

        DrawUtil.Hide(goPanel);
        DrawUtil.UnloadCoveredTexture(goPanel.GetComponent<UITexture>("Fukidashi"));
        
        // アセットバンドル使用のためこのタイミングでアンロードする
        goChara.GetComponent<UITexture>().SetTexture(null);
        if (roTexChara != null)
        {
            ResourceManager.UnloadResource(roTexChara);
            roTexChara = null;
        }

        InputCanceler.SetActive(false);
        // Cleared last, so ShowGradeUpDown stays blocked until every unload step is done.
        isActive = false;
    }

    #region message
    /// <summary>
    /// Returns null when no loaded message has the id; messages must already be filled by
    /// LoadTeacherMessage.
    /// </summary>
    public static Message GetMessage(int id)
    {
        return messages.FirstOrDefault(m => m.id == id);
    }

    /// <summary>
    /// 得られる先生のメッセージを取得
    /// </summary>
    /// <param name="newClassId"></param>
    /// <param name="newGradeId"></param>
    /// <param name="status"></param>
    /// <param name="isNewClass"></param>
    /// <returns></returns>
    static Message[] GetGradeUpDownMessage(int newClassId, int newGradeId, VersusManager.UpDownStatus status, bool isNewClass)
    {
        const int UP_PROMOTION         = 101;     //!< クラス昇格, 52プレイ以下
        const int UP_PROMOTION_BOTTOM  = 105;     //!< 最下位からの昇格, 52プレイ以下
        const int UP_YELLOW            = 106;     //!< 準決から決勝への昇格
        const int UP_BLUE              = 107;     //!< Eから準決勝への昇格
        const int UP_GREEN             = 108;     //!< Dからクラス決へ昇格
        const int UP_RED               = 109;     //!< Cから下位リーグへ昇格
        const int DOWN_LEAGUE          = 110;     //!< 下位リーグへ降格
        const int DOWN_RED             = 111;     //!< クラス決勝から準決勝に降格
        const int DOWN_GREEN           = 112;     //!< 準決勝からEリーグへ降格
        const int DOWN_BLUE            = 113;     //!< Eからクラス決へ降格
        const int DOWN_PROMOTION       = 104;     //!< 最上位から降格
        const int CONTINUE_PROMOTION   = 102;     //!< 昇格リーグの継続
        const int CONTINUE_KIRYU       = 103;     //!< 残留リーグの継続


        // Stays 0 when the grade id is outside 1 to 5 or no continue battle applies; the lookup
        // then searches condition 0 for this class.
        int conditionId = 0;
        if (status == VersusManager.UpDownStatus.up)
        {
            switch (newGradeId)
            {
                // Example: a rise to grade 1 gives 105 when isNewClass is true, and 101 otherwise.
                case 1: conditionId = isNewClass ? UP_PROMOTION_BOTTOM : UP_PROMOTION; break;
                case 2: conditionId = UP_YELLOW; break;
                case 3: conditionId = UP_BLUE; break;
                case 4: conditionId = UP_GREEN; break;
                case 5: conditionId = UP_RED; break;
            }
        }
        else if (status == VersusManager.UpDownStatus.down)
        {
            switch (newGradeId)
            {
                case 1: conditionId = DOWN_LEAGUE; break;
                case 2: conditionId = DOWN_RED; break;
                case 3: conditionId = DOWN_GREEN; break;
                case 4: conditionId = DOWN_BLUE; break;
                case 5: conditionId = DOWN_PROMOTION; break;
            }
        }
        else if (status == default(VersusManager.UpDownStatus)) // 継続
        {
            // When both checks are true the later one wins, and the id becomes CONTINUE_KIRYU
            // (103).
            if (VersusManager.IsGradeUpBattle() == true)
                conditionId = CONTINUE_PROMOTION;
            if (VersusManager.IsGradeDownBattle() == true)
                conditionId = CONTINUE_KIRYU;
        }

        // newClassId is matched against each row's leagueId.
        Message[] mesArray = GetMessageCommon(Message.Type.LeagueRankingResult, conditionId, newClassId);

        if (mesArray != null && mesArray.Length > 0)
            return mesArray;

        Debug.LogWarning("WARNING: Not found message: " + conditionId + ", " + newClassId);
        // The fallback rows are those with condition 0 and league 0, collected at load time; this
        // set can be empty, and ChoiceMessage cannot take an empty array.
        return defaultMessage_forLeagueRankingResult;
    }
    
    static Message[] GetMessageCommon(Message.Type type, int conditionId, int leagueId = -1)
    {
        // A leagueId of -1 matches every league. The result is an array that is empty, but not
        // null, when nothing matches.
        var listMessage = messages.Where(m => m.type == type && m.conditionId == conditionId && (leagueId == -1 || m.leagueId == leagueId));
        return listMessage.ToArray();
    }

    public static Message ChoiceMessage(Message[] mesArray)
    {
        // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
        // Length-1; an empty array throws here.
        return mesArray[Random.Range(0, mesArray.Length)];
    }

    /// <summary>
    /// 置換用の文字列を変換する
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static string ReplaseVariable(string text)
    {
        // Only the <username> placeholder is substituted.
        text = text.Replace("<username>", GameManager.playerVs.GetName());
        return text;
    }

    public static Message ChoiceAndReplaceVariableMessage(Message[] mesArray, out string mes, bool debug=false)
    {
        int random = UnityEngine.Random.Range(0, mesArray.Length);
        Message message = mesArray[random];

        // Same variant choice as Open: the low bit of the avatar sex selects one of the two texts.
        int avatarSex = GameManager.playerVs.GetAvatarSex() & 0x01;
        mes = string.Copy(message.message[avatarSex]);
        mes = mes.Replace("<username>", GameManager.playerVs.GetName());

        return message;
    }

    #endregion

    public static void LoadTeacherMessage(UnityEngine.AssetBundle assetBundle = null)
    {
        // Rows are keyed by their first column, so a later row with a duplicate id replaces the
        // earlier one.
        Dictionary<int, Message> dic = new Dictionary<int, Message>();

        GameManager.InitFromAssetBundleOrResources(
                    assetBundle,
                    "VS_LeagueMessage",
                    cols =>
                    {
                        int id = int.Parse(cols.First());
                        Message message = new Message(cols.ToList());
                        dic[id] = message;
                    },
                    row => row.Replace("\t\t", "\t \t").Trim().Split(new string[]{"\t"} , System.StringSplitOptions.None) // replace for empty cells
                    );
                    
        messages = dic.Values.ToArray();
        
        // Condition 0 with league 0 marks the default rows used when a lookup finds nothing; an
        // empty set is only logged, not refused.
        defaultMessage_forVsLeagueEvent = GetMessageCommon(Message.Type.VsLeagueEvent, 0, 0);
        defaultMessage_forLeagueRankingResult = GetMessageCommon(Message.Type.LeagueRankingResult, 0, 0);
        if (defaultMessage_forVsLeagueEvent == null || defaultMessage_forVsLeagueEvent.Length == 0)
        {
            Debug.LogError("Not found default message");
        }

        if (defaultMessage_forLeagueRankingResult == null || defaultMessage_forLeagueRankingResult.Length == 0)
        {
            Debug.LogError("Not found default message");
        }
    }

    public static void ReloadTeacherMessage()
    {
        // The reload reads without an asset bundle argument.
        messages = null;
        LoadTeacherMessage(null);
    }

    public static void Init()
    {
    }
}
