/*
 * Turns Leap Motion pinches into moving, turning and scaling the loaded model's parent, and keeps
 * the Leap rig scaled with the Holoplay capture size. Pinch events from the attachment hands move
 * LeapPinchHand records between an active and an inactive list. The count of active hands picks a
 * state: one pinch rotates the model around its own position, and two pinches move, scale and
 * rotate it around the pinch midpoint. SetState runs the state's Init step, which snapshots hand
 * and model values, then installs the per-frame handler that Update calls while no model is
 * loading. Start must run SetupLeap before any pinch, since each new LeapPinchHand reads the hand
 * objects it gathers.
 */
using System.Collections.Generic;
using UnityEngine;

using Leap;
using Leap.Unity;
using Leap.Unity.Attachments;

public class LeapControls : MonoBehaviour
{
    /// <summary>
    /// Cached single instance, filled on first access to Instance.
    /// </summary>
    private static LeapControls instance;

    /// <summary>
    /// Finds the scene's LeapControls on first use and caches it; it returns null while no such
    /// component exists.
    /// </summary>
    public static LeapControls Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }

            instance = FindObjectOfType<LeapControls>();
            return instance;
        }
    }

    private enum LeapState
    {
        DEFAULT,
        ROTATING,
        GRABBED
    }
    private LeapState currentState = LeapState.DEFAULT;
    private delegate void StateUpdate();
    /// <summary>
    /// Per-frame handler for the current state; it is null in DEFAULT, so Update then runs no
    /// interaction.
    /// </summary>
    private StateUpdate stateUpdate = null;

    /// <summary>
    /// Init runs before the handler is installed so the handler's first call sees fresh snapshots.
    /// Callers must update activePinchHands first, because InitRotating reads one hand and
    /// InitGrabbed reads two.
    /// </summary>
    private void SetState(LeapState newState)
    {
        currentState = newState;
        switch(currentState)
        {
            case LeapState.DEFAULT:
                stateUpdate = null;
                break;
            case LeapState.ROTATING:
                InitRotating();
                stateUpdate = RotatingUpdate;
                break;
            case LeapState.GRABBED:
                InitGrabbed();
                stateUpdate = GrabbedUpdate;
                break;
        }
    }

    /// <summary>
    /// Cleared when a model starts loading and set again when it loads or fails; it gates both the
    /// state handler and new pinches.
    /// </summary>
    private bool canInteract = true;

    [SerializeField]
    private Color handGrabColor;

    [SerializeField]
    private GameObject leapPrefab;
    [SerializeField]
    private GameObject leapObject;

    [SerializeField]
    private float maxScaleJump = 0.1f;
    [SerializeField]
    private float maxPositionJump = 0.1f;

    private float startHoloPlaySize;
    /// <summary>
    /// Three transforms rescaled in LateUpdate; index 0 also has its local position rescaled.
    /// </summary>
    private Transform[] leapScaleObjects;
    private Vector3 controllerStartPos;
    /// <summary>
    /// Starting scales taken from localScale.x, so the objects are treated as uniformly scaled.
    /// </summary>
    private float[] leapScaleObjectsStartSizes;

    /// <summary>
    /// Read from the ShowLeapControls preference with a default of 1; a stored 0 marks the Leap tab
    /// as already seen.
    /// </summary>
    private int showLeap;
    private bool leapSeen = false;
    public bool LeapSeen
    {
        get
        {
            return leapSeen;
        }
        private set
        {
            leapSeen = value;
        }
    }

    private void Start()
    {
        //Disable leap controls on mac builds
        if (Application.platform == RuntimePlatform.OSXPlayer && leapObject != null)
        {
            leapObject.SetActive(false);
            this.enabled = false;
        }

        showLeap = PlayerPrefs.GetInt("ShowLeapControls", 1);
        LeapSeen = showLeap == 0;

        // Baseline for LateUpdate, which divides the current Holoplay size by this value.
        startHoloPlaySize = LookingGlass.Holoplay.Instance.size;
        SetupLeap();

        SetState(LeapState.DEFAULT);
    }

    private void OnEnable()
    {
        OpenGLTF.Instance.startModelLoading += ModelLoading;
        OpenGLTF.Instance.onModelLoaded += ModelInteractable;
        OpenGLTF.Instance.onModelFail += ModelInteractable;
    }

    private void OnDisable()
    {
        OpenGLTF.Instance.startModelLoading -= ModelLoading;
        OpenGLTF.Instance.onModelLoaded -= ModelInteractable;
        OpenGLTF.Instance.onModelFail -= ModelInteractable;
    }

    /// <summary>
    /// Only the state handler is gated by canInteract; flashing of active hands keeps running while
    /// a model loads.
    /// </summary>
    private void Update()
    {
        //Call the interaction update if the model is loaded (and we aren't loading a new one).
        if (stateUpdate != null && canInteract)
        {
            stateUpdate();
        }

        //Update all grabbing hands
        for (int i = 0; i < activePinchHands.Count; i++)
        {
            if (activePinchHands[i] != null)
            {
                activePinchHands[i].Flash();
            }
        }
    }

    private void LateUpdate()
    {
        //Skip if we havent setup our leap
        if (leapScaleObjects == null || leapScaleObjects.Length == 0)
        {
            return;
        }

        //Scale the size of the leap based on the size. Depth offset is also being managed here (first child offset).
        float sizeChange = LookingGlass.Holoplay.Instance.size / startHoloPlaySize;
        for (int i = 0; i < leapScaleObjects.Length; i++)
        {
            leapScaleObjects[i].localScale = Vector3.one * leapScaleObjectsStartSizes[i] * sizeChange;
        }

        leapScaleObjects[0].localPosition = controllerStartPos * sizeChange;
    }

    //Called when a model finishes or fails loading, and when a model starts loading
    private void ModelInteractable()
    {
        canInteract = true;
    }
    private void ModelLoading()
    {
        canInteract = false;
    }

    //Activates the leap menu tab, updated for tutorial
    public void LeapActive()
    {
        OverlayUI.Instance.ActivateTab(OverlayUI.Tab.LEAP);
        LeapSeen = true;
    }

    #region Setup Leap
    //Make sure we are able to access all the parts of our leap object
    private void SetupLeap()
    {
        //Check if the leap object is null, also instantiate if it is null here
        if (leapObject == null)
        {
            // Spawned at the Holoplay pose and parented to it so the rig follows the capture
            // volume.
            leapObject = Instantiate(leapPrefab, LookingGlass.Holoplay.Instance.transform.position, LookingGlass.Holoplay.Instance.transform.rotation);
            leapObject.transform.parent = LookingGlass.Holoplay.Instance.transform;
        }

        //Add our parent objects we need to scale with the holoplay size
        leapScaleObjects = new Transform[3];
        // Relies on the prefab hierarchy: child 0 is the controller root, and child 1's first and
        // second children hold the hand visuals that LeapPinchHand uses for left and right hands.
        leapScaleObjects[0] = leapObject.transform.GetChild(0);
        leapScaleObjects[1] = leapObject.transform.GetChild(1).GetChild(0);
        leapScaleObjects[2] = leapObject.transform.GetChild(1).GetChild(1);

        leapScaleObjectsStartSizes = new float[leapScaleObjects.Length];
        for (int i = 0; i < leapScaleObjects.Length; i++)
        {
            leapScaleObjectsStartSizes[i] = leapScaleObjects[i].localScale.x;
        }

        // Kept because LateUpdate rescales this position from the value at setup.
        if (leapScaleObjects[0] != null)
        {
            controllerStartPos = leapScaleObjects[0].localPosition;
        }

        // Both device-lost and device-failure events hide the whole Leap object through the two
        // overloads below.
        Controller controller = leapObject.GetComponent<LeapServiceProvider>().GetLeapController();
        controller.DeviceLost += LeapDisconnected;
        controller.DeviceFailure += LeapDisconnected;
    }

    //Hide the leap object when we aren't tracking for some reason.
    void LeapDisconnected(object obj, DeviceEventArgs args)
    {
        Debug.Log("Disconnected! " + args);
        leapObject.SetActive(false);
    }
    void LeapDisconnected(object obj, DeviceFailureEventArgs args)
    {
        Debug.Log("Failed! " + args);
        leapObject.SetActive(false);
    }
    #endregion

    #region Interactions
    //Singular pinch rotation initial setup
    private Transform activeObjTrans;
    /// <summary>
    /// Pinch point from the previous frame; PinchTurn turns the model by the change from this point
    /// to the current one.
    /// </summary>
    private Vector3 lastIndexPos;
    private Quaternion startQuat;

    private void InitRotating()
    {
        // The parent of the active model is what gets moved, so the model keeps its own local
        // transform.
        activeObjTrans = OpenGLTF.Instance.activeObject.transform.parent;
        lastIndexPos = activePinchHands[0].GetPinchPosition();
        startQuat = activeObjTrans.rotation;
    }

    //Singular pinch rotation update
    private void RotatingUpdate()
    {
        PinchTurn();
    }

    //Singular pinch rotation
    private void PinchTurn()
    {
        Vector3 newPosition = activePinchHands[0].GetPinchPosition();
        Vector3 currDirection = lastIndexPos - activeObjTrans.position;
        Vector3 newDirection = newPosition - activeObjTrans.position;
        // Example: a previous direction of (1,0,0) and a new one of (0,1,0) give an angle of 90
        // and an axis of (0,0,1), a quarter turn about world z around the model's position.
        float angle = Vector3.Angle(newDirection, currDirection);
        Vector3 axis = Vector3.Cross(currDirection, newDirection);
        activeObjTrans.RotateAround(activeObjTrans.position, axis, angle);

        // Stored so each frame turns only by the change since the last frame.
        lastIndexPos = newPosition;
    }

    //Two hand pinch change position, scale, and rotation initial setup
    private Vector3 positionOffset;
    /// <summary>
    /// Fixed at grab time, so ChangeScale sizes the model relative to its scale and the hand spread
    /// at the grab.
    /// </summary>
    private Vector3 startScale;
    private float startHandDist;

    //Two hand rotation vars
    private Vector3[] lastTwoHandRotatePos = new Vector3[2];
    private Vector3[] lastTwoHandUpVector = new Vector3[2];

    private void InitGrabbed()
    {
        activeObjTrans = OpenGLTF.Instance.activeObject.transform.parent;
        // Palm midpoint at the grab; ChangePosition moves the model by how far this midpoint
        // travels.
        positionOffset = (activePinchHands[0].palmTransform.position + activePinchHands[1].palmTransform.position) / 2;
        startScale = activeObjTrans.localScale;
        startHandDist = Vector3.Distance(activePinchHands[0].palmTransform.position, activePinchHands[1].palmTransform.position);

        //Rotate init
        lastTwoHandRotatePos[0] = activePinchHands[0].GetPinchPosition();
        lastTwoHandRotatePos[1] = activePinchHands[1].GetPinchPosition();
        // Palm up vectors seed the first frame of TwoHandTwist.
        lastTwoHandUpVector[0] = activePinchHands[0].palmTransform.up;
        lastTwoHandUpVector[1] = activePinchHands[1].palmTransform.up;
    }

    //Two hand pinch change position, scale, and rotation update
    private void GrabbedUpdate()
    {
       
        // Rotations about the pinch midpoint come first, then translation by the palm midpoint's
        // movement, then scaling.
        TwoHandRotate();
        ChangePosition();
        ChangeScale();
    }

    //Two hand pinch change position
    private void ChangePosition()
    {
        // On the first frame the delta is measured from the grab midpoint; afterwards it is
        // measured from the previous frame's midpoint.
        activeObjTrans.position += ((activePinchHands[0].palmTransform.position + activePinchHands[1].palmTransform.position) / 2) - positionOffset;
        positionOffset = (activePinchHands[0].palmTransform.position + activePinchHands[1].palmTransform.position) / 2;
    }



    //Two hand pinch zoom
    private void ChangeScale()
    {
        // Example: start scale (1,1,1), start distance 0.2 and current distance 0.3 give a target
        // of (1.5,1.5,1.5); with maxScaleJump 0.1 and a 0.02 s frame the scale vector moves at
        // most 0.002 toward it per frame.
        activeObjTrans.localScale = Vector3.MoveTowards(activeObjTrans.localScale, startScale * Vector3.Distance(activePinchHands[0].palmTransform.position, activePinchHands[1].palmTransform.position) / startHandDist, maxScaleJump * Time.deltaTime);
       
    }
    
    //Two hand pinch rotation
    private void TwoHandRotate()
    {
        Vector3 hand0Pos = activePinchHands[0].GetPinchPosition();
        Vector3 hand1Pos = activePinchHands[1].GetPinchPosition();
        Vector3 pinchMidPoint = (hand0Pos + hand1Pos) / 2;

        // Direction from the previous midpoint to the previous second pinch, compared with the
        // current one to swing the line between the pinches.
        Vector3 lastDirection = lastTwoHandRotatePos[1] - (lastTwoHandRotatePos[0] + lastTwoHandRotatePos[1]) / 2;
        Vector3 newDirection = hand1Pos - pinchMidPoint;
        float angle = Vector3.Angle(newDirection, lastDirection);
        Vector3 axis = Vector3.Cross(lastDirection, newDirection);
        // Turns around the current midpoint, so the model pivots between the hands.
        activeObjTrans.RotateAround(pinchMidPoint, axis, angle);

        lastTwoHandRotatePos[0] = hand0Pos;
        lastTwoHandRotatePos[1] = hand1Pos;

        // Roll about the line between the hands does not change that line, so it is handled
        // separately by the twist.
        TwoHandTwist(pinchMidPoint);
    }

    //Two hand rotation Z-Axis portion
    private void TwoHandTwist(Vector3 midPoint)
    {
        // The normalized hand-to-hand line is the twist axis, and SignedAngle takes its sign about
        // this axis. Example: averaged palm ups turning 30 degrees about it give a 30 degree roll.
        Vector3 handDirection = activePinchHands[1].palmTransform.position - activePinchHands[0].palmTransform.position;
        Vector3 vectorUp = (activePinchHands[0].palmTransform.up + activePinchHands[1].palmTransform.up) / 2;
        Vector3 lastUp = (lastTwoHandUpVector[0] + lastTwoHandUpVector[1]) / 2;

        handDirection.Normalize();
        float angleT = Vector3.SignedAngle(lastUp, vectorUp, handDirection);
        activeObjTrans.RotateAround(midPoint, handDirection, angleT);

        lastTwoHandUpVector[0] = activePinchHands[0].palmTransform.up;
        lastTwoHandUpVector[1] = activePinchHands[1].palmTransform.up;

    }
    #endregion

    #region Pinch List Management
    /// <summary>
    /// One attachment hand's pinch record: palm, index and thumb are children 0, 1 and 2 of the
    /// hand root, and the renderer of the matching hand visual flashes when a pinch starts.
    /// </summary>
    public class LeapPinchHand
    {
        public bool active;
        public Transform palmTransform;
        public AttachmentHand handRoot;
        private Transform indexTrans;
        private Transform thumbTrans;

        private bool startFlash;
        private float flashTime = 0.2f;
        private float flashTimer;
        private Renderer rend;
        private Color handStartCol;

        public LeapPinchHand(AttachmentHand root, bool isActive)
        {
            active = isActive;
            handRoot = root;
            palmTransform = handRoot.transform.GetChild(0);
            indexTrans = handRoot.transform.GetChild(1);
            thumbTrans = handRoot.transform.GetChild(2);

            //i.e. not the grabbing hands
            if (root.gameObject.name.Contains("Left"))
            {
                // Needs LeapControls.Instance with leapScaleObjects filled, so records can only be
                // built after SetupLeap has run.
                rend = LeapControls.Instance.leapScaleObjects[1].GetComponentInChildren<Renderer>();
            }
            else
            {
                rend = LeapControls.Instance.leapScaleObjects[2].GetComponentInChildren<Renderer>();
            }

            // Kept so StopFlash can restore the visual's colour.
            handStartCol = rend.material.color;
        }

        public Vector3 GetPinchPosition()
        {
            Vector3 indexPos = indexTrans.position;
            Vector3 thumbPos = thumbTrans.position;

            // The pinch point is the midpoint of the index and thumb transforms.
            return (indexPos + thumbPos) / 2;
        }

        /// <summary>
        /// Starts a fade from white to handGrabColor that Flash advances each frame.
        /// </summary>
        public void StartFlash()
        {
            AudioManager.Instance.PlayClip(AudioTypes.ACTIVATE_LEAP, 0.8f);

            startFlash = true;
            flashTimer = 0;
            rend.material.color = Color.white;
        }

        public void StopFlash()
        {
            AudioManager.Instance.PlayClip(AudioTypes.DEACTIVATE_LEAP, 0.5f);

            startFlash = false;
            rend.material.color = handStartCol;
        }

        public void Flash()
        {
            if (startFlash)
            {
                if (flashTimer >= flashTime)
                {
                    rend.material.color = LeapControls.Instance.handGrabColor;
                    startFlash = false;
                }

                // Example: with flashTime 0.2 and flashTimer 0.1 the colour is halfway from white
                // to handGrabColor; once the timer reaches flashTime the flag clears and later
                // calls leave the colour alone.
                rend.material.color = Color.Lerp(Color.white, LeapControls.Instance.handGrabColor, flashTimer / flashTime);
                flashTimer += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Hands currently pinching, in pinch order; only entries 0 and 1 are read by the rotation and
    /// grab code.
    /// </summary>
    List<LeapPinchHand> activePinchHands = new List<LeapPinchHand>();
    /// <summary>
    /// Hands that have pinched and released, kept so a repeat pinch reuses the same record.
    /// </summary>
    List<LeapPinchHand> inactivePinchHands = new List<LeapPinchHand>();

    //Called by the event trigger in LeapObject prefab - Attachment Hand
    public void StartPinch(AttachmentHand hand)
    {
        // Pinches are ignored while a model loads. A release during loading still takes the hand
        // out of the active list.
        if (!canInteract)
            return;

        // Takes the record out of the inactive list, or creates one for a hand that has not
        // pinched before.
        LeapPinchHand newHand = GetPinchHand(hand, inactivePinchHands, true);
        if (newHand != null)
        {
            activePinchHands.Add(newHand);
            newHand.StartFlash();
        }

        // The state follows the count after adding, and SetState reruns Init, so a second pinch
        // restarts the grab from the current hand poses.
        if (activePinchHands.Count >= 2)
        {
            SetState(LeapState.GRABBED);
        } 
        else if (activePinchHands.Count == 1)
        {
            SetState(LeapState.ROTATING);
        }
        else
        {
            SetState(LeapState.DEFAULT);
        }
    }

    //Called by the event trigger in LeapObject prefab - Attachment Hand
    public void StopPinch(AttachmentHand hand)
    {
        // Takes the hand out of the active list; the Contains check keeps a record from being
        // listed twice as inactive.
        LeapPinchHand oldHand = GetPinchHand(hand, activePinchHands, false);
        if (!inactivePinchHands.Contains(oldHand) && oldHand != null)
        {
            inactivePinchHands.Add(oldHand);
            oldHand.StopFlash();
        }        

        // While a model loads there is no model to hold, so the hands left pinching wait for
        // the next pinch.
        if (activePinchHands.Count <= 0 || !canInteract)
        {
            SetState(LeapState.DEFAULT);
        }
        else if (activePinchHands.Count == 1)
        {
            // The remaining hand takes over rotation, with InitRotating re-seeding its pinch
            // point.
            SetState(LeapState.ROTATING);
        }
        else
        {
            Debug.LogError("More than two pinches were tracked at some point!");
            SetState(LeapState.GRABBED);
        }
    }

    //Gets and removes the specific pinch object by hand root
    private LeapPinchHand GetPinchHand(AttachmentHand handObj, List<LeapPinchHand> handList, bool setAsActive)
    {
        // Matches by AttachmentHand reference. A found record is removed from handList and its
        // active flag set; an empty list yields a new record; an unmatched hand yields a new
        // record when activating, and null with a warning when releasing.
        LeapPinchHand pinchHand = null;

        if (handList.Count == 0)
        {
            pinchHand = new LeapPinchHand(handObj, setAsActive);
        }
        else
        {
            for (int i = 0; i < handList.Count; i++)
            {
                if (handList[i].handRoot == handObj)
                {
                    pinchHand = handList[i];
                    handList.RemoveAt(i);
                    pinchHand.active = setAsActive;
                    return pinchHand;
                }
            }

            if (pinchHand == null)
            {
                //A hand that has never pinched before is not in the inactive list yet
                if (setAsActive)
                {
                    return new LeapPinchHand(handObj, setAsActive);
                }

                Debug.LogWarning("Couldn't find pinch hand in list! " + handObj.name);
                return null;
            }
        }

        return pinchHand;
    }
    #endregion
}
