using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that handles the finding and setting of an obj file's mtl and corresponding textures
/// </summary>
public class SimpleOBJLoader : MonoBehaviour
{
    static SimpleOBJLoader instance;

    public Texture2D defaultTexture;
    public GameObject targetObject;

    [SerializeField]
    private LocalLoadUI localUI;

    public bool errorLoadingTex;
    private bool errorQueued;

    /// <summary>
    /// Singleton instance of the SimpleOBJLoader class
    /// </summary>
    public static SimpleOBJLoader Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The queued flag shows one alert at a time; new errors wait until OK resets it.
    /// </summary>
    void LateUpdate()
    {
        if(errorLoadingTex && !errorQueued)
        {
            errorLoadingTex = false;
            errorQueued = true;
            OpenGLTF.Instance.FireAlert("There was an error loading one or more textures for your model.", ResetErrorAbility, "OK", null, "");
        }
    }

    void ResetErrorAbility()
    {
        errorQueued = false;
        errorLoadingTex = false;
    }

    /// <summary>
    /// Starts a coroutine that parses the obj file and sets textures from mtl file
    /// </summary>
    /// <param name="url"></param>
    /// <param name="rotate"></param>
    /// <param name="scale"></param>
    /// <param name="translate"></param>
    /// <param name="gameObjectPerGrp"></param>
    /// <param name="subMeshPerGrp"></param>
    public IEnumerator DownloadAndImportFile(string url, Quaternion rotate, Vector3 scale, Vector3 translate,
        bool gameObjectPerGrp, bool subMeshPerGrp, bool usesRightHanded)
    {
        // Read .obj, then the .mtl, then the textures it names; each step needs the one before it.
        targetObject = null;
        string objString = null;
        string mtlString = null;
        Hashtable textures = null;

        Debug.Log("URL to set material and object: " + url);

        yield return StartCoroutine(DownloadFile(url, delegate (string retval)
        {
            objString = retval;
        }));

        // Drops the last four characters, so the .mtl must share the .obj's base name.
        yield return StartCoroutine(DownloadFile(url.Substring(0, url.Length - 4) + ".mtl", delegate (string retval)
        {
            mtlString = retval;
        }));

        yield return StartCoroutine(LoadMtlFile(url, delegate(Hashtable retval)
        {
            textures = retval;
        }, mtlString));

        if (objString != null && objString.Length > 0)
        {
            yield return StartCoroutine(ObjImporter.ImportInBackground(objString, mtlString, textures, rotate, scale, translate, delegate (GameObject retval)
            {
                targetObject = retval;
            }, gameObjectPerGrp, subMeshPerGrp, usesRightHanded));
            Debug.Log("Done importing model");

            if (targetObject != null)
            {
                // Without a .mtl, every material gets the default texture and a white color.
                if (string.IsNullOrEmpty(mtlString))
                {
                    SetDftTextureInAllMaterials(targetObject, defaultTexture);
                    SetDftColorInAllMaterials(targetObject, defaultTexture);
                }

                if (targetObject.name == "Imported OBJ file")
                {
                    // Splits on '/', '\\' and '.', so "a/b/model.obj" gives "model"; a dot in a
                    // folder or base name shifts the result.
                    string[] strs = url.Split(new char[] { '/', '\\', '.' });
                    if (strs.Length > 1)
                    {
                        targetObject.name = strs[strs.Length - 2];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a coroutine that parses the mtl file and creates a table of texture types
    /// </summary>
    /// <param name="url"></param>
    /// <param name="result"></param>
    /// <param name="mtlString"></param>
    IEnumerator LoadMtlFile(string url, System.Action<Hashtable> result, string mtlString)
    {
        Hashtable textures = null;

        Debug.Log("Material string: " + mtlString);

        // Textures stays null when there is no .mtl or no texture loads.
        if (mtlString != null && mtlString.Length > 0)
        {
            string folderMtlUriPrefix;
            int sIndex = url.LastIndexOf('/', url.Length - 1);
            if (sIndex >= 0)
            {
                folderMtlUriPrefix = url.Substring(0, sIndex + 1);
            }
            else
            {
                folderMtlUriPrefix = url;
            }

            Hashtable[] mtls = ObjImporter.ImportMaterialSpecs(mtlString);
            string folder = Path.GetDirectoryName(folderMtlUriPrefix);

            Debug.Log("Folder: " + folder);

            for (int i = 0; i < mtls.Length; i++)
            {
                if (mtls[i].ContainsKey("mainTexName"))
                {
                    Texture2D texture = null;
                    string MainTexUri = folder + "/" + mtls[i]["mainTexName"];
                    Debug.Log(MainTexUri);
                    yield return StartCoroutine(DownloadTexture(MainTexUri, delegate (Texture2D retval)
                    {
                        texture = retval;
                    }));
                    if (texture != null)
                    {
                        if (textures == null)
                        {
                            textures = new Hashtable();
                        }

                        // Keyed by the name as written in the .mtl, so materials sharing a file
                        // share one entry.
                        textures[mtls[i]["mainTexName"]] = texture;
                    }
                }

                if (mtls[i].ContainsKey("specularTexName"))
                {
                    Texture2D texture = null;
                    string SpecularTexUri = folder + "/" + mtls[i]["specularTexName"];
                    Debug.Log(SpecularTexUri);
                    yield return StartCoroutine(DownloadTexture(SpecularTexUri, delegate (Texture2D retval)
                    {
                        texture = retval;
                    }));
                    if (texture != null)
                    {
                        if (textures == null)
                        {
                            textures = new Hashtable();
                        }

                        textures[mtls[i]["specularTexName"]] = texture;
                    }
                }

                if (mtls[i].ContainsKey("bumpTexName"))
                {
                    Texture2D texture = null;
                    string BumpTexUri = folder + "/" + mtls[i]["bumpTexName"];
                    Debug.Log(BumpTexUri);
                    yield return StartCoroutine(DownloadTexture(BumpTexUri, delegate (Texture2D retval)
                    {
                        texture = retval;
                    }));
                    if (texture != null)
                    {
                        if (textures == null)
                        {
                            textures = new Hashtable();
                        }

                        textures[mtls[i]["bumpTexName"]] = texture;
                    }
                }

                if (mtls[i].ContainsKey("emissionTexName"))
                {
                    Texture2D texture = null;
                    string EmissionUri = folder + "/" + mtls[i]["emissionTexName"];
                    Debug.Log(EmissionUri);
                    yield return StartCoroutine(DownloadTexture(EmissionUri, delegate (Texture2D retval)
                    {
                        texture = retval;
                    }));
                    if (texture != null)
                    {
                        if (textures == null)
                        {
                            textures = new Hashtable();
                        }

                        textures[mtls[i]["emissionTexName"]] = texture;
                    }
                }
            }
        }
        result(textures);
    }

    /// <summary>
    /// Starts a coroutine that loads a file's raw text data
    /// </summary>
    /// <param name="url"></param>
    /// <param name="result"></param>
    IEnumerator DownloadFile(string url, System.Action<string> result)
    {
        url = "file:///" + url.Replace("\\", "/");
        Debug.Log("Downloading " + url);

        WWW www = new WWW(url);

        Debug.Log(www.url);
        yield return www;
        // On failure a one-time handler is added so the missing-mtl message shows once loading
        // ends; a failed load drops it.
        if (www.error != null)
        {
            Debug.Log(www.error);

            OpenGLTF.Instance.onModelLoaded += ModelMissingMTL;
            OpenGLTF.Instance.onModelFail += ForgetMissingMTL;
        }
        else
        {
            Debug.Log("Downloaded " + www.bytesDownloaded + " bytes");
        }

        Debug.Log(www.text);
        // Text is still passed on after an error; an empty string takes the default-texture
        // branch.
        result(www.text);
        www.Dispose();
    }

    void ModelMissingMTL()
    {
        if (localUI != null)
        {
            localUI.ObjTextureOption();
        }
        else
            OpenGLTF.Instance.FireAlert("No .mtl file found. Make sure the name of the .mtl file matches your obj.", null, "OK", null, "");

        // Removes itself so the message fires for one load only.
        ForgetMissingMTL();
    }

    void ForgetMissingMTL()
    {
        OpenGLTF.Instance.onModelLoaded -= ModelMissingMTL;
        OpenGLTF.Instance.onModelFail -= ForgetMissingMTL;
    }

    /// <summary>
    /// Starts a coroutine that loads a texture as a texture2d
    /// </summary>
    /// <param name="url"></param>
    /// <param name="result"></param>
    IEnumerator DownloadTexture(string url, System.Action<Texture2D> result)
    {
        string localPath = url;
        //Our saveTextures use fullpath that needs "file://"
        url = "file:///" + url.Replace("\\", "/");
        Debug.Log("Downloading " + url);

        // WWW is not used for .tga here; the file is read straight from the original path.
        if (Path.GetExtension(url).ToLower() == ".tga")
        {
            Texture2D tgaTex = TGALoader.LoadTGA(localPath);
            result(tgaTex);
            yield break;
        }

        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("COULDN'T FIND THE TEXTURE: " + www.error);
            result(null);
            errorLoadingTex = true;
        }
        else
        {
            Debug.Log("Downloaded " + www.bytesDownloaded + " bytes");
            result(www.texture);
        }
        www.Dispose();
    }

    /// <summary>
    /// Sets the texture on a multimaterial gameobject to the texture provided
    /// </summary>
    /// <param name="rend"></param>
    /// <param name="texture"></param>
    public void SetDftTextureInMaterial(Renderer rend, Texture2D texture)
    {
        if (rend != null)
        {
            // sharedMaterials are changed, so every renderer using the same material is affected.
            Material[] mats = rend.sharedMaterials;
            foreach (Material mat in mats)
            {
                mat.mainTexture = texture;
            }
        }
    }

    private void SetDftTextureInAllMaterials(GameObject go, Texture2D texture)
    {
        if (go != null)
        {
            Renderer[] rends = go.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends)
            {
                Material[] mats = rend.sharedMaterials;
                foreach (Material mat in mats)
                {
                    mat.mainTexture = texture;
                }
            }
        }
    }

    private void SetDftColorInAllMaterials(GameObject go, Texture2D texture)
    {
        Renderer[] rends = go.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends)
        {
            Material[] mats = rend.sharedMaterials;
            foreach (Material mat in mats)
            {
                mat.color = Color.white;
            }
        }
    }
}

/// <summary>
/// Class that parses a .tga file and turns it into a texture2d
/// </summary>
public static class TGALoader
{
    /// <summary>
    /// Utility method that reads a tga from a file.
    /// </summary>
    /// <param name="fileName">The full path to the .tga file.</param>
    /// <returns>Returns the TGA as a Texture2D for unity</returns>
    public static Texture2D LoadTGA(string fileName)
    {
        // Any read error returns null and raises the texture-error flag.
        try
        {
            using (System.IO.FileStream imageFile = System.IO.File.OpenRead(fileName))
            {
                return LoadTGA(imageFile);
            }
        }
        catch
        {
            SimpleOBJLoader.Instance.errorLoadingTex = true;
            return null;
        }

    }

    /// <summary>
    /// Utility method that reads a tga from a stream.
    /// </summary>
    /// <param name="TGAStream">A stream with the raw tga</param>
    /// <returns>Returns the TGA as a Texture2D for unity</returns>
    public static Texture2D LoadTGA(Stream TGAStream)
    {

        using (BinaryReader r = new BinaryReader(TGAStream))
        {
            // Read the image ID's length, then skip some header info we don't care about.
            // Even if we did care, we have to move the stream seek point to the beginning,
            // as the previous method in the workflow left it at the end.
            r.BaseStream.Seek(0, SeekOrigin.Begin);
            int idLength = r.ReadByte();
            r.BaseStream.Seek(12, SeekOrigin.Begin);

            short width = r.ReadInt16();
            short height = r.ReadInt16();
            int bitDepth = r.ReadByte();

            // Skip a byte of header information we don't care about, and the image ID after the
            // header.
            r.BaseStream.Seek(1 + idLength, SeekOrigin.Current);

            Texture2D tex = new Texture2D(width, height);
            // Pixels are taken in file order; the header origin bit is not read, so the image is
            // not flipped.
            Color32[] pulledColors = new Color32[width * height];

            try
            {
                if (bitDepth == 32)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        // Bytes are stored as blue, green, red.
                        byte blue = r.ReadByte();
                        byte green = r.ReadByte();
                        byte red = r.ReadByte();
                        byte alpha = r.ReadByte();

                        pulledColors[i] = new Color32(red, green, blue, alpha);
                    }
                }
                else if (bitDepth == 24)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        byte blue = r.ReadByte();
                        byte green = r.ReadByte();
                        byte red = r.ReadByte();

                        pulledColors[i] = new Color32(red, green, blue, 255);
                    }
                }
                else
                {
                    // Caught below, so an unsupported depth returns null and flags the error.
                    throw new System.Exception("TGA texture had non 32/24 bit depth.");
                }
            }
            catch
            {
                SimpleOBJLoader.Instance.errorLoadingTex = true;
                return null;
            }

            tex.SetPixels32(pulledColors);
            tex.Apply();
            return tex;
        }
    }
}
