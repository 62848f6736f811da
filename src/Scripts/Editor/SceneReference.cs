using System;
using UnityEngine;

/// <summary>
/// A scene set in the inspector, kept as the scene's path so it can be loaded at runtime.
/// </summary>
[Serializable]
public class SceneReference
{
	[SerializeField] private string scenePath = string.Empty;

	public string ScenePath
	{
		get => scenePath;
		set => scenePath = value;
	}

	public static implicit operator string(SceneReference sceneReference)
	{
		return sceneReference.ScenePath;
	}
}
