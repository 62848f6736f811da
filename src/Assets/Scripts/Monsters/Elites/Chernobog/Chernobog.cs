/*
 * Boss monster whose two arms are separate enemy monsters spawned beside it. Each SetUp method
 * destroys any existing arm, instantiates a new one from its prefab, links it back to this body
 * and its animator, registers it with the combat controller and places it at a fixed offset.
 * RespawnOneArmIfPossible respawns one missing arm chosen at random. Transformation teaches extra
 * traits, marks the body as transformed so arms spawned later learn the display trait, and rerolls
 * poise. Poise rerolls hand the body and both arms distinct elements from a shared pool of four.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Chernobog : Monster
{
    [Header("References")]
    [SerializeField]
    private Monster FrontArmPrefab;
    [SerializeField]
    private Monster BackArmPrefab;
    [SerializeField]
    private Trait SignatureTrait;
    [SerializeField]
    private Trait WingTrait;
    [SerializeField]
    private Trait ArmDisplayTrait;
    /// <summary>
    /// Transformation learns these in order, after the signature and wing traits.
    /// </summary>
    public List<Trait> TraitsToLearnOnTransformation;
    [Space] 
    public SpriteRenderer WingsSprite;
    
    
    
    public SpriteRenderer FrontArmSprite;
    public SpriteRenderer BackArmSprite;

    [FormerlySerializedAs("RightArmOffset")]
    [Header("Settings")]
    public Vector3 FrontArmOffset;
    [FormerlySerializedAs("LeftArmOffset")] public Vector3 BackArmOffset;
    public Vector3 TopCorruptedMonsterPosition;
    public Vector3 BotCorruptedMonsterPosition;
    
    public ChernobogArm FrontArm { get; set; }
    public ChernobogArm BackArm { get; set; }
    public Monster TopCorruptedMonster { get; set; }
    public Monster BotCorruptedMonster { get; set; }
    public bool IsTransformed { get; private set; }
    
    /// <summary>
    /// Set once an arm has been spawned; IsArmStaggered uses these flags to tell a never-spawned
    /// arm from one that is gone.
    /// </summary>
    private bool wasFrontArmSetupAlready;
    private bool wasBackArmSetupAlready;
    
    public void InitializeBothArms(bool callComatStart = false)
    {
        SetUpFrontArm(callComatStart);
        SetUpBackArm(callComatStart);
    }

    public void RespawnOneArmIfPossible(bool callCombatStart = false)
    {
        // Each flag is true while its arm reference is set, so only arms whose reference is null
        // are candidates; with both arms present nothing happens.
        bool isFirstDestroyed = FrontArm != null;
        bool isSecondDestroyed = BackArm != null;
        
        List<System.Action<bool>> availableActions = new List<System.Action<bool>>();
        
        if (!isFirstDestroyed)
            availableActions.Add(SetUpFrontArm);
        
        if (!isSecondDestroyed)
            availableActions.Add(SetUpBackArm);

        if (availableActions.Count > 0)
        {
            // With both arms missing, each has an even chance of being the one respawned.
            int randomIndex = Random.Range(0, availableActions.Count);
            availableActions[randomIndex].Invoke(callCombatStart);
        }

        return;
    }

    public bool IsArmStaggered(bool isFrontArm)
    {
        // True while the arm exists or before it was first spawned; false only for an arm that was
        // spawned and whose reference is now null.
        if (isFrontArm) return FrontArm != null || !wasFrontArmSetupAlready;

        else return BackArm != null || !wasBackArmSetupAlready;
    }
    
    
    public override void SetMonsterOrientation(int orientation)
    {
        base.SetMonsterOrientation(orientation);

        // The wing and arm sprites mirror the body when it faces direction -1.
        WingsSprite.flipX = MonsterDirection == -1;
        FrontArmSprite.flipX = MonsterDirection == -1;
        BackArmSprite.flipX = MonsterDirection == -1;
    }


    public void SetUpFrontArm(bool callCombatStart = false)
    {
        // The current arm is taken out of the enemy list and destroyed before its replacement, so
        // only one front arm is registered at a time.
        if (FrontArm != null)
        {
            CombatController.Instance.RemoveEnemy(FrontArm);
            Destroy(FrontArm.gameObject);
        }
        
        FrontArm = Instantiate(FrontArmPrefab.gameObject).GetComponent<ChernobogArm>();
        FrontArm.Chernobog = this;
        FrontArm.IsFrontArm = true;
        // The arm goes into both combat lists before InitMonster, with this monster as its visual
        // body and the body's animator linked to the arm's animator.
        CombatController.Instance.Enemies.Add(FrontArm);
        CombatController.Instance.AllMonsters.Add(FrontArm);

        ((MonsterAnimatorChernobogArm)FrontArm.Animator).ChernobogAnimator = (MonsterAnimatorChernobog)Animator;
        FrontArm.State.VisualBodyOfThisMonster = this;
        
        CombatController.Instance.InitMonster(FrontArm, -1, 0, false);

        // The arm is placed relative to the body's position at the moment of spawning.
        FrontArm.SetCombatPosition(transform.position + FrontArmOffset);
        wasFrontArmSetupAlready = true;
        
        // Arms spawned after Transformation get the display trait at once.
        if (IsTransformed)
        {
            FrontArm.SkillManager.LearnSkill(ArmDisplayTrait, false, 0);
        }

        // Pass true when spawning mid-combat, so the arm's skills still get their combat-start
        // hook.
        if (callCombatStart)
        {
            FrontArm.SkillManager.OnCombatStart();
        }
    }
    
    /// <summary>
    /// Mirror of SetUpFrontArm for the back arm, using BackArmOffset.
    /// </summary>
    public void SetUpBackArm(bool callCombatStart = false)
    {
        if (BackArm != null)
        {
            CombatController.Instance.RemoveEnemy(BackArm);
            Destroy(BackArm.gameObject);
        }
        
        BackArm = Instantiate(BackArmPrefab.gameObject).GetComponent<ChernobogArm>();
        BackArm.Chernobog = this;
        BackArm.IsFrontArm = false;
        CombatController.Instance.Enemies.Add(BackArm);
        CombatController.Instance.AllMonsters.Add(BackArm);

        ((MonsterAnimatorChernobogArm)BackArm.Animator).ChernobogAnimator = (MonsterAnimatorChernobog)Animator;
        BackArm.State.VisualBodyOfThisMonster = this;
        
        CombatController.Instance.InitMonster(BackArm, -1, 0, false);
        BackArm.SetCombatPosition(transform.position + BackArmOffset);
        wasBackArmSetupAlready = true;

        if (IsTransformed)
        {
            BackArm.SkillManager.LearnSkill(ArmDisplayTrait, false, 0);
        }
        
        if (callCombatStart)
        {
            BackArm.SkillManager.OnCombatStart();
        }
    }

    public void RandomisePoiseForArmsAndChernobog()
    {
        // One list is shared by all three calls and each assignment removes its element, so the
        // body and the arms end with different elements. A null or staggered monster keeps its
        // poise and uses up no element.
        List<EElement> availableElements = new List<EElement>{EElement.Fire, EElement.Earth, EElement.Wind, EElement.Water}; 

        RandomisePoise(this, availableElements);
        RandomisePoise(FrontArm, availableElements);
        RandomisePoise(BackArm, availableElements);
    }

    private void RandomisePoise(Monster monster, List<EElement> availableElements)
    {
        if (monster == null || monster.Turn.WasStaggered) return;

        // Starts at a random element and steps forward cyclically past any the monster already
        // has: with 4 elements, a start at 3 and element 3 already held, the next try is (3 + 1) %
        // 4 = 0.
        int randomPoiseIndex = Random.Range(0, availableElements.Count);
        
        for (int j = 0; j < availableElements.Count; j++)
        {
            if (CurrentlyHasPoise(monster, availableElements[randomPoiseIndex]))
            {
                randomPoiseIndex = (randomPoiseIndex + 1) % availableElements.Count;
                continue;
            }

            SetPoise(monster, availableElements[randomPoiseIndex]);
            availableElements.RemoveAt(randomPoiseIndex);
            return;
        }
        
        // Reached only when the monster already holds every remaining element; its poise then
        // stays unchanged.
        Debug.LogError("No element available to assign has been found: " + monster.Name);
    }

    private bool CurrentlyHasPoise(Monster monster, EElement element)
    {
        foreach (StaggerDefine staggerDefine in monster.SkillManager.Stagger)
        {
            if (staggerDefine.Element == element)
            {
                return true;
            }
        }

        return false;
    }

    private void SetPoise(Monster monster, EElement element)
    {
        foreach (StaggerDefine staggerDefine in monster.SkillManager.Stagger)
        {
            // Entries with no hits left are skipped, so only active stagger entries change
            // element, and the health bar is then refreshed.
            if (staggerDefine.Hits <= 0) continue;
            staggerDefine.Element = element;
        }
        monster.UpdateHealthBar();
    }

    public void Transformation()
    {
        // Set before the traits are learned, so every arm spawned from here on learns the display
        // trait.
        IsTransformed = true;
        // The signature trait's instance is stored on the skill manager.
        SkillManager.SignatureTraitInstance = SkillManager.LearnSkill(SignatureTrait, false, 0);
        SkillManager.LearnSkill(WingTrait, false, 0);

        foreach (var trait in TraitsToLearnOnTransformation)
        {
            SkillManager.LearnSkill(trait, false, -1);
        }
        
        // The reset runs before the reroll, so new elements are picked against the reset poise.
        ResetPoise();
        RandomisePoiseForArmsAndChernobog();
    }

    public List<SkillInstance> CorruptedActionsOriginalVersions = new List<SkillInstance>();
}
