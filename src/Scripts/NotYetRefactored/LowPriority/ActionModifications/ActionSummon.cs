/*
 * Summons a minion that attaches to a target ally. CanUseAction and CanUseActionOnTarget gate the
 * action on one-per-side summons and on each ally's summon limit. StartAction queues one
 * SummonQueueItem per target after SummonDelay. When the item runs, SummonMonster checks the
 * target again and then spawns, initialises and announces the summon.
 */
using UnityEngine;

public class ActionSummon : ActionModifier
	{
		public class SummonQueueItem : ActionQueueItem {
			public override void Execute(BaseAction action) {
				action.GetComponent<ActionSummon>()?.SummonMonster();
			}
		}

		public GameObject Summon;

		public float SummonDelay;
		
		//Used to Override the Essence of the Summon
		public bool overwriteEssence;
		
		[DrawIf("overwriteEssence", true, DrawIfAttribute.DisablingType.DontDraw,
			DrawIfAttribute.ComparisonType.Equals)]
		public int overwriteEssenceAmount = 2;

		public override bool CanUseAction(Monster owner) {
			bool result = false;
			foreach (Summon summon in MonsterManager.Instance.Summons) {
				// Blocked if this owner already has a summon with the same ID whose OnlyOnePerSide
				// is set.
				if (summon.OnlyOnePerSide && summon.SummonOwner == owner && summon.ID == Summon.GetComponent<Monster>().ID) {
					return false;
				}
			}
			foreach (Monster alliedMonster in CombatController.Instance.GetAlliedMonsters(owner)) {
				// The limit stat is rounded up, so 1.5 allows 2. One ally with room is enough.
				if (alliedMonster.AttachedSummons.Count < alliedMonster.Stats.GetStat(EStat.AttachableSummonLimit).CeilToInt) {
					result = true;
				}
			}
			return result;
		}

		public override bool CanUseActionOnTarget(Monster caster, Monster target) {
			// Needs free room under the limit and a target that accepts minions.
			if (target.AttachedSummons.Count < target.Stats.GetStat(EStat.AttachableSummonLimit).CeilToInt) {
				return target.CanGetMinions;
			}
			return false;
		}

		public override string GetCantUseFeedback(Monster caster, Monster target) {
			return Loca.TEXT("Target Monster can't have additional minions.");
		}

		public override void StartAction() {
			AddQueueEntryPerTarget(QueueSummon, Action.Target, SummonDelay, 0.2f);
		}

		private void QueueSummon(Monster caster, float delay) {
			var queueItem = new SummonQueueItem();
			queueItem.Target = caster;
			action.AddToActionQueue(queueItem, delay);
		}

		public void SummonMonster() {
			Monster monster = (Monster)action.Target;
			// Checked again at execution because the target's minions may have changed since
			// queuing; if the check fails, the summon is dropped.
			if (CanUseActionOnTarget(action.Caster, monster)) {
				Summon component = Object.Instantiate(Summon).GetComponent<Summon>();
				component.InitSummon(action.Caster, monster);
				component.AI.SetupDefaultAttackScripting();
				CombatController.Instance.InitMonster(component, action.Caster.MonsterDirection);
				//This part applies the Summon overwrite Effect. (Lilith)
				if (overwriteEssence) {
					((MonsterStatsSummon)component.Stats).CurrentEssence = overwriteEssenceAmount;
					// Refreshes the display after the essence is set directly, replacing what
					// initialisation set.
					component.UpdateEssenceDisplay();
				}
				// The target is notified first, then the caster's skills get both the target and
				// the new summon.
				monster.SkillManager.OnGettingSummon(component);
				action.Caster.SkillManager.OnSummon(monster, component);
			}
		}
		
		
		public override string GetDescription(SkillInstance skillInstance) {
			if (Summon == null) {
				Debug.LogError("Summon is not assigned!");
				return "Summon is not assigned!";
			}
			MonsterAI monsterAi = Summon.GetComponent<MonsterAI>();
			SkillManager summonNotYetInitialized = Summon.GetComponent<SkillManager>();
			Summon summonComponent = Summon.GetComponent<Summon>();
            
			MonsterStatsSummon summonMonsterStats = Summon.GetComponent<MonsterStatsSummon>();

			ColorCodes.InfoText(summonComponent.GetName());

			string description = string.Empty;
			if (summonMonsterStats == null) {
				Debug.LogError("Summon has no stats!");
				return "Summon has no stats!";
			}
			var summonMonsterName = summonComponent.GetName(); ;
			description += Loca.TEXT_FORMAT(
				"Summons {{Minion}}: {0} with {1} {{Essence}} on target ally.", 
				summonMonsterName,
				summonMonsterStats.BaseMaxEssence + skillInstance.Owner.Stats.AdditionalEssenceOnSummmon.ValueInt);
			description += Loca.NewLine;

			description = description + "{" + summonMonsterName + "}" + Loca.Colon + Loca.Space;

			if (summonMonsterStats.PerksToApplyToOwner != null) {
				int count = summonMonsterStats.PerksToApplyToOwner.Count;
				if (count > 0) {
					for (int k = 0; k < count; k++) {
						PerkInfos perkInfos = summonMonsterStats.PerksToApplyToOwner[k];
						Perk perk = perkInfos.Perk.GetComponent<Perk>();
						description += perk.GetShortDescription(new PerkInstance(perk, summonComponent, perkInfos.Multiplier), true);
						// Perks are joined with commas and the last ends with a point, for example
						// "A, B, C. ".
						if (k + 1 >= count) {
							description = description + Loca.Point + Loca.Space;
						}
						else {
							description = description + Loca.Comma + Loca.Space;
						}
					}
				}
			}

			description += Loca.NewLine;
			description = description + Loca.TEXT("Action") + Loca.Colon + Loca.Space;
			// Appends the description of each scripted AI action, evaluated for the description's
			// owner.
			foreach (MonsterAIAction attackScripting in monsterAi.Scripting) {
				description += attackScripting.Action.GetComponent<BaseAction>().GetDescription(skillInstance.Owner);
			}
			return description;
		}
	}
