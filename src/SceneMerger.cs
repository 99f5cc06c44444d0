/*
 * The first SceneMerger to wake removes the object named "_overlay" and then additively loads each
 * scene listed in mergeScenes; later Awake calls return early.
 */
using UnityEngine;
[System.Serializable()]
public class SceneMerger : MonoBehaviour {
  public string[] mergeScenes = new string[]{};
  /// <summary>
  /// Static, so it is shared by every SceneMerger, and nothing here resets it; only the first Awake
  /// merges scenes.
  /// </summary>
  static bool semaphore = false ;
  public virtual void Awake ()   {
    if(semaphore ) return ;
    semaphore  = true;
    ClearOverlay();
    {
      int count = mergeScenes.Length, i = 0;
      string sceneName;
      for( ; i < count; ++i)  { sceneName = mergeScenes[i]; Application.LoadLevelAdditive(sceneName); }
    }
  }

  public virtual void ClearOverlay ()   {
    var overlay = GameObject.Find("_overlay");
    // DestroyImmediate removes the overlay at once, before the additive loads begin.
    if(overlay != null) Object.DestroyImmediate(overlay);
  }

  public virtual void Main ()   {
  }
}
