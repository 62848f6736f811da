/*
 * Interacting opens a confirm popup. Confirming goes through every monster in the game's monster
 * list and unlocks its memento for shift values 0 and 1 wherever the inventory does not already
 * own it. Cancelling does nothing, and nothing is saved or loaded.
 */
using UnityEngine;

public class TempMementoUnlocking : Interactable
{
    protected override void StartInteraction()
    {
        base.StartInteraction();

        PopupController.Instance.Open
        (
	        "Unlock Mementos",
	        "Unlock all normal and shifted Monster mementos?",
	        ConfirmMementoUnlocking,
	        CancelMementoUnlocking,
	        true,
	        false,
	        true
        );
    }
	
	private void ConfirmMementoUnlocking()
	{
		foreach(var monster in GameController.Instance.MonsterList)
		{
			for(int i = 0; i < 2; i++)
			{
				if(!InventoryManager.Instance.OwnsMonsterMemento(monster.GetComponent<Monster>(), (EMonsterShift)i))
				{
					PlayerController.Instance.Inventory.UnlockMonsterMemento(monster.GetComponent<Monster>(), (EMonsterShift)i);
				}
			}
		}
	}
	private void CancelMementoUnlocking()
	{

	}
	
	
	public override void LoadInteraction(SerializableInteractable loadedData) { }
	public override void SaveInteraction(GameData data) { }
}
