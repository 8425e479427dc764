/*
 * Scrolls the material's main texture by ScrollRate per second. It wraps each axis by max(1,
 * scale) when the scale is positive, for example an offset of 2.3 with scale 2 becomes 0.3.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour {
	public Vector2 ScrollRate;

	// Update is called once per frame
	private void Update () {
		Vector2 offset = this.renderer.material.mainTextureOffset;
		Vector2 scale = this.renderer.material.mainTextureScale;
		offset += Time.deltaTime * ScrollRate;
		// A loop is used rather than a single subtraction because a large frame time can move the
		// offset past more than one period.
		while (scale.x > 0.0f && offset.x > Mathf.Max(1.0f, scale.x)) {
			offset.x -= Mathf.Max(1.0f, scale.x);
		}

		while (scale.y > 0.0f && offset.y > Mathf.Max(1.0f, scale.y)) {
			offset.y -= Mathf.Max(1.0f, scale.y);
		}

		this.renderer.material.mainTextureOffset = offset;
	}
}
