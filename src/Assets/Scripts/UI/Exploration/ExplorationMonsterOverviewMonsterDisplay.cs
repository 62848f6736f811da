/*
 * Shows the monster's sprite only when its TempDisplaySpriteInPauseMenu flag is set, and otherwise
 * passes null to the sprite component.
 */
using TMPro;
using UnityEngine;

public class ExplorationMonsterOverviewMonsterDisplay : MonoBehaviour
{
    [Header("References - Self")]
    public MonsterUISprite MonsterImage;

    public void Init(Monster monster)
    {
        if (monster.TempDisplaySpriteInPauseMenu)
            MonsterImage.SetMonster(monster);
        else
            MonsterImage.SetMonster(null);
    }
}
