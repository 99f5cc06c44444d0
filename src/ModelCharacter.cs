/*
 * Character model that drives facial expressions from controller nodes, carries up to two attached
 * accessories and wraps Animator calls. Awake records the controllers' resting local positions.
 * Each Update turns their displacement into two face ids and, when either changes, shifts the face
 * textures to a cell of a 4×4 sheet. Attached accessories are parented under the character, and
 * the shader overrides pass each change on to them.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ModelCharacter : ModelBase
{
    public enum AttachPos
    {
        Accessory = 0,
        Dictionary,

        Count
    };

    public GameObject goFaceX;
    public GameObject goFaceY;
    public GameObject goController;
    public GameObject goControllerEx;

    public String Name;

    Vector2 faceCtrlBasePos;
    Vector2 faceCtrlExBasePos;

    /// <summary>
    /// Indexed by AttachPos, so its order must match the enum. Each entry is the default node an
    /// accessory uses when its own named node isn't found.
    /// </summary>
    string[] AttachNodeNameList = {
		"wrist_L",	// Accessory
		"wrist_R",	// Dictionary
	};

    ModelAccessory[] attachAcceList = new ModelAccessory[(int)AttachPos.Count]{// AttachPos.Countと同じ
        null,
        null,
    };

    bool	initialized;

    /// <summary>
    /// Starting at -1 makes the first Update apply a face for any non-negative id.
    /// </summary>
    int faceIdX = -1;
    int faceIdY = -1;

    protected override void Awake()
    {
        base.Awake();

        if (initialized) {
            return;
        }

        faceCtrlBasePos.x = goController.transform.localPosition.x;
        faceCtrlBasePos.y = goController.transform.localPosition.y;

        if (goControllerEx != null) {
            faceCtrlExBasePos.x = goControllerEx.transform.localPosition.x;
            faceCtrlExBasePos.y = goControllerEx.transform.localPosition.y;
        }

        initialized = true;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public override void SetColoredShader(Shader shader, Color color, string materialKeyword = "")
    {
        if (shader != null) {
            // The character's own materials change regardless of the keyword; the keyword filters
            // only the accessories.
            base.SetColoredShader(shader, color, string.Empty);

            foreach (ModelAccessory acce in attachAcceList) {
                if (acce != null) {
                    acce.SetColoredShader(shader, color, materialKeyword);
                }
            }
        }
    }
    public void SetBetaShader(Color color, string materialKeyword = "")
    {
        Shader shader = Shader.Find("Bancho/Beta");
        if (shader != null) {
            SetColoredShader(shader, color, materialKeyword);
        }
    }

    public override void RestoreMaterialsShader(string materialKeyword = "")
    {
        base.RestoreMaterialsShader(materialKeyword);

        foreach (ModelAccessory acce in attachAcceList) {
            if (acce != null) {
                // Here the keyword filters the character's materials, while accessories restore
                // all of theirs.
                acce.RestoreMaterialsShader(string.Empty);
            }
        }
    }
    
    public override void UnlitTransparentMaterial() {
        base.UnlitTransparentMaterial();

        foreach (ModelAccessory acce in attachAcceList) {
            if (acce != null) {
                acce.UnlitTransparentMaterial();
            }
        }
    }

    // ---- Attach ----

    public bool IsAttachItem(GameObject item, AttachPos pos)
    {
        if (item == null) {
            return false;
        }
        // An item with no ModelAccessory matches an empty slot, since both sides are null.
        return (item.GetComponent<ModelAccessory>() == attachAcceList[(int)pos]);
    }
    public ModelAccessory GetModelAccessory(AttachPos pos)
    {
        return this.attachAcceList[(int)pos];
    }
    public void AttachItem(GameObject item, AttachPos pos)
    {
        // Re-attaching the item already in the slot does nothing. Any other call first clears the
        // slot, and a null item only clears it.
        if (attachAcceList[(int)pos] != null && item == this.attachAcceList[(int)pos].gameObject) {
            return;
        }

        DetachItem(pos);

        if (item == null) {
            return;
        }

        // The item must carry a ModelAccessory; Attach places it on its own node or on this slot's
        // default node.
        ModelAccessory modelAcce = item.GetComponent<ModelAccessory>();
        modelAcce.Attach(base.gameObject, AttachNodeNameList[(int)pos]);

        // regist item
        attachAcceList[(int)pos] = modelAcce;

        // set parent (for destroy)
        item.transform.parent = base.gameObject.transform;
        // Setting the parent keeps the world transform, so local scale is reset to one here; while
        // attached, LateUpdate then copies the target node's local scale.
        item.transform.localScale = Vector3.one;
    }

    public void DetachItems()
    {
        DetachItem(AttachPos.Accessory);
        DetachItem(AttachPos.Dictionary);
    }
    public void DetachItem(AttachPos pos)
    {
        ModelAccessory modelAcce = attachAcceList[(int)pos];
        if (modelAcce == null) {
            return;
        }

        // remove parent relation
        modelAcce.gameObject.transform.parent = null;

        // detach
        modelAcce.Detach();

        // unregist item
        attachAcceList[(int)pos] = null;
    }

    // ---- Face ID ----
    private void GetFaceId(out int idX, out int idY)
    {
        // The Ex controller is read only when it exists, layer 0 is in the defaultBlend state and
        // DefaultBlend is below 0.5; otherwise the main controller is read.
        bool isDefBlend = (this.goControllerEx != null && this.Animator.GetCurrentAnimatorStateInfo(0).IsName("defaultBlend"));
        if (isDefBlend && this.Animator.GetFloat("DefaultBlend") < 0.5f) {
            // Each id is the displacement from the resting position times 100, rounded, with x
            // negated. For example, x moved by −0.03 and y by +0.02 give idX 3 and idY 2.
            idX = Mathf.RoundToInt(-((this.goControllerEx.transform.localPosition.x - this.faceCtrlExBasePos.x) * 100f));
            idY = Mathf.RoundToInt((this.goControllerEx.transform.localPosition.y - this.faceCtrlExBasePos.y) * 100f);
        }
        else {
            idX = Mathf.RoundToInt(-((this.goController.transform.localPosition.x - this.faceCtrlBasePos.x) * 100f));
            idY = Mathf.RoundToInt((this.goController.transform.localPosition.y - this.faceCtrlBasePos.y) * 100f);
        }
    }
    private void ChangeFace(int xid, int yid)
    {
        this.faceIdX = xid;
        this.faceIdY = yid;

        Vector2 xVec;
        // Each id picks a cell of a 4×4 grid: column id % 4 and row id / 4, counted from the top.
        // For example, id 6 gives the offset (0.5, 0.75).
        xVec.x = (xid % 4) * 0.25f;
        xVec.y = 1f - (xid / 4) * 0.25f;

        Vector2 yVec;
        yVec.x = (yid % 4) * 0.25f;
        yVec.y = 1f - (yid / 4) * 0.25f;

        this.goFaceX.renderer.material.mainTextureOffset = xVec;
        this.goFaceY.renderer.material.mainTextureOffset = yVec;
    }

    // ---- Motion ----
    public bool IsFinishedMotion(string name)
    {
        return Animator.IsFinishedAnim(name, 0);
    }

    public bool IsCurrentMotion(string name)
    {
        return Animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    public void SetMotionParam(string paramName, float paramValue)
    {
        if (! string.IsNullOrEmpty(paramName)) {
            Animator.SetFloat(paramName, paramValue);
        }
    }

    public void SetMotionParamInt(string paramName, int paramIntValue)
    {
        if (! string.IsNullOrEmpty(paramName)) {
            Animator.SetInteger(paramName, paramIntValue);
        }
    }

    public void SetMotion(string name, float duration = 0)
    {
        // A duration of exactly 0 jumps straight to the state; any other value cross-fades.
        if (duration == 0) {
            Animator.Play(name);
        }
        else {
            Animator.CrossFade(name, duration);
        }
    }
    public void SetMotion(string name, float duration, int layer, float normalizedTime)
    {
        if (duration == 0) {
            Animator.Play(name, layer, normalizedTime);
        }
        else {
            Animator.CrossFade(name, duration, layer, normalizedTime);
        }
    }

    void Update () {
        bool inTransition = this.Animator.IsInTransition(0);

        // Face ids are not read while layer 0 is mid-transition. The textures change only when an
        // id differs from the cached pair.
        if (! inTransition) {
            int xid, yid;
            GetFaceId(out xid, out yid);

            if (xid != faceIdX || yid != faceIdY) {
                ChangeFace(xid, yid);
            }
        }
    }
}
