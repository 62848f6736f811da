/*
 * Leaves the current area through this interactable: interacting locks the player and camera, then
 * either changes scene at once or begins a new run. A run start passes through optional difficulty
 * selection, resets run state and run save data, and opens the monster shrine. A pick records a
 * statistic and plays the start animation, while cancelling unlocks the player again. The scene
 * change loads the tutorial, the next exploration area or Pilgrim's Rest.
 */
using System;
using UnityEngine;
using System.Linq;
// ReSharper disable Unity.PerformanceCriticalCodeCameraMain
// ReSharper disable InconsistentNaming

public class NextAreaInteractable : Interactable
{
	public enum Headliner { RestSite = 0, PilgrimsRest = 1, StartRun = 3, Nothing = 2 }
	public Headliner HeadlinerText = Headliner.Nothing;
    public bool forceStartNextArea = false;

    public bool PlayAnimationBeforeSceneChange;
    [DrawIf("PlayAnimationBeforeSceneChange", true, DrawIfAttribute.DisablingType.DontDraw)]
    public PlayerAnimator.EAnim Animation;
    public bool StartTutorial;

    public bool CHEAT_SKIP_MONSTER_SELECTION;
    private bool skipStartOfRunAnimation;


    protected override void StartInteraction()
	{
		CameraController.Instance.CameraTargetGroup.SetLocked(true);
		PlayerMovementController.Instance.StopMovement(true, true, GetInteractablePosition() - PlayerMovementController.Instance.transform.position);
		PlayerMovementController.Instance.LockPlayer(true);

		PlayerInteractionController.Instance.RemoveAvailableInteractable(this);
		GameStateManager.Instance.RemoveStateLayer(PlayerMovementController.Instance);

        if (PlayAnimationBeforeSceneChange)
        {
	        // This path adds the first entry of the game's active monster list and plays the start
	        // animation directly, so StartRun's difficulty, reset and save deletion never run.
	        if (CHEAT_SKIP_MONSTER_SELECTION)
	        {
				MonsterManager.Instance.AddActiveMonster(GameController.Instance.ActiveMonsterList[0]);
				StartRunAnimation();
				return;
	        }

            if (ProgressManager.Instance.UnlockedDifficulty > 0)
            {
	            UIController.Instance.SetDifficultySelectVisibility(true, DifficultySelected);
            }
            else
            {
	            //Start run with normal difficulty
	            StartRun(EDifficulty.Normal);
            }
        }
        else StartSceneChange();
    }

    public void DifficultySelected(EDifficulty difficulty)
    {
	    // Any value ordered below Novice is taken as the selection being cancelled.
	    if(difficulty >= EDifficulty.Novice)
	    {
			StartRun(difficulty);
	    }
	    else
	    {
		    CancelRunStart();
	    }
    }
    public void StartRun(EDifficulty difficulty,bool skipStartOfRunAnimation = false)
    {
	    ExplorationController.Instance.Difficulty = difficulty;

	    MonsterManager.Instance.Active.Clear();
	    this.skipStartOfRunAnimation = skipStartOfRunAnimation;
	    
	    ExplorationController.Instance.CleanupLootdropData();

	    // Run data is deleted before the shrine opens, so a start cancelled at the shrine still
	    // leaves the previous run's save deleted.
	    SaveFileManager.instance.DeleteRunDataSaveAndLoad();

	    MonsterManager.Instance.InitializeMonsterManager();

	    UIController.Instance.SetMonsterShrineVisibility(true, EShrineState.RunStartSelection, 0, OnMonsterShrineOptionSelected, CancelRunStart, null);
    }

	/// <summary>
	/// Active.First() throws if no monster is active, so this must only run after the shrine has
	/// added one.
	/// </summary>
	private void OnMonsterShrineOptionSelected()
	{
		//increase monster revived statistic
		StatisticsManager.Instance.IncreaseStatistic(EStatistic.MonstersRevived, MonsterManager.Instance.Active.First().ID);
		ProgressManager.Instance.StartRun();
		StartRunAnimation();
	}

	public void CancelRunStart()
	{
		//unlock player
		PlayerMovementController.Instance.LockPlayer(false);
		CameraController.Instance.CameraTargetGroup.SetLocked(false);

		//re-add this to the list of available interactables
		PlayerInteractionController.Instance.RemoveAvailableInteractable(this);
		PlayerInteractionController.Instance.AddAvailableInteractible(this);
	}


	public void StartRunAnimation()
	{
		// Skipping changes scene right away; the base state is set to InTransition in both
		// branches.
		if (skipStartOfRunAnimation)
		{
			StartSceneChange();
			GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InTransition);
			return;
		}

		PlayerAnimator.Instance.Play(Animation, PlayerMovementController.EDirection.Top, 0.0f, 1);
		// The timer lasts one clip length, so the scene change begins as the clip finishes; the
		// timer is attached to this gameObject.
		Timer.StartTimer(gameObject, PlayerAnimator.Instance.GetAnimationClip(Animation, 1.0f).length, StartSceneChange);
		GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InTransition);
	}

	private void StartSceneChange()
	{
		CameraController.Instance.CameraTargetGroup.SetLocked(false);
		if(StartTutorial)
		{
            ExplorationController.Instance.CurrentArea = EArea.Tutorial; // prevent Celestial Spire from calling LevelGenerator
            SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.TutorialScene, ESceneType.Tutorial, false, true, ELoadingScreenTransitionType.Default, ExplorationController.Instance.StartTutorialArea);			
        }

		EArea nextArea = SceneLoader.Instance.GetNextArea(ExplorationController.Instance.CurrentArea);
		if (SceneLoader.Instance.AreaOrder.Contains(nextArea))
        {
			// From Tutorial or PilgrimsRest the first area is started unless forceStartNextArea is
			// set; from any other area the next one is.
			SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.ExplorationScene, ESceneType.Exploration, false, true, ELoadingScreenTransitionType.Default, (ExplorationController.Instance.CurrentArea == EArea.Tutorial || ExplorationController.Instance.CurrentArea == EArea.PilgrimsRest) && !forceStartNextArea ? ExplorationController.Instance.StartFirstArea : ExplorationController.Instance.StartNextArea);
		}
		else
		{
			// An area missing from AreaOrder falls back to loading Pilgrim's Rest with no
			// completion callback.
			SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.PilgrimsRest, ESceneType.PilgrimsRest, true, true, ELoadingScreenTransitionType.Default, null);
		}
	}

	/// <summary>
	/// Repeats StartInteraction's difficulty branch without locking the player or camera or
	/// removing this interactable.
	/// </summary>
	public void ForceStartInteraction()
	{
        if (ProgressManager.Instance.UnlockedDifficulty > 0)
        {
            UIController.Instance.SetDifficultySelectVisibility(true, DifficultySelected);
        }
        else
        {
            //Start run with normal difficulty
            StartRun(EDifficulty.Normal);
        }
	}



	public override string InteractionText()
	{
		// An enum value outside the four named ones returns a fixed string that is not passed
		// through Loca.
		return HeadlinerText switch
		{
			Headliner.Nothing => Loca.TEXT(""),
			Headliner.PilgrimsRest => Loca.TEXT("Return to Pilgrim's Rest"),
			Headliner.RestSite => Loca.TEXT("Advance to next Area"),
			Headliner.StartRun => Loca.TEXT("Start Run"),
			_ => "How the Ja moin did you get here"
		};
	}

	// no permanent data about this object. Make a mockup
	public override void LoadInteraction(SerializableInteractable loadedData) { }

	public override void SaveInteraction(GameData data)
	{
		SerializableInteractable mockup = new SerializableInteractable();
		data.Interactables.BasicInteractables.Add(mockup);
	}
}
