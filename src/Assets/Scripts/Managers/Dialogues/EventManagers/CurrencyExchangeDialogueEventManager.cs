/*
 * Offers four gold-for-crystal trades labelled A to D. A dialogue choice passes a letter to
 * SelectTrade, which copies that trade's pair into SelectedGold and SelectedCrystals on
 * CurrentInteraction. One of the two trade methods then moves the currencies in the chosen
 * direction and ends the event.
 */
using UnityEngine;

#region CLAUDE_CONTEXT
// Assembly: Assembly-CSharp | Namespace: global | File: Assets/Scripts/Managers/Dialogues/EventManagers/CurrencyExchangeDialogueEventManager.cs
// Declared types: class CurrencyExchangeDialogueEventManager : SmallEventDialogueEventManager
#endregion
public class CurrencyExchangeDialogueEventManager : SmallEventDialogueEventManager
{
    public int TradeACrystals;
    public int TradeAGold;

    public int TradeBCrystals;
    public int TradeBGold;

    public int TradeCCrystals;
    public int TradeCGold;

    public int TradeDCrystals;
    public int TradeDGold;

    public int SelectedGold;
    public int SelectedCrystals;

    public void SelectTrade(string text)
    {
        // Only the first character is used, so "B" and "Bxyz" both pick trade B. An empty string
        // throws.
        SelectTrade(text[0]);
    }

    /// <summary>
    /// Builds field names by reflection, so 'C' reads TradeCGold and TradeCCrystals. A letter with
    /// no matching public field makes GetField return null, and the call throws. Values are read
    /// from this and stored on CurrentInteraction.
    /// </summary>
    public void SelectTrade(char letter)
    {
        ((CurrencyExchangeDialogueEventManager)CurrentInteraction).SelectedGold = (int)CurrentInteraction.GetType().GetField($"Trade{letter}Gold").GetValue(this);
        ((CurrencyExchangeDialogueEventManager)CurrentInteraction).SelectedCrystals = (int)CurrentInteraction.GetType().GetField($"Trade{letter}Crystals").GetValue(this);
    }

    /// <summary>
    /// Both trade methods use the same stored pair, only in opposite directions.
    /// </summary>
    public void TradeGoldToCrystals()
    {
        InventoryManager.Instance.RemoveGold(((CurrencyExchangeDialogueEventManager)CurrentInteraction).SelectedGold, false);
        ProgressManager.Instance.AddAetherCrystals(((CurrencyExchangeDialogueEventManager)CurrentInteraction).SelectedCrystals);
        EndEvent();
    }

    public void TradeCrystalsToGold()
    {
        ProgressManager.Instance.SpendAetherCrystals(((CurrencyExchangeDialogueEventManager)CurrentInteraction).SelectedCrystals);
        InventoryManager.Instance.AddGold(((CurrencyExchangeDialogueEventManager)CurrentInteraction).SelectedGold);
        EndEvent();
    }
}
