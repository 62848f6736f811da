/*
 * Builds a vertical list with a monster's signature trait followed by its starting actions for one
 * shift, then sizes the background to fit. Init must run again for every monster or shift change.
 * It clears the old entries, instantiates a prefab for each entry stacked downward by measured
 * text height, and resizes BackgroundBox and BackgroundBorder from the accumulated totalHeight.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls a ui element that displays the signature trait and actions of a monster
/// </summary>
public class MonsterShrineMenuActionDisplay : MonoBehaviour
{

	[Header("References - Self")]

	public Transform Container;

	public SpriteRenderer BackgroundBox;

	public SpriteRenderer BackgroundBorder;

	[Header("Settings")]
	public float EntryBuffer = 8.0f;
	public float Margins = 6.0f;
	public float DividerHeight = 3.0f;
	public float MinEntryHeight = 16.0f;

	[Header("References - Assets")]

	public ExplorationMonsterInfoActionDescription ActionPrefab;

	public ExplorationMonsterInfoTraitDescription TraitPrefab;

	public Monster Monster { get; private set; }
	public EMonsterShift CurrentShift { get; private set; }


	float totalHeight;
	List<GameObject> actionItems;

	public void Init(Monster monster, EMonsterShift shift)
	{
		this.Monster = monster;
		CurrentShift = shift;

		actionItems = new List<GameObject>();
		ClearActions();
		PopulateActions();
		AdjustBoxSize();
	}

	private void ClearActions()
	{
		foreach (Transform child in Container)
		{
			Destroy(child.gameObject);
		}

		// Destroy only takes effect at the end of the frame, so the children are also detached now
		// to leave Container empty right away.
		Container.DetachChildren();
		actionItems.Clear();
	}

	private void PopulateActions()
	{
		List<GameObject> actionObjects = Monster.SkillManager.GetStartingActions(CurrentShift);
		totalHeight = 0.0f;

		// sig trait
		ExplorationMonsterInfoTraitDescription signatureTrait = Instantiate(TraitPrefab, Container);
		signatureTrait.SetTrait(Monster.SkillManager.SignatureTraitInstance, true, true);
		// ForceMeshUpdate makes textBounds valid within this frame, so the height can be measured
		// immediately.
		signatureTrait.TraitName.ForceMeshUpdate();

		signatureTrait.transform.localPosition = new Vector3(0, -totalHeight, 0);

		// The signature trait's height never drops below MinEntryHeight, while actions use their
		// raw text height.
		float height = Mathf.Max(MinEntryHeight, signatureTrait.TraitName.textBounds.size.y);

		signatureTrait.Divider.transform.localPosition = new Vector3(0, -(height + EntryBuffer), signatureTrait.Divider.transform.localPosition.z);
		// Example: a text height of 16 with a buffer of 8 and a divider of 3 places the next entry
		// at y = -27.
		totalHeight += height + DividerHeight + EntryBuffer;
		actionItems.Add(signatureTrait.gameObject);

		for (int i = 0; i < actionObjects.Count; i++)
        {
			BaseAction baseAction = actionObjects[i].GetComponent<BaseAction>();
			SkillInstance action = new SkillInstance(baseAction, Monster);
			ExplorationMonsterInfoActionDescription actionDescription = Instantiate(ActionPrefab, Container);
			actionDescription.AddMouseTrigger = true;
			// The second argument is true for every action except the last.
			actionDescription.SetAction(action, i < actionObjects.Count - 1);
			actionDescription.ActionName.ForceMeshUpdate();

			actionDescription.transform.localPosition = new Vector3(0, -totalHeight, 0);
			actionDescription.Divider.transform.localPosition = new Vector3(0, -(actionDescription.ActionName.textBounds.size.y + EntryBuffer), actionDescription.Divider.transform.localPosition.z);
			totalHeight += actionDescription.ActionName.textBounds.size.y + DividerHeight + EntryBuffer;
			actionItems.Add(actionDescription.gameObject);
		}
	}

	private void AdjustBoxSize()
	{
		// The formula removes one DividerHeight from the total: entries of 16 and 12 give a
		// totalHeight of 16+3+8+12+3+8 = 50, so the box is 12 + 50 - 3 = 59.
		float newHeight = Margins * 2 + totalHeight - DividerHeight;
		float width = BackgroundBox.size.x;
		BackgroundBox.size = new Vector2(width, newHeight);
		BackgroundBorder.size = new Vector2(width, newHeight);
	}
}
