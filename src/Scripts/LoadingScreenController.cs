/*
 * Runs a full-screen transition overlay as one shared instance. A shader mask texture chosen per
 * transition type, together with an edge value between 0 and 1, drives the effect. StartFadeIn
 * animates the edge to 1 and StartFadeOut animates it to 0; each stops any running fade and starts
 * from currentEdge, so an interrupted fade continues from where it stopped. The optional callback
 * runs when the fade ends, and SetManually sets the mask and edge at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class LoadingScreenController : MonoBehaviour
{
	const string TRANSITION_MASK = "_TransitionMask";
	const string TRANSITION_MASK_EDGE = "_Edge";

	public static LoadingScreenController Instance { get; private set; }

	[Header("Settings")]
	public float FadeInDuration = 0.33f;
	public float FadeOutDuration = 0.33f;

	[Header("References - Self")]
	public SpriteRenderer OverlayImage;
	[Header("References - Assets")]
	public LoadingScreenTransitionData[] TransitionData;
	public Texture DefaultMask;

	private float currentEdge = 0;
	private Coroutine fadeRoutine;
	private Dictionary<ELoadingScreenTransitionType, Texture> maskDictionary;

	void Awake()
	{
		// A second instance destroys its own GameObject, so the first one registered stays the
		// singleton.
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			Instance = this;

			Initialize();
		}
	}

	void Initialize()
	{
		maskDictionary = new Dictionary<ELoadingScreenTransitionType, Texture>();

		foreach (var data in TransitionData)
		{
			// If two entries share a transition type, the first one's mask is kept.
			if (!maskDictionary.ContainsKey(data.TransitionType))
			{
				maskDictionary.Add(data.TransitionType, data.Mask);
			}
		}
	}

	void LateUpdate()
	{
		// Keeps the overlay object at the UI camera's position each frame, on the z = 0 plane.
		Vector3 pos = CameraController.Instance.UiCamera.transform.position;
		pos.z = 0;

		Instance.transform.position = pos;
	}

	public void StartFadeIn(ELoadingScreenTransitionType transition, UnityAction callback = null)
	{
		if(fadeRoutine != null)
		{
			StopCoroutine(fadeRoutine);
		}

		// Example: a fade-out stopped at edge 0.4 makes this fade in run from 0.4 to 1 over the
		// full FadeInDuration.
		fadeRoutine = StartCoroutine(FadeIn(transition, currentEdge, 1, callback));

		WwiseAudioController.Instance.PostWwiseEventGlobal("Play_sfx_sceneTransition_in");
	}
	IEnumerator FadeIn(ELoadingScreenTransitionType transition, float startEdge, float endEdge, UnityAction callback)
	{
		if (maskDictionary.ContainsKey(transition))
		{
			OverlayImage.material.SetTexture(TRANSITION_MASK, maskDictionary[transition]);
		}
		else
		{
			OverlayImage.material.SetTexture(TRANSITION_MASK, DefaultMask);
		}

		// Unscaled time keeps the fade moving while Time.timeScale is 0.
		for (float timer = 0; timer < FadeInDuration; timer += Time.unscaledDeltaTime)
		{
			// With the default 0.33 s duration, 0.165 s in gives 0.5, halfway between the start
			// and end edge.
			float normalizedValue = timer / FadeInDuration;

			currentEdge = Mathf.Lerp(startEdge, endEdge, normalizedValue);

			OverlayImage.material.SetFloat(TRANSITION_MASK_EDGE, currentEdge);

			Vector3 pos = Camera.main.transform.position;
			pos.z = 0;

			OverlayImage.transform.position = pos;

			yield return null;
		}

		// The loop ends before normalizedValue reaches 1, so the final edge is set explicitly.
		OverlayImage.material.SetFloat(TRANSITION_MASK_EDGE, 1);

		if (callback != null)
		{
			callback.Invoke();
		}

		fadeRoutine = null;
	}

	public void StartFadeOut(ELoadingScreenTransitionType transition, UnityAction callback = null)
	{
		if (fadeRoutine != null)
		{
			StopCoroutine(fadeRoutine);
		}

		fadeRoutine = StartCoroutine(FadeOut(transition, currentEdge, 0, callback));

		WwiseAudioController.Instance.PostWwiseEventGlobal("Play_sfx_sceneTransition_out");
	}
	IEnumerator FadeOut(ELoadingScreenTransitionType transition, float startEdge, float endEdge, UnityAction callback)
	{
		if (maskDictionary.ContainsKey(transition))
		{
			OverlayImage.material.SetTexture(TRANSITION_MASK, maskDictionary[transition]);
		}
		else
		{
			OverlayImage.material.SetTexture(TRANSITION_MASK, DefaultMask);
		}

		for (float timer = 0; timer < FadeOutDuration; timer += Time.unscaledDeltaTime)
		{
			float normalizedValue = timer / FadeOutDuration;

			currentEdge = Mathf.Lerp(startEdge, endEdge, normalizedValue);

			OverlayImage.material.SetFloat(TRANSITION_MASK_EDGE, currentEdge);

			Vector3 pos = Camera.main.transform.position;
			pos.z = 0;

			OverlayImage.transform.position = pos;

			yield return null;
		}

		OverlayImage.material.SetFloat(TRANSITION_MASK_EDGE, 0);

		if (callback != null)
		{
			callback.Invoke();
		}

		fadeRoutine = null;
	}

	/// <summary>
	/// Does not stop a running fade, which would overwrite the edge on its next frame.
	/// </summary>
	public void SetManually(ELoadingScreenTransitionType transition, float edge)
	{
		if (maskDictionary.ContainsKey(transition))
		{
			OverlayImage.material.SetTexture(TRANSITION_MASK, maskDictionary[transition]);
		}
		else
		{
			OverlayImage.material.SetTexture(TRANSITION_MASK, DefaultMask);
		}

		currentEdge = edge;
		OverlayImage.material.SetFloat(TRANSITION_MASK_EDGE, edge);
	}
}

[System.Serializable]
public class LoadingScreenTransitionData
{
	public ELoadingScreenTransitionType TransitionType;
	public Texture Mask;
}
