/*
 * Saves rendering work by switching the Holoplay camera and an optional 2D camera off while
 * nothing is interacting, and back on when something does. Any MonoBehaviour can report through
 * InteractionTrigger whether it is interacting. The component counts the true entries and moves
 * between an INTERACT state, which enables both cameras, and a STATIC state, which disables them
 * after a few rendered frames. Each state installs its own per-frame method in stateUpdate, which
 * Update calls, and the component registers itself to report mouse and keyboard activity.
 */
using LookingGlass;
using System.Collections.Generic;
using UnityEngine;

public class ManageCameraOnOff : MonoBehaviour {
    private static ManageCameraOnOff instance;

    /// <summary>
    /// Found in the scene on first access; returns null if no instance exists.
    /// </summary>
    public static ManageCameraOnOff Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<ManageCameraOnOff>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Latest state of each reporting script. Entries are added on a script's first report and
    /// never removed.
    /// </summary>
    private Dictionary<MonoBehaviour, bool> interactionTriggerDictionary = new Dictionary<MonoBehaviour, bool>();

    [SerializeField]
    private bool turnOffCameraOnStatic = true;
    /// <summary>
    /// Number of static frames to render before the cameras are turned off.
    /// </summary>
    [SerializeField]
    private int waitForFramesToRender = 1;

    [Header("Default interaction settings")]
    [SerializeField]
    private bool useDefaultInteractionSettings = true;
    [SerializeField]
    private float mouseDeltaThreshold;
    [SerializeField]
    private int stillFrameThreshold = 3;
    [SerializeField]
    private Camera camera2D = null;
    private List<float> frameRateChecker = new List<float>();


    private RenderState currentRenderState;
    private StateUpdate stateUpdate;

    private Vector2 lastMousePos;

    private int staticFrameCount = 0;
    private int stillFrames = 0;
    private int lastNumInteractors = 0;

    // Save the number of interacting scripts so that we don't need to enumerate and check them each frame. Instead, just compare them to the last count instead of enumerating again


    private enum RenderState {
        NONE,
        STATIC,
        INTERACT
    }

    private delegate void StateUpdate();
    
    /// <summary>
    /// Repeated requests for the current state are ignored, so the Init methods run once per
    /// change. NONE has no case and leaves the current update method in place. Because
    /// currentRenderState starts as NONE, the INTERACT request in Start runs InitInteract.
    /// </summary>
    private void SetState(RenderState newState) {
        if (newState == currentRenderState) {
            return;
        }
        currentRenderState = newState;
        switch (newState) {
            case RenderState.STATIC:
                InitStatic();
                stateUpdate = StaticUpdate;
                break;
            case RenderState.INTERACT:
                InitInteract();
                stateUpdate = InteractUpdate;
                break;
        }
    }

    private void Start() {
        interactionTriggerDictionary.Add(this, false);
        SetState(RenderState.INTERACT);
    }

    /// <summary>
    /// lastMousePos is stored after the state update, so movement checks compare against the
    /// previous frame's position.
    /// </summary>
    private void Update() {
        if (stateUpdate != null) {
            stateUpdate();
        }
        lastMousePos = Input.mousePosition;
    }

    private void InitStatic() {
        staticFrameCount = 0;
    }

    /// <summary>
    /// Any click, key press or mouse move beyond mouseDeltaThreshold reports this component as
    /// interacting, which switches back to INTERACT and skips the camera checks. With
    /// waitForFramesToRender at 1, counts 0 and 1 leave the cameras on, and the third static frame
    /// (count 2) turns them off.
    /// </summary>
    private void StaticUpdate() {
        // User interaction triggers
        if (useDefaultInteractionSettings) {
            if (Input.GetMouseButtonDown(0)) {
                InteractionTrigger(this, true);
                return;
            } else if (Input.anyKeyDown) {
                InteractionTrigger(this, true);
                return;
            } else if (Vector2.Distance(Input.mousePosition, lastMousePos) > mouseDeltaThreshold) {
                InteractionTrigger(this, true);
                return;
            }
        }
        // Camera turn off settings
        if (turnOffCameraOnStatic && Holoplay.Instance.enabled && staticFrameCount > waitForFramesToRender) {
            Holoplay.Instance.enabled = false;
        }
        if (turnOffCameraOnStatic && camera2D != null && camera2D.enabled && staticFrameCount > waitForFramesToRender) {
            camera2D.enabled = false;
        }
        staticFrameCount++;
    }

    private void InitInteract() {
        Holoplay.Instance.enabled = true;
        if(camera2D != null) {
            camera2D.enabled = true;
        }
        stillFrames = 0;
        frameRateChecker.Clear();
    }

    private void InteractUpdate() {
        // Auto idle user interaction check
        DefaultSetToStatic();
    }

    /// <summary>
    /// Releasing the left button reports idle at once. Otherwise idle is reported only after quiet
    /// frames with no button or key held.
    /// </summary>
    private void DefaultSetToStatic() {
        if (useDefaultInteractionSettings) {
            if (Input.GetMouseButtonUp(0)) {
                InteractionTrigger(this, false);
            }
            else if (!Input.GetMouseButton(0) && Vector2.Distance(Input.mousePosition, lastMousePos) <= mouseDeltaThreshold && !Input.anyKey) {
                // Needs stillFrameThreshold + 2 quiet frames in a row before reporting idle. With
                // 3, the fifth still frame reports it. A frame with movement starts the count again.
                if (stillFrames > stillFrameThreshold) { // user hasn't done anything for a few frames, go back to static rendering
                    InteractionTrigger(this, false);
                }
                else {
                    stillFrames++;
                }
            }
            else {
                stillFrames = 0;
            }
        }
    }

    /// <summary>
    /// Updates the reporting script's flag, then recounts all true entries. A count of zero enters
    /// STATIC, and a change from zero to one or more enters INTERACT. For example, if this
    /// component reports false while another script is still true, the count is 1 and rendering
    /// stays interactive.
    /// </summary>
    public void InteractionTrigger(MonoBehaviour script, bool isInteracting) {
        if (interactionTriggerDictionary.ContainsKey(script)) {
            interactionTriggerDictionary[script] = isInteracting;
        }
        else {
            interactionTriggerDictionary.Add(script, isInteracting);
        }
        int numInteractors = 0;
        foreach(KeyValuePair<MonoBehaviour, bool> pair in interactionTriggerDictionary) {
            if (pair.Value) {
                numInteractors++;
            }
        }
        if (numInteractors == 0) { // No interactors
            SetState(RenderState.STATIC);
        }else if(numInteractors > 0 && lastNumInteractors == 0) { // At least one interactor
            SetState(RenderState.INTERACT);
        }
        lastNumInteractors = numInteractors;
    }
}
