/*
 * Fetches a named resource from a fixed server path with WWW in a coroutine and passes it to a
 * callback. The callback gets either the whole text or one column list per row, split by
 * GameManager.
 */
using UnityEngine;
using System.Collections;

public class DownLoader : MonoBehaviour {

  public void Download(string filename, System.Action<string> action) {
    StartCoroutine(DoDownload(filename, action));
  }
  /// <summary>
  /// On a request error the failure is only logged and the callback is never called.
  /// </summary>
  private IEnumerator DoDownload(string filename, System.Action<string> action) {
    WWW www = new WWW("http://192.168.1.103:3005/Resources/" + filename);
    yield return www;
    if (!string.IsNullOrEmpty(www.error)) {
      Debug.LogError(filename + " failed: " + www.error);
      yield break;
    }
    action(www.text);  
    print(filename + " finished.");
  }

  public void Download(string filename, System.Action<System.Collections.Generic.IEnumerable<string>> action) {
    StartCoroutine(DoDownload(filename, action));
  }
  private IEnumerator DoDownload(string filename, System.Action<System.Collections.Generic.IEnumerable<string>> action) {
    WWW www = new WWW("http://192.168.1.103:3005/Resources/" + filename);
    yield return www;
    if (!string.IsNullOrEmpty(www.error)) {
      Debug.LogError(filename + " failed: " + www.error);
      yield break;
    }
    // The callback is called once for each row, with that row's columns.
    foreach (var row in GameManager.SplitRow(www.text)) {
      var cols = GameManager.SplitCol(row);
      action(cols);    
    }
    print(filename + " finished.");
  }
}
