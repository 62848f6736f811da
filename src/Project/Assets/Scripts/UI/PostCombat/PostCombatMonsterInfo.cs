/*
 * Shows one party member's post-combat results: name, sprite, a worthiness view, a level-up view
 * and a worthiness detail menu. PostCombatMenu calls SetUpUIs to bind a monster and store the xp
 * and worthiness amounts, later calls StartBarFill to animate one of the two views with those
 * amounts, and calls DisableMonsterInfo to empty the slot. The panel's position depends on how
 * many monsters are shown.
 */
using TMPro;
using UnityEngine;

public class PostCombatMonsterInfo : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject UnSelectedBackground;
    public GameObject SelectedBackground;
    public TextMeshPro Name;
    public SpriteAnim MonsterSprite;
    public WorthinessUI WorthinessUI;
    public WorthinessDetailMenu WorthinessDetailMenu;
    public LevelUpUI LevelUpUI;

    public Vector3 PositionWhenAlone;
    public Vector3 PositionWithOnlyTwoMonsters;
    /// <summary>
    /// The local position captured in Awake, used as the layout when three monsters are shown.
    /// </summary>
    private Vector3 startingPosition;

    public UIOpeningAnim SelectionAnim;

    private int xpGained;
    private int totalWorthinessGained;

    /// <summary>
    /// Null after DisableMonsterInfo; PostCombatMenu treats a null monster as an empty slot.
    /// </summary>
    public Monster monster { get; private set; }

    private void Awake()
    {

        startingPosition = transform.localPosition;


        LevelUpUI.gameObject.SetActive(true);
        WorthinessUI.gameObject.SetActive(true);
        WorthinessDetailMenu.gameObject.SetActive(true);


    }






    /// <summary>
    /// The state decides which view is visible: WorthinessUI or LevelUpUI shows that view, and any
    /// other state hides both. xpGain and totalWorthiness are only stored here and are used later
    /// by StartBarFill.
    /// </summary>
    public void SetUpUIs(Monster monster, int xpGain, int totalWorthiness, int totalMonsterCount, PostCombatMenu.EPostCombatMenuState currentState)
    {
        this.monster = monster;

        Name.text = monster.GetName();

        MonsterSprite.Play(monster.Animator.CombatIdle);

        WorthinessUI.SetUp(monster);
        LevelUpUI.SetUp(monster);

        ShiftedMonsterDisplay.SetupForSprite(MonsterSprite.gameObject, monster,
            ShiftedMonsterDisplay.ESpriteType.Battle, EMonsterShift.Auto);


        xpGained = xpGain;
        totalWorthinessGained = totalWorthiness;
        AdjustPositions(totalMonsterCount);


        UnSelectedBackground.SetActive(true);
        SelectedBackground.SetActive(false);
        WorthinessUI.gameObject.SetActive(currentState == PostCombatMenu.EPostCombatMenuState.WorthinessUI);
        LevelUpUI.gameObject.SetActive(currentState == PostCombatMenu.EPostCombatMenuState.LevelUpUI);
    }

    public void DisableMonsterInfo()
    {
        gameObject.SetActive(false);
        monster = null;
    }



    /// <summary>
    /// One monster gives PositionWhenAlone, two give PositionWithOnlyTwoMonsters, and three or any
    /// other count give the position captured in Awake.
    /// </summary>
    public void AdjustPositions(int totalMonsterCount)
    {
        transform.localPosition =
            totalMonsterCount == 1 ? PositionWhenAlone :
            totalMonsterCount == 2 ? PositionWithOnlyTwoMonsters :
            startingPosition;
    }


    public void StartBarFill(bool showWorthiness)
    {
        WorthinessUI.gameObject.SetActive(showWorthiness);
        LevelUpUI.gameObject.SetActive(!showWorthiness);

        // The coroutine runs on this component, so deactivating the panel stops the animation.
        StartCoroutine(showWorthiness ? WorthinessUI.LevelUpAnimation(totalWorthinessGained, 0, false) : LevelUpUI.LevelUpAnimation(xpGained));
    }

    public void SetBackground(bool selected)
    {
        // SelectionAnim plays only when selecting, not when deselecting.
        if (selected)
            SelectionAnim.Open();
        SelectedBackground.SetActive(selected);
        UnSelectedBackground.SetActive(!selected);
    }
}
