/*
 * Runs every frame the camera renders through a material built from the assigned shader, as a
 * full-screen pass. Start switches the component off when image effects or the shader are
 * unsupported.
 */
using UnityEngine;

[RequireComponentAttribute(typeof(Camera))]
[ExecuteInEditMode]

public class PostImageEffect : MonoBehaviour {

	public Shader shader ;

	private Material m_Material;
	private bool supported = true;


	protected virtual void Start() {

		if (!SystemInfo.supportsImageEffects) {
			supported = false;
			enabled = false;
			return;
		}

		if( !shader || !shader.isSupported ) {
			supported = false;
			enabled = false;
			return;
		}
	}

	public void SetEnable( bool enable = true ) {
		// Once Start marks the effect unsupported, later enable requests still leave it disabled.
		enabled = supported && enable;
	}
	
	protected Material material {
		get {
			// Built on first use and rebuilt after OnDisable destroys it.
			if( m_Material == null ) {
				m_Material = new Material( shader );
				m_Material.hideFlags = HideFlags.HideAndDontSave;		
			}
			return m_Material;
		}
	}

	void OnEnable() {
		SetEnable(true);
	}

	void OnDisable() {
		SetEnable(false);

		if( m_Material ) {
			DestroyImmediate( m_Material );
		}
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		Graphics.Blit(source, destination, material);
	}
}
