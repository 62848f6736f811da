/*
 * Holds one combat creature's data and routes its damage, healing, shields, corruption and action
 * previews through its manager components. Awake gathers the components the prefab already has and
 * adds the remaining managers at runtime. An attack runs HitEnemy on the attacker, which builds a
 * CombinedStat from modifiers and the dodge, miss and crit checks, then calls GetHit on the target
 * to apply poise, shield absorption and health loss. Previews run the same code while
 * CombatStateManager.Instance.IsPreview is set, which skips random rolls, hit sounds and health
 * bar refreshes; InitializePreview and ClearPreview wrap every preview run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Monster : Referenceable, ITargetable, ISelectionViewSelectable
{
	public int MonID;

	/// <summary>
	/// Bounds is the full width and height of the monster's rectangle, centred on the transform
	/// plus BoundsOffset; GetBounds and the four edge-offset methods derive from it.
	/// </summary>
	[Header("Monster Bounds")]
	[SerializeField]
	protected Vector2 Bounds = new Vector2(40f, 40f);

	[SerializeField]
	protected Vector2 BoundsOffset = new Vector2(0f, 0f);

	public bool UseShadow = true;

	public bool TempDisplaySpriteInPauseMenu = true;

	[Localisation]
	public string Name;

	[Localisation]
	public string Description;

	public Sprite PortraitSpriteSmall = null;

	public Sprite MonsterTriggerIcon = null;

	[SerializeField]
	protected Transform FocusPoint = null;

	public bool UseCustomCombatPosition = false;

	[DrawIf("UseCustomCombatPosition", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public Vector3 OverridePosition = new Vector3(0f, 0f, 0f);

	[Header("Attack Animation")]
	public float AttackDistanceOffset = 0f;

	public EAttackAnimationType AttackAnimationType;

	public bool UseCustomAttackCurve = false;

	[DrawIf("UseCustomAttackCurve", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public AnimationCurve AttackCurve = null;

	public GameObject Projectile = null;

	public bool longAttack = false;

	[Header("General Settings")]
	public AkBank Soundbank;

	public GameObject EnemyMonsterHUDOverwrite = null;

	public bool DeleteGameobjectOnDeath = false;

	[Header("Game Settings")]
	public bool CanGenerateStartRoundAether = true;

	public bool CanGetMinions = true;

	public bool CanResetOwnPoise = true;

	public bool CanGainBuffsAndDebuffs = true;

	/// <summary>
	/// The getter resolves the component from this GameObject on first read, so code that runs
	/// before Awake still gets a value; Stats and AI below use the same pattern.
	/// </summary>
	public SkillManager SkillManager
	{
		get
		{
			if (skillManager == null)
			{
				skillManager = GetComponent<SkillManager>();
			}
			return skillManager;
		}
		protected set
		{
			skillManager = value;
		}
	}

	protected SkillManager skillManager;

	public BuffManager BuffManager { get; protected set; }

	public EquipmentManager Equipment { get; protected set; }

	public MonsterStateManager State { get; protected set; }

	public MonsterWorthinessManager Worthiness { get; protected set; }

	public MonsterTriggerManager TriggerManager { get; protected set; }

	public MouseEventHandler MouseEventHandler { get; set; }

	public SpriteRenderer Sprite { get; protected set; }

	public MonsterSelectedView SelectView { get; set; }

	public MonsterAnimator Animator { get; set; }

	public MonsterNumbers Numbers { get; set; }

	public MonsterLevelManager LevelManager { get; set; }

	public MonsterTurnManager Turn { get; set; }

	public List<Summon> AttachedSummons { get; set; }

	/// <summary>
	/// Snapshot of AttachedSummons taken by InitializePreview and copied back by ClearPreview, so
	/// summons attached during a preview do not persist.
	/// </summary>
	protected List<Summon> tempAttachedSummons;

	public Monster LastDamageSource { get; set; }

	public EnemyMonsterHUD EnemyMonsterHUD { get; set; }

	public PlayerMonsterHUD PlayerMonsterHUD { get; set; }

	public PlayerMonsterHealthBar PlayerMonsterFieldHealthBar { get; set; }

	public TargetVisuals TargetVisuals { get; set; }

	public MonsterShadow MonsterShadow { get; set; }

	public CombatStackTrigger CurrentTrigger { get; set; }

	public Vector3 CombatPos { get; set; }

	public VFX RetaliateVFX { get; set; }

	public VFX SidekickVFX { get; set; }

	public GameObject ShiftVFX { get; set; }

	public CombatChampionVFX ChampionVFX { get; set; }

	public LivingTomeView LivingTome { get; set; }

	public EMonsterShift Shift { get; set; }

	public ShiftedMonsterDisplay ShiftDisplay { get; set; }

	public string Nickname { get; set; } = "";

	public bool HasNicknameSet { get; set; } = false;

	/// <summary>
	/// When this is true, GetHit returns 0 and Heal, ModifyHealth, ModifyCorruption and AddShield
	/// change nothing.
	/// </summary>
	public bool IsAethermancer => this == MonsterManager.Instance.AethermancerMonster;

	public bool UsesProjectileLikeAttack => AttackAnimationType == EAttackAnimationType.Projectile || AttackAnimationType == EAttackAnimationType.Boomerang || AttackAnimationType == EAttackAnimationType.Teleport;

	public int InitialCombatPositionIndex { get; set; }

	public float GenerateAetherOrderRating { get; set; }

	public bool BelongsToPlayer { get; set; }

	public EMonsterKind MonsterKind { get; set; }

	public bool GetsAdditionalTurn { get; set; }

	public int MonsterDirection { get; protected set; }

	public int LastPickedStat { get; set; }

	public int GetHitCounter { get; set; }

	public int PickedAsTargetCount { get; set; }

	public int CustomTurnOrder { get; set; }

	public bool CustomCanStillAct { get; set; }

	public bool IsCopiedMonster { get; set; }

	public int Level => LevelManager.Level;

	public int CurrentHealth => Stats.CurrentHealth;

	public int MaxHealth => Stats.MaxHealth.ValueInt;

	public int Shield => Stats.Shield.CeilToInt;

	public bool IsDead => State.IsDead;

	public virtual bool IsSummon => false;

	/// <summary>
	/// Scans every memento in the inventory and is true when any memento's monster has this
	/// monster's ID.
	/// </summary>
	public bool HasMemento => InventoryManager.Instance.Mementos.Any((MonsterMemento x) => x.Monster.ID == ID);

	public virtual MonsterStats Stats
	{
		get
		{
			if (stats == null)
			{
				stats = GetComponent<MonsterStats>();
			}
			return stats;
		}
		protected set
		{
			stats = value;
		}
	}

	protected MonsterStats stats;

	public MonsterAI AI
	{
		get
		{
			if (_ai == null)
			{
				_ai = GetComponent<MonsterAI>();
			}
			return _ai;
		}
		protected set
		{
			_ai = value;
		}
	}

	protected MonsterAI _ai;

	protected MonsterShift[] shiftOverrides;

	/// <summary>
	/// Auto resolves to the current Shift and None yields null. Any other value is used as a
	/// 1-based index into this object's MonsterShift components. For example, with one component,
	/// value 1 reads shiftOverrides[0] and value 2 returns null. The component array is cached on
	/// the first non-empty lookup, but it is fetched again on every call while it is empty.
	/// </summary>
	public MonsterShift GetShiftOverride(EMonsterShift shift = EMonsterShift.Auto)
	{
		if (shift == EMonsterShift.Auto)
		{
			shift = Shift;
		}
		if (shift == EMonsterShift.None)
		{
			return null;
		}
		if (shiftOverrides == null || shiftOverrides.Length == 0)
		{
			shiftOverrides = GetComponents<MonsterShift>();
		}
		if ((int)shift <= shiftOverrides.Length)
		{
			return shiftOverrides[(int)shift - 1];
		}
		return null;
	}

	public void SetShift(EMonsterShift shift)
	{
		Shift = shift;
		SkillManager.UpdateBaseSkillsForShift();
		Stats.UpdateShift();
	}

	/// <summary>
	/// Sprite, SkillManager, Stats, AI and Animator come from the prefab. Every other manager is
	/// created here with AddComponent, so each instance starts with fresh managers.
	/// </summary>
	protected virtual void Awake()
	{
		Sprite = GetComponent<SpriteRenderer>();
		SkillManager = GetComponent<SkillManager>();
		Stats = GetComponent<MonsterStats>();
		AI = gameObject.GetComponent<MonsterAI>();
		BuffManager = gameObject.AddComponent<BuffManager>();
		State = gameObject.AddComponent<MonsterStateManager>();
		Worthiness = gameObject.AddComponent<MonsterWorthinessManager>();
		Turn = gameObject.AddComponent<MonsterTurnManager>();
		Numbers = gameObject.AddComponent<MonsterNumbers>();
		Equipment = gameObject.AddComponent<EquipmentManager>();
		LevelManager = gameObject.AddComponent<MonsterLevelManager>();
		TriggerManager = gameObject.AddComponent<MonsterTriggerManager>();
		Animator = GetComponent<MonsterAnimator>();
		AttachedSummons = new List<Summon>();
		tempAttachedSummons = new List<Summon>();
		LastPickedStat = -1;
	}

	public void Cleanup()
	{
		SkillManager.Cleanup();
		Equipment.Cleanup();
		LevelManager.Cleanup();
		Stats.Cleanup();
	}

	/// <summary>
	/// Only an orientation of -1 flips the sprite horizontally; any other value leaves it
	/// unflipped.
	/// </summary>
	public virtual void SetMonsterOrientation(int orientation)
	{
		MonsterDirection = orientation;
		Sprite.flipX = MonsterDirection == -1;
	}

	/// <summary>
	/// A nickname that is null, empty or whitespace is ignored. A Shifted monster without a
	/// nickname shows its localized name followed by a space and a localized "(Shifted)".
	/// </summary>
	public string GetName()
	{
		if (!string.IsNullOrWhiteSpace(Nickname))
		{
			return Nickname;
		}
		return GetOriginalName(includeShift: true);
	}

	public string GetOriginalName(bool includeShift = false)
	{
		if (includeShift && Shift == EMonsterShift.Shifted)
		{
			return Loca.Localize(Name) + Loca.Space + "(" + Loca.TEXT("Shifted") + ")";
		}
		return Loca.Localize(Name);
	}

	/// <summary>
	/// Falls back to PortraitSpriteSmall when no override exists for the resolved shift, or when
	/// the override has no portrait.
	/// </summary>
	public Sprite GetPortrait(EMonsterShift shift = EMonsterShift.Auto)
	{
		MonsterShift shiftOverride = GetShiftOverride(shift);
		if (shiftOverride != null && shiftOverride.PortraitSprite != null)
		{
			return shiftOverride.PortraitSprite;
		}
		return PortraitSpriteSmall;
	}

	/// <summary>
	/// The flag is set even for a blank nickname, and in that case GetName still falls back to the
	/// original name.
	/// </summary>
	public string SetNickname(string nickName)
	{
		HasNicknameSet = true;
		return Nickname = nickName;
	}

	public bool IsInSameTeam(Monster otherMonster)
	{
		return BelongsToPlayer == otherMonster.BelongsToPlayer;
	}

	/// <summary>
	/// The random evasion roll happens only outside previews. For example, with Evasion 0.25 a roll
	/// below 0.25 dodges. Skill-granted dodges are checked in both cases.
	/// </summary>
	public bool TryDodging(BaseAction action, CombinedStat damage)
	{
		if (!CombatStateManager.Instance.IsPreview && UnityEngine.Random.Range(0f, 1f) < Stats.Evasion.Value)
		{
			return true;
		}
		if (SkillManager.TryDodging(action, damage))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// This is a miss roll against MissChance, so a roll below MissChance returns false. In a
	/// preview it always hits.
	/// </summary>
	public bool TryHitting(BaseAction action)
	{
		if (!CombatStateManager.Instance.IsPreview && UnityEngine.Random.Range(0f, 1f) < Stats.MissChance.Value)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the damage that the target's GetHit reports, or 0 when nothing lands. The order
	/// matters: attacker modifiers and skill bonuses are added first, then the target's
	/// damage-taken modifier and defense, then the dodge, miss and crit decisions, and the crit
	/// multipliers last so that they scale everything already on the stack.
	/// </summary>
	public float HitEnemy(Monster target, BaseAction action, CombinedStat damage, List<EElement> elements, Referenceable source, SkillInstance sourceSkillInstance = null, int additionalStagger = 0, bool ignoreRetaliate = false)
	{
		ActionDamage actionDamage = null;
		bool crit = false;
		float additionalCrit = 0f;
		// Hits on the same team skip the skill damage bonuses, the dodge and miss checks and the
		// crit selection; only the target's own modifiers apply.
		bool targetSameTeam = target.BelongsToPlayer == BelongsToPlayer;
		if (action != null)
		{
			actionDamage = action.GetComponent<ActionDamage>();
		}
		// The base damage modifier and the sidekick bonus apply only when the source is an action,
		// not when it is another kind of Referenceable.
		if (source is BaseAction)
		{
			damage.Add(Stats.BaseDamageModifier);
			if (State.IsDoingSidekickAttack)
			{
				damage.Add(Stats.SidekickDamageBonus);
			}
		}
		if (actionDamage != null)
		{
			additionalCrit = actionDamage.AdditionalCritChance;
			actionDamage.OnHit(source, damage, target);
		}
		if (!targetSameTeam)
		{
			SkillManager.OnHitEnemyEarly(action, target, damage, elements);
			target.SkillManager.OnBeingHitEarly(action, damage, elements);
			SkillManager.GetDamageBonusForTarget(action, damage, target, source, elements);
			Stats.GetDamageBonus(damage, elements);
		}
		damage.Add(target.Stats.DamageTakenModifier);
		damage.Subtract(target.Stats.Defense);
		damage.Add(target, action, 1f, CombinedStat.EModifyType.Max, EVariableResetType.Never);
		// The miss roll runs only if the target did not dodge. Clearing the stack leaves
		// Stack.Count at 0, so GetHit is never called for a dodge or a miss.
		if (!targetSameTeam && (target.TryDodging(action, damage) || !TryHitting(action)))
		{
			target.SkillManager.OnDodgeHit(this);
			target.Numbers.ShowText(Loca.TEXT("miss"), EDamageNumberType.Text);
			damage.Clear();
		}
		else if (!targetSameTeam)
		{
			// Crit sources are tried in priority order and only the first match counts. For
			// example, with ForceCritical 2 and TempForceCritical 0, the next two enemy hits crit
			// and raise the counter to 1 and then 2, and the third hit falls through to the
			// target's forced crits or the random roll.
			if (actionDamage != null && actionDamage.FirstHitAllwaysCritical && actionDamage.HitCounter == 0)
			{
				crit = true;
			}
			else if (SkillManager.IsHitCritical(action, target, source))
			{
				crit = true;
			}
			else if (Stats.ForceCritical.ValueInt > Stats.TempForceCritical)
			{
				crit = true;
				Stats.TempForceCritical++;
			}
			else if (target.Stats.ReceiveForceCritical.ValueInt > target.Stats.TempReceivedForceCriticals)
			{
				crit = true;
				target.Stats.TempReceivedForceCriticals++;
			}
			else if (!CombatStateManager.Instance.IsPreview)
			{
				// The random crit roll is skipped in previews, so a preview shows a crit only when
				// one of the forced sources applies.
				crit = UnityEngine.Random.Range(0f, 1f) < Utils.DiminishingMultiplication(Stats.CritChance.Value, SkillManager.GetAdditionalCritChance(target), additionalCrit);
			}
			target.SkillManager.OnBeingHit(action, damage);
			SkillManager.OnHitEnemy(action, source, target, damage, crit, elements);
			// The stack is multiplied by 1.5 first, then the crit damage bonus is added, then a
			// further multiply runs when the multiplier is positive. For example,
			// CritDamageMultiplier 0.2 multiplies everything by 1.2 after the 1.5 step.
			if (crit)
			{
				damage.MultiplyEverythingOnStack(1.5f);
				damage.Add(Stats.CritDamageBonus);
				if (actionDamage != null)
				{
					additionalStagger += actionDamage.GetAdditionalStaggerOnCrit();
					int item = actionDamage.GetAdditionalDamageOnCrit();
					if (item != 0)
					{
						damage.Add(this, action, item, CombinedStat.EModifyType.Add, EVariableResetType.Never);
					}
					// Here action is non-null, because actionDamage can only be set through
					// action.GetComponent.
					action.OnCriticalHit(target);
				}
				if (Stats.CritDamageMultiplier.Value > 0f)
				{
					damage.MultiplyEverythingOnStack(1f + Stats.CritDamageMultiplier.Value);
				}
			}
		}
		// The returned damage minus the shield before the hit is what got past the shield. For
		// example, with shield 10 and 25 returned, 15 is added to action.UnshieldedDamage for that
		// target. This is recorded only for real enemy actions against player monsters.
		int shieldValueBeforeTheHit = target.Shield;
		int num = 0;
		if (damage.Stack.Count > 0)
		{
			num = target.GetHit(damage, crit, source, elements, this, action, additionalStagger, ignoreRetaliate);
		}
		int num2 = num - shieldValueBeforeTheHit;
		if (!CombatStateManager.Instance.IsPreview && action != null && target.BelongsToPlayer && !action.Caster.BelongsToPlayer && num2 > 0 && !targetSameTeam)
		{
			if (action.UnshieldedDamage.ContainsKey(target))
			{
				action.UnshieldedDamage[target] += num2;
			}
			else
			{
				action.UnshieldedDamage.Add(target, num2);
			}
		}
		SkillManager.OnPostHitEnemy(action, target, damage, crit, elements);
		if (actionDamage != null)
		{
			actionDamage.OnPostHit(source, target);
			actionDamage.HitCounter++;
		}
		// GetHitCounter counts every hit that comes from an action, including dodged, missed and
		// same-team hits.
		if (action != null)
		{
			target.GetHitCounter++;
		}
		return num;
	}

	/// <summary>
	/// Wraps the single element in a list and passes no action, so this path always allows
	/// retaliation.
	/// </summary>
	public int GetHit(CombinedStat damage, bool isCritical, Referenceable source, EElement element, Monster sourceMonster, int additionalStagger = 0)
	{
		List<EElement> list = new List<EElement>();
		list.Add(element);
		return GetHit(damage, isCritical, source, list, sourceMonster, null, additionalStagger);
	}

	/// <summary>
	/// The return value is the whole ceiled damage, shield-absorbed part included, not only the
	/// health lost.
	/// </summary>
	public int GetHit(CombinedStat damage, bool isCritical, Referenceable source, List<EElement> elements, Monster sourceMonster, BaseAction action = null, int additionalStagger = 0, bool ignoreRetaliate = false)
	{
		if (IsAethermancer)
		{
			return 0;
		}
		if (!CombatStateManager.Instance.IsPreview)
		{
			if (isCritical)
			{
				AkSoundEngine.PostEvent("Play_sfx_cmbt_fb_crit", base.gameObject);
			}
			else
			{
				AkSoundEngine.PostEvent("Play_sfx_cmbt_fb_hit", base.gameObject);
			}
		}
		int currentHealth = CurrentHealth;
		LastDamageSource = sourceMonster;
		// The poise check runs before the stagger multiplier, and while Turn.WasStaggered is true
		// the whole stack takes 1.5x. The returned flag is kept to decide below whether the
		// enemy's action is cancelled.
		bool flag = Turn.RemovePoise(sourceMonster, action, isCritical, additionalStagger, elements, damage);
		if (Turn.WasStaggered)
		{
			damage.MultiplyEverythingOnStack(1.5f);
		}
		SkillManager.OnTakeDamageEarly(damage, sourceMonster);
		Worthiness.OnTakeDamage(damage, sourceMonster, source);
		// The number shown is the total before the shield split.
		Numbers.ShowNumber(damage.CeilToInt, isCritical && damage.CeilToInt > 0, EDamageNumberType.Damage, source, true);
		int num = damage.CeilToInt;
		// For example, with damage 30 and shield 12, 18 reaches health, 12 is reported as
		// absorbed, and RemoveValue is called with the full 30. State.OnGetHit is called with true
		// for the shield hit, and again with false below only if health was lost.
		if (Shield > 0)
		{
			num = Mathf.Max(0, damage.CeilToInt - Shield);
			int val = Mathf.Min(damage.CeilToInt, Shield);
			Stats.Shield.RemoveValue(this, damage.CeilToInt);
			State.OnGetHit(true, isCritical);
			SkillManager.OnAbsorbShield(val);
		}
		ModifyHealth(-num);
		SkillManager.OnTakeDamage(damage);
		// Retaliation fires for damage without an action, for actions that have no ActionDamage,
		// and for the caster's own ActionAdditionalDamage, unless ignoreRetaliate is set.
		if ((action == null || action.GetComponent<ActionDamage>() == null || (action.Caster == this && action.GetComponent<ActionAdditionalDamage>() != null)) && !ignoreRetaliate)
		{
			SkillManager.OnRetaliate(action, sourceMonster);
		}
		if (num > 0)
		{
			State.OnGetHit(false, isCritical);
		}
		// The cancel triggered by the poise flag takes precedence. Otherwise an enemy that this
		// hit took from above 0 health to 0 while it still had picked actions loses its retaliate
		// trigger, and the cancel hooks fire on the action's caster or on sourceMonster.
		if (flag && action != null)
		{
			action.OnCancelEnemyAction(this);
		}
		else if (currentHealth > 0 && CurrentHealth <= 0 && !BelongsToPlayer && AI.PickedActionList.Count > 0)
		{
			CombatTimeline.Instance.RemoveRetaliateTrigger(this);
			if (action != null)
			{
				action.OnCancelEnemyAction(this);
				action.Caster.SkillManager.OnCancelEnemy(this, action);
			}
			else
			{
				sourceMonster?.SkillManager.OnCancelEnemy(this, action);
			}
		}
		UpdateHealthBar();
		return damage.CeilToInt;
	}

	/// <summary>
	/// Only living monsters, or monsters being revived, are healed. Potions and heals outside the
	/// combat loop skip the healer's skill hooks.
	/// </summary>
	public void Heal(Monster sourceMonster, Referenceable source, CombinedStat healValue, bool playSFX = true, bool isCritical = false, bool isPotion = false)
	{
		if (!IsAethermancer && (CurrentHealth > 0 || State.IsGettingRevived))
		{
			healValue.Add(sourceMonster.Stats.HealBonus);
			healValue.Add(Stats.HealReceivedModifier);
			if (!isPotion && CombatController.Instance.State.IsCombatLoop && sourceMonster != null)
			{
				sourceMonster.SkillManager.OnHealTarget(this, source, healValue, isCritical);
			}
			SkillManager.OnGetHealed(healValue);
			Numbers.ShowNumber(healValue.ValueInt, isCritical, EDamageNumberType.Heal, source, false);
			// This is the missing health before the heal, passed to the worthiness tracker. For
			// example, with max 100, current 70 and a heal of 50, health becomes 100 and 30 is
			// passed.
			int num = MaxHealth - CurrentHealth;
			ModifyHealth(healValue.ValueInt);
			sourceMonster.Worthiness.OnHealMonster(this, healValue, num);
			if (!isPotion && CombatController.Instance.State.IsCombatLoop && sourceMonster != null)
			{
				sourceMonster.SkillManager.OnPostHealTarget(this, source, healValue, isCritical);
			}
			if (!CombatStateManager.Instance.IsPreview)
			{
				VFX.Play(Prefabs.Instance.VFXHeal, this);
				UpdateHealthBar();
			}
		}
	}

	/// <summary>
	/// The result is clamped to the range 0 to MaxHealth, so overheal and overkill are discarded.
	/// </summary>
	public void ModifyHealth(int healthDelta)
	{
		if (!IsAethermancer)
		{
			Stats.CurrentHealth += Mathf.RoundToInt(healthDelta);
			if (Stats.CurrentHealth > Stats.MaxHealth.ValueInt)
			{
				Stats.CurrentHealth = Stats.MaxHealth.ValueInt;
			}
			if (Stats.CurrentHealth < 0)
			{
				Stats.CurrentHealth = 0;
			}
		}
	}

	public void ModifyCorruption(int corruptionDelta, ECorruptionSource corruptionSource = ECorruptionSource.Any, bool triggerAnimation = false)
	{
		if (IsAethermancer)
		{
			return;
		}
		// Only combat corruption gains are reduced, and never below 0. For example, a delta of 5
		// with reduction 2 adds 3. Cleansing and other sources are applied in full.
		if (corruptionDelta > 0 && corruptionSource == ECorruptionSource.Combat)
		{
			corruptionDelta = Math.Max(0, corruptionDelta - Stats.CorruptionDamageReduction.ValueInt);
		}
		int currentCorruption = Stats.CurrentCorruption;
		Stats.CurrentCorruption += corruptionDelta;
		// On Normal difficulty the cap is MaxHealth times NormalCorruptionCap, truncated.
		// Otherwise the cap is MaxHealth - 1; for example, MaxHealth 100 caps corruption at 99.
		if (ExplorationController.Instance.Difficulty == EDifficulty.Normal)
		{
			Stats.CurrentCorruption = Mathf.Clamp(Stats.CurrentCorruption, 0, (int)((float)MaxHealth * GameplaySettings.Instance.NormalCorruptionCap));
		}
		else
		{
			Stats.CurrentCorruption = Mathf.Clamp(Stats.CurrentCorruption, 0, MaxHealth - 1);
		}
		UpdateHealthBar();
		// The amount shown is the change actually applied after clamping, not the requested delta,
		// and nothing is shown when the clamp absorbs it all.
		int num = Stats.CurrentCorruption - currentCorruption;
		Stats.Calculate(true);
		if (num != 0)
		{
			if (num > 0)
			{
				Numbers.ShowText(num.ToString(), EDamageNumberType.Corruption);
			}
			else
			{
				Numbers.ShowText(Loca.TEXT_FORMAT("{0} Corruption", num), EDamageNumberType.CleanseCorruption);
			}
		}
	}

	/// <summary>
	/// Bonuses are added, then the skill hooks run, then the shield is added up to half of
	/// MaxHealth rounded up. For example, MaxHealth 75 gives a limit of 38. The number shown is the
	/// value returned by AddUpToALimit.
	/// </summary>
	public void AddShield(Monster sourceMonster, Referenceable source, CombinedStat shield, bool playSFX = true)
	{
		if (!IsAethermancer)
		{
			shield.Add(sourceMonster.stats.ShieldBonus);
			shield.Add(Stats.ShieldReceivedModifier);
			sourceMonster.SkillManager.OnApplyShield(shield, this);
			SkillManager.OnReceiveShield(shield);
			int num = Stats.Shield.AddUpToALimit(shield, Mathf.CeilToInt(Stats.MaxHealth.Value / 2f));
			Numbers.ShowNumber(num, false, EDamageNumberType.Shield, source, false);
			if (!CombatStateManager.Instance.IsPreview)
			{
				VFX.Play(Prefabs.Instance.VFXShield, this);
				UpdateHealthBar();
			}
		}
	}

	/// <summary>
	/// Picks up to actionCount random non-default-attack actions and corrupts them, using
	/// corruptionAmountFreeAction for free actions. It then attaches a tinted champion VFX under
	/// the sprite.
	/// </summary>
	public void ApplyCorrupted(Monster source, int corruptionAmount, int corruptionAmountFreeAction, int actionCount, Color corruptionColor, EVariableResetType resetType = EVariableResetType.OnRoundStart)
	{
		// Sorting by a random key from 0 to 99 shuffles the list; equal keys keep their original
		// relative order.
		List<SkillInstance> list = SkillManager.Actions.OrderBy((SkillInstance x) => UnityEngine.Random.Range(0, 100)).ToList();
		for (int num = 0; num < list.Count; num++)
		{
			if (list[num].Action.IsActionType(EActionType.DefaultAttack))
			{
				list.RemoveAt(num);
				num--;
			}
		}
		list = list.Take(Math.Min(actionCount, skillManager.Actions.Count)).ToList();
		foreach (SkillInstance item in list)
		{
			item.Action.AddCorruptedToAction(item, source, source, item.Action.IsFreeAction() ? corruptionAmountFreeAction : corruptionAmount, corruptionColor, resetType);
		}
		ChampionVFX = UnityEngine.Object.Instantiate(CombatController.Instance.ChampionVfxPrefab, Sprite.transform);
		ChampionVFX.SetMonster(this);
		ChampionVFX.SetColor(corruptionColor);
	}

	/// <summary>
	/// Clears both stagger flags, ends any colour tween, and refills every stagger definition to
	/// its MaxHits. This requires EnemyMonsterHUD to be set.
	/// </summary>
	public void ResetPoise()
	{
		Turn.WasStaggered = false;
		Turn.SpentTurnStaggered = false;
		ColorTween.EndTween(base.gameObject, false, false);
		SkillManager.StaggerTypeCounter++;
		foreach (StaggerDefine stagger in SkillManager.Stagger)
		{
			stagger.Init(stagger.MaxHits);
		}
		EnemyMonsterHUD.EnemyMonsterHealthBar.PoiseView.Init(this);
	}

	/// <summary>
	/// AllMonsters excludes the aethermancer and summons, and Self matches only the source. On the
	/// source's team, Allies matches everyone, AlliedNonSummons and AlliedSummons filter by summon
	/// status, and the Other variants also exclude the source. For example, a summon on the
	/// source's team with AlliedNonSummons falls through to false. On the other team, only Enemies
	/// matches.
	/// </summary>
	public bool AffectedByAura(EAuraType auraType, Monster source)
	{
		switch (auraType)
		{
		case EAuraType.AllMonsters:
			return !IsAethermancer && !IsSummon;
		case EAuraType.Self:
			return source == this;
		default:
			if (BelongsToPlayer == source.BelongsToPlayer)
			{
				if (auraType != EAuraType.Self || !(source == this))
				{
					if (auraType != EAuraType.Allies)
					{
						if (auraType != EAuraType.AlliedNonSummons || IsSummon)
						{
							if (auraType != EAuraType.AlliedSummons || !IsSummon)
							{
								if (auraType != EAuraType.OtherAllies || !(source != this))
								{
									if (auraType == EAuraType.OtherAlliedNonSummons && source != this)
									{
										return !IsSummon;
									}
									return false;
								}
								return true;
							}
							return true;
						}
						return true;
					}
					return true;
				}
				return true;
			}
			if (auraType == EAuraType.Enemies)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Player monsters refresh both the HUD bar and the field bar when each exists; enemies refresh
	/// their HUD bar.
	/// </summary>
	public void UpdateHealthBar()
	{
		if (CombatStateManager.Instance.IsPreview)
		{
			return;
		}
		if (BelongsToPlayer)
		{
			if (PlayerMonsterHUD != null)
			{
				PlayerMonsterHUD.HealthBar.UpdateHealthBar();
			}
			if (PlayerMonsterFieldHealthBar != null)
			{
				PlayerMonsterFieldHealthBar.UpdateHealthBar();
			}
		}
		else if (EnemyMonsterHUD != null)
		{
			EnemyMonsterHUD.EnemyMonsterHealthBar.UpdateHealthBar();
		}
	}

	/// <summary>
	/// For example, the default 40x40 bounds with no offset and the transform at (100, 50) give a
	/// rect starting at (80, 30) with size 40x40.
	/// </summary>
	public virtual Rect GetBounds()
	{
		return new Rect(new Vector2(base.transform.position.x, base.transform.position.y) - Bounds / 2f + BoundsOffset, Bounds);
	}

	public Vector3 GetCenterPosition()
	{
		return base.transform.position;
	}

	public Vector3 GetVFXTargetPosition()
	{
		if (State.IsRedirectingAttack)
		{
			return State.RedirectTargetPos;
		}
		return GetCenterPosition();
	}

	/// <summary>
	/// The edge offsets are relative to the transform. With height 40 and offset 0, the top is +20
	/// and the bottom is -20 on y.
	/// </summary>
	public Vector3 GetTopOffset()
	{
		return new Vector3(0f, Bounds.y / 2f + BoundsOffset.y, 0f);
	}

	public Vector3 GetBottomOffset()
	{
		return new Vector3(0f, 0f - Bounds.y / 2f + BoundsOffset.y, 0f);
	}

	public Vector3 GetLeftOffset()
	{
		return new Vector3(0f - Bounds.x / 2f + BoundsOffset.x, 0f, 0f);
	}

	public Vector3 GetRightOffset()
	{
		return new Vector3(Bounds.x / 2f + BoundsOffset.x, 0f, 0f);
	}

	public Vector3 GetFocusPointOffset()
	{
		return FocusPoint.localPosition;
	}

	/// <summary>
	/// The given position is where the bottom edge should stand. For example, a bottom offset of
	/// -20 at y 0 puts the transform at y 20.
	/// </summary>
	public virtual void SetCombatPosition(Vector3 position)
	{
		CombatPos = position - GetBottomOffset();
		base.transform.position = CombatPos;
	}

	/// <summary>
	/// Group target types preview once with the aether HUD. Single-target types preview each
	/// candidate in turn, and only index 0 updates the aether HUD. Any other target type previews
	/// nothing.
	/// </summary>
	public void PreviewAction(SkillInstance actionInstance)
	{
		if (actionInstance.Action.TargetType == ETargetType.AllEnemies)
		{
			PreviewAction(actionInstance, CombatController.Instance.TargetEnemies, isTargetPreview: false, previewAetherHud: true);
		}
		else if (actionInstance.Action.TargetType == ETargetType.AllAllies)
		{
			PreviewAction(actionInstance, CombatController.Instance.TargetPlayerMonsters, isTargetPreview: false, previewAetherHud: true);
		}
		else if (actionInstance.Action.TargetType == ETargetType.AllMonsters)
		{
			PreviewAction(actionInstance, CombatController.Instance.TargetAllMonsters, isTargetPreview: false, previewAetherHud: true);
		}
		else if (actionInstance.Action.TargetType == ETargetType.SingleEnemy)
		{
			for (int i = 0; i < CombatController.Instance.Enemies.Count; i++)
			{
				PreviewAction(actionInstance, CombatController.Instance.Enemies[i], isTargetPreview: false, i == 0);
			}
		}
		else if (actionInstance.Action.TargetType == ETargetType.SingleAlly)
		{
			for (int j = 0; j < CombatController.Instance.PlayerMonsters.Count; j++)
			{
				PreviewAction(actionInstance, CombatController.Instance.PlayerMonsters[j], isTargetPreview: false, j == 0);
			}
		}
		else if (actionInstance.Action.TargetType == ETargetType.SelfOrOwner)
		{
			PreviewAction(actionInstance, this, isTargetPreview: false, previewAetherHud: true);
		}
	}

	/// <summary>
	/// IsPreview is true only while the action is set up and the timeline advances. The HUD preview
	/// and the cleanup after it run with IsPreview false, so health bars and VFX can update. The
	/// cleanup then restores every monster and summon and recalculates their stats, leaving this
	/// monster as CurrentMonster.
	/// </summary>
	public void PreviewAction(SkillInstance actionInstance, ITargetable target, bool isTargetPreview, bool previewAetherHud = false)
	{
		CombatController.Instance.StartPreview();
		CombatVariablesManager.Instance.StartPreview();
		CombatStateManager.Instance.PreviewActionInstance = actionInstance;
		CombatStateManager.Instance.PreviewAction = actionInstance.Action;
		CombatStateManager.Instance.IsPreview = true;
		StartPreviewAction(actionInstance, target, false);
		CombatTimeline.Instance.ProgressActionPreview();
		CombatStateManager.Instance.IsPreview = false;
		if (isTargetPreview)
		{
			CombatUIController.Instance.EnemyAetherHUD.PreviewAction();
			CombatUIController.Instance.PlayerAetherHUD.PreviewAction();
			foreach (Monster tempPlayerMonster in CombatController.Instance.TempPlayerMonsters)
			{
				bool selected = Utils.DoesTargetableContainMonster(target, tempPlayerMonster);
				tempPlayerMonster.PlayerMonsterFieldHealthBar.SetSelected(selected);
				tempPlayerMonster.PlayerMonsterFieldHealthBar.PreviewAction(selected);
			}
			foreach (Monster tempEnemy in CombatController.Instance.TempEnemies)
			{
				tempEnemy.EnemyMonsterHUD.PreviewAction(Utils.DoesTargetableContainMonster(target, tempEnemy), true);
			}
			foreach (Monster tempPlayerMonster2 in CombatController.Instance.TempPlayerMonsters)
			{
				tempPlayerMonster2.PlayerMonsterFieldHealthBar.AdjustSpaceToEnemyHealthbars();
			}
		}
		else
		{
			if (target is Monster monster)
			{
				if (monster.BelongsToPlayer)
				{
					monster.PlayerMonsterHUD.PreviewAction(false, true);
				}
				else
				{
					monster.EnemyMonsterHUD.PreviewAction(false, false);
				}
			}
			else if (target is MonsterList monsterList)
			{
				foreach (Monster previewMonster in monsterList.PreviewMonsters)
				{
					if (previewMonster.BelongsToPlayer)
					{
						previewMonster.PlayerMonsterHUD.PreviewAction(false, true);
					}
					else
					{
						previewMonster.EnemyMonsterHUD.PreviewAction(false, false);
					}
				}
			}
			if (previewAetherHud)
			{
				CombatUIController.Instance.PlayerAetherHUD.PreviewAction();
			}
		}
		CombatStateManager.Instance.PreviewAction = null;
		CombatVariablesManager.Instance.ClearPreviews();
		CombatTimeline.Instance.ClearTriggers();
		CombatController.Instance.EnemyAether.Aether.ClearPreview();
		CombatController.Instance.PlayerAether.Aether.ClearPreview();
		CombatController.Instance.ClearPreview();
		CombatController.Instance.CurrentMonster = this;
		foreach (Monster allMonster in CombatController.Instance.AllMonsters)
		{
			allMonster.ClearPreview();
		}
		foreach (Summon allSummon in CombatController.Instance.AllSummons)
		{
			allSummon.ClearPreview();
		}
		foreach (Monster allMonster2 in CombatController.Instance.AllMonsters)
		{
			allMonster2.Stats.Calculate(true);
		}
		foreach (Summon allSummon2 in CombatController.Instance.AllSummons)
		{
			allSummon2.Stats.Calculate(true);
		}
	}

	/// <summary>
	/// Every monster and summon is snapshotted before any aether is spent or the action is set up,
	/// so ClearPreview can undo everything the preview changes.
	/// </summary>
	public void StartPreviewAction(SkillInstance actionInstance, ITargetable target, bool isIrregularAction)
	{
		foreach (Monster allMonster in CombatController.Instance.AllMonsters)
		{
			allMonster.InitializePreview();
		}
		foreach (Summon allSummon in CombatController.Instance.AllSummons)
		{
			allSummon.InitializePreview();
		}
		if (actionInstance.GetActionCost().TotalCurrentAether > 0)
		{
			Aether aether = CombatController.Instance.GetAether(this).GetFinalAetherCost(actionInstance.GetActionCost());
			CombatController.Instance.GetAether(this).ConsumeAether(aether, this, actionInstance);
		}
		State.StartActionSetup(actionInstance, target);
	}

	public void InitializePreview()
	{
		Stats.InitializePreview();
		BuffManager.StartPreview();
		tempAttachedSummons.Clear();
		tempAttachedSummons.AddRange(AttachedSummons);
	}

	/// <summary>
	/// Restores AttachedSummons from the snapshot and empties the snapshot. It must follow
	/// InitializePreview, or the summon list ends up empty.
	/// </summary>
	public void ClearPreview()
	{
		SkillManager.ClearPreview();
		BuffManager.ClearPreview();
		Numbers.ClearPreview();
		Stats.ClearPreview();
		State.CleanupBeforeAction();
		State.IsPreviewDead = false;
		Turn.ClearPreview();
		AttachedSummons.Clear();
		AttachedSummons.AddRange(tempAttachedSummons);
		tempAttachedSummons.Clear();
		if (!BelongsToPlayer)
		{
			AI.ClearPreviewsActionsNotUseable();
		}
		if (ChampionVFX != null)
		{
			ChampionVFX.SetupChampionMaterial();
		}
	}

	public void OnRoundStartLate()
	{
		UpdateCorruptedActionVFX();
	}

	/// <summary>
	/// The champion VFX is destroyed only for player monsters that have no action with positive
	/// corruption left; enemies keep theirs.
	/// </summary>
	public void UpdateCorruptedActionVFX()
	{
		bool flag = false;
		foreach (SkillInstance action in SkillManager.Actions)
		{
			if (action.Corrupted.Value > 0f)
			{
				flag = true;
				break;
			}
		}
		if (!flag && BelongsToPlayer && ChampionVFX != null)
		{
			ChampionVFX.DisableVFX();
			UnityEngine.Object.Destroy(ChampionVFX.gameObject);
			ChampionVFX = null;
		}
	}
}
