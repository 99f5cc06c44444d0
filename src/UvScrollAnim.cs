/*
 * Scrolls a UITexture's UV rectangle by uSpeed and vSpeed every 1/30 second, restarting from the
 * unscrolled rect each time the component is enabled.
 */
using UnityEngine;
using System.Collections;


public class UvScrollAnim : MonoBehaviour {

	public float		uSpeed;
	public float		vSpeed;

	private UITexture	tex;

    void OnEnable() {
        tex = transform.GetComponent<UITexture>();
        StartCoroutine("UpdateUv");
    }

    IEnumerator UpdateUv()
	{
		tex.uvRect = new Rect(0, 0, 1, 1);

		while (true)
		{
            float x = tex.uvRect.xMin + uSpeed;
            float y = tex.uvRect.yMin + vSpeed;

            // Wrapping by one keeps the offsets within -1..1; for example, 0.98 + 0.05 = 1.03
            // becomes 0.03.
            if (x > 1.0f) {
                x -= 1.0f;
            }
            if (x < -1.0f) {
                x += 1.0f;
            }
            if (y > 1.0f) {
                y -= 1.0f;
            }
            if (y < -1.0f) {
                y += 1.0f;
            }

            tex.uvRect = new Rect(x, y, 1, 1);
			yield return new WaitForSeconds(0.033333335f);
		}
	}
}
