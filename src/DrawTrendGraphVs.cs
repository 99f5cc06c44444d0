/*
 * Draws a six-axis hexagon graph from a prefab remembered statically in Awake. Draw reuses or
 * creates the graph under a parent and DrawUpdate sets colours, tween time and values. With trends
 * the values are scaled per half; without trends they are random, with one axis forced to 1.
 */
using UnityEngine;

public class DrawTrendGraphVs : MonoBehaviour {
	const string rootName = "DicStatusGraphVs";
	
	public GameObject prefab;
	protected static GameObject prefabTemp;

	void Awake() {
		prefabTemp = prefab;
	}

	public static GameObject Draw(GameObject parentGo, bool graphAnim = true, int[] trends = null) {
		var go = parentGo.FindChild(rootName);
		if (go == null) {
			go = DrawUtil.CreateGameObject(prefabTemp, rootName, parentGo);
		}
		else {
			go.SetActive(true);
		}

		DrawUpdate(go, graphAnim, trends);
		return go;
	}

	static Color32 graphCenterColor = new Color32(255, 126, 0, 255);
	static Color32 graphOuterColor = new Color32(252, 59, 0, 255);

	/// <summary>
	/// Every outer vertex uses the same colour; only the centre differs.
	/// </summary>
	static Color32[] graphColors = new Color32[6] {
		graphOuterColor,
		graphOuterColor,
		graphOuterColor,
		graphOuterColor,
		graphOuterColor,
		graphOuterColor,
	};

	public static void DrawUpdate(GameObject go, bool graphAnim = true, int[] trends = null) {
		var hex = go.GetComponent<UIHexSprite>("Graph");
		if (hex != null) {
			hex.SetCenterColor(graphCenterColor);
			// Colours are applied first with null values, then values with null colours and the
			// animation flag.
			hex.SetValuesAndColors(null, graphColors);
			hex.SetTweenTime(0.3f);
			float[] values = new float[6];
			if (trends != null) {
				values = Normalize(trends);
			}
			else {
				for (int i = 0 ; i < 6 ; i++) {
					values[i] = Random.Range(0f, 1f);
				}
				values[Random.Range(0, 6)] = 1; // 必ずどこかは1
			}
			hex.SetValuesAndColors(values, null, graphAnim);
		}

	}

	/// <summary>
	/// Needs at least six entries. Entries 0 to 2 scale by their own max and 3 to 5 by theirs,
	/// stored reversed, with a floor of 0.1. For {0,5,10,2,4,8} it gives 0.1, 0.5, 1, 1, 0.5, 0.25.
	/// A zero max becomes 1, so all zeros yield 0.1 on every axis.
	/// </summary>
	private static float[] Normalize(int[] trends)
	{
		float[] values = new float[6];
		int maxLeft = 0;
		int maxRight = 0;

		maxLeft = Mathf.Max(Mathf.Max(trends[0], trends[1]), trends[2]);
		maxRight = Mathf.Max(Mathf.Max(trends[3], trends[4]), trends[5]);
		if (maxLeft == 0) maxLeft = 1;
		if (maxRight == 0) maxRight = 1;

		// 最低値を少し上げておく
		values[0] = Mathf.Max(0.1f, (float)trends[0] / (float)maxLeft);
		values[1] = Mathf.Max(0.1f, (float)trends[1] / (float)maxLeft);
		values[2] = Mathf.Max(0.1f, (float)trends[2] / (float)maxLeft);
		values[3] = Mathf.Max(0.1f, (float)trends[5] / (float)maxRight);
		values[4] = Mathf.Max(0.1f, (float)trends[4] / (float)maxRight);
		values[5] = Mathf.Max(0.1f, (float)trends[3] / (float)maxRight);

		return values;
	}
}
