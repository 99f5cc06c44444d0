/*
 * Swaps main textures on the renderers under this object according to a list of part-name and
 * index pairs, picking each texture from costumeTextures by name.
 */
using UnityEngine;
                
public class InitCharacterCostume : MonoBehaviour {

    /// <summary>
    /// One costume choice: materials whose name contains partName receive the texture for
    /// textureIdx.
    /// </summary>
    public struct CostumeParamSet
    {
        public string partName;
        public int textureIdx;
        public CostumeParamSet(string _partName, int _textureIdx) { partName = _partName; textureIdx = _textureIdx; }
    }
        
    public Texture[]    costumeTextures;

    public void SetCostume( CostumeParamSet[] cpSet )
    {
            // GetComponentsInChildren includes this object's own Transform; both renderer kinds
            // below get the same matching, and reading .material gives each renderer its own
            // material instance.
            Transform[] transforms = transform.GetComponentsInChildren<Transform>();

            // 衣装設定
            foreach(Transform t in transforms){
                var meshRenderer = t.GetComponent<MeshRenderer>();
                if( null != meshRenderer )
                {
                    foreach( var param in cpSet ){
                        if( meshRenderer.material.name.Contains( param.partName ) )
                        {
                            for( var i = 0; i < costumeTextures.Length; ++i ){
                                // The texture name must contain the part name, an underscore and
                                // the index padded to three digits, so part "arm" with index 7
                                // looks for "arm_007"; when several textures match, the last one
                                // in the array wins.
                                if( costumeTextures[ i ].name.Contains( param.partName + "_" + param.textureIdx.ToString( "000" ) ) )
                                {
                                    meshRenderer.material.mainTexture = costumeTextures[ i ];
                                }
                            }
                        }
                    }
                }


                var skinnedMeshRenderer = t.GetComponent<SkinnedMeshRenderer>();
                if( null!= skinnedMeshRenderer )
                {   /// スキンメッシュ
                    foreach( var param in cpSet ){
                        if( skinnedMeshRenderer.material.name.Contains( param.partName ) )
                        {
                            for( var i = 0; i < costumeTextures.Length; ++i ){
                                if( costumeTextures[ i ].name.Contains( param.partName + "_" + param.textureIdx.ToString( "000" ) ) )
                                {
                                    skinnedMeshRenderer.material.mainTexture = costumeTextures[ i ];
                                }
                            }
                        }
                    }
                }
            }
    }
}
