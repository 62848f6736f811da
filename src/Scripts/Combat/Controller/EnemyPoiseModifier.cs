/*
 * Combat modifier that sets every enemy's stagger definitions to StartPoiseEnemies at combat start
 * and refreshes each poise display, and applies the same value to overworld poise previews so they
 * match.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetEnemyPoiseToSpecificAmount : CombatModifier
{
    public int StartPoiseEnemies = 2;

    public override void StartCombatTrigger()
    {
        foreach (Monster enemy in CombatController.Instance.Enemies)
        {
            foreach (StaggerDefine staggerDefine in enemy.SkillManager.Stagger)
            {
                staggerDefine.Init(StartPoiseEnemies);
            }

            enemy.EnemyMonsterHUD.EnemyMonsterHealthBar.PoiseView.InitPoiseDisplay();
        }
    }

  public override void ModifyOverworldPoisePreview(Monster enemy, List<StaggerDefine> staggerDefines)
  {
        foreach (var stagger in staggerDefines)
        {
            stagger.Init(StartPoiseEnemies);
        }

  }

}
