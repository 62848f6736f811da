/*
 * Eating the meal stops the player, refills MealEffects with a corruption heal plus whatever the
 * Aethermancer monster's skills add in OnMonsterMeal, and then runs the effects one at a time as a
 * queue. MealEffectCompleted removes the head effect and starts the next one. Once the list is
 * empty, the HUD monster displays refresh and the meal is marked used up. Only the WasUsedUp flag
 * is saved.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterMealInteractable : Interactable
{
	[Header("Settings")]
	public int CorruptionHeal = 25;
	[SerializeField] private WwiseSFX_WithCallback WwiseSfxRadius;

	public List<MonsterMealEffect> MealEffects { get; set; }

	internal override void Awake()
	{
        base.Awake();
		
		MealEffects = new List<MonsterMealEffect>();
	}

	protected override void StartInteraction()
	{
		base.StartInteraction();

		WwiseSfxRadius.PlayEventWithCallback();
		// The third argument is the offset from the player to the meal; the Vector2 cast drops its
		// z component.
		PlayerMovementController.Instance.StopMovement(true, true, (Vector2) (GetInteractablePosition() - PlayerMovementController.Instance.transform.position));

		//First clear previous effects from earlier meals
		MealEffects.Clear();

		//Add new effects
		MealEffects.Add(new MonsterMealEffect(this, MonsterMealEffect.EMonsterMealEffect.HealCorruption, CorruptionHeal));

		//Let appropriate monster skills do their effect
		MonsterManager.Instance.AethermancerMonster.SkillManager.OnMonsterMeal(this);

		//Trigger first effect (last one will call AllMealEffectsFinished())
		TriggerNextMealEffect();
	}

	private void TriggerNextMealEffect()
	{
		// Index 0 is always the effect in progress, which is why MealEffectCompleted removes at 0.
		// With nothing queued, including the case where the list was emptied, the meal finishes at
		// once.
		if (MealEffects.Count > 0)
		{
			MealEffects[0].Execute();
			return;
		}

		AllMealEffectsFinished();
    }

	public void MealEffectCompleted()
	{
		// The list must not be empty here, because RemoveAt(0) on an empty List throws
		// ArgumentOutOfRangeException.
		MealEffects.RemoveAt(0);
		TriggerNextMealEffect();
	}

	private void AllMealEffectsFinished()
	{
		ExplorationHUD.Instance.UpdateMonsterDisplays();
		WasUsedUp = true;
	}

	public override bool CanBeInteracted()
	{
		// A positive z counts as the raised level. The meal is reachable when that matches the
		// player's IsOnHeight, or from either level when CanBeInteractedWithThroughHeights is set.
		bool sameHeight = transform.position.z > 0 == PlayerMovementController.Instance.IsOnHeight;

		return !WasUsedUp && (sameHeight || CanBeInteractedWithThroughHeights);
	}

	public override string InteractionText()
	{
		return Loca.TEXT("Consume Monster Meal");
	}

	public override void LoadInteraction(SerializableInteractable loadedData)
	{
		if (loadedData.WasUsedUp)
		{
			WasUsedUp = true;
			// Fires the OnStartInteraction listeners without calling StartInteraction, so loading
			// a used meal does not queue or run its effects again.
			OnStartInteraction.Invoke();
		}
	}

	public override void SaveInteraction(GameData data)
	{
		var serializable = new SerializableInteractable()
		{
			WasUsedUp = WasUsedUp
		};

		data.Interactables.BasicInteractables.Add(serializable);
	}
}
