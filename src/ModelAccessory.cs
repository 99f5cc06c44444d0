/*
 * Attaches an accessory model to a node of another model and makes it follow that node every
 * frame. Awake reads a preferred node name from a child carrying the _AVATAR_ marker. Attach
 * resolves that node on the target, falling back to a caller-given default. While the accessory is
 * active, LateUpdate keeps copying the node's transform.
 */
using System;
using UnityEngine;

public class ModelAccessory : ModelBase
{

    public string attachNodeName { get; private set; }
    private const string attachTargetString = "_AVATAR_";

    private GameObject[] POS_nodeList;

    private GameObject attachTarget;

    protected override void Awake()
    {
        base.Awake();

        POS_nodeList = DrawUtil.SearchNodes(gameObject, "POS_");

        GameObject go = DrawUtil.SearchNode(gameObject, attachTargetString);
        if (go != null) {
            string baseName = go.name;
            int idx = baseName.LastIndexOf(attachTargetString);
            int destIdx = idx + attachTargetString.Length;
            // The name is whatever follows the last marker; for example, "ring_AVATAR_wrist_L"
            // gives "wrist_L".
            attachNodeName = baseName.Substring(destIdx);
        }
        else {
            attachNodeName = null;
        }

    }

    public void Attach(GameObject target, string defaultNode)
    {
        gameObject.SetActive(true);

        attachTarget = (attachNodeName != null) ? DrawUtil.SearchNode(target, attachNodeName) : null;

        if (attachTarget == null) {
            attachTarget = DrawUtil.SearchNode(target, defaultNode);
        }
        SyncPosition();
    }

    public void Detach()
    {
        attachTarget = null;
        gameObject.SetActive(false);
    }

    void SyncPosition()
    {
        if (attachTarget != null) {

            gameObject.transform.position = attachTarget.transform.position;
            gameObject.transform.rotation = attachTarget.transform.rotation;
            // The target's localScale is copied as this object's own localScale.
            gameObject.transform.localScale = attachTarget.transform.localScale;
        }
    }

    void LateUpdate()
    {
        if (
            gameObject.activeSelf == false ||
            attachTarget == null
        ) {
            return;
        }

        SyncPosition();

        // POS_ nodes are turned to match the parent's rotation only when an Animator with at least
        // one layer is present.
        if ((POS_nodeList != null) && (POS_nodeList.Length > 0) && Animator && Animator.layerCount > 0) {
            foreach (GameObject node in POS_nodeList) {
                node.transform.rotation = this.gameObject.transform.parent.rotation;
            }
        }
    }
}
