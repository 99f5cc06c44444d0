/*
 * Clicking starts the transit named "parent/name" after this object's parent and itself.
 */
using UnityEngine;

public class SceneTransitter : MonoBehaviour {
    private void OnClick()
    {
        SceneManager.Transit(string.Format("{0}/{1}", transform.parent.name, name));
    }
}
