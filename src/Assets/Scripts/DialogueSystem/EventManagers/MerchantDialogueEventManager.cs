/*
 * Opens the merchant shop on the object of the current dialogue interaction.
 */
using UnityEngine;

public class MerchantDialogueEventManager : DialogueEventManager
{
    #region Methods - Interaction

    public void OpenShop()
    {
        DialogueEventManager.CurrentInteraction.gameObject.GetComponent<MerchantInteractable>().StartMerchantInteraction();
    }

    #endregion
}
