/*
 * Shows a number or text on a TextMeshPro label. The object destroys itself once an attached
 * ColorTween has turned itself off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DamageNumber : MonoBehaviour
{
    private TextMeshPro text;
    public EDamageNumberType numberType;

    private void Awake()
    {
        text = GetComponent<TextMeshPro>();
    }

    public void InitText(string text, int direction, bool pulse)
    {
        this.text.text = text;
    }

    public void InitDamage(int number, int direction, bool showMiss = true)
    {
        // A zero with showMiss set shows the localized miss text instead of 0; pass false to show
        // 0.
        if (number == 0 && showMiss)
        {
            InitText(Loca.TEXT("miss"), direction, true);
        }
        else
        {
            InitText(number.ToString(), direction, true);
        }
    }

    private void Update()
    {
        ColorTween colorTween;
        if (TryGetComponent<ColorTween>(out colorTween))
        {
            // The disabled tween marks the fade as done; without a ColorTween the object is never
            // destroyed here.
            if (!colorTween.enabled)
            {
                OnFadeFinished();
            }
        }
    }

    private void OnFadeFinished()
    {
        Destroy(gameObject);
    }
}
