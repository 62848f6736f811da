/*
 * Starts position, rotation, scale and color tween sequences on a target object when
 * HandleMyTrigger is called, and can schedule the target's destruction afterwards. Each enabled
 * channel starts its first entry, queues the rest, and then queues its looping entry if that has a
 * positive duration. The four handlers share maxDuration, which keeps the longest summed
 * duration-plus-delay among them. The destroy timer is read from it only after all four handlers
 * have run.
 */
using UnityEngine;

public class PlayTween : MonoBehaviour
{
	public GameObject targetObject;
	public bool DestroyTargetAfterTweens;


	[Space]
	[Header("Position")]
	public bool usePosition;
	public PositionTweenData loopingPositionTween;
	public PositionTweenData[] positionTweens;

	[Space]
	[Header("Rotation")]
	public bool useRotation;

	public RotationTweenData loopingRotationTween;
	public RotationTweenData[] rotationTweens;


	[Space]
	[Header("Scale")]
	public bool useScale;
	public ScaleTweenData loopingScaleTween;
	public ScaleTweenData[] scaleTweens;


	[Space]
	[Header("Color")]
	public bool useColor;
	public ColorTweenData loopingColorTween;
	public ColorTweenData[] colorTweens;


	/// <summary>
	/// Longest estimated sequence length among the enabled channels; the looping tween's duration
	/// is never added to it.
	/// </summary>
	private float maxDuration;
	public void HandleMyTrigger()
	{
		if (!targetObject)
		{
			Debug.LogWarning(transform.parent.parent.name + "'s PlayTween lacks a targetObject");
			return;
		}
		HandlePosition();
		HandleRotation();
		HandleScale();
		HandleColor();

		// Example: position entries of 1 with 0.5 delay and 2 with no delay give 3.5, rotation
		// gives 2, so maxDuration is 3.5 and the timer becomes 3.55.
		if (DestroyTargetAfterTweens)
		{
			AutoDestroyer autoDestroyer = targetObject.AddComponent<AutoDestroyer>();
			//an extra bit of time is added to the timer to ensure the tweens actually end before anything is destroyed
			autoDestroyer.DestroyTimer = maxDuration += 0.05f;
		}
	}

	private void HandlePosition()
	{
		if (!usePosition) return;

		
		float estimatedDuration = 0;
		for (int i = 0; i < positionTweens.Length; i++)
		{
			// The first entry starts the sequence and later entries are queued behind it, so array
			// order is playback order.
			if (i == 0) PositionTween.StartTween(targetObject, positionTweens[i]);
			else PositionTween.QueueTween(targetObject, positionTweens[i]);
			estimatedDuration += positionTweens[i].duration + positionTweens[i].delay;
		}

		// A looping tween with zero duration is treated as unset and skipped.
		if (loopingPositionTween.duration > 0) PositionTween.QueueTween(targetObject, loopingPositionTween);
		maxDuration = Mathf.Max(maxDuration, estimatedDuration);
	}
	private void HandleRotation()
	{
		if (!useRotation) return;
		
		float estimatedDuration = 0;
		for (int i = 0; i < rotationTweens.Length; i++)
		{
			if (i == 0) RotationTween.StartTween(targetObject, rotationTweens[i]);
			else RotationTween.QueueTween(targetObject,rotationTweens[i]);
			estimatedDuration += rotationTweens[i].duration + rotationTweens[i].delay;
		}

		if (loopingRotationTween.duration > 0) RotationTween.QueueTween(targetObject, loopingRotationTween);
		maxDuration = Mathf.Max(maxDuration, estimatedDuration);
	}
	private void HandleScale()
	{
		if (!useScale) return;
		
		float estimatedDuration = 0;
		for (int i = 0; i < scaleTweens.Length; i++)
		{
			if (i == 0) ScaleTween.StartTween(targetObject, scaleTweens[i]);
			else ScaleTween.QueueTween(targetObject, scaleTweens[i]);
			estimatedDuration += scaleTweens[i].duration + scaleTweens[i].delay;
		}

		if (loopingScaleTween.duration > 0) ScaleTween.QueueTween(targetObject, loopingScaleTween);
		maxDuration = Mathf.Max(maxDuration, estimatedDuration);
	}
	private void HandleColor()
	{
		if (!useColor) return;
		
		float estimatedDuration = 0;
		for (int i = 0; i < colorTweens.Length; i++)
		{
			if (i == 0) ColorTween.StartTween(targetObject, colorTweens[i]);
			else ColorTween.QueueTween(targetObject, colorTweens[i]);
			estimatedDuration += colorTweens[i].duration + colorTweens[i].delay;
		}

		if (loopingColorTween.duration > 0) ColorTween.QueueTween(targetObject, loopingColorTween);
		maxDuration = Mathf.Max(maxDuration, estimatedDuration);
	}
}
