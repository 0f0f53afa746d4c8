/*
 * Lets the user step through, spin and delete the models held under OpenGLTF's transform, and
 * animates each newly shown model growing in. It listens to OpenGLTF's load events. A load start
 * blocks input, a finished load records the model in allObjects and hides it at zero scale,
 * visibility starts the scale-in, and a failure restores the previous model. allObjects is indexed
 * by the active object's sibling index, so its order must match the children of OpenGLTF's
 * transform. Update also keeps skinned renderers at the Holoplay position and scales them with its
 * size.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

public class ModelControls : MonoBehaviour
{
    [SerializeField]
    private float rotationSpeed = 50f;
    /// <summary>
    /// The active model; Update spins its parent rather than the model itself.
    /// </summary>
    private Transform activeObjTrans;
    private bool rotate;
    List<StoredObject> allObjects = new List<StoredObject>();

    private int activeObjIndex = 1;
    /// <summary>
    /// True while a load was started by ChangeModel, so StoreModel does not add the revisited model
    /// a second time.
    /// </summary>
    private bool iChanged = false;

    [SerializeField]
    private float lerpTime = 1f;
    private bool lerpInModel = false;
    private float lerpTimer = 0f;

    [SerializeField]
    private AnimationCurve animationCurve;

    private Renderer[] rends;
    private Vector3[] rendererBoundsOffsets;
    /// <summary>
    /// Holoplay size at Start; renderer scale is the current size divided by this, so 1 at start
    /// and 2 once the size doubles.
    /// </summary>
    private float holoplayStartSize;

    private bool interactable = true;

    // Start is called before the first frame update
    void Start()
    {
        LookingGlass.ButtonManager.Instance.emulateWithKeyboard = false;

        holoplayStartSize = LookingGlass.Holoplay.Instance.size;
    }

    private void OnEnable()
    {
        OpenGLTF.Instance.onModelLoaded += SetObjTransform;
        OpenGLTF.Instance.startModelLoading += ClearObjTransform;
        OpenGLTF.Instance.onModelLoaded += StoreModel;
        OpenGLTF.Instance.onModelVisible += StartModelLerpIn;
        OpenGLTF.Instance.onModelFail += RestoreObjTransform;
    }

    private void OnDisable()
    {
        OpenGLTF.Instance.onModelLoaded -= SetObjTransform;
        OpenGLTF.Instance.startModelLoading -= ClearObjTransform;
        OpenGLTF.Instance.onModelLoaded -= StoreModel;
        OpenGLTF.Instance.onModelVisible -= StartModelLerpIn;
        OpenGLTF.Instance.onModelFail -= RestoreObjTransform;
    }

    // Update is called once per frame
    void Update()
    {
        if (rotate && activeObjTrans != null)
        {
            activeObjTrans.parent.Rotate(new Vector3(0, rotationSpeed * Time.deltaTime, 0));
        }

        if (rends != null)
        {
            for (int i = 0; i < rends.Length; i++)
            {
                rends[i].transform.position = LookingGlass.Holoplay.Instance.transform.position;
                rends[i].transform.localScale = Vector3.one * LookingGlass.Holoplay.Instance.size / holoplayStartSize;
            }
        }

        // Input is blocked from the start of a load until the model becomes visible or the load
        // fails.
        if (!interactable)
            return;

        if (LookingGlass.ButtonManager.GetButtonDown(LookingGlass.ButtonType.RIGHT) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            ChangeModel(1);
        }
        else if (LookingGlass.ButtonManager.GetButtonDown(LookingGlass.ButtonType.LEFT) || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            ChangeModel(-1);
        }
        else if (LookingGlass.ButtonManager.GetButtonDown(LookingGlass.ButtonType.CIRCLE) || Input.GetKeyDown(KeyCode.R))
        {
            rotate = !rotate;
            
        }

        if (lerpInModel)
        {
            lerpTimer += Time.deltaTime;

            // Example: lerpTime 1 and timer 1.2 give 1.2, which is clamped to 1 and ends the lerp,
            // so the last frame evaluates the curve's end.
            float percentage = (lerpTimer / lerpTime);
            if(percentage > 1)
            {
                lerpInModel = false;
                lerpTimer = 0f;
                percentage = 1;
            }
            OpenGLTF.Instance.transform.localScale = Vector3.one * animationCurve.Evaluate(percentage);
        }
    }

    void ChangeModel(int direction)
    {
        // With one child or none there is nothing to switch to, so the call does nothing.
        if(OpenGLTF.Instance.transform.childCount > 1)
        {
            // Hidden at zero scale until StartModelLerpIn grows it again.
            OpenGLTF.Instance.transform.localScale = Vector3.zero;
            lerpTimer = 0f;
            iChanged = true;
            // Adding childCount keeps the sum non-negative before the modulo: with 3 children,
            // index 0 and direction -1 give (0+3-1)%3 = 2, and index 2 with +1 gives 0.
            activeObjIndex = ((activeObjIndex + OpenGLTF.Instance.transform.childCount) + direction) % OpenGLTF.Instance.transform.childCount;
            AudioManager.Instance.PlayClip(AudioTypes.CYCLE);
            OpenGLTF.Instance.ChangeModelExternally(allObjects[activeObjIndex].gameObj, allObjects[activeObjIndex].objectPath, allObjects[activeObjIndex].objectName, allObjects[activeObjIndex].isObj, allObjects[activeObjIndex].isAnimated);
        }        
    }

    public void DeleteModel()
    {
        GameObject deletedObject = OpenGLTF.Instance.activeObject;
        int previousIndex = activeObjIndex;
        Debug.Log(previousIndex);
        // Switches to the previous model first, then removes the old entry at its saved index and
        // destroys its object.
        ChangeModel(-1);
        allObjects.RemoveAt(previousIndex);

        Destroy(deletedObject);

        // After deleting the first entry, ChangeModel has wrapped to the old last index, which is
        // now one past the shortened list, so it moves to the new last entry.
        if (previousIndex == 0)
        {
            activeObjIndex = allObjects.Count - 1;
        }
    }

    public void SetPositionsFromFile(ModelStoredData data)
    {
        // Without saved data, the model holder and the Holoplay camera return to the origin with
        // no rotation and size 5.
        if(data == null)
        {
            Debug.Log("Active object transform: " + activeObjTrans);
            activeObjTrans.parent.position = Vector3.zero;
            activeObjTrans.parent.rotation = Quaternion.identity;
            LookingGlass.Holoplay.Instance.transform.position = Vector3.zero;
            LookingGlass.Holoplay.Instance.transform.rotation = Quaternion.identity;
            LookingGlass.Holoplay.Instance.size = 5;
            return;
        }

        activeObjTrans.parent.position = data.modelHolderPosition;
        activeObjTrans.parent.rotation = data.modelHolderRotation;

        LookingGlass.Holoplay.Instance.transform.position = data.cameraPosition;
        LookingGlass.Holoplay.Instance.transform.rotation = data.cameraRotation;
        // A stored size of 0 is replaced by 10, and the data object itself is changed.
        if (data.cameraSize == 0)
            data.cameraSize = 10;
        LookingGlass.Holoplay.Instance.size = data.cameraSize;
    }

    void StoreModel()
    {
        // New models start hidden at zero scale; StartModelLerpIn later grows them in.
        OpenGLTF.Instance.transform.localScale = Vector3.zero;
        if (!iChanged)
        {
            bool isOBJ = OpenGLTF.Instance.isOBJ;
            bool isAnimated = OpenGLTF.Instance.animated;
            AudioManager.Instance.PlayClip(AudioTypes.LOAD);
            StoredObject newObject = new StoredObject(OpenGLTF.Instance.activeObject, OpenGLTF.Instance.activeObjectPath, OpenGLTF.Instance.activeObjectName, isOBJ, isAnimated);
            allObjects.Add(newObject);
        }
        else
        {
            iChanged = false;
        }

        // GetComponentsInChildren returns an empty array, not null, when there are no skinned
        // renderers.
        rends = OpenGLTF.Instance.activeObject.GetComponentsInChildren<SkinnedMeshRenderer>();

        if(rends != null)
        {
            rendererBoundsOffsets = new Vector3[rends.Length];

            for (int i = 0; i < rends.Length; i++)
            {
                // Each renderer's bounds centre in the Holoplay camera's local space, recorded at
                // load time.
                rendererBoundsOffsets[i] = LookingGlass.Holoplay.Instance.transform.InverseTransformPoint(rends[i].bounds.center);
            }
        }
        
    }

    void StartModelLerpIn()
    {
        interactable = true;
        lerpInModel = true;
        lerpTimer = 0f;
    }

    void SetObjTransform()
    {
        activeObjTrans = OpenGLTF.Instance.activeObject.transform;
        activeObjIndex = OpenGLTF.Instance.activeObject.transform.GetSiblingIndex();
    }

    void ClearObjTransform()
    {
        // Stays false until StartModelLerpIn or RestoreObjTransform runs, which ignores input
        // during loading.
        interactable = false;
        activeObjTrans = null;
    }

    void RestoreObjTransform()
    {
        // A failed load leaves the model that was shown at the same index.
        interactable = true;
        activeObjTrans = OpenGLTF.Instance.transform.GetChild(activeObjIndex);
    }

    /// <summary>
    /// Record of one loaded model, holding the path, name and flags that ChangeModel passes back to
    /// OpenGLTF to show it again.
    /// </summary>
    public class StoredObject
    {
        public bool isObj, isAnimated;
        public GameObject gameObj;
        public string objectPath;
        public string objectName;

        public StoredObject(GameObject go, string oPath, string oName, bool obj, bool anim)
        {
            gameObj = go;
            objectPath = oPath;
            objectName = oName;
            isObj = obj;
            isAnimated = anim;
        }
    }
}
