/*
 * Base component for models that swap and restore material shaders. Awake collects the Renderers
 * found in its children and records each renderer's material and shader names.
 * ChangeMaterialsShader replaces shaders on materials whose names contain a keyword.
 * RestoreMaterialsShader puts back the recorded shaders by looking them up by name. The static
 * ChangeMaterial helpers set the main texture on matching materials.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModelBase : MonoBehaviour {
    public delegate bool OnChangeShader(Material m);

    /// <summary>
    /// Outline width of a face or hair model, named in the fifth column of the Face_Hair table.
    /// </summary>
    public enum OutlineWidthTag { None, Thin, Normal, Thick }

    protected ModelBase script;

    public Renderer[] renderers { get; protected set; }

    protected Animator Animator;

    protected ModelBaseMaterial[] baseMaterialList;

    protected class ModelBaseMaterial
    {
        public string materialName;
        public string shaderName;
        public GameObject gameObject;

        public ModelBaseMaterial(GameObject o, string m, string s) {
            gameObject = o;
            materialName = m;
            shaderName = s;
        }

    }

    protected virtual void Awake() {
        script = this;
        Animator = gameObject.GetComponent<Animator>();

        renderers = gameObject.transform.GetComponentsInChildren<Renderer>();

        LoadMaterialShaderList();
    }

    public GameObject FindNode(string nodeKeyword) {
        // The search includes this object itself and returns the first object whose name contains
        // the keyword, or null.
        Transform[] transformArr = gameObject.transform.GetComponentsInChildren<Transform>();
        foreach (Transform nodeTrans in transformArr) {
            if (nodeTrans.gameObject.name.Contains(nodeKeyword)) return nodeTrans.gameObject;
        }
        return null;
    }

    public static void ChangeMaterial(GameObject go, Texture2D tex) {
        ChangeMaterial(go, null, tex);
    }
    public static void ChangeMaterial(GameObject go, string nodeKeyword, Texture2D tex) {
        // GetComponentsInChildren skips inactive objects, so go is activated for the search and
        // then returned to its previous state.
        bool beginActive = go.activeSelf;
        go.SetActive(true);
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        ChangeMaterial(renderers, nodeKeyword, tex);
        go.SetActive(beginActive);
    }
    public static void ChangeMaterial(Renderer[] renderers, string nodeKeyword, Texture2D tex) {
        foreach (Renderer ren in renderers) {
            if (ren.material != null) {
                // The keyword is matched against the material's name; a null or empty keyword
                // selects every material.
                if (string.IsNullOrEmpty(nodeKeyword) || ren.material.name.Contains(nodeKeyword)) {
                    // Reading Renderer.material gives each renderer its own material instance, so
                    // shared material assets are not altered.
                    ren.material.mainTexture = tex;
                }
            }
        }
    }

    public void LoadMaterialShaderList()
    {
        List<ModelBaseMaterial> mList = new List<ModelBaseMaterial>();

        // instanceされたShaderを変更するために有効化しておく
        bool beginActive = gameObject.activeSelf;
        gameObject.SetActive(true);
        foreach (Renderer ren in renderers) {
            // Only names are stored, so restoring later depends on Shader.Find locating each
            // shader by this name.
            mList.Add(new ModelBaseMaterial(ren.gameObject, ren.material.name, ren.material.shader.name));
        }
        baseMaterialList = mList.ToArray();
        gameObject.SetActive(beginActive);
    }
    public void ChangeMaterialsShader(Shader shader, string materialKeyword = "", OnChangeShader onChangeShader = null)
    {
        if (shader != null) {
            bool isKeywordEmpty = string.IsNullOrEmpty(materialKeyword);
            foreach (ModelBaseMaterial mData in baseMaterialList) {
                // Each record is resolved through the first Renderer on its GameObject.
                Material m = mData.gameObject.GetComponent<Renderer>().material;
                if (m != null) {
                    if (isKeywordEmpty || m.name.Contains(materialKeyword)) {
                        bool change = true;
                        if (onChangeShader != null) {
                            // The callback can veto the swap for a material by returning false.
                            change = onChangeShader(m);
                        }
                        if (change) {
                            m.shader = shader;
                        }
                    }
                }
            }
        }
    }

    public virtual void RestoreMaterialsShader(string materialKeyword = "")
    {
        bool isKeywordEmpty = string.IsNullOrEmpty(materialKeyword);
        foreach (ModelBaseMaterial mData in baseMaterialList) {
            Shader shader = Shader.Find(mData.shaderName);
            // Recorded shaders that Shader.Find cannot locate are skipped, leaving that material
            // as it is.
            if (shader != null) {
                Material m = mData.gameObject.GetComponent<Renderer>().material;
                if (m != null) {
                    if (isKeywordEmpty || m.name.Contains(materialKeyword)) {
                        m.shader = shader;
                    }
                }
            }
        }
    }

    public virtual void SetColoredShader(Shader shader, Color color, string materialKeyword = "")
    {
        if (shader != null) {
            // The callback sets _Color on each matching material before its shader is replaced.
            ChangeMaterialsShader(shader, materialKeyword, (Material m) => {
                    m.SetColor("_Color", color);
                    return true;
                });
        }
    }

    public virtual void UnlitTransparentMaterial() {
        // Every recorded material gets this shader; nothing changes if the shader can't be found.
        Shader shader = Shader.Find("Unlit/Transparent");
        if (shader != null) {
            ChangeMaterialsShader(shader);
        }
    }
}
