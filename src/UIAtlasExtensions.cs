/*
 * Detaches an atlas from its material, clearing the material's main texture first.
 */
using UnityEngine;

internal static class UIAtlasExtensions
{
	public static void UnlinkMaterialAndTexture(this UIAtlas atlas)
	{
		if (atlas.spriteMaterial != null)
		{
			atlas.spriteMaterial.mainTexture = null;
		}
		atlas.spriteMaterial = null;
	}
}
