/*
 * Computes world positions for monsters and summons in combat. Each lookup first calls
 * SelectPlacementScenario, which rebuilds the private slot arrays from the current non-summon
 * count on each side and the recording or manual flags. The lookup then takes the slot offset by
 * index, adds CombatController.Instance.CenterPosition and mirrors x when CombatOrientation is 1.
 * Because the arrays are rewritten on every call, results depend on the live roster at call time.
 */
using UnityEngine;

public class CombatPlacements : MonoBehaviour
{
    public enum EMonsterPosition
    {
        Top,
        Mid,
        Bottom,
    }

    public static Vector3 SortingOffset = new Vector3(0, 0, 10);

    #region Placement
    [Header("Aethermancer")]
    public Vector3 AethermancerPosition;

    [Header("Player Monsters")]
    public Vector3 PlayerTopPosition = new Vector3(-184f, 24f, 2f);
    public Vector3 PlayerFrontPosition = new Vector3(-145f, -42f, 1f);
    public Vector3 PlayerBottomPosition = new Vector3(-220f, -80f, 0f);
    public Vector3 PlayerBackPosition = new Vector3(-273f, -80f, 1f);

    [Header("Player Summons")]
    public Vector3 PlayerSummonTopPosition = new Vector3(-118f, -36f, -36f);
    public Vector3 PlayerSummonMiddlePosition = new Vector3(-78f, -22f, 22f);
    public Vector3 PlayerSummonBottomPosition = new Vector3(-207f, -57f, 57f);
    /// <summary>
    /// Multiplied by the summon's line index; a selected summon spreads wider than a deselected
    /// one.
    /// </summary>
    public Vector3 PlayerSummonOffsetPerSummonSelected = new Vector3(35f, 0f, 0f);
    public Vector3 PlayerSummonOffsetPerSummonDeSelected = new Vector3(5f, 3f, 2f);

    [Header("Enemy Monsters")]
    public Vector3 EnemySinglePosition = new Vector3(143f, -59f, 0f);
    public Vector3 EnemyTopPosition = new Vector3(184f, 600f, +2f);
    public Vector3 EnemyFrontPosition = new Vector3(145f, -42f, 1f);
    public Vector3 EnemyBottomPosition = new Vector3(260f, -80f, 0f);
    public Vector3 EnemyBackPosition = new Vector3(257f, -33f, 1f);

    [Header("Enemy Summons")]
    public Vector3 EnemySummonTopPosition = new Vector3(79f, 7f, 2f);
    public Vector3 EnemySummonMiddlePosition = new Vector3(65f, -35f, 1f);
    public Vector3 EnemySummonBottomPosition = new Vector3(79f, -88f, 0f);
    public Vector3 EnemySummonOffsetPerSummon = new Vector3(16f, 0f, 0f);

    [Header("Recording Positions")]
    public Vector3 PlayerRecordingPosition = new Vector3(-145f, -42f, 1f);
    public Vector3 EnemyRecordingPosition = new Vector3(143f, -59f, 0f);

    /// <summary>
    /// Rewritten by SelectPlacementScenario before each lookup, sized by the current layout, so an
    /// index must stay below its length.
    /// </summary>
    private Vector3[] positionsPlayerMonsters;
    private Vector3[] positionsPlayerSummons;
    private Vector3[] positionsEnemyMonsters;
    private Vector3[] positionsEnemySummons;
    #endregion

    #region Functions

    public Vector3 GetMonsterPosition(Monster monster, int index, bool useRecordingPosition = false, bool useManualPosition = false)
    {
        // Index 4 or more always yields Vector3.zero, as does index 3 for player monsters or in
        // manual mode. Only enemies in the automatic layout can use a fourth slot.
        if (index >= 4 || (index >= 3 && (monster.BelongsToPlayer || useManualPosition))) return Vector3.zero;

        if (monster.UseCustomCombatPosition)
        {
            // Custom positions bypass the scenario, CenterPosition and mirroring.
            return monster.OverridePosition + monster.GetBottomOffset();
        }

        SelectPlacementScenario(useRecordingPosition, useManualPosition);
        Vector3 position = Vector3.zero;

        Vector3 offset = monster.BelongsToPlayer ? positionsPlayerMonsters[index] : positionsEnemyMonsters[index];
        position = offset + CombatController.Instance.CenterPosition;

        // Mirroring applies to the sum, center included. For example, offset (143, -59, 0) plus
        // center (10, 0, 0) gives (153, -59, 0), which becomes (-153, -59, 0) when orientation is
        // 1.
        if (CombatController.Instance.CombatOrientation == 1)
            position.x *= -1;

        return position;
    }

    /// <summary>
    /// Unlike the Monster overload, this one has no range guard and no custom-position check, so
    /// index must fit the selected array.
    /// </summary>
    public Vector3 GetMonsterPosition(bool BelongsToPlayer, int index, bool useRecordingPosition = false, bool useManualPosition = false)
    {
        SelectPlacementScenario(useRecordingPosition, useManualPosition);

        Vector3 offset = BelongsToPlayer ? positionsPlayerMonsters[index] : positionsEnemyMonsters[index];
        Vector3 position = offset + CombatController.Instance.CenterPosition;

        if (CombatController.Instance.CombatOrientation == 1)
            position.x *= -1;

        return position;
    }

    public Vector3 GetSummonPosition(Monster monster, int index, int lineIndex, bool isSelected = false, bool useRecordingPosition = false, bool useManualPosition = false)
    {
        SelectPlacementScenario(useRecordingPosition, useManualPosition);
        Vector3 position = Vector3.zero;

        Vector3 offset = monster.BelongsToPlayer ? positionsPlayerSummons[index] : positionsEnemySummons[index];
        offset += monster.BelongsToPlayer ? (isSelected ? PlayerSummonOffsetPerSummonSelected : PlayerSummonOffsetPerSummonDeSelected) * lineIndex : EnemySummonOffsetPerSummon * lineIndex;

         position = offset + CombatController.Instance.CenterPosition;

        if (CombatController.Instance.CombatOrientation == 1)
            position.x *= -1;

        return position;
    }

    public int CheckMonsterSummonLineIndex(Monster monster, int indexOfSummoner)
    {
        return monster.AttachedSummons.Count;
    }

    #endregion

    #region Helper

    /// <summary>
    /// In recording mode only a side with one monster gets a layout; other counts just log and
    /// leave that side's previous array in place. Manual mode always uses three fixed slots. The
    /// automatic mode picks by count, and counts outside the switch cases also leave the array
    /// unchanged.
    /// </summary>
    private void SelectPlacementScenario(bool recording = false, bool manual = false)
    {
        int enemyCount = CheckNonSummonMonsters(CombatController.Instance.Enemies);
        int playerCount = CheckNonSummonMonsters(CombatController.Instance.PlayerMonsters);

        // Always share same positions for now
        positionsPlayerSummons = new Vector3[3] { PlayerSummonTopPosition, PlayerSummonMiddlePosition, PlayerSummonBottomPosition};
        positionsEnemySummons = new Vector3[3] { EnemySummonTopPosition, EnemySummonMiddlePosition, EnemySummonBottomPosition};

        if (recording)
        {
            switch (enemyCount)
            {
                case 1:
                    positionsEnemyMonsters = new Vector3[1] { EnemyRecordingPosition };
                    break;

                case 2:
                    Debug.Log("No Recording position was set for 2 Enemies!");
                    break;

                case 3:
                    Debug.Log("No Recording position was set for 3 Enemies!");
                    break;

                case 4:
                    Debug.Log("No Recording position was set for 4 Enemies!");
                    break;
            }

            switch (playerCount)
            {
                case 1:
                    positionsPlayerMonsters = new Vector3[1] { PlayerRecordingPosition };
                    break;

                case 2:
                    Debug.Log("No Recording position was set for 2 Player Monsters!");
                    break;

                case 3:
                    Debug.Log("No Recording position was set for 3 Player Monsters!");
                    break;
            }
        }
        else if (manual)
        {
            positionsEnemyMonsters = new Vector3[3] { EnemyTopPosition, EnemyFrontPosition, EnemyBottomPosition };
            positionsPlayerMonsters = new Vector3[3] { PlayerTopPosition, PlayerFrontPosition, PlayerBottomPosition };
        }
        else
        {
            switch (enemyCount)
            {
                case 1:
                    positionsEnemyMonsters = new Vector3[1] { EnemySinglePosition };
                    break;

                case 2:
                    positionsEnemyMonsters = new Vector3[2] { EnemyTopPosition, EnemyBottomPosition };
                    break;

                case 3:
                    positionsEnemyMonsters = new Vector3[3] { EnemyTopPosition, EnemyFrontPosition, EnemyBottomPosition };
                    break;

                case 4:
                    positionsEnemyMonsters = new Vector3[4] { EnemyTopPosition, EnemyFrontPosition, EnemyBottomPosition, EnemyBackPosition };
                    break;
            }

            switch (playerCount)
            {
                case 1:
                    positionsPlayerMonsters = new Vector3[1] { PlayerFrontPosition };
                    break;

                case 2:
                    positionsPlayerMonsters = new Vector3[2] { PlayerTopPosition, PlayerBottomPosition };
                    break;

                case 3:
                    positionsPlayerMonsters = new Vector3[3] { PlayerTopPosition, PlayerFrontPosition, PlayerBottomPosition };
                    break;
            }
        }
    }

    /// <summary>
    /// Summons are excluded, so spawning one never changes the monsters' layout.
    /// </summary>
    private int CheckNonSummonMonsters(System.Collections.Generic.List<Monster> allMonsters)
    {
        int count = 0;

        foreach (Monster monster in allMonsters)
        {
            if (!monster.IsSummon)
                count++;
        }

        return count;
    }

    private Vector3 GetPosition(EMonsterPosition eMonsterPosition, bool player = true)
    {
        if (player)
        {
            // Mid maps to the Front vectors; a value outside the three cases falls through to the
            // warning and Vector3.zero.
            switch (eMonsterPosition)
            {
                case EMonsterPosition.Top:
                    return PlayerTopPosition;

                case EMonsterPosition.Mid:
                    return PlayerFrontPosition;

                case EMonsterPosition.Bottom:
                    return PlayerBottomPosition;
            }
        }
        else
        {
            switch (eMonsterPosition)
            {
                case EMonsterPosition.Top:
                    return EnemyTopPosition;

                case EMonsterPosition.Mid:
                    return EnemyFrontPosition;

                case EMonsterPosition.Bottom:
                    return EnemyBottomPosition;
            }
        }

        Debug.LogWarning("WARNING - The requested position has no been found and a Vector3.zero will be returned");
        return Vector3.zero;
    }
    #endregion
}
