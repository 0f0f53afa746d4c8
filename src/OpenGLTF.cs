/*
 * Loads a 3D model from a file path, from zip bytes or from a ready-made GameObject, makes it the
 * active model and fits it to the Holoplay view. A public OpenModel call picks a coroutine by file
 * type, prepares a folder under the AppData models directory, and asks whether to overwrite or
 * make a new folder when that name is taken. It then runs the glTF or OBJ import alongside a
 * timeout coroutine. While loading, the previous model is parked on layer 11 and restored through
 * Stop on failure; on success the new model is scaled and centred, then onModelLoaded and
 * onModelVisible fire. The models directory is pruned oldest-first past a size cap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityGLTF;
using Ionic.Zip;
using UnityEngine.Networking;
using UnityEngine.Events;

/// <summary>
/// The glTF importer is fetched with GetComponent in Awake, while the texture and OBJ loaders are
/// reached through their own static Instance properties.
/// </summary>
[RequireComponent(typeof(GLTFComponent))]
[RequireComponent(typeof(LoadTexture))]
[RequireComponent(typeof(SimpleOBJLoader))]
public class OpenGLTF : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last OpenGLTF to wake is the one every static Instance caller reaches.
    /// </summary>
    private static OpenGLTF instance;
    public static OpenGLTF Instance => instance;

    /// <summary>
    /// True from the start of a load until it succeeds or ModelFailBase runs; both OpenModel
    /// overloads ignore calls while it is set.
    /// </summary>
    public bool openingModel = false;

    public GameObject activeObject;
    public string activeObjectPath;
    public string activeObjectName;
    /// <summary>
    /// The model shown before the current load began; Stop(true) puts it back as activeObject when
    /// the new load fails.
    /// </summary>
    private GameObject lastActiveObject;

    private GLTFComponent importer;

    //where the gltf files are unzipped to
    //this gets set according to where the zip path is
    private string unzipDirectory;
    //If there is a conflict with file names on unzip, this gets the file path
    private List<string> unzippedFiles;

    /// <summary>
    /// Cap for the whole models directory, multiplied by bytesPerMegabyte; 100 gives 100,000,000
    /// bytes before ManageFolderSize starts deleting.
    /// </summary>
    [SerializeField]
    private long maxMegabytes = 100;
    private const long bytesPerMegabyte = 1000000;

    //alert ui
    [SerializeField]
    private AlertWindow alertUI;
    /// <summary>
    /// Starts at 1 so Progress has a nonzero divisor before SetTotalAssets is called.
    /// </summary>
    private int totalAssets = 1;

    //where the AppData path is for the app
    private string dataPath;
    public string DataPath { get { return dataPath; } private set { dataPath = value; } }

    public event ModelLoadState startModelLoading = null;
    public event ModelLoadState onModelLoaded = null;
    public event ModelLoadState onModelVisible = null;
    public event ModelLoadState onModelFail = null;

    //coroutines to be started on load
    private IEnumerator loadCoroutine;

    //Stock size for the Holoplay object
    //Can be set elsewhere as well through the Settings tab
    private float holoPlayStartSize;

    //distance to move the camera back once
    //we start auto-centering the camera rig
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float cameraEdgeBuffer = 0.2f;

    /// <summary>
    /// Cleared at the start of every OpenModel call and set again by Progress when an asset of type
    /// "Animation" is reported.
    /// </summary>
    public bool animated = true;

    //checker for the amount of time spent before failing
    //If false, you'll wait indefinitely until the glb is loaded
    public float timeoutAmount = 10;
    /// <summary>
    /// When false, TimeoutFail never fires and a load waits however long the importer takes.
    /// </summary>
    public bool useTimeout = true;
    private IEnumerator failCoroutine;

    //checker for if the loaded model is an obj
    public bool isOBJ = false;
    [SerializeField]
    private Material objDefaultMaterial;

    /// <summary>
    /// Renderers of the active model, filled by SetScaleFromBounds or ChangeModelExternally; the
    /// texture methods edit only the materials on these.
    /// </summary>
    private List<Renderer> allRends;

    /// <summary>
    /// Builds the nested AppData folders, creating each level that is missing, and ends with
    /// DataPath at the innermost "Models" folder that all unzips and size checks use.
    /// </summary>
    private void Awake()
    {
        instance = this;

        string assetDir = Path.Combine(Application.streamingAssetsPath, "Models");

        string myFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

        string glassFolder = Path.Combine(myFolder, @"Example Studio");

        if (!Directory.Exists(glassFolder))
        {
            Directory.CreateDirectory(glassFolder);
        }
        glassFolder = Path.Combine(glassFolder, @"3D Model Importer");
        if (!Directory.Exists(glassFolder))
        {
            Directory.CreateDirectory(glassFolder);
        }
       
        DataPath = Path.Combine(glassFolder, "Models");

        if (!Directory.Exists(DataPath))
        {
            Directory.CreateDirectory(DataPath);
        }
        Debug.Log(DataPath);

        importer = GetComponent<GLTFComponent>();

        // The base failure handler and the layer reset are subscribed first, so they run before
        // any listeners added later by other components.
        onModelFail += ModelFailBase;
        onModelVisible += SetModelVisible;
    }

    private void Start()
    {
        // Cached so SetScaleFromBounds can reset the Holoplay size before each fit, instead of
        // compounding sizes from earlier models.
        holoPlayStartSize = LookingGlass.Holoplay.Instance.size;

        StartCoroutine(InitialLoad());
    }

    /// <summary>
    /// After a short delay, announces an activeObject that was already assigned before any load.
    /// This only happens when someone has subscribed to onModelLoaded.
    /// </summary>
    private IEnumerator InitialLoad()
    {
        yield return new WaitForSeconds(0.3f);

        if (activeObject != null && onModelLoaded != null)
        {
            onModelLoaded();
            if (onModelVisible != null) onModelVisible();
        }

    }

    public delegate void ModelLoadState();

    /// <summary>
    /// Ends any load in progress. StopAllCoroutines also halts the running load and timeout
    /// coroutines on this behaviour, so a timeout cannot be followed by a late success.
    /// </summary>
    private void ModelFailBase()
    {
        Debug.Log("Model failed");

        openingModel = false;

        LookingGlass.Holoplay.Instance.cam.enabled = true;

        StopAllCoroutines();
    }

    //When the user has attempted to load a model but it is corrupted 
    //or the time limit has run out
    public void Stop(bool reset)
    {
        // Fires every fail listener, including ModelFailBase, before the old model is restored.
        if (onModelFail != null) onModelFail();

        if (reset)
        {
            // Layer 0 is the layer SetModelVisible uses, so the restored model shows again; with a
            // null lastActiveObject this does nothing and activeObject becomes null.
            SetLayerRecursively(lastActiveObject, 0);
            activeObject = lastActiveObject;
            lastActiveObject = null;
        }
    }

    // PUBLIC FUNCTIONS

    //Generic
    public void OpenModel(string path)
    {
        if (!openingModel)
        {
            Debug.Log("About to do initial open of zip");
            // For a zip, the archive is first unpacked to a temporary folder just to see whether
            // it holds a .gltf or an .obj. Anything other than .obj, including no match, goes to
            // the glTF loader.
            if (Path.GetExtension(path).ToLower() == ".zip")
            {
                string extension = UnzipArchiveToCheckExtension(path).ToLower();
                if (extension == ".obj")
                {
                    loadCoroutine = OpenOBJFromPath(path);
                }
                else
                {
                    loadCoroutine = OpenGLTFFromPath(path);
                }
            }
            else if (Path.GetExtension(path).ToLower() == ".obj")
            {
                loadCoroutine = OpenOBJFromPath(path);
            }
            else
            {
                loadCoroutine = OpenGLTFFromPath(path);
            }

            // State is set and startModelLoading fires before SetupZipDirectory, because that
            // method may stop to show an overwrite prompt. In that case the coroutine starts from
            // the prompt's callback instead.
            openingModel = true;

            LookingGlass.Holoplay.Instance.cam.enabled = false;

            animated = false;

            if (startModelLoading != null) startModelLoading();

            // False means the target folder exists and the alert now decides the action.
            // openingModel stays true until StartLoadWithOverwrite or StartLoadNewFile starts the
            // load.
            if (SetupZipDirectory(path))
            {
                StartCoroutine(loadCoroutine);
            }
        }
    }

    //From array bytes of zip GLTF
    //Only in image builds
    public void OpenModel(byte[] data, string modelName)
    {
        if (!openingModel)
        {
            // The byte overload always goes through the glTF zip path; modelName becomes the
            // folder name under DataPath.
            loadCoroutine = OpenModelFromData(data, modelName);

            openingModel = true;

            LookingGlass.Holoplay.Instance.cam.enabled = false;

            animated = false;

            if (startModelLoading != null) startModelLoading();

            ManageFolderSize(DataPath);

            // modelName has no model extension here, so SetupZipDirectory takes its zip branch and
            // targets DataPath/modelName.
            if (SetupZipDirectory(Path.Combine(DataPath, modelName)))
            {
                StartCoroutine(loadCoroutine);
            }
        }

    }

    /// <summary>
    /// Chooses unzipDirectory and returns whether loading can start now. A .gltf, .glb or .obj path
    /// uses the file's own folder and always returns true. Anything else, such as "C:/dl/car.zip",
    /// maps to DataPath/car; that folder is created after pruning if new, otherwise the user is
    /// asked what to do.
    /// </summary>
    private bool SetupZipDirectory(string path)
    {
        string extension = Path.GetExtension(path).ToLower();
        if (extension != ".gltf" && extension != ".glb" && extension != ".obj")
        {
            unzipDirectory = Path.Combine(DataPath, Path.GetFileNameWithoutExtension(path));

            // Reset here, although FindFileWithExtension later replaces this list with the files
            // it scans.
            unzippedFiles = new List<string>();

            if (!Directory.Exists(unzipDirectory))
            {
                ManageFolderSize(DataPath);
                Directory.CreateDirectory(unzipDirectory);
                return true;
            }
            else
            {
                // With no alert UI set, FireAlert runs the confirm action at once, so the existing
                // folder is overwritten without asking.
                FireAlert("A model with the same name already exists. Do you want to overwrite it or make a new file?", StartLoadWithOverwrite, "Overwrite", StartLoadNewFile, "New File");
                return false;
            }
        }
        else
        {
            unzipDirectory = Path.GetDirectoryName(path);
            unzippedFiles = new List<string>();
            return true;
        }
    }

    /// <summary>
    /// Callback for the Overwrite button. It compares folder names only, so a folder that is the
    /// current model's folder is refused and the load is cancelled.
    /// </summary>
    private void StartLoadWithOverwrite()
    {
        if (loadCoroutine != null)
        {
            if (Path.GetFileName(unzipDirectory) == Path.GetFileName(activeObjectPath))
            {
                // Stop(false) runs the fail handlers, which clear openingModel and stop
                // coroutines, but leaves activeObject as it is because nothing was hidden yet.
                Stop(false);

                FireAlert("The model you tried to overwrite is currently active. Please activate another and try again.");
            }
            else
            {
                // Only the main model file is removed; the zip's other files are overwritten by
                // the extraction that follows.
                DeleteExistingFile();

                StartCoroutine(loadCoroutine);
            }
        }
        else
        {
            Debug.LogError("Load coroutine not set!");
        }
    }

    /// <summary>
    /// Callback for the New File button. It picks the first free numbered sibling folder, for
    /// example "car_1", then "car_2" if "car_1" exists, and starts the pending load there.
    /// </summary>
    private void StartLoadNewFile()
    {
        ManageFolderSize(DataPath);

        //path exists, set a new path with a counter
        int i = 1;
        string tempPath = unzipDirectory;
        do
        {
            // The suffix is always added to the original name, so attempts give "car_1", "car_2",
            // rather than "car_1_2".
            unzipDirectory = tempPath + "_" + i;
            i++;
        } while (Directory.Exists(unzipDirectory));

        Directory.CreateDirectory(unzipDirectory);

        if (loadCoroutine != null)
        {
            StartCoroutine(loadCoroutine);
        }
        else
        {
            Debug.LogError("Load coroutine not set!");
        }
    }

    /// <summary>
    /// Loads a zip, .gltf or .glb into the GLTFComponent. It hides the previous model first and
    /// waits on the import with a timeout running beside it, then adopts the new child as
    /// activeObject and fits it to the view.
    /// </summary>
    private IEnumerator OpenGLTFFromPath(string path)
    {
        lastActiveObject = activeObject;
        // Layer 11 keeps the previous model out of the normal layer until Stop or a successful
        // load decides its fate.
        SetLayerRecursively(lastActiveObject, 11);

        activeObject = null;

        bool isZip = false;
        Stream glbStream = null;
        //if a zip, unzip and find the gltf in the folder
        if (Path.GetExtension(path).ToLower() == ".zip")
        {
            // Yields one frame before the unzip, which runs synchronously and can block.
            yield return null;
            isZip = true;
            string foundGLTF = UnzipGLTFArchive(path);

            // An empty string is FindFileWithExtension's "not found" result. The new folder is
            // then removed and the previous model restored.
            if (foundGLTF == "")
            {
                FireAlert("Zip did not contain a gltf, glb, or obj! If you believe this is an error, unzip the folder manually and select the model file.");

                ClearAndDeleteDirectory(unzipDirectory);

                Stop(true);
                yield break;
            }

            importer.GLTFUri = foundGLTF;
        }
        //if not a zip, but a gltf (not null), set GLTFUri to string and don't use stream
        else if (Path.GetExtension(path).ToLower() == ".gltf")
        {
            importer.GLTFUri = path;
        }
        //if not a zip, and not a gltf (should be a glb), set GLTFUri to string and open stream
        else if (Path.GetExtension(path).ToLower() == ".glb")
        {
            importer.GLTFUri = path;
            // Only .glb is passed as an open stream; a .gltf load is given a null stream and works
            // from GLTFUri alone.
            glbStream = File.OpenRead(path);
        }
        else
        {
            FireAlert("File is not a glTF, glb, or obj!");
            Stop(true);
            yield break;
        }

        //if loading too long, just give up
        Debug.Log("About to load");
        // Runs in parallel with the import. If it fires first, Stop and StopAllCoroutines end this
        // coroutine as well; otherwise it is stopped right after the load.
        failCoroutine = TimeoutFail(isZip);
        StartCoroutine(failCoroutine);

        //load the gltf as a child of GLTF object
        yield return importer.Load(glbStream);
        StopCoroutine(failCoroutine);
        Debug.Log("Loaded");
        yield return null;

        //Get the base parent of the newly loaded file
        activeObject = transform.GetChild(transform.childCount - 1).gameObject;
        // The unzip folder is stored as the model's path, which StartLoadWithOverwrite later
        // compares by folder name.
        activeObjectPath = unzipDirectory;
        activeObjectName = Path.GetFileNameWithoutExtension(path);
        //simplifies the mesh!
        activeObject.AddComponent<MeshSimplify>();
        activeObject.AddComponent<RuntimeMeshSimplifier>();
        isOBJ = false;

        // Must run after activeObject is set, since it measures that object's renderers and fills
        // allRends.
        SetScaleFromBounds();

        openingModel = false;

        LookingGlass.Holoplay.Instance.cam.enabled = true;

        // onModelLoaded fires a frame before onModelVisible; SetModelVisible, subscribed in Awake,
        // then moves the new model to layer 0.
        if (onModelLoaded != null) onModelLoaded();
        yield return null;
        if (onModelVisible != null) onModelVisible();
    }

    /// <summary>
    /// Same flow as the glTF loader, but the OBJ loader builds the object itself, and a null
    /// targetObject after the load is treated as a corrupted file.
    /// </summary>
    private IEnumerator OpenOBJFromPath(string path)
    {
        lastActiveObject = activeObject;
        SetLayerRecursively(lastActiveObject, 11);

        activeObject = null;

        bool isZip = false;
        //if a zip, unzip and find the obj in the folder
        Debug.Log("About to do final open of zip");
        if (Path.GetExtension(path).ToLower() == ".zip")
        {
            yield return null;
            isZip = true;
            string foundOBJ = UnzipOBJArchive(path);

            if (foundOBJ == "")
            {
                FireAlert("Zip did not contain a gltf, glb, or obj! If you believe this is an error, unzip the folder manually and select the model file.");

                ClearAndDeleteDirectory(unzipDirectory);

                Stop(true);
                yield break;
            }

            // From here on path points at the extracted .obj, so the model name below comes from
            // that file, not from the zip.
            path = foundOBJ;
        }
        //if not a zip, but an obj, use the given path
        else if (Path.GetExtension(path).ToLower() == ".obj")
        {
            //do nothing, already given path
        }
        else
        {
            FireAlert("File is not a glTF, glb, or obj!");
            Stop(true);
            yield break;
        }

        //if loading too long, just give up
        Debug.Log("About to load");
        failCoroutine = TimeoutFail(isZip);
        StartCoroutine(failCoroutine);

        //load the obj
        yield return SimpleOBJLoader.Instance.DownloadAndImportFile(path, Quaternion.identity, Vector3.one, Vector3.zero, true, true, false);
        StopCoroutine(failCoroutine);
        Debug.Log("Loaded");
        if (SimpleOBJLoader.Instance.targetObject == null)
        {
            FireAlert("The file you attempted to load is corrupted. Please try another.");
            Stop(true);
            yield break;
        }
        yield return null;

        //Get the base parent of the newly loaded file
        activeObject = SimpleOBJLoader.Instance.targetObject;
        // The OBJ loader's object is reparented under this transform so it is placed and scaled
        // like imported glTF models.
        activeObject.transform.parent = transform;
        //simplifies the mesh!
        activeObject.AddComponent<MeshSimplify>();
        activeObject.AddComponent<RuntimeMeshSimplifier>();
        activeObjectPath = unzipDirectory;
        activeObjectName = Path.GetFileNameWithoutExtension(path);
        isOBJ = true;

        SetScaleFromBounds();

        openingModel = false;

        LookingGlass.Holoplay.Instance.cam.enabled = true;

        yield return null;
        if (onModelLoaded != null) onModelLoaded();
        yield return null;
        if (onModelVisible != null) onModelVisible();
    }

    //unzip the gltf bytes into the models directory and load it
    private IEnumerator OpenModelFromData(byte[] data, string modelName)
    {
        Debug.Log("In open from bytes");
        yield return null;
        string gltfFile;
        try
        {
            gltfFile = UnzipGLTFArchiveData(data);
        }
        catch (ZipException)
        {
            // Bytes that are not a zip hold no gltf either.
            gltfFile = "";
        }

        if (gltfFile == "")
        {
            FireAlert("Zip did not contain a gltf, glb, or obj! If you believe this is an error, unzip the folder manually and select the model file.");
            // Stop(false) is used because the previous model has not been hidden yet at this
            // point; its layer and lastActiveObject change only after a .gltf is found.
            Stop(false);
            yield break;
        }
        Debug.Log("Found gltf");

        lastActiveObject = activeObject;
        SetLayerRecursively(lastActiveObject, 11);

        activeObject = null;

        Debug.Log("About to start import: " + gltfFile);

        importer.GLTFUri = gltfFile;

        failCoroutine = TimeoutFail(false);
        StartCoroutine(failCoroutine);

        // No stream is passed, so the importer reads from the extracted .gltf given in GLTFUri.
        yield return importer.Load(null);
        StopCoroutine(failCoroutine);

        Debug.Log("Loaded");
        yield return null;

        activeObject = transform.GetChild(transform.childCount - 1).gameObject;
        activeObjectPath = unzipDirectory;
        activeObjectName = modelName;
        activeObject.AddComponent<MeshSimplify>();
        activeObject.AddComponent<RuntimeMeshSimplifier>();
        isOBJ = false;

        SetScaleFromBounds();

        // Maps modelName to the extracted .gltf path for later lookup by name.
        PlayerPrefs.SetString(modelName, gltfFile);

        openingModel = false;

        LookingGlass.Holoplay.Instance.cam.enabled = true;

        if (onModelLoaded != null) onModelLoaded();
        yield return null;
        if (onModelVisible != null) onModelVisible();
        Debug.Log("Finished downloading");

    }

    //Adding textures to material form
    public enum TextureType
    {
        Albedo,
        Specular,
        Emissive,
        Normal
    }
    /// <summary>
    /// Adds the texture file at path to every material of every renderer in allRends.
    /// Renderer.materials returns per-renderer instances, so shared material assets are not
    /// changed.
    /// </summary>
    public void LoadTextureForOBJ(string path, TextureType texture)
    {
        if (allRends == null || allRends.Count <= 0)
        {
            Debug.LogError("No renderer found!");
            return;
        }
        List<Material> allMats = new List<Material>();

        for (int i = 0; i < allRends.Count; i++)
        {
            for (int j = 0; j < allRends[i].materials.Length; j++)
            {
                allMats.Add(allRends[i].materials[j]);
            }
        }

        for (int i = 0; i < allMats.Count; i++)
        {
            LoadTexture.Instance.AddTextureToMaterial(path, allMats[i], texture);
        }

    }

    /// <summary>
    /// Removes one kind of texture from every material on the active model's renderers. Each branch
    /// clears the texture slot and disables the matching shader keyword so the map no longer takes
    /// effect.
    /// </summary>
    public void ClearTexture(TextureType texture)
    {
        if (allRends == null || allRends.Count <= 0)
        {
            Debug.LogError("No renderer found!");
            return;
        }
        List<Material> allMats = new List<Material>();

        for (int i = 0; i < allRends.Count; i++)
        {
            for (int j = 0; j < allRends[i].materials.Length; j++)
            {
                allMats.Add(allRends[i].materials[j]);
            }
        }

        for (int i = 0; i < allMats.Count; i++)
        {
            // Any value not matched by the first three branches is treated as Emissive, which also
            // sets the emission colour to black.
            if (texture == TextureType.Albedo)
            {
                allMats[i].mainTexture = null;
            }
            else if (texture == TextureType.Normal)
            {
                allMats[i].SetTexture("_BumpMap", null);
                allMats[i].DisableKeyword("_NORMALMAP");
            }
            else if (texture == TextureType.Specular)
            {
                // The glTF metallic-roughness shader keeps this map in its metallic slot; any
                // other shader is treated as specular-gloss.
                if (allMats[i].shader == Shader.Find("GLTF/PbrMetallicRoughness"))
                {
                    allMats[i].SetTexture("_MetallicGlossMap", null);
                    allMats[i].DisableKeyword("_METALLICGLOSSMAP");
                }
                else
                {
                    allMats[i].SetTexture("_SpecGlossMap", null);
                    allMats[i].DisableKeyword("_SPECGLOSSMAP");
                }
            }
            else
            {
                allMats[i].SetTexture("_EmissionMap", null);
                allMats[i].SetColor("_EmissionColor", Color.black);
                allMats[i].DisableKeyword("_EMISSION");
            }
        }
    }

    //Set a timeout for loading the gltf (could be too large)
    private IEnumerator TimeoutFail(bool zipped)
    {
        if (useTimeout)
        {
            Debug.Log("Starting timer: " + timeoutAmount);
            yield return new WaitForSeconds(timeoutAmount);

            FireAlert("The selected model failed to load because it was either corrupted or the model was too large. To load larger models, adjust the timeout slider under Quality Settings.");

            Stop(true);
            Debug.Log("Failed from timeout");
        }
    }

    /// <summary>
    /// Resets the Holoplay rig, this transform and the model to identity, then scales and moves the
    /// model so its combined bounds fit the Holoplay size. The largest half-extent, padded by
    /// cameraEdgeBuffer, is matched to that size.
    /// </summary>
    private void SetScaleFromBounds()
    {
        LookingGlass.Holoplay.Instance.transform.eulerAngles = Vector3.zero;
        LookingGlass.Holoplay.Instance.transform.position = Vector3.zero;
        LookingGlass.Holoplay.Instance.size = holoPlayStartSize;
        transform.localScale = Vector3.one;
        transform.position = Vector3.zero;
        transform.eulerAngles = Vector3.zero;

        activeObject.transform.localPosition = Vector3.zero;
        activeObject.transform.localEulerAngles = Vector3.zero;
        activeObject.transform.localScale = Vector3.one;

        // allRends is replaced by the renderer search, and a leaf object with no renderer makes
        // that search return null.
        if (allRends == null) allRends = new List<Renderer>();
        allRends = GetRendererRecursive(activeObject.transform);
        if (allRends == null || allRends.Count == 0 || allRends[0] == null)
        {
            Debug.LogError("No renderer found");
            return;
        }
        // Renderer.bounds is a world-space box, so all renderers are merged into one box around
        // the whole model.
        Bounds newBounds = allRends[0].bounds;
        float size;
        for (int i = 1; i < allRends.Count; i++)
        {
            newBounds.Encapsulate(allRends[i].bounds);
        }

        // For example, extents (2, 1, 0.5) with a buffer of 0.2 give size 2 × 1.2 = 2.4.
        size = Mathf.Max(newBounds.extents.x, Mathf.Max(newBounds.extents.y, newBounds.extents.z)) * (1f + cameraEdgeBuffer);

        // A model with no extent would cause division by zero, so it keeps its scale.
        if (size == 0)
            size = 1;

        // Continuing the example, a Holoplay size of 3 scales the model by 3 / 2.4 = 1.25. A
        // bounds centre of (1, 0, 0) then moves the model by -1.25 on x, so its centre lands at
        // the origin.
        activeObject.transform.localScale *= LookingGlass.Holoplay.Instance.size / size;
        activeObject.transform.position -= newBounds.center * LookingGlass.Holoplay.Instance.size / size;

    }
    /// <summary>
    /// Depth-first renderer list of a hierarchy, with a node's own renderer before its children's.
    /// A node with children always returns a list, possibly empty; a childless node without a
    /// renderer returns null, which callers skip.
    /// </summary>
    List<Renderer> GetRendererRecursive(Transform trans)
    {
        Renderer rend = trans.GetComponent<Renderer>();
        List<Renderer> allRends = new List<Renderer>();
        if (trans.childCount > 0)
        {
            if (rend != null) allRends.Add(rend);
            for (int i = 0; i < trans.childCount; i++)
            {
                List<Renderer> childRends = GetRendererRecursive(trans.GetChild(i));
                if (childRends != null)
                    allRends.AddRange(childRends);
            }
            return allRends;
        }
        else
        {
            if (rend == null) return null;
            allRends.Add(rend);
            return allRends;
        }
    }

    /// <summary>
    /// Subscribed to onModelVisible in Awake; moves the active model and all its children to layer
    /// 0.
    /// </summary>
    private void SetModelVisible()
    {
        if (activeObject != null)
        {
            SetLayerRecursively(activeObject, 0);
        }
    }

    //manage folder size
    private void ManageFolderSize(string path)
    {
        Debug.Log("Folder size: " + CheckAssetsSize(path));
        //if size of folder is too large, get the oldest folder and begin deleting
        while (CheckAssetsSize(path) > maxMegabytes * bytesPerMegabyte)
        {
            Debug.Log("Folder is TOO BIG!");
            //delete oldest asset
            string oldestPath = GetOldestGLTF(path);
            if (oldestPath == "") break;

            ClearAndDeleteDirectory(oldestPath);
        }
    }

    // gets the folder of the oldest gltf file among the sub-folders of the given directory
    private string GetOldestGLTF(string parentDirectory)
    {
        string[] allDirectories = Directory.GetDirectories(parentDirectory);
        System.DateTime currentOldest = System.DateTime.Now;

        string returnPath = "";

        //search through sub-directories
        for (int i = 0; i < allDirectories.Length; i++)
        {
            string[] allFiles = Directory.GetFiles(allDirectories[i]);

            //find all gltfs and compare their dates
            for (int j = 0; j < allFiles.Length; j++)
            {
                if (Path.GetExtension(allFiles[j]).ToLower() == ".gltf")
                {
                    FileInfo currentFile = new FileInfo(allFiles[j]);

                    if (System.DateTime.Compare(currentFile.CreationTime, currentOldest) < 0)
                    {
                        currentOldest = currentFile.CreationTime;
                        returnPath = allFiles[j];
                    }
                }
            }
        }

        if (returnPath == "")
            return returnPath;

        //return the oldest gltf directory
        return Path.GetDirectoryName(returnPath);
    }

    //get the size of the folder
    private long CheckAssetsSize(string directoryPath)
    {
        string[] subDir = Directory.GetDirectories(directoryPath);
        string[] files = Directory.GetFiles(directoryPath);
        long totalSize = 0;
        if (files.Length == 0 && subDir.Length == 0)
        {
            Debug.Log("No files or folders");
            return 0;
        }

        for (int j = 0; j < files.Length; j++)
        {
            FileInfo fi = new FileInfo(files[j]);
            totalSize += fi.Length;
        }

        for (int i = 0; i < subDir.Length; i++) totalSize += CheckAssetsSize(subDir[i]);

        return totalSize;
    }

    //empty the given directory
    private void ClearAndDeleteDirectory(string directoryPath)
    {
        string[] files = Directory.GetFiles(directoryPath);
        string[] subDir = Directory.GetDirectories(directoryPath);

        for (int i = 0; i < subDir.Length; i++) ClearAndDeleteDirectory(subDir[i]);

        for (int i = 0; i < files.Length; i++) File.Delete(files[i]);

        Directory.Delete(directoryPath);

        Debug.LogWarning("Deleted " + directoryPath);
    }

    //unzips the zip bytes into the unzip directory and returns the gltf found there
    private string UnzipGLTFArchiveData(byte[] zipData)
    {
        using (ZipFile zip = ZipFile.Read(new MemoryStream(zipData)))
        {
            foreach (ZipEntry e in zip)
            {
                // Entries are skipped when the target folder is missing or when the entry's name
                // would resolve outside it.
                if (Directory.Exists(unzipDirectory) && IsInsideDirectory(unzipDirectory, e))
                {
                    unzippedFiles.Add(unzipDirectory + "/" + e.FileName);
                    e.Extract(unzipDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        return FindFileWithExtension(unzipDirectory, ".gltf");
    }

    /// <summary>
    /// Same extraction as the byte version, read from a zip on disk.
    /// </summary>
    private string UnzipGLTFArchive(string zipPath)
    {
        using (ZipFile zip = ZipFile.Read(zipPath))
        {
            Debug.Log("About to put zips into unzip directory: " + unzipDirectory);
            foreach (ZipEntry e in zip)
            {
                if (Directory.Exists(unzipDirectory) && IsInsideDirectory(unzipDirectory, e))
                {
                    unzippedFiles.Add(unzipDirectory + "/" + e.FileName);
                    e.Extract(unzipDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        return FindFileWithExtension(unzipDirectory, ".gltf");
    }

    /// <summary>
    /// Same extraction, but returns an .obj found in the folder instead of a .gltf.
    /// </summary>
    private string UnzipOBJArchive(string zipPath)
    {

        using (ZipFile zip = ZipFile.Read(zipPath))
        {
            foreach (ZipEntry e in zip)
            {
                if (Directory.Exists(unzipDirectory) && IsInsideDirectory(unzipDirectory, e))
                {
                    unzippedFiles.Add(unzipDirectory + "/" + e.FileName);
                    e.Extract(unzipDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        return FindFileWithExtension(unzipDirectory, ".obj");
    }

    /// <summary>
    /// Unpacks the zip into DataPath/Temp without overwriting, checks for a .gltf and then an .obj,
    /// deletes Temp and returns that file's extension. It returns "" when neither is found.
    /// </summary>
    private string UnzipArchiveToCheckExtension(string zipPath)
    {

        Debug.Log("At the beginning of unzip archive.");

        ZipFile zip = ZipFile.Read(zipPath);

        Debug.Log("Successfully read from zip path.");

        Directory.CreateDirectory(DataPath + "/Temp");

        Debug.Log("Successfully created temp folder.");

        string tempPath = DataPath + "/Temp";
        List<string> filePaths = new List<string>();

        Debug.Log("About to unzip files into temp directory.");

        foreach (ZipEntry e in zip)
        {
            if (Directory.Exists(tempPath) && IsInsideDirectory(tempPath, e))
            {
                Debug.Log(tempPath + "/" + e.FileName);
                filePaths.Add(tempPath + "/" + e.FileName);
                e.Extract(tempPath, ExtractExistingFileAction.DoNotOverwrite);
            }
        }
        zip.Dispose();

        Debug.Log("Finished extracting files into directory.");

        // A .gltf wins over an .obj when the zip holds both.
        string fileType = FindFileWithExtension(tempPath, ".gltf");
        if (fileType == "")
        {
            fileType = FindFileWithExtension(tempPath, ".obj");
        }

        Debug.Log("Found main model file.");

        ClearAndDeleteDirectory(tempPath);

        Debug.Log("Deleted temporary directory.");

        return Path.GetExtension(fileType);

    }

    //deletes the model file of the model folder if it has a gltf or obj
    //the unzip then writes the zip's other files over the old ones and keeps per-model folders
    private void DeleteExistingFile()
    {
        // Removes the .gltf if present, otherwise the .obj, so only one main model file is deleted
        // before the overwrite.
        string modelFile = FindFileWithExtension(unzipDirectory, ".gltf");

        if (modelFile != "")
        {
            File.Delete(modelFile);
        }
        else
        {
            modelFile = FindFileWithExtension(unzipDirectory, ".obj");

            if (modelFile != "")
            {
                File.Delete(modelFile);
            }
            else
            {
                Debug.LogWarning("No GLTF FOUND!");
            }
        }
    }

    /// <summary>
    /// Returns the full path of a file with the given extension, comparing against a lowercased
    /// extension, or "" when none is found. Top-level files are checked first and the last match
    /// wins. Only if none matches are files one subfolder level down checked; deeper levels are not
    /// searched.
    /// </summary>
    private string FindFileWithExtension(string directory, string extension)
    {
        string fileName = "";
        DirectoryInfo directoryInfo = new DirectoryInfo(directory);
        //get the number of subdirectories
        DirectoryInfo[] subDir = directoryInfo.GetDirectories();

        // Replaced on each call with every file this search looked at.
        unzippedFiles = new List<string>();

        //get the files in the directory itself
        foreach (System.IO.FileInfo f in directoryInfo.GetFiles())
        {
            unzippedFiles.Add(f.FullName);
            if (Path.GetExtension(f.FullName).ToLower() == extension)
            {
                fileName = f.FullName;
            }
        }
        //get the files in any subdirectories
        if (fileName == "")
        {
            foreach (System.IO.DirectoryInfo d in subDir)
            {
                foreach (System.IO.FileInfo f in d.GetFiles())
                {
                    unzippedFiles.Add(f.FullName);
                    if (Path.GetExtension(f.FullName).ToLower() == extension)
                    {
                        fileName = f.FullName;
                    }
                }
            }
        }


        return fileName;
    }

    //whether the entry's file lands inside the directory, so a name with ".." writes nothing outside it
    private bool IsInsideDirectory(string directory, ZipEntry entry)
    {
        // The trailing separator stops a sibling such as "Models/car2" from passing as inside
        // "Models/car". An entry like "../x.gltf" resolves above root and returns false.
        string root = Path.GetFullPath(directory) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(Path.Combine(directory, entry.FileName)).StartsWith(root, System.StringComparison.Ordinal);
    }

    //Ability to load in prefabs from editor or resource folder without going through the build
    //**DOES NOT WORK WITH MESHSIMPLIFY, NEED TO CENTER and SCALE OBJ MANUALLY
    public void ChangeModelExternally(GameObject obj, string objectPath, string name, bool objFormat, bool modelAnimated)
    {
        if (obj == null) return;

        if (startModelLoading != null) startModelLoading();

        //External object is instantied in the scene, and then destroyed if you go to a different object
        lastActiveObject = activeObject;
        SetLayerRecursively(lastActiveObject, 11);

        isOBJ = objFormat;
        animated = modelAnimated;

        //this will be destroyed next change!
        activeObject = obj;
        activeObjectPath = objectPath;
        activeObjectName = name;
        // allRends is refilled from this object's child renderers so the texture methods act on
        // the new model.
        Renderer[] rends = activeObject.GetComponentsInChildren<Renderer>();
        if (allRends == null) allRends = new List<Renderer>();
        allRends.Clear();
        for (int i = 0; i < rends.Length; i++)
        {
            allRends.Add(rends[i]);
        }

        if (onModelLoaded != null) onModelLoaded();
        if (onModelVisible != null) onModelVisible();
    }

    //Set the layer of an object so the camera doesn't have 
    //to worry about cold starting in the middle of two layers
    private void SetLayerRecursively(GameObject obj, int layer)
    {
        if (obj == null) return;

        obj.layer = layer;

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    //get the total number of assets to get the count
    public void SetTotalAssets(int total)
    {
        totalAssets = total;
        Debug.Log(totalAssets);
    }

    //reports the loading progress of the model's assets
    public void Progress(int step, string assetType)
    {
        if (assetType == "Animation") animated = true;
        Debug.Log(assetType + " " + (float)step / totalAssets);
    }

    //Fires an alert to the user with up to two functions that can be mapped to the buttons
    public void FireAlert(string promptText, UnityAction confirmFunction = null, string confirmButtonText = "OK", UnityAction rejectFunction = null, string rejectFunctionText = "")
    {
        if (alertUI == null)
        {
            Debug.LogWarning(promptText + "  (No alert object found)");
            if (confirmFunction != null) confirmFunction();
        }
        else
        {
            alertUI.SetAlert(promptText, confirmFunction, confirmButtonText.ToUpper(), rejectFunction, rejectFunctionText.ToUpper());
        }
    }
}
