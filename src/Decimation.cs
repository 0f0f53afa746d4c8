using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// Runs one mesh-simplification coroutine at a time. decimateOrder[0] is the running entry, the
/// rest wait, and each queued model has exactly one entry in coroutineDictionary.
/// </summary>
public class Decimation : MonoBehaviour {
	//singleton
	private static Decimation instance;
	/// <summary>
	/// Set in Awake only, so it is null before this object awakes.
	/// </summary>
	public static Decimation Instance {
		get {
			return instance;
		}
	}

	/// dictionary storing our models that have been decimated (key) && their amount (value) so we can show this information with the slider
	private Dictionary<GameObject, float> decimatedModels = new Dictionary<GameObject, float>();
	//static mesh simplifier tool
	private RuntimeMeshSimplifier meshSimplifier;
	/// list to store our order for decimation queue. <0> is the current model being decimated, rest are in order
	public List<DecimationQueueObject> decimateOrder = new List<DecimationQueueObject>();
	//dictionary for the GameObject/Coroutine pairs, so we can remove actives, and reinsert cycled meshes in the right spot
	private Dictionary<GameObject, IEnumerator> coroutineDictionary = new Dictionary<GameObject, IEnumerator>();
	//boolean for bypassing while we are in a coroutine lock
	private bool runningCoroutine;
	//alert variables, used to clear state changes and figure out the correct slider value
	private GameObject alertObject;
	/// <summary>
	/// Pending alert state. alertPercent of -1 means none is pending.
	/// </summary>
	private string alertObjName;
	private float alertPercent = -1f;
	//the current percent we will decimate to, given by the slider
	private float percent = 100f;
	//bypass flag allowing the coroutine to pause indefinitely. Used for immediate decimation, not queueing.
	public bool pauseCoroutine;
	//our UI content that hold the prefabs to visualize the queue
	[SerializeField]
	private Transform decimationContentTrans;
	//prefab that is populated as we queue items
	[SerializeField]
	private GameObject decimationDisplayPrefab;

	private void Awake() {
		instance = this;
	}
	private void OnEnable() {
		OpenGLTF.Instance.onModelLoaded += OnModelLoaded;
	}
	private void OnDisable() {
		OpenGLTF.Instance.onModelLoaded -= OnModelLoaded;
	}
	//get the mesh simplifier of the active model
	private void OnModelLoaded() {
		meshSimplifier = OpenGLTF.Instance.activeObject.GetComponent<RuntimeMeshSimplifier>();
	}
	//simple setter for slider events
	public void SetDecimationAmount(float val) {
		percent = val;
	}

	//activated by the slider in the main menu Decimation button
	public void StartDecimation() {
		if(alertObject != null)//we need to wait for an ok before moving on so we don't have issues with state
			return;

		GameObject obj =  OpenGLTF.Instance.activeObject;
		string nameOfFile = "Default Model";
		if(OpenGLTF.Instance.activeObjectPath != "")
			nameOfFile = Path.GetFileNameWithoutExtension(OpenGLTF.Instance.activeObjectPath);
		// Long names are cut to 12 characters plus "...", so a 20-character name shows as 15
		// characters.
		if(nameOfFile.Length > 15)
			nameOfFile = nameOfFile.Substring(0,12) + "...";
		/// check dictionary for whether or not we're currently decimating the model
		if(coroutineDictionary.ContainsKey(obj)) {
			//if we are, then send up a canned alert and just return out
			OpenGLTF.Instance.FireAlert("You are already decimating this object. To change the decimation value, please first cancel its decimation in the Decimations tab to the top right.", null, "OK");
			return;
		}
		/// start our coroutine
		IEnumerator coroutine = Simplification(percent / 100f, obj, nameOfFile);
		/// save to our dictionary
		coroutineDictionary.Add(obj, coroutine);

		/// create our prefab, set its callback, and populate its name field into the decimation UI panel
		GameObject decimationDisplayObj = Instantiate(decimationDisplayPrefab, decimationContentTrans, false);
		decimationDisplayObj.GetComponentInChildren<Button>().onClick.AddListener(delegate {
			RemoveDecimateFromQueue(decimationDisplayObj);
		});
		decimationDisplayObj.GetComponentInChildren<Text>().text = nameOfFile;
		/// finally, add it to the decimate queue
		decimateOrder.Add(new DecimationQueueObject(obj, decimationDisplayObj));
		/// if we don't have anything in the queue start, else idle
		if(decimateOrder.Count == 1) {
			StartCoroutine(coroutine);
		}
		Debug.Log(decimateOrder.Count + "  " + coroutineDictionary.Count);
	}
	/// one off function that allows us to decimate the active model immediately, altering the queue
	private void DecimateAlertObject() {
		/// grab the already running coroutine for the alert object
		IEnumerator pauseCoroutine = coroutineDictionary[alertObject];
		/// create a new one with the true percent value and set it in the dictionary
		IEnumerator coroutine = Simplification(alertPercent / 100f, alertObject, alertObjName);
		coroutineDictionary[alertObject] = coroutine;
		/// if the object in the queue is currently decimating, then we'll handle the bypass now, else we'll just leave it as is and run this coroutine at the end of the queue
		if(decimateOrder[0].model == alertObject) {
			alertObject.GetComponent<RuntimeMeshSimplifier>().StopAllCoroutines();
			StopCoroutine(pauseCoroutine);
			this.pauseCoroutine = false;
			StartCoroutine(coroutine);
		}
		alertObject = null;
		alertPercent = -1f;
	}

	/// our main coroutine function
	private IEnumerator Simplification(float amt, GameObject obj, string modelName) {
		/// short alert to say we're decimating
		OpenGLTF.Instance.FireAlert("Decimating " + modelName + ". You can cancel or track progress in the Decimations tab in the help menu at the top right of your screen.", null, "OK");

		/// get the quadric mesh simplifier, reset progress, and start our ticker text;
		RuntimeMeshSimplifier meshSimp = obj.GetComponent<RuntimeMeshSimplifier>();
		meshSimp.ResetProgress();
		// Waits for the simplifier's own coroutine, polling Finished each frame. The label is
		// updated every frame in the meantime.
		runningCoroutine = true;

		/// need to grab the text for our object in the queue
		GameObject decimateDisplayObject = null;
		for(int i = 0; i < decimateOrder.Count; i++) {
			if(decimateOrder[i].model == obj) {
				decimateDisplayObject = decimateOrder[i].uiElement;
				break;
			}
		}
		if(decimateDisplayObject == null) {//if we can't find it, log an error
			Debug.LogError("We couldn't find the decimation display object!");
		}
		Text decimateText = decimateDisplayObject.GetComponentInChildren<Text>();

		/// start our coroutine on the simplifier, so it can be stopped there, and wait until its finished
		meshSimp.StartCoroutine(meshSimp.ComputeMeshWithVertices(amt));
		while(!meshSimp.Finished) {//display our coroutine's ticker
			decimateText.text = modelName + ": " + meshSimp.ProgressTitle + ": " + meshSimp.ProgressPercent;
			yield return null;//next frame
		}

		runningCoroutine = false;
		OnCoroutineEnd(amt, obj);
	}
	//when we've complete a coroutine, find the mesh in the queue, save it in our dictioanry, and remove it
	private void OnCoroutineEnd(float decAmount, GameObject obj) {
		if(decimatedModels.ContainsKey(obj)) {
			decimatedModels[obj] = decAmount * 100f;//in percent form
		}
		else {
			decimatedModels.Add(obj, decAmount * 100f);//in percent form
		}
		Debug.LogWarning(decimatedModels[obj].ToString());
		//decimatedModels is kept, it is never cleaned
		coroutineDictionary.Remove(obj);

		/// grab from the queue and remove the executed object
		for(int i = 0; i < decimateOrder.Count; i++) {
			if(decimateOrder[i].model == obj) {
				Destroy(decimateOrder[i].uiElement);
				decimateOrder.RemoveAt(i);
				break;
			}
		}

		/// if we have another thing to decimate, run its coroutine
		if(decimateOrder.Count > 0) {
			IEnumerator enumerator = null;
			coroutineDictionary.TryGetValue(decimateOrder[0].model, out enumerator);
			if(enumerator != null) {
				StartCoroutine(enumerator);
			}
		}
	}

	//public function for getting the slider value
	public float GetSliderValue(GameObject obj) {
		if(decimatedModels.ContainsKey(obj)) {
			return decimatedModels[obj];
		}
		else {//default is 100 until we add it
			return 100f;
		}
	}
	//remove from queue and reset our state
	private void RemoveDecimateFromQueue(GameObject uiObject) {
		Debug.LogError("HELLO?");
		DecimationQueueObject queueObject = null;
		for(int i = 0; i < decimateOrder.Count; i++) {
			if(decimateOrder[i].uiElement == uiObject) {
				queueObject = decimateOrder[i];
				if(i == 0 && decimateOrder.Count > 1) {
					StartCoroutine(coroutineDictionary[decimateOrder[1].model]);
				}
				decimateOrder.RemoveAt(i);
				break;
			}
		}
		//in theory, should never happen, but if it does, just in case, we'll print an error
		if(queueObject == null)
			Debug.LogError("We don't have this decimation object stored!");
		//remove the coroutine from the dictionary and STOP it or we will maintain the state
		if(coroutineDictionary.ContainsKey(queueObject.model)) {
			IEnumerator coroutine = coroutineDictionary[queueObject.model];
			coroutineDictionary.Remove(queueObject.model);
			StopCoroutine(coroutine);
			queueObject.model.GetComponent<RuntimeMeshSimplifier>().StopAllCoroutines();
		}
		//destroy the game object
		Destroy(queueObject.uiElement);
	}
	//small struct/class to hold our model to decimate, and our prefab that we instantiate. Used for the queue.
	public class DecimationQueueObject {
		public GameObject model;//model we are decimating
		public GameObject uiElement;//UI prefab element

		//for input
		public DecimationQueueObject(GameObject linkedModel, GameObject linkedUIElement) {
			model = linkedModel;
			uiElement = linkedUIElement;
		}
	}
}
