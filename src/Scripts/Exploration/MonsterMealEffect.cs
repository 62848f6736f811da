/*
 * Holds one meal effect, either a fixed corruption heal for the active monsters or a function
 * supplied by the caller. Execute runs whichever effect is set.
 */
using UnityEngine;

public class MonsterMealEffect : MonoBehaviour
{
    public enum EMonsterMealEffect
    {
        HealCorruption,
        Function,
    }

    public delegate void MonsterMealFunction(MonsterMealEffect monsterMeal);

    public EMonsterMealEffect Effect { get; set; }
    public MonsterMealFunction Function { get; set; }
    public int Amount { get; set; }
    public MonsterMealInteractable Interactable { get; set; }

    public MonsterMealEffect(MonsterMealInteractable interactable, EMonsterMealEffect effect, int amount, MonsterMealFunction function = null)
    {
        Interactable = interactable;
        Effect = effect;
        Amount = amount;
        Function = function;
    }

    public void Execute()
    {
        switch (Effect)
        {
            case EMonsterMealEffect.HealCorruption:
                // Corruption drops by Amount but never below 0; for example, 3 with Amount 5
                // becomes 0. The popup's callback reports completion to the owning interactable.
                foreach (Monster monster in MonsterManager.Instance.Active)
                {
                    monster.Stats.CurrentCorruption = Mathf.Max(0, monster.Stats.CurrentCorruption - Amount);
                }
                PopupController.Instance.Open(Loca.TEXT("Monster Meal"),
                    Loca.TEXT_FORMAT("Your monsters heal {0} Corruption", ColorCodes.InfoText(Amount.ToString())),
                    Interactable.MealEffectCompleted, null);
                break;
            case EMonsterMealEffect.Function:
                // Runs the delegate with this effect, or does nothing when no delegate was given.
                Function?.Invoke(this);
                break;
        }
    }
}
