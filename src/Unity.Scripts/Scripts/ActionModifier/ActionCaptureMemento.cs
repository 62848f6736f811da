/*
 * Lets an action capture a memento of a staggered enemy. The action is usable only when some enemy
 * passes the per-target check and a blank memento is in the inventory. The capture is queued per
 * target and does nothing in preview. A first capture unlocks the memento, adds it to the map's
 * shrine if there is one, shows a notification and may grant worthiness, and every capture
 * notifies the Aethermancer's skills.
 */
using System.Linq;

public class ActionCaptureMemento : ActionModifier
{
	public float ApplyDelay;

	public ETargetType Target;

	public override bool CanUseAction(Monster monster)
	{
		// Fails when no enemy passes CanUseActionOnTarget.
		if (CombatController.Instance.GetOppositeMonsters(monster).All((Monster enemy) => !CanUseActionOnTarget(monster, enemy)))
		{
			return false;
		}
		return InventoryManager.Instance.BlankMemento > 0;
	}

	public override bool CanUseActionOnTarget(Monster caster, Monster target)
	{
		if (!target.Turn.WasStaggered)
		{
			return false;
		}
		// A memento must exist for this monster in its current shift.
		if (!ItemManager.Instance.DoesMementoExist(target, target.Shift))
		{
			return false;
		}
		// The SoulCatcher run bonus allows capturing a monster whose memento is already owned.
		if (caster.SkillManager.HasPassiveRunBonus(PassiveRunBonus.EBonusType.SoulCatcher))
		{
			return true;
		}
		return !InventoryManager.Instance.HasMonsterMemento(target);
	}

	public override string GetCantUseFeedback(Monster caster, Monster target)
	{
		if (!target.Turn.WasStaggered)
		{
			return Loca.TEXT("Target Monster is not staggered.");
		}
		if (ItemManager.Instance.DoesMementoExist(target, target.Shift))
		{
			return Loca.TEXT("You already posses the Memento of the target Monster.");
		}
		return string.Empty;
	}

	public override void StartAction()
	{
		AddQueueEntryPerTarget(AddCaptureQueueEntry, Action.Target, ApplyDelay);
	}

	private void AddCaptureQueueEntry(Monster target, float delay)
	{
		Action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(CaptureMonster), target, ApplyDelay);
	}

	private void CaptureMonster(BaseAction action, Monster monster)
	{
		// Preview runs stop here so that nothing is unlocked or granted.
		if (IsPreview())
		{
			return;
		}
		// A repeat capture skips unlocking and rewards, but still reaches OnCapturedMonster below.
		if (!InventoryManager.Instance.HasMonsterMemento(monster))
		{
			InventoryManager.Instance.UnlockMonsterMemento(monster, monster.Shift);
			// The shrine list is updated only when a level generator and a map shrine exist.
			if (LevelGenerator.Instance != null && LevelGenerator.Instance.Map.MonsterShrine != null)
			{
				((MonsterShrineTrigger)LevelGenerator.Instance.Map.MonsterShrine).ShrineSpecificSouls.Add(InventoryManager.Instance.GetMonsterMemento(monster));
			}
			MonsterMementoPopup.Instance.UnlockNewMonsterMementoNotification(monster, monster.Shift);
			// The bonus comes from the Aethermancer's skills and is added only when positive.
			int newMementoWorthinessBonus = MonsterManager.Instance.AethermancerMonster.SkillManager.GetNewMementoWorthinessBonus();
			if (newMementoWorthinessBonus > 0)
			{
				// Worthiness goes to the monster looked up by ID in MonsterManager.
				MonsterManager.Instance.GetMonster(monster.ID).Worthiness.AddWorthiness(newMementoWorthinessBonus);
			}
		}
		// Runs for every capture, including repeats.
		MonsterManager.Instance.AethermancerMonster.SkillManager.OnCapturedMonster(monster);
	}
}
