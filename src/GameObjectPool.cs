/*
 * Keeps a list of pre-made, inactive copies of a prefab, or empty objects when the prefab is null.
 * Callers take them with GetNewObject or GetObject and give them back with DestroyObject, which
 * deactivates instead of destroying.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameObjectPool
{
	public List<GameObject> pool;
	private readonly GameObject prefab;
	private GameObject root;

	public GameObjectPool (int capacity, GameObject prefab, GameObject parent = null, int intervalPerCount = 0)
	{
		this.prefab = prefab;
		GameManager.StartCoroutine (CreatePool (capacity, parent, intervalPerCount));
	}

	public static GameObjectPool Create (int capacity, GameObject prefab, GameObject parent = null)
	{
		return new GameObjectPool (capacity, prefab, parent);
	}

	/// <summary>
	/// Without a parent, a root object named after the prefab plus Pool holds the copies. With
	/// intervalPerCount above zero it yields a frame after every that many objects: capacity 10 and
	/// interval 4 yield after the 4th and 8th, so creation spans three frames.
	/// </summary>
	IEnumerator CreatePool (int capacity, GameObject parent, int intervalPerCount)
	{
		if (parent == null) {
			root = new GameObject ((prefab != null ? prefab.name : "") + "Pool");
			parent = root;
		}
		pool = new List<GameObject> (capacity);

		int remain = intervalPerCount;
		for (int i = 0; i < capacity; ++i) {
			GameObject go = prefab == null ? new GameObject () 
				: GameObject.Instantiate (prefab) as GameObject;
			go.transform.parent = parent.transform;
			go.SetActive (false);
			pool.Add (go);

			if (intervalPerCount > 0 && --remain == 0) {
				yield return null;
				remain = intervalPerCount;
			}
		}
		yield break;
	}

	/// <summary>
	/// Destroys every pooled object and the root, then sets the caller's variable to null through
	/// ref.
	/// </summary>
	public static void Release (ref GameObjectPool goPool)
	{
		if (goPool == null) {
			return;
		}

		goPool.pool.ForEach (go => GameObject.Destroy (go));
		if (goPool.root != null) {
			GameObject.Destroy (goPool.root);
			goPool.root = null;
		}
		goPool.pool = null;
		goPool = null;
	}

	public bool IsInPool (GameObject go)
	{
		return pool.Contains (go);
	}

	/// <summary>
	/// Reuses the first inactive object; when all are active, a new one is made and added, so the
	/// pool grows.
	/// </summary>
	public GameObject GetNewObject ()
	{
		GameObject findGo = pool.FirstOrDefault (e => !e.activeSelf);
		if (findGo != null) {
			findGo.SetActive (true);
			return findGo;
		}

		Debug.LogWarning ("GameObjectPool: Add a new object to pool");
		GameObject newGo = prefab == null ? new GameObject () 
			: GameObject.Instantiate (prefab) as GameObject;
		pool.Add (newGo);
		return newGo;
	}

	public GameObject GetObject (int index)
	{
		if (index < pool.Count) {
			GameObject go = pool [index];
			go.SetActive (true);
			return go;
		} else {
			Debug.LogWarning ("GameObjectPool: Invalid index: " + index);
			return null;
		}
	}

	/// <summary>
	/// Pooled objects are deactivated and moved back under the root when the pool made one;
	/// anything else is destroyed.
	/// </summary>
	public void DestroyObject (GameObject go)
	{
		if (pool.Contains (go)) {
			if (root != null) {
				go.transform.parent = root.transform;
			}
			go.SetActive (false);
		} else {
			Debug.LogWarning ("GameObjectPool: Destroy object");
			GameObject.Destroy (go);
		}
	}

	public void DestroyAllObjects ()
	{
		pool.ForEach (go => go.SetActive (false));
	}
}
