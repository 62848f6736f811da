/*
 * Base component for passive effects: it holds the aura type, condition list and VFX prefab,
 * declares the combat, aether, shop and run hooks that subclasses override, and supplies neutral
 * defaults (no bonus, allowed, input unchanged). QueueTrigger is the common path for applying an
 * effect: it rolls the trigger chance, then either applies the effect at once or adds a deferred
 * PassiveStackTrigger plus a timeline pause. When that trigger runs, StartTrigger expands it into
 * per-target VFX, retaliate and apply triggers inserted right after it. The CombatStateManager
 * preview flag suppresses VFX, and the retaliate helpers share Owner.RetaliateVFX.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveEffect : MonoBehaviour
{
	/// <summary>
	/// Selects who ApplyPerAuraType visits: Enemies means the owner's opposing monsters, and any
	/// other value means the target's allies filtered by AffectedByAura.
	/// </summary>
	public EAuraType AuraType;
	/// <summary>
	/// Every condition must pass in CheckSkillConditions; an empty list always passes.
	/// </summary>
	public List<SkillCondition> Conditions;
	/// <summary>
	/// When true, conditions are checked while queueing rather than when the deferred trigger runs
	/// in StartTrigger.
	/// </summary>
	public bool CheckConditionsWhenQueued = false;

	public GameObject VFX;

	/// <summary>
	/// Priorities passed to queued triggers and their timeline pauses. Several are offsets from a
	/// base value: GluttonHeal is 0.01, GluttonDamage 0.011, RemovePoise 0.5 and BuffScaledDamage
	/// 5.5, which places each just after its base.
	/// </summary>
	public static readonly float TriggerPrioDamage = 0f;
	public static readonly float TriggerPrioDamageGluttonHeal = TriggerPrioDamage + 0.01f;
	public static readonly float TriggerPrioDamageGluttonDamage = TriggerPrioDamage + 0.011f;
	public static readonly float TriggerPrioBurn = 0.25f;
	public static readonly float TriggerPrioRemovePoise = TriggerPrioBurn + 0.25f;
	public static readonly float TriggerPrioPurge = 1f;
	public static readonly float TriggerPrioHeal = 2f;
	public static readonly float TriggerPrioShield = 3f;
	public static readonly float TriggerPrioBuff = 5f;
	public static readonly float TriggerPrioBuffScaledDamage = TriggerPrioBuff + 0.5f;
	public static readonly float TriggerPrioAether = 6f;
	public static readonly float TriggerPrioCleanse = 7f;
	public static readonly float TriggerPrioTriggerBuffEffect = 8f;
	public static readonly float TriggerPrioReflectDamage = 9f;
	public static readonly float TriggerPrioLivingTome = 9.5f;
	public static readonly float TriggerPrioPreDeath = 10f;
	public static readonly float TriggerPrioSummonAttack = 10.5f;
	public static readonly float TriggerPrioSlowEffect = 11f;
	public static readonly float TriggerPrioAutoRevive = 15f;
	public static readonly float TriggerPrioHaste = 18f;
	public static readonly float TriggerPrioRetaliate = 19f;
	public static readonly float TriggerPrioExtraAction = 20;
	public static readonly float TriggerPrioUltraSlowEffect = 21f;


	/// <summary>
	/// Signature of the effect callback passed to QueueTrigger; the deferred path stores it as
	/// SubTriggerFunction, and it runs once per trigger count for each target.
	/// </summary>
	public delegate void ApplyEffectFunction(Monster target, PassiveInstance instance, int param);
	/// <summary>
	/// Callback that ApplyPerAuraType invokes for each monster the aura reaches.
	/// </summary>
	public delegate void ApplyPerAuraTypeDelegate(PassiveInstance instance, Monster monster);

	/// <summary>
	/// When true, QueueTrigger applies the effect immediately, with no timeline trigger.
	/// </summary>
	protected virtual bool IsInstantTrigger => false;

	protected virtual bool QueuePreviewTrigger => false;

	/// <summary>
	/// Duration given to each apply trigger that StartTriggerForTarget inserts.
	/// </summary>
	protected virtual float TriggerDuration => 0.25f;

	/// <summary>
	/// QueueTrigger and StartTriggerForTarget play VFX only when this returns non-null; overrides
	/// can pick a prefab per target.
	/// </summary>
	protected virtual GameObject GetVFXForTarget(Monster target)
	{
		return VFX;
	}

	public virtual void ValidateID()
	{

	}
	public virtual GameObject AppliedBuff => null;
	public virtual List<GameObject> AppliedBuffs => null;
	public virtual bool IsFinished => true;
	protected virtual bool HasAttackVFX => false;
	public virtual Aether AdditionalAetherCosts(BaseAction action)
	{
		return null;
	}

	/// <summary>
	/// By default, every parameter is scaled by the instance's multiplier; subclasses can vary this
	/// per parameterIndex.
	/// </summary>
	public virtual float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
	{
		return instance.Multiplier;
	}

	public virtual float GetParameterBonus(SkillInstance instance, int parameterIndex)
	{
		return 0;
	}

	public virtual bool IsCritEnabler()
	{
		return false;
	}

	public virtual bool IsPurgeEnabler()
	{
		return false;
	}

	public virtual bool IsSummonEnabler(ESummonType summonType = ESummonType.Any)
	{
		return false;
	}

	public virtual void InitMonster(PassiveInstance instance)
	{

	}

	public virtual void OnCalculateStats(PassiveInstance instance)
	{

	}

	public virtual void OnCalculateStatsLate(PassiveInstance instance)
	{

	}

	public virtual void OnRunStart(PassiveInstance instance)
	{

	}

	public virtual void OnCombatStart(PassiveInstance instance)
	{

	}

	public virtual void OnTurnStart(PassiveInstance instance)
	{

	}

	public virtual void OnEnemyTurnStart(PassiveInstance instance)
	{

	}

	public virtual void OnTurnEnd(PassiveInstance instance)
	{

	}

	public virtual void OnRoundStart(PassiveInstance instance)
	{

	}

	public virtual void OnRoundStartLate(PassiveInstance instance)
	{

	}

	public virtual void OnRoundEnd(PassiveInstance instance)
	{

	}

	public virtual void OnCombatEnd(PassiveInstance instance)
	{

	}

	public virtual void OnActionStarted(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnActionEffectsCompleted(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnActionQueueEmpty(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnActionFinished(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnActionFinishedLate(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void ClearPreview(PassiveInstance instance)
	{

	}

	public virtual bool IsHitCritical(PassiveInstance instance, BaseAction action, Monster target, Referenceable source)
	{
		return false;
	}

	public virtual float GetAdditionalCritChance(PassiveInstance instance, Monster target)
	{
		return 0f;
	}

	
	public virtual void OnEnemyActionStarted(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnEnemyActionFinished(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void GetDamageBonusForTarget(BaseAction action, CombinedStat damage, PassiveInstance instance, Monster target, Referenceable source, List<EElement> elements)
	{

	}

	public virtual void OnHitEnemy(PassiveInstance instance, BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
	{

	}

	public virtual void OnPostHitEnemy(PassiveInstance instance, BaseAction action, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
	{

	}

	public virtual void OnDodgeHit(PassiveInstance instance, Monster attacker)
	{

	}

	public virtual int GetAdditionalStagger(PassiveInstance instance, Monster attacker, BaseAction action, List<EElement> elements, CombinedStat triggeringDamage)
	{
		return 0;
	}

	public virtual void OnStaggerEnemy(PassiveInstance instance, Monster enemy, List<EElement> elements)
	{

	}

	public virtual void OnCancelEnemy(PassiveInstance instance, Monster enemy, BaseAction action)
	{

	}

	public virtual void OnGetCancelled(PassiveInstance instance, Monster cancelSource)
	{

	}

	public virtual void OnRemovePoise(PassiveInstance instance, Monster enemy, int poise)
	{

	}

	public virtual void OnHitEnemyEarly(PassiveInstance instance, BaseAction action, Monster target, CombinedStat damage, List<EElement> elements)
	{

	}

	public virtual void OnBeingHitEarly(PassiveInstance instance, BaseAction action, CombinedStat damage, List<EElement> elements)
	{

	}

	public virtual void OnBeingHit(PassiveInstance instance, BaseAction action, CombinedStat damage)
	{

	}

	public virtual void OnAbsorbShield(PassiveInstance instance, int absorbedShieldAmount)
	{

	}

	public virtual void WasHitThroughShield(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnTakeDamageEarly(PassiveInstance instance, CombinedStat damage, Monster sourceMonster)
	{

	}

	public virtual void OnTakeDamage(PassiveInstance instance, CombinedStat damage)
	{

	}

	public virtual void OnHealTarget(PassiveInstance instance, Referenceable source, Monster target, CombinedStat healAmount)
	{

	}

	public virtual void OnPostHealTarget(PassiveInstance instance, Referenceable source, Monster target, CombinedStat healAmount)
	{

	}

	public virtual void OnGetHealed(PassiveInstance instance, CombinedStat healAmount)
	{

	}

	public virtual void OnReceiveShield(PassiveInstance instance, CombinedStat shieldAmount)
	{

	}

	public virtual void OnApplyShield(PassiveInstance instance, CombinedStat shieldAmount, Monster target)
	{

	}

	public virtual void OnApplyBuffEarly(PassiveInstance instance, Monster target, Buff buff, ref int stacks, Referenceable source)
	{

	}

	public virtual void OnApplyBuff(PassiveInstance instance, Monster target, Buff buff, int stacks)
	{

	}

	public virtual void OnGainBuff(PassiveInstance instance, Buff buff, int stacks, Monster source)
	{

	}

	public virtual void OnConsumeBuff(PassiveInstance instance, Buff buff, int stacks)
	{

	}

	public virtual void OnLoseBuff(PassiveInstance instance, Buff buff, int stacks)
	{

	}

	public virtual void OnCleanseBuff(PassiveInstance instance, Buff buff)
	{

	}

	public virtual void OnTriggerCritical(PassiveInstance instance, BaseAction action, Monster target, CombinedStat currentValue)
	{

	}

	public virtual void OnSummonActionEffectsCompleted(PassiveInstance instance, Monster summon, BaseAction action)
	{

	}

	public virtual void OnSummon_OwnerTrigger(PassiveInstance instance, Monster summon)
	{

	}

	public virtual void OnSummon(PassiveInstance instance, Monster caster, Monster summon)
	{

	}

	public virtual void OnSummonDeath(PassiveInstance instance, Monster summon)
	{

	}
	
	public virtual void OnGenerateAether(PassiveInstance instance, Aether aether, float delay)
	{

	}

	public virtual void OnReceiveAether(PassiveInstance instance, Aether aether, float delay)
	{

	}
	public virtual void OnTryToGenerateAether(PassiveInstance instance, ref EElement element)
	{

	}

	public virtual bool OnTryDodging(PassiveInstance instance, BaseAction action, CombinedStat damage)
	{
		return false;
	}

	public virtual void OnConsumeAether(PassiveInstance instance, Aether consumedAether, SkillInstance action)
	{
	}

	public virtual void OnPurgeAether(PassiveInstance instance, EElement purgedAether, Monster target, BaseAction purgeAction)
	{

	}

	public virtual int GetTotalAetherModifierForElement(PassiveInstance instance, Aether aether, EElement element)
	{
		return 0;
	}

	/// <summary>
	/// These defaults return their input unchanged, so a passive that does not override them leaves
	/// aether consumption as it is.
	/// </summary>
	public virtual List<EElement> GetAdditionalConsumeAetherForAction(PassiveInstance instance, List<EElement> consumeAetherElements)
	{
		return consumeAetherElements;
	}

	public virtual Aether GetAetherToConsume(PassiveInstance instance, Aether aether)
	{
		return aether;
	}

	public virtual void BuffUpdate(BuffInstance instance, float delta)
	{
	}

	public virtual bool BlocksActionEffect(PassiveInstance instance, BaseAction action)
	{
		return false;
	}

	public virtual bool CanUseAction(PassiveInstance instance, BaseAction action)
	{
		return true;
	}

	public virtual bool CanEnemyUseAction(PassiveInstance instance, SkillInstance actionInstance)
	{
		return true;
	}

	public virtual void OnDyingFinished(PassiveInstance instance)
	{

	}

	public virtual void OnEnemyDeath(PassiveInstance instance, Monster enemy)
	{

	}

	public virtual void OnAllyDeath(PassiveInstance instance, Monster ally)
	{

	}

	public virtual bool CanApplyBuff(PassiveInstance instance, Buff buff)
	{
		return true;
	}

	public virtual bool OnTryToAddToTargets(PassiveInstance instance)
	{
		return true;
	}

	public virtual Monster TryToTargetOther(PassiveInstance instance, Monster attacker, BaseAction action)
	{
		return null;
	}

	public virtual Monster TryToJumpOnEnemy_AnimationOnlyOther(PassiveInstance instance, Monster attacker, Monster target)
	{
		return null;
	}

	public virtual void OnGettingAttacked(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnRetaliate(PassiveInstance instance, BaseAction action, Monster attacker)
	{

	}

	public virtual void OnDotDamage(PassiveInstance instance, Buff buff, CombinedStat damage, Monster triggerMonster, List<EElement> elements)
	{

	}

	public virtual void OnDotDamageLate(PassiveInstance instance, Buff buff, CombinedStat damage, int nonStaggerDamage, Monster triggerMonster)
	{

	}

	public virtual void OnDotDamageHit(PassiveInstance instance, Buff buff, CombinedStat damage, Monster triggerMonster, List<EElement> elements)
	{

	}

	public virtual void OnTriggerBuff(PassiveInstance instance, Buff buff, SkillInstance triggerSource)
	{

	}

	public virtual void OnTriggerForce(PassiveInstance instance, BaseAction action, Monster target)
	{

	}

	public virtual void OnEnemyDotDamage(PassiveInstance instance, Buff buff, Monster trigger)
	{

	}

	public virtual bool CanRollSkill(PassiveInstance instance, BaseSkill skill)
	{
		return true;
	}

	public virtual void OnLearnSkill(PassiveInstance instance, SkillInstance skill)
	{

	}

	public virtual int GetConsumalbeMaxChargesModifier(PassiveInstance instance, ConsumableInstance consumable)
	{
		return 0;
	}

	public virtual int GetConsumableExtraHealing(PassiveInstance instance, ActionHeal actionHeal)
	{
		return 0;
	}

	public virtual int GetDiscountedItemsBonus(PassiveInstance instance)
	{
		return 0;
	}

	public virtual int GetAdditionalMerchantSlots(PassiveInstance instance)
	{
		return 0;
	}

	public virtual int GetVoidBlitzBonus(PassiveInstance instance)
	{
		return 0;
	}

    public virtual int GetNewMementoWorthinessBonus(PassiveInstance instance)
    {
        return 0;
    }

    public virtual int GetBonusEXPAfterBoss(PassiveInstance instance)
	{
		return 0;
	}

	public virtual void OnCapturedMonster(PassiveInstance instance, Monster monster)
	{

	}

	public virtual int GetBonusGoldAfterBoss(PassiveInstance instance)
	{
		return 0;
	}

	public virtual void OnMonsterMeal(PassiveInstance instance, MonsterMealInteractable monsterMeal)
	{

	}

	public virtual bool PreventDeath(PassiveInstance instance)
	{
		return false;
	}

	public virtual string GetDescription(PassiveInstance instance)
	{
		return string.Empty;
	}

	public virtual bool IsAddedToTriggerStack()
	{
		return true;
	}

	public virtual void TriggerBuffEffect(PassiveInstance instance, SkillInstance triggerSource)
	{

	}

	public virtual void IrregularActionInstanciated(PassiveInstance instance, BaseAction action)
	{

	}

	public virtual void OnSavegameLoaded(PassiveInstance instance)
	{

	}

	/// <summary>
	/// Reads the global combat preview flag; VFX and retaliate visuals are skipped while it is set.
	/// </summary>
	public bool IsPreview()
	{
		return CombatStateManager.Instance.IsPreview;
	}

	/// <summary>
	/// Checked just before applying to a target, both on the immediate path of QueueTrigger and in
	/// StartTrigger. In StartTrigger, a false result still calls StartSyncTrigger with
	/// couldApplyInitialTrigger false.
	/// </summary>
	protected virtual bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
	{
		return true;
	}

	/// <summary>
	/// Checked only when the effect is queued for later. A false result drops that target from a
	/// MonsterList, or cancels a single-target trigger.
	/// </summary>
	protected virtual bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param)
	{
		return true;
	}

	/// <summary>
	/// A value of 1 or more skips the random roll in QueueTrigger; 0 never triggers.
	/// </summary>
	protected virtual float GetTriggerChance(SkillInstance instance)
	{
		return 1f;
	}

	/// <summary>
	/// Returns the deferred trigger only when one was queued. The immediate path, a failed chance
	/// roll and a fully filtered target set all return null, which StartRetaliateVFX accepts.
	/// </summary>
	protected virtual PassiveStackTrigger QueueTrigger(ApplyEffectFunction applyEffectFunction, PassiveInstance instance, ITargetable target, float priority, int param = 0, int triggerCount = 1, bool dontRemoveOnDeath = false, bool shouldGroupTriggers = true, bool forceImmediateExecution = false)
	{
		float triggerChance = GetTriggerChance(instance);

		// Example: with chance 0.3, a synced roll of 0.5 returns null and a roll of 0.2 goes on.
		if (triggerChance < 1f)
		{
			if (triggerChance == 0 || instance.GetSyncRandom(instance) >= triggerChance)
			{
				return null;
			}
		}

		// add for Insight Preview if action will trigger
		if (!IsInstantTrigger && !forceImmediateExecution)
		{
			// Conditions are checked here for effects that request it and for retaliate-triggered
			// effects; for all others they are checked in StartTrigger.
			bool checkConditions = CheckConditionsWhenQueued || (this is PassiveTriggeredEffect && ((PassiveTriggeredEffect)this).Trigger == PassiveTriggeredEffect.ETriggerType.OnRetaliate);

			int targetCount = target is MonsterList ? ((MonsterList)target).Monsters.Count : 1;

			for (int i = 0; i < targetCount; i++)
			{
				Monster targetMonster = target is MonsterList ? ((MonsterList)target).Monsters[i] : ((Monster)target);

				// Invalid targets are removed from the MonsterList in place, so the list the
				// caller passed in is changed. Example: for [A, dead B, C], B at index 1 is
				// removed, i steps back, and C, now at index 1, is checked next with targetCount
				// 2. A single Monster target that fails cancels the whole trigger.
				if (targetMonster == null || targetMonster.IsDead || !CanTriggerForTarget(targetMonster, instance, param) ||
					(checkConditions && !CheckSkillConditions(instance, targetMonster)))
				{
					if (target is MonsterList)
					{
						((MonsterList)target).Monsters.RemoveAt(i);
						i--;
						targetCount--;
					}
					else
					{
						return null;
					}
				}
			}

			if ((target is MonsterList) && ((MonsterList)target).Monsters.Count == 0)
			{
				return null;
			}

			// The deferred trigger is built with StartTrigger as its function, along with the
			// owner, the filtered targets, param and triggerCount. The effect callback is kept as
			// SubTriggerFunction for StartTrigger to read.
			PassiveStackTrigger deferredTrigger = new PassiveStackTrigger(StartTrigger, instance.Owner, target, instance, 0, param, triggerCount, dontRemoveOnDeath, shouldGroupTriggers);
			deferredTrigger.Priority = priority;
			deferredTrigger.SubTriggerFunction = applyEffectFunction;
			CombatController.Instance.Timeline.AddCombatTrigger(deferredTrigger);

			CombatTimeline.Instance.AddPause(0, -1, priority);

			return deferredTrigger;
		}

		// Immediate path: conditions and CanApplyEffect are checked per target, VFX plays outside
		// preview, and the callback runs triggerCount times for each valid target. ShowTrigger is
		// called once if at least one target received the effect.
		int numberOfAppliedEffects = 0;
		int monsterTargetCount = target is MonsterList ? ((MonsterList)target).Monsters.Count : 1;
		for (int i = 0; i < monsterTargetCount; i++)
		{
			Monster targetMonster = target is MonsterList ? ((MonsterList)target).Monsters[i] : ((Monster)target);


			if (!(targetMonster == null || targetMonster.IsDead || !CheckSkillConditions(instance, targetMonster) || !CanApplyEffect(targetMonster, instance, param)))
			{
				if (GetVFXForTarget(targetMonster) != null && !IsPreview())
				{
					TriggerVFX(targetMonster, instance, 0);
				}

				for (int j = 0; j < triggerCount; j++)
				{
					applyEffectFunction.Invoke(targetMonster, instance, param);
				}

				numberOfAppliedEffects++;
			}
		}

		if (numberOfAppliedEffects > 0)
		{
			instance.Owner.TriggerManager.ShowTrigger(instance);
		}

		return null;
	}

	protected virtual void StartTrigger(Monster target, PassiveInstance instance, int param)
	{
		// The deferred trigger is found as the trigger currently set on the monster this runs for;
		// without it, or without a target, nothing happens.
		PassiveStackTrigger trigger = target.CurrentTrigger as PassiveStackTrigger;
		if (trigger == null || trigger.Target == null)
		{
			return;
		}

		int monsterTargetCount = trigger.Target is MonsterList ? ((MonsterList)trigger.Target).Monsters.Count : 1;
		int numberOfAppliedEffects = 0;
		// Sub-triggers are inserted from the position right after the parent in TriggerStack; the
		// same index is passed by ref to every insertion and to StartSyncTrigger.
		int triggerIndex = CombatTimeline.Instance.TriggerStack.IndexOf(trigger) + 1;
		for (int i = 0; i < monsterTargetCount; i++)
		{
			target = trigger.Target is MonsterList ? ((MonsterList)trigger.Target).Monsters[i] : ((Monster)trigger.Target);
			bool applyDelay = true;
			// This check is skipped when conditions were already checked at queue time, and for
			// retaliate triggers. Each target skipped here lowers MultiTriggerCounter, the count
			// passed to ShowTrigger.
			if (!CheckConditionsWhenQueued && !trigger.IsRetaliate && !CheckSkillConditions(trigger.PassiveInstance, target))
			{
				trigger.MultiTriggerCounter--;
				continue;
			}

			if (!CanApplyEffect(target, trigger.PassiveInstance, trigger.Param))
			{
				StartSyncTrigger(trigger, target, ref numberOfAppliedEffects, ref triggerIndex, false);
				trigger.MultiTriggerCounter--;
				continue;
			}

			// if target monster has vfx only show it for first apparition
			if (trigger.Target is MonsterList && !((MonsterList)trigger.Target).IsFirstAppearanceOfMonsterBeforeIndex(target, i))
			{
				applyDelay = false;
			}

			StartTriggerForTarget(trigger, target, ref numberOfAppliedEffects, ref triggerIndex, applyDelay);
		}

		// If no target received the effect, a retaliate trigger's start VFX on the owner is
		// destroyed so it does not stay on screen.
		if (numberOfAppliedEffects > 0)
		{
			trigger.PassiveInstance.Owner.TriggerManager.ShowTrigger(trigger.PassiveInstance, trigger.MultiTriggerCounter);
		}
		else if (trigger.IsRetaliate && !IsPreview() && instance.Owner.RetaliateVFX != null)
		{
			Destroy(instance.Owner.RetaliateVFX.gameObject);
			instance.Owner.RetaliateVFX = null;
		}

	}

	protected virtual void StartTriggerForTarget(PassiveStackTrigger trigger, Monster target, ref int appliedEffectCounter, ref int triggerIndex, bool applyDelay = true)
	{
		if (target == null)
		{
			return;
		}

		// Only the first of the TriggerCount apply triggers per target carries a delay, VFX or
		// retaliate trigger; the rest follow with no delay.
		for (int i = 0; i < trigger.TriggerCount; i++)
		{
			float startDelay = 0;

			if (i == 0 && applyDelay && !trigger.IgnoreSubDelay)
			{
				// Spaces out targets: 0.3 s plus 0.1 s per target already handled, so the third
				// target (counter 2) waits 0.5 s.
				startDelay = 0.3f + appliedEffectCounter * 0.1f;
			}

			if (GetVFXForTarget(target) != null && !IsPreview() && i == 0 && applyDelay)
			{
				float vfxDelay = GetVFXForTarget(target).GetComponent<VFX>().ImpactTime;

				// The VFX trigger takes over the delay and lasts its ImpactTime, so the effect
				// follows the impact. Example: a start delay of 0.5 and an ImpactTime of 0.2 give
				// the VFX trigger delay 0.3 and the apply trigger delay 0.
				startDelay = Mathf.Max(0f, startDelay - vfxDelay);

				PassiveStackTrigger vfxTrigger = new PassiveStackTrigger(TriggerVFX, target, target, trigger.PassiveInstance, vfxDelay);
				vfxTrigger.Delay = startDelay;
				CombatController.Instance.Timeline.InsertCombatTrigger(vfxTrigger, ref triggerIndex);

				startDelay = 0f;
			}

			// Only the first hit on the first applied target inserts the retaliate VFX trigger,
			// which takes over any remaining delay.
			if (trigger.IsRetaliate && appliedEffectCounter == 0 && i == 0)
			{
				PassiveStackTrigger startRetaliateVFXTrigger = new PassiveStackTrigger(TriggerRetaliateVFX, target, target, trigger.PassiveInstance, 0f, trigger.Param);
				startRetaliateVFXTrigger.Delay = startDelay;
				CombatController.Instance.Timeline.InsertCombatTrigger(startRetaliateVFXTrigger, ref triggerIndex);

				startDelay = 0f;
			}

			PassiveStackTrigger applyTrigger = new PassiveStackTrigger(trigger.SubTriggerFunction, target, target, trigger.PassiveInstance, TriggerDuration, trigger.Param);
			applyTrigger.Delay = startDelay;
			applyTrigger.TriggerNumber = i;
			CombatController.Instance.Timeline.InsertCombatTrigger(applyTrigger, ref triggerIndex);
		}

		// Counted after the apply triggers so the next target's delay grows; StartSyncTrigger then
		// receives couldApplyInitialTrigger true.
		appliedEffectCounter++;

		StartSyncTrigger(trigger, target, ref appliedEffectCounter, ref triggerIndex, true);

	}

	/// <summary>
	/// Empty hook that lets subclasses insert extra triggers at triggerIndex; it is called after
	/// each target's apply triggers, and also when CanApplyEffect fails.
	/// </summary>
	protected virtual void StartSyncTrigger(PassiveStackTrigger trigger, Monster target, ref int appliedEffectCounter, ref int triggerIndex, bool couldApplyInitialTrigger)
	{

	}

	/// <summary>
	/// Called directly on the immediate path, and as the function of the VFX trigger inserted by
	/// StartTriggerForTarget.
	/// </summary>
	protected void TriggerVFX(Monster target, SkillInstance instance, int param)
	{
		VFX impactVFX = global::VFX.Play(GetVFXForTarget(target), target.GetCenterPosition(), Vector3.one, false, false, instance.Owner, target);
		if (HasAttackVFX)
		{
			target.State.AttackVFX = impactVFX;
		}
	}

	protected void TriggerRetaliateVFX(Monster target, SkillInstance instance, int param)
	{
		if (IsPreview())
		{
			return;
		}

		// Replaces the start VFX created by StartRetaliateVFX with the retaliate VFX, parented to
		// the owner so it moves with it.
		if (instance.Owner.RetaliateVFX != null)
		{
			Destroy(instance.Owner.RetaliateVFX.gameObject);
			instance.Owner.RetaliateVFX = null;
		}

		global::VFX.Play(Prefabs.Instance.VFXRetaliate, instance.Owner).transform?.SetParent(instance.Owner.transform, true);
	}

	/// <summary>
	/// Marks a queued trigger as retaliate and shows the start VFX only if the owner has none yet.
	/// A null trigger, which QueueTrigger returns when nothing was queued, is ignored.
	/// </summary>
	protected void StartRetaliateVFX(PassiveInstance instance, PassiveStackTrigger trigger)
    {
		if (trigger != null)
        {
			trigger.IsRetaliate = true;
			if (!IsPreview() && instance.Owner.RetaliateVFX == null)
			{
				instance.Owner.RetaliateVFX = global::VFX.Play(Prefabs.Instance.VFXRetaliateStart, instance.Owner);
				instance.Owner.RetaliateVFX?.transform.SetParent(instance.Owner.transform, true);				
			}
		}
    }

	/// <summary>
	/// Enemies are taken relative to the owner, allies relative to the target. Enemies are all
	/// visited without an AffectedByAura check; for allies, OtherAllies skips the target itself,
	/// and every visited ally must pass AffectedByAura.
	/// </summary>
	public void ApplyPerAuraType(PassiveInstance instance, ApplyPerAuraTypeDelegate function)
	{
		if (AuraType == EAuraType.Enemies)
		{
			List<Monster> enemies = CombatController.Instance.GetOppositeMonsters(instance.Owner);
			foreach (Monster enemy in enemies)
			{
				function.Invoke(instance, enemy);
			}
		}
		else
		{
			List<Monster> allies = CombatController.Instance.GetAlliedMonsters(instance.Target);
			foreach (Monster ally in allies)
			{
				if (AuraType == EAuraType.OtherAllies && ally == instance.Target)
				{
					continue;
				}

				if (ally.AffectedByAura(AuraType, instance.Owner))
				{
					function.Invoke(instance, ally);
				}
			}
		}
	}

	/// <summary>
	/// AnyBuff and AnyDebuff test only the first buff's type and ignore otherBuff; other check
	/// types compare the two prefabs by reference.
	/// </summary>
	protected bool CheckBuff(GameObject buff, GameObject otherBuff, EBuffCheckType checkType)
	{
		if (checkType == EBuffCheckType.AnyBuff)
		{
			return buff.GetComponent<Buff>().BuffType == EBuffType.Buff;
		}
		else if (checkType == EBuffCheckType.AnyDebuff)
		{
			return buff.GetComponent<Buff>().BuffType == EBuffType.Debuff;
		}
		else
		{
			return buff == otherBuff;
		}
	}

	public bool CheckSkillConditions(PassiveInstance instance, Monster target)
	{
		// Stops at the first failing condition.
		foreach (SkillCondition condition in Conditions)
		{
			if (!condition.Evaluate(instance, target))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Scores a target for an extra hit. A weak, unstaggered, living target scores 1 minus 0.01 per
	/// poise point for the action's elements, and missing health adds a term scaled by 0.001.
	/// Example: poise 3 and HealthPercent 0.4 give 0.97 + 0.0006 = 0.9706, while a target that is
	/// not weak, at the same health, gets 0.0006.
	/// </summary>
	protected virtual float ExtraHitTargetMonsterRating(BaseAction action, Monster target)
	{
		float value = 0;

		// prioritize staggering
		if (target.SkillManager.IsWeakToElements(action.Elements) && !target.Turn.WasStaggered && !target.State.IsDeadOrNoHealth)
		{
			value = 1f - target.SkillManager.GetTotalPoiseByElements(action.Elements) * 0.01f;
		}

		value += (1f - target.Stats.HealthPercent) * 0.001f;

		return value;
	}
}
