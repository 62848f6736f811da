/*
 * A one-time reminder that marks itself used when triggered. It then stops the player and opens a
 * rebirth popup only when fewer than three monsters are active, the level has an unused shrine, at
 * least one monster soul is held, and at least one memento can be rebirthed. Only WasUsedUp is
 * saved.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MonsterShrineReminder : Interactable
{
    [SerializeField, Localisation]
    private string popupMessage;

    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        if (loadedData.WasUsedUp)
        {
            WasUsedUp = true;
        }
    }

    public override void SaveInteraction(GameData data)
    {
        var serializable = new SerializableInteractable()
        {
            WasUsedUp = WasUsedUp
        };

        data.Interactables.BasicInteractables.Add(serializable);
    }

    protected override void StartInteraction()
    {
        // Returning early while teleporting leaves WasUsedUp false, so the reminder can still fire
        // later.
        if(WasUsedUp || PlayerMovementController.Instance.IsTeleporting)
        {
            return;
        }

        base.StartInteraction();

        // Marked used before the checks, so it fires at most once even when no popup opens.
        WasUsedUp = true;

        var rebirthableMementoCount = InventoryManager.Instance.Mementos.Where(x => InventoryManager.Instance.CanRebirthMonster(x.Monster.gameObject, true, true, true)).Count();

        if (MonsterManager.Instance.Active.Count < 3)
        {
            //Check if shrines available
            var shrines = LevelGenerator.Instance.PropGenerator.GetMonsterShrine.Where(x => !x.GetComponent<MonsterShrineTrigger>().WasUsedUp).ToList();

            //Check if monster souls available
            if ( shrines.Count > 0 && InventoryManager.Instance.MonsterSouls > 0 && rebirthableMementoCount > 0 )
            {
                //Stop player movement
                PlayerMovementController.Instance.StopMovement();

                PopupController.Instance.Open(Loca.TEXT("Rebirth available"), Loca.Localize(popupMessage));
            }
        }
    }
}
