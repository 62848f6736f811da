/*
 * Runs one combat from start to finish through a state machine. StartCombat enters Idle and
 * notifies every skill manager. Update then ticks the machine each frame while the game is in
 * combat: it advances timeline time in Idle, or only processes triggers while the current
 * monster's action allows. CheckMonsterDeath runs all death checks and then CheckEndCombat, which
 * picks LoseCombat or WinCombat. A win drains remaining triggers in EndCombatTriggers, computes
 * EXP, then goes from the victory banner to the post-combat menu, EndCombat and ClearCombat. A
 * loss goes from the defeat banner to the end-of-run menu.
 */
using UnityEngine;
using UnityEngine.Events;

public class CombatStateManager : MonoBehaviour
{
	/// <summary>
	/// Declaration order matters: CheckEndCombat compares state IDs with &gt;=, so
	/// EndCombatTriggers and CombatFinished must stay the last two values.
	/// </summary>
	public enum EState
	{
		StartCombat,
		Idle,
		MonsterTurn,
		MonsterJumpsBack,
		EndCombatTriggers,
		CombatFinished
	}

	private float enemyNoActionTimer;

	/// <summary>
	/// Filled by CalculateEXPGained for indexes 0 to Active.Count - 1, then replaced by the array
	/// AddEXPFromBoons returns, and handed to the post-combat menu.
	/// </summary>
	private int[] expGained = new int[3];

	public static CombatStateManager Instance => CombatController.Instance.State;

	public StateMachine<EState> State { get; protected set; }

	public bool WonEncounter { get; set; }

	/// <summary>
	/// True only in the three states where turns are taken, not during start or any ending state.
	/// </summary>
	public bool IsCombatLoop => State.IsStates(EState.Idle, EState.MonsterTurn, EState.MonsterJumpsBack);

	public bool CanShowVictory { get; set; }

	public bool IsPreview { get; set; }

	public BaseAction PreviewAction { get; set; }

	public SkillInstance PreviewActionInstance { get; set; }

	/// <summary>
	/// Yields the current monster's action only while it is unfinished; a finished action reads as
	/// null, like having none.
	/// </summary>
	public BaseAction CurrentAction
	{
		get
		{
			if (CombatController.Instance.CurrentMonster == null)
			{
				return null;
			}
			if (CombatController.Instance.CurrentMonster.State.CurrentAction == null)
			{
				return null;
			}
			if (CombatController.Instance.CurrentMonster.State.CurrentAction.IsFinished)
			{
				return null;
			}
			return CombatController.Instance.CurrentMonster.State.CurrentAction;
		}
	}

	private void Awake()
	{
		State = new StateMachine<EState>();
		CanShowVictory = true;
		// Only EndCombatTriggers gets an update handler here; State.Update calls it every frame
		// while that state is current.
		State.GetState(EState.EndCombatTriggers).UpdateFunction = EndCombatTriggersUpdate;
	}

	public void Update()
	{
		if (GameStateManager.Instance.IsCombat)
		{
			// The machine ticks before the state test, so a transition made this frame already
			// decides whether the timeline moves.
			State.Update();
			if (State.IsState(EState.Idle))
			{
				// Timeline time passes only in Idle; during a monster's turn, triggers are
				// processed at a fixed 10f rate instead, and only while the action permits it.
				CombatController.Instance.Timeline.ProgressTimeline(Time.deltaTime);
				enemyNoActionTimer = 0f;
			}
			else if (CurrentAction != null && CurrentAction.CanProcessTimelineTriggers())
			{
				CombatController.Instance.Timeline.UpdateTriggers(10f);
				enemyNoActionTimer = 0f;
			}
		}
	}

	public void StartCombat()
	{
		State.SetState(EState.Idle);
		for (int i = 0; i < CombatController.Instance.PlayerMonsters.Count; i++)
		{
			Monster monster = CombatController.Instance.PlayerMonsters[i];
			monster.SkillManager.OnCombatStart();
			monster.Worthiness.ClearPerCombatNumbers();
		}
		CombatController.Instance.Aethermancer.SkillManager.OnCombatStart();
		for (int j = 0; j < CombatController.Instance.Enemies.Count; j++)
		{
			CombatController.Instance.Enemies[j].SkillManager.OnCombatStart();
		}
		WwiseAudioController.Instance.StartCombatWwise();
	}

	public void MonsterFinishTurn(Monster monster)
	{
		// The jump-back lasts 0.3 seconds and then returns to Idle, which lets the timeline
		// advance again.
		State.SetState(EState.MonsterJumpsBack, 0.3f, EState.Idle);
	}

	public bool CheckMonsterDeath()
	{
		// Looping backward keeps indexes valid if a death check removes a monster from its list.
		for (int num = CombatController.Instance.PlayerMonsters.Count - 1; num >= 0; num--)
		{
			CombatController.Instance.PlayerMonsters[num].State.CheckDeath();
		}
		for (int num2 = CombatController.Instance.Enemies.Count - 1; num2 >= 0; num2--)
		{
			CombatController.Instance.Enemies[num2].State.CheckDeath();
		}
		for (int num3 = CombatController.Instance.AllSummons.Count - 1; num3 >= 0; num3--)
		{
			CombatController.Instance.AllSummons[num3].State.CheckDeath();
		}
		// In preview, death states are still updated but no win or loss is triggered.
		if (IsPreview)
		{
			return false;
		}
		return CheckEndCombat();
	}

	public bool CheckEndCombat()
	{
		// Once the ending has begun, this returns false, so later death checks cannot start a
		// second win or loss.
		if (State.CurrentState.ID >= EState.EndCombatTriggers)
		{
			return false;
		}
		// A side counts as beaten when every member is a summon; an empty list also counts. The
		// player side is tested first, so if both sides hold only summons, the result is a loss.
		bool flag = true;
		bool flag2;
		foreach (Monster playerMonster in CombatController.Instance.PlayerMonsters)
		{
			if (!playerMonster.IsSummon)
			{
				flag = false;
				break;
			}
		}
		if (flag)
		{
			LoseCombat();
			return true;
		}
		flag2 = true;
		foreach (Monster enemy in CombatController.Instance.Enemies)
		{
			if (!enemy.IsSummon)
			{
				flag2 = false;
				break;
			}
		}
		if (flag2)
		{
			WinCombat();
			return true;
		}
		return false;
	}

	private void WinCombat()
	{
		WonEncounter = true;
		ExplorationController.Instance.TotalCombatsWonThisRun++;
		// With timeToEnd at 0, each EndCombat delay is 0 * 0.2 = 0 seconds.
		int timeToEnd = 0;
		State.SetState(EState.EndCombatTriggers);
		DataTracker.Instance.OnEncounterCompleted(true, CombatController.Instance.DeadEnemies);
		CombatTimeline.Instance.ClearTriggers();
		foreach (Monster playerMonster in CombatController.Instance.PlayerMonsters)
		{
			playerMonster.State.EndCombat((float)timeToEnd * 0.2f);
		}
		CombatController.Instance.Aethermancer.State.EndCombat((float)timeToEnd * 0.2f);
	}

	private void EndCombatTriggersUpdate()
	{
		// While triggers remain, the timeline keeps running so they resolve. The finishing block
		// runs once, because it leaves this state.
		if (CombatTimeline.Instance.TriggerStack.Count == 0)
		{
			RemoveSummonedMonsters();
			WwiseAudioController.Instance.SetWwiseMusicState(E_WwiseMusicState.CombatVictory);
			CombatTimeline.Instance.EndCombat();
			CalculateEXPGained();
			CombatUIController.Instance.EndCombat();
			// After 1 second in CombatFinished, ShowVictoryMessage is called.
			State.SetState(EState.CombatFinished, 1f, ShowVictoryMessage);
		}
		else
		{
			CombatController.Instance.Timeline.ProgressTimeline(Time.deltaTime);
		}
	}

	private void RemoveSummonedMonsters()
	{
		// Walks backward because RemoveAt shifts the later entries.
		for (int num = MonsterManager.Instance.Summons.Count - 1; num >= 0; num--)
		{
			MonsterManager.Instance.Summons[num].gameObject.SetActive(value: false);
			MonsterManager.Instance.Summons.RemoveAt(num);
		}
	}

	private void ShowVictoryMessage()
	{
		// Without the banner, the post-combat menu never opens on this path; only the combat
		// recorder, if present, is told combat ended.
		if (CanShowVictory)
		{
			CombatUIController.Instance.BigTextBannerVictory.Open(Loca.TEXT("Victory!"), ShowPostCombatMenu, 0f);
		}
		else if ((bool)CombatRecorder.Instance)
		{
			CombatRecorder.Instance.EndCombat();
		}
	}

	private void ShowPostCombatMenu()
	{
		if (CombatController.Instance.CurrentEncounter.IsDeityEncounter)
		{
			DataTracker.Instance.OnRunFinished(true);
			SaveFileManager.instance.Data.DidWin = true;
			// Max keeps the highest unlock: at Difficulty 2 this unlocks 3, but an existing 5
			// stays 5.
			ProgressManager.Instance.UnlockedDifficulty = Mathf.Max(ProgressManager.Instance.UnlockedDifficulty, (int)(ExplorationController.Instance.Difficulty + 1));
			WwiseAudioController.Instance.EndCombatWwise();
			// A deity win opens the menu with 0 EXP and leads to the end-of-run menu instead of
			// EndCombat.
			UIController.Instance.PostCombatMenu.Open(0, delegate
			{
				UIController.Instance.OpenEndOfRunMenu(SaveFileManager.instance.Data, GameController.Instance.ReturnToPilgrimsRest);
			});
		}
		else
		{
			WwiseAudioController.Instance.EndCombatWwise();
			UIController.Instance.PostCombatMenu.Open(expGained, EndCombat);
		}
	}

	private void EndCombat()
	{
		WwiseAudioController.Instance.StartExploration(ExplorationController.Instance.CurrentArea, false);
		GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InExploration);
		// Listeners get WonEncounter, which is true on the win path that leads here.
		CombatController.Instance.CurrentEncounter.OnCombatFinished.Invoke(WonEncounter);
		if (CombatController.Instance.CombatModifiers != null)
		{
			foreach (CombatModifier combatModifier in CombatController.Instance.CombatModifiers)
			{
				combatModifier.EndOfCombatResetTrigger();
			}
		}
		foreach (Monster allMonster in CombatController.Instance.AllMonsters)
		{
			allMonster.SkillManager.OnCombatEnd();
		}
		ClearCombat();
	}

	/// <summary>
	/// Passing false skips the finished-encounter count and forwards false to CleanupCombatData.
	/// </summary>
	public void ClearCombat(bool finishingEncounter = true)
	{
		CombatController.Instance.PlayerAether.Clear();
		CombatController.Instance.EnemyAether.Clear();
		CombatUIController.Instance.PlayerAetherHUD.Clear();
		CombatUIController.Instance.EnemyAetherHUD.Clear();
		CombatController.Instance.BlitzedMonster = null;
		if (finishingEncounter)
		{
			GameStateManager.Instance.FinishedEncounterCount++;
		}
		CombatTimeline.Instance.EndCombat();
		CombatController.Instance.CleanupCombatData(finishingEncounter);
		CombatVariablesManager.Instance.OnCombatEnd();
		CombatUIController.Instance.BigTextBannerVictory.Cancel();
		CombatUIController.Instance.BigTextBannerDefeat.Cancel();
	}

	public void LoseCombat()
	{
		WonEncounter = false;
		// Unlike a win, the loss jumps straight to CombatFinished and fires
		// OnCombatFinished(false) at once.
		State.SetState(EState.CombatFinished);
		CombatController.Instance.CurrentEncounter.OnCombatFinished.Invoke(false);
		CombatTimeline.Instance.EndCombat();
		// Both living and dead enemies are reported.
		DataTracker.Instance.OnEncounterCompleted(false, CombatController.Instance.Enemies);
		DataTracker.Instance.OnEncounterCompleted(false, CombatController.Instance.DeadEnemies);
		CombatUIController.Instance.EndCombat();
		// The banner opens after TimeBeforeDefeatBanner and then calls LoseCombatMessageCompleted.
		CombatUIController.Instance.BigTextBannerDefeat.Open(Loca.TEXT("Defeat"), LoseCombatMessageCompleted, CombatUIController.Instance.TimeBeforeDefeatBanner);
	}

	private void LoseCombatMessageCompleted()
	{
		SaveFileManager.instance.Data.DidWin = false;
		CombatMenu.Instance.Close();
		UIController.Instance.SetCombatUIVisibility(visible: false);
		UIController.Instance.OpenEndOfRunMenu(SaveFileManager.instance.Data, StopAllCoroutinesThenReturnToPilgrimsRest);
	}

	private void StopAllCoroutinesThenReturnToPilgrimsRest()
	{
		DataTracker.Instance.OnRunFinished(false);
		DeathAnimator.Instance.StopAllCoroutines();
		DeathAnimator.Instance.ClearEffects();
		CameraController.Instance.StopAllCoroutines();
		GameController.Instance.ReturnToPilgrimsRest();
	}

	private void CalculateEXPGained()
	{
		// The base is BiomeTier. A Champion adds 1 plus the bonus, so tier 2 with bonus 0 gives 3.
		// A Deity replaces the base with 6 plus the bonus.
		int num = GameStateManager.Instance.BiomeTier;
		if (CombatController.Instance.CurrentEncounter.EncounterType == MonsterEncounter.EEncounterType.Champion)
		{
			num += 1 + MonsterManager.Instance.AethermancerMonster.SkillManager.GetBonusEXPAfterBoss();
		}
		else if (CombatController.Instance.CurrentEncounter.EncounterType == MonsterEncounter.EEncounterType.Deity)
		{
			num = 6 + MonsterManager.Instance.AethermancerMonster.SkillManager.GetBonusEXPAfterBoss();
		}
		// Every active slot gets the same value before boons adjust it.
		for (int i = 0; i < MonsterManager.Instance.Active.Count; i++)
		{
			expGained[i] = num;
		}
		expGained = ExplorationController.Instance.AddEXPFromBoons(expGained);
	}
}
