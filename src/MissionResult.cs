/*
 * Plays a timed mission-result sequence on a panel of up to four rule lines. Awake caches the
 * title animators, builds one Line per MissionN child and hides the panel. Show starts DoShow,
 * which shows the title, fills and fades in the lines, runs their counters, stamps each line in
 * turn, then fades out and resets. Each Line owns one row's labels and animators. The static
 * goRoot lets a Line's stamp callback shake the whole panel.
 */
using System.Collections;
using UnityEngine;

public class MissionResult : MonoBehaviour {

    private const float durationFade = 0.3f;

    private const float durationCountUpShort = 0.4f;
    private const float durationCountUpLong = 1.5f;

    private const float durationStampOn = 0.16666667f;

    private static GameObject goRoot;
    private GameObject goTitle;
    private GameObject goTitleTitle;
    private Animator animTitleBase;
    private Animator animTitleTitle;
    private Line[] lines = new Line[4];

    public bool IsActive { get; private set; }

    void Awake() {
        MissionResult.goRoot = this.gameObject;
        this.goTitle = goRoot.FindChild("Title");
        this.goTitleTitle = this.goTitle.FindChild("Title");
        this.animTitleBase = this.goTitle.GetComponent<Animator>("Base");
        this.animTitleTitle = this.goTitle.GetComponent<Animator>("Title");
        this.animTitleBase.enabled = false;
        this.animTitleTitle.enabled = false;

        this.lines[0] = new Line(goRoot.FindChild("Mission1"));
        this.lines[1] = new Line(goRoot.FindChild("Mission2"));
        this.lines[2] = new Line(goRoot.FindChild("Mission3"));
        this.lines[3] = new Line(goRoot.FindChild("Mission4"));
        goRoot.SetActive(false);
    }

    public void Show(Mission mission) {
        // A call made while a sequence is still running is dropped, not queued.
        if (this.IsActive) {
            return;
        }
        GameManager.StartCoroutine(DoShow(mission));
    }

    private IEnumerator DoShow(Mission mission) {
        this.IsActive = true;
        goRoot.SetActive(true);
        this.animTitleBase.enabled = true;
        this.animTitleTitle.enabled = true;

        // Each rule is paired with the Line at the same index, so this assumes at most four rules;
        // unused lines stay inactive.
        int count = mission.rules.Length;
        for (int i = 0; i < count; i++) {
            this.lines[i].SetActive(true);
            this.lines[i].Setup(mission, mission.rules[i]);
        }

        this.goTitleTitle.Hide();
        this.animTitleBase.SetBool("Show", true);
        this.animTitleTitle.SetBool("Show", true);
        this.goTitleTitle.Show();
        yield return new WaitForSeconds(0.6f);

        for (int i = 0; i < count; i++) {
            this.lines[i].Fade(true);
        }
        yield return new WaitForSeconds(0.6f);

        // count up
        float countUpDuration = 0;
        // The wait below is the longest line's counter time. For example, values 12 and 50 take
        // 0.4 s and 1.5 s, so the sequence waits 1.5 s.
        for (int i = 0; i < count; i++) {
            float duration = this.lines[i].CountUp();
            if (countUpDuration < duration) {
                countUpDuration = duration;
            }
        }
        yield return new WaitForSeconds(countUpDuration);

        // These two fade waits add 0.6 s of pause after the counters.
        yield return new WaitForSeconds(durationFade);
        yield return new WaitForSeconds(durationFade);

        // stamp
        for (int i = 0; i < count; i++) {
            // Stamps are staggered 0.5 s apart, one line after another.
            this.lines[i].Stamp();
            yield return new WaitForSeconds(0.5f);
        }
        yield return new WaitForSeconds(0.8f);

        for (int i = 0; i < count; i++) {
            this.lines[i].Fade(false);
        }
        this.animTitleBase.SetBool("Show", false);
        this.animTitleTitle.SetBool("Show", false);
        this.goTitleTitle.Hide();
        yield return new WaitForSeconds(durationFade);
        goRoot.SetActive(false);
        this.animTitleBase.enabled = false;
        this.animTitleTitle.enabled = false;

        // Lines are reset after the panel is hidden. IsActive clears last, so Show stays blocked
        // until teardown is complete.
        for (int i = 0; i < count; i++) {
            this.lines[i].End();
        }
        this.IsActive = false;
    }

    /// <summary>
    /// One result row: Setup fills it from a rule, Fade toggles its Show animation, CountUp runs
    /// its value counter, Stamp marks success or failure, and End hides it.
    /// </summary>
    public class Line {
        private GameObject go;
        private GameObject goBase;
        private GameObject goContent;
        private GameObject goStamp;
        private UILabel labelName;
        private UILabel labelValue;
        private Animator animBase;
        private Animator animContent;
        private Animator animStamp;

        private bool missionSuccess;
        private int resultValue;
        private string resultValueFmt;

        public Line(GameObject _go) {
            this.go = _go;
            this.goBase = go.FindChild("Base");
            this.goContent = go.FindChild("Content");
            this.goStamp = go.FindChild("Stamp");
            this.labelName = goContent.GetComponent<UILabel>("Name");
            this.labelValue = goContent.GetComponent<UILabel>("Value");
            this.animBase = goBase.GetComponent<Animator>();
            this.animContent = goContent.GetComponent<Animator>();
            this.animStamp = goStamp.GetComponent<Animator>();
            this.animBase.enabled = false;
            this.animContent.enabled = false;
            this.animStamp.enabled = false;
            this.go.SetActive(false);
        }

        /// <summary>
        /// True when the rule produced a format string; rows without one show no number and skip
        /// counting.
        /// </summary>
        private bool isValueText {
            get { return !string.IsNullOrEmpty(this.resultValueFmt); }
        }

        public void Setup(Mission mission, MissionRule rule) {
            this.missionSuccess = (rule.result == MissionRule.Result.Success);
            string name = (this.missionSuccess) ? "163_Label_Seikou" : "163_Label_Shipai";
            this.goStamp.SetSprite(name);
            this.goStamp.SetSprite("Effect", name);
            this.labelName.text = rule.ruleText;
            MissionManager.GetRuleResultValue(mission, rule, out this.resultValue, out this.resultValueFmt);
            if (this.isValueText) {
                // The counter starts at 0 here and is animated later by CountUp.
                DrawUtil.AnimCounterInit(this.labelValue.gameObject, this.resultValueFmt, 0);
            }
            else {
                this.labelValue.text = string.Empty;
            }
            // Resets any tint a previous Stamp left on the labels.
            this.SetColor(Color.white);
        }

        private void SetColor(Color color) {
            this.labelName.color = color;
            this.labelValue.color = color;
        }

        public void SetActive(bool active) {
            // The object is activated before the animators are toggled and only then set to the
            // requested state, so End leaves the row inactive with its animators off.
            this.go.SetActive(true);
            this.animBase.enabled = active;
            this.animContent.enabled = active;
            this.animStamp.enabled = active;
            this.go.SetActive(active);
        }

        public void Fade(bool fadeIn) {
            this.animBase.SetBool("Show", fadeIn);
            this.animContent.SetBool("Show", fadeIn);
            // Only fading out touches the stamp; the stamp is shown separately by Stamp.
            if (!fadeIn) {
                this.animStamp.SetBool("Show", false);
            }
        }

        public float CountUp() {
            // Values below 20 count for 0.4 s and larger ones for 1.5 s. Rows with no format
            // return 0, so they don't lengthen the wait in DoShow.
            float duration = (resultValue < 20) ? MissionResult.durationCountUpShort : MissionResult.durationCountUpLong;
            if (this.isValueText) {
                DrawUtil.AnimCounterBegin(this.labelValue.gameObject, resultValue, false, duration, "{0}", 0);
                return duration;
            }
            return 0f;
        }

        public void Stamp() {
            this.animStamp.SetBool("Show", true);
            // After the stamp's on-time, the labels take the success or failure tint and the whole
            // panel shakes.
            DrawUtil.DelayAction(MissionResult.durationStampOn, () => {
                Color32 stampColor = (this.missionSuccess) ? new Color32(213, 71, 84, 255) : new Color32(115, 212, 223, 255);
                SetColor(stampColor);
                DrawUtil.ShakePanel(MissionResult.goRoot);
            });
        }

        public void End() {
            this.SetActive(false);
        }
    }

}
