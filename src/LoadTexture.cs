/*
 * Applies an image file from disk to one material slot, chosen by texture type: albedo, normal,
 * specular or emissive. TGA files are decoded at once by TGALoader. Other formats are read by a
 * WWW coroutine, so their texture reaches the material some frames later. Both paths report
 * failure only by setting errorLoadingTex on the SimpleOBJLoader instance, which then raises one
 * alert for the load. Awake must have run before any caller uses Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class LoadTexture : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last LoadTexture to wake wins and Instance is null before that.
    /// </summary>
    static LoadTexture instance;

    /// <summary>
    /// Singleton instance of the LoadTexture class
    /// </summary>
    public static LoadTexture Instance
    {
        get { return instance; }
    }
    
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Starts a coroutine that loads a texture as a texture2d and add it to the material
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="mat"></param>
    /// <param name="textureType"></param>
    public void AddTextureToMaterial(string filePath, Material mat, OpenGLTF.TextureType textureType)
    {
        // Placeholder that LoadImageIntoTexture resizes to the real image size on the WWW path;
        // the TGA path replaces it outright.
        Texture2D tex = new Texture2D(4, 4);

        // Any case of ".tga" is read by the TGA loader.
        if (Path.GetExtension(filePath).ToLower() == ".tga")
        {
            tex = TGALoader.LoadTGA(filePath);

            // LoadTGA returns null on a read failure or a bit depth other than 24 or 32, and the
            // material is then left as it was.
            if(tex == null)
            {
                SimpleOBJLoader.Instance.errorLoadingTex = true;
                return;
            }

            if (textureType == OpenGLTF.TextureType.Albedo)
            {
                mat.mainTexture = tex;
            }
            else if (textureType == OpenGLTF.TextureType.Normal)
            {
                // Shader keywords select the variants that sample these maps, so each map is
                // paired with its keyword.
                mat.EnableKeyword("_NORMALMAP");
                mat.SetTexture("_BumpMap", tex);
            }
            else if (textureType == OpenGLTF.TextureType.Specular)
            {
                // Materials on the metallic-roughness shader take the map as their metallic gloss
                // map; any other shader gets it as a specular gloss map.
                if(mat.shader == Shader.Find("GLTF/PbrMetallicRoughness"))
                {
                    mat.SetTexture("_MetallicGlossMap", tex);
                    mat.EnableKeyword("_METALLICGLOSSMAP");
                }
                else
                {
                    mat.SetTexture("_SpecGlossMap", tex);
                    mat.EnableKeyword("_SPECGLOSSMAP");
                }

            }
            else if (textureType == OpenGLTF.TextureType.Emissive)
            {
                mat.SetTexture("_EmissionMap", tex);
                // A white emission colour lets the emission map show at full strength instead of
                // being scaled by another colour.
                mat.SetColor("_EmissionColor", Color.white);
                mat.EnableKeyword("_EMISSION");
            }
        }
        else
        {
            try
            {
                StartCoroutine(SetTexture(filePath, mat, tex, textureType));
            }
            catch
            {
                SimpleOBJLoader.Instance.errorLoadingTex = true;
            }
        }        
    }

    IEnumerator SetTexture(string filePath, Material mat, Texture2D tex, OpenGLTF.TextureType textureType)
    {
        Debug.Log("ABOUT TO LOAD TEXTURE: " + filePath);
        filePath = "file:///" + filePath.Replace("\\", "/");
        WWW load = new WWW(filePath);
        yield return load;
        // On error the material keeps what it had, the shared flag is raised and the request is
        // released.
        if (load.error != null)
        {
            SimpleOBJLoader.Instance.errorLoadingTex = true;
            load.Dispose();
            yield break;
        }

        Debug.Log("IS DONE: " + load.isDone + "  LOADED TEXTURE BYTES: " + load.bytes.Length + "  " + Path.GetFileName(filePath));
        load.LoadImageIntoTexture(tex);
        Debug.Log("Through the Unity WWW LoadIntoTexture function");

        if (textureType == OpenGLTF.TextureType.Albedo)
        {
            mat.mainTexture = tex;
        }
        else if (textureType == OpenGLTF.TextureType.Normal)
        {
            mat.SetTexture("_BumpMap", tex);
            mat.EnableKeyword("_NORMALMAP");
        }
        else if (textureType == OpenGLTF.TextureType.Specular)
        {
            if (mat.shader == Shader.Find("GLTF/PbrMetallicRoughness"))
            {
                mat.SetTexture("_MetallicGlossMap", tex);
                mat.EnableKeyword("_METALLICGLOSSMAP");
            }
            else
            {
                mat.SetTexture("_SpecGlossMap", tex);
                mat.EnableKeyword("_SPECGLOSSMAP");
            }
        }
        else if (textureType == OpenGLTF.TextureType.Emissive)
        {
            mat.SetTexture("_EmissionMap", tex);
            mat.SetColor("_EmissionColor", Color.white);
            mat.EnableKeyword("_EMISSION");
        }
        load.Dispose();
    }
}
