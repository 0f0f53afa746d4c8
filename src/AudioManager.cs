using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour {
	//singleton
	private static AudioManager instance;
	public static AudioManager Instance {
		get {
			if(instance == null) {
				instance = FindObjectOfType<AudioManager>();
			}
			return instance;
		}
	}

	[SerializeField]
	private AudioClip onLoadSound;
	[SerializeField]
	private AudioClip onCancel;
	[SerializeField]
	private AudioClip onCycleModel;
	[SerializeField]
	private AudioClip generalInput;
	[SerializeField]
	private AudioClip generalNegative;

	[SerializeField]
	private AudioClip showControls;
	[SerializeField]
	private AudioClip hideControls;
	[SerializeField]
	private AudioClip leapInput;
	[SerializeField]
	private AudioClip stopLeapInput;

	private AudioSource audioSource;
	private bool playButtonsAndToggles;
	
	/// <summary>
	/// OpenGLTF.Instance must already exist when this enables, or the subscriptions throw.
	/// </summary>
	private void OnEnable() {
		OpenGLTF.Instance.startModelLoading += DisableButtonSounds;
		OpenGLTF.Instance.onModelVisible += EnableButtonSounds;
		OpenGLTF.Instance.onModelFail += OnModelFail;
	}
	private void OnDisable() {
		OpenGLTF.Instance.startModelLoading -= DisableButtonSounds;
		OpenGLTF.Instance.onModelVisible -= EnableButtonSounds;
		OpenGLTF.Instance.onModelFail -= OnModelFail;
	}

	//debounce for sounds on model change, pauses forever clicking
	private void EnableButtonSounds() {
		playButtonsAndToggles = true;
	}
	private void DisableButtonSounds() {
		playButtonsAndToggles = false;
	}
	//disables button sounds and resets after frame. Used for cycling, incase we want to load multiple, just once.
	public void DisableButtonsAndReenable() {
		playButtonsAndToggles = false;
		StartCoroutine(ResetSounds());
	}
	private IEnumerator ResetSounds() {
		yield return new WaitForEndOfFrame();
		playButtonsAndToggles = true;
	}

	private void OnModelFail() {
		PlayClip(AudioTypes.CANCEL, 1f);
		EnableButtonSounds();
	}

	public void ButtonClick(bool positive) {
		if(!playButtonsAndToggles)
			return;
		if(positive)
			PlayClip(AudioTypes.GENERAL,0.5f);
		else
			PlayClip(AudioTypes.GENERAL_NEGATIVE, 0.5f);
	}
	/// <summary>
	/// Set by a positive toggle so the paired toggle's negative check in the same click is skipped
	/// once.
	/// </summary>
	bool justTurnedOn;
	/// <summary>
	/// Only turning on plays a sound, so a single click across an exclusive pair plays one clip,
	/// not two.
	/// </summary>
	public void ToggleClick(bool positive) {
		if(!playButtonsAndToggles)
			return;
		//only be on positive, so we don't have to disable or double click a single toggle button
		if(positive) {
			PlayClip(AudioTypes.GENERAL, 0.5f);
			justTurnedOn = true;
		}
	}
	public void ResetToggleCheck(bool val) {
		justTurnedOn = false;
	}
	//we use this to prevent playing the positive on clicking both of an exclusive toggle pair
	public void ToggleCheckForNegative(GameObject neighbor) {
		if(!playButtonsAndToggles)
			return;
		//so we won't play the negative sound ever if we just started flicking
		if(justTurnedOn) {
			justTurnedOn = false;
			return;
		}
		if(!neighbor.GetComponentInChildren<Toggle>().isOn) {
			PlayClip(AudioTypes.GENERAL_NEGATIVE, 0.5f);
		}
	}

	/// <summary>
	/// The AudioSource is fetched lazily so this works even if called before any Awake order is
	/// settled. Unlisted types play nothing.
	/// </summary>
	public void PlayClip(AudioTypes type, float volume = 1f) {
		if(audioSource == null) {
			audioSource = GetComponent<AudioSource>();
		}
		switch(type) {
			case AudioTypes.LOAD:
				audioSource.PlayOneShot(onLoadSound, volume);
				break;
			case AudioTypes.CANCEL:
				audioSource.PlayOneShot(onCancel, volume);
				break;
			//cycle
			case AudioTypes.CYCLE:
				audioSource.PlayOneShot(onCycleModel, volume);
				break;
			//positive buttons
			case AudioTypes.GENERAL:
				audioSource.PlayOneShot(generalInput, volume);
				break;
			//negative buttons
			case AudioTypes.GENERAL_NEGATIVE:
				audioSource.PlayOneShot(generalNegative, volume);
				break;
			//tutorial UI
			case AudioTypes.SHOW_CONTROLS:
				audioSource.PlayOneShot(showControls, volume);
				break;
			case AudioTypes.HIDE_CONTROLS:
				audioSource.PlayOneShot(hideControls, volume);
				break;
			//leap button
			case AudioTypes.ACTIVATE_LEAP:
				audioSource.PlayOneShot(leapInput, volume);
				break;
			case AudioTypes.DEACTIVATE_LEAP:
				audioSource.PlayOneShot(stopLeapInput, volume);
				break;
		}
	}
}
