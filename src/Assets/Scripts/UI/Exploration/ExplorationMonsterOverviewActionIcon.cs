/*
 * Shows one action's sprite by assigning it to the attached SpriteRenderer.
 */
using UnityEngine;

public class ExplorationMonsterOverviewActionIcon : MonoBehaviour
{
    [Header("References - Self")]
	public SpriteRenderer IconRenderer;

	public void SetIcon(Sprite icon) 
	{
		IconRenderer.sprite = icon;
	}

}
