/*
 * Shows a random sub-statistic of the given statistic as a label and its number, both read from
 * StatisticsManager.
 */
using UnityEngine;
using TMPro;

public class StatisticsDisplay : MonoBehaviour
{
    #region References
    [Header("References - Self")]
    public TextMeshPro Text;
    public TextMeshPro Number;
    #endregion
    public void Open(EStatistic funFactStatistic)
    {
        int number = 0;

        Text.text = StatisticsManager.Instance.GetRandomSubStatisticOfStatistic(funFactStatistic, ref number);
        Number.text = number.ToString();

        // An empty label logs an error naming the statistic, and the number is still shown.
        if (Text.text == "")
        {
            Debug.LogError("There was an error displaying the Statistics: " + funFactStatistic.ToString() + "! Please report this to a programmer");
        }
    }
}
