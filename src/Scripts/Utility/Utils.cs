using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;

public static class Utils
{
    public delegate float RandomWeight<T>(T item);

    // A description parameter is written [index:value], e.g. "[2:30%] chance to gain [1:2] {Might}".
    // The value is scaled with the source's passive effect for that parameter index (GetParameterMultiplier/GetParameterBonus).
    private static readonly Regex descriptionParameterRegex = new Regex(@"\[(\d+):(-?\d+(?:\.\d+)?)(%?)\]");

    private static readonly string[] romanSymbols = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
    private static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };

    #region Random

    /// <summary>
    /// Picks a random element of the list; with a condition only among the elements that fulfil it. Returns default if there is none.
    /// </summary>
    public static T DetermineRandom<T>(IList<T> list, Func<T, bool> condition = null)
    {
        List<T> candidates = new List<T>();
        foreach (T item in list)
        {
            if (condition == null || condition(item))
            {
                candidates.Add(item);
            }
        }

        if (candidates.Count == 0)
        {
            return default;
        }

        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    /// <summary>
    /// Picks a random index, each index with a chance proportional to its weight.
    /// </summary>
    public static int DetermineRandomWeighted(params float[] weights)
    {
        float total = 0f;
        foreach (float weight in weights)
        {
            total += Mathf.Max(0f, weight);
        }

        if (total <= 0f)
        {
            return 0;
        }

        float roll = UnityEngine.Random.Range(0f, total);
        for (int i = 0; i < weights.Length; i++)
        {
            float weight = Mathf.Max(0f, weights[i]);
            if (weight > 0f && roll < weight)
            {
                return i;
            }
            roll -= weight;
        }

        for (int i = weights.Length - 1; i >= 0; i--)
        {
            if (weights[i] > 0f)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Picks the element with the highest rating (the first of equally rated ones). Elements rated below 0 are never picked.
    /// Returns default (or the given default value) if no element can be picked.
    /// </summary>
    public static T DetermineRated<T>(IList<T> list, Func<T, float> rateMethod)
    {
        return DetermineRated(list, default(T), new RandomWeight<T>(rateMethod));
    }

    public static T DetermineRated<T>(IList<T> list, T defaultValue, RandomWeight<T> rateMethod)
    {
        T best = defaultValue;
        float bestRating = -1f;
        foreach (T item in list)
        {
            float rating = rateMethod(item);
            if (rating >= 0f && rating > bestRating)
            {
                best = item;
                bestRating = rating;
            }
        }

        return best;
    }

    #endregion

    #region Math

    /// <summary>
    /// Combines chances so that they never reach 100%: every further chance only applies to what the previous ones left.
    /// </summary>
    public static float DiminishingMultiplication(params float[] chances)
    {
        float remaining = 1f;
        foreach (float chance in chances)
        {
            remaining *= 1f - chance;
        }
        return 1f - remaining;
    }

    /// <summary>
    /// Modulo that is never negative, e.g. Modulo(-1, 2) == 1.
    /// </summary>
    public static int Modulo(int value, int modulo)
    {
        int result = value % modulo;
        return result < 0 ? result + modulo : result;
    }

    public static int RoundToEven(float value)
    {
        return Mathf.RoundToInt(value / 2f) * 2;
    }

    public static string ToRoman(int number)
    {
        if (number <= 0)
        {
            return number.ToString();
        }

        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < romanValues.Length; i++)
        {
            while (number >= romanValues[i])
            {
                builder.Append(romanSymbols[i]);
                number -= romanValues[i];
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Mirrors an offset horizontally for the facing direction (1 right, -1 left).
    /// </summary>
    public static Vector3 VectorDirection(Vector3 vector, int direction)
    {
        return new Vector3(vector.x * direction, vector.y, vector.z);
    }

    public static CultureInfo GetCultureInfo()
    {
        switch (GameSettingsController.Instance.CurrentLanguage)
        {
            case ELanguage.French:
                return CultureInfo.GetCultureInfo("fr-FR");
            case ELanguage.German:
                return CultureInfo.GetCultureInfo("de-DE");
            case ELanguage.Italian:
                return CultureInfo.GetCultureInfo("it-IT");
            case ELanguage.Russian:
                return CultureInfo.GetCultureInfo("ru-RU");
            case ELanguage.Chinese:
                return CultureInfo.GetCultureInfo("zh-CN");
            case ELanguage.Japanese:
                return CultureInfo.GetCultureInfo("ja-JP");
            case ELanguage.Spanish:
                return CultureInfo.GetCultureInfo("es-ES");
            case ELanguage.Portuguese:
                return CultureInfo.GetCultureInfo("pt-BR");
            case ELanguage.Korean:
                return CultureInfo.GetCultureInfo("ko-KR");
            default:
                return CultureInfo.GetCultureInfo("en-US");
        }
    }

    #endregion

    #region Combat

    public static bool DoesTargetableContainMonster(ITargetable target, Monster monster)
    {
        if (target is Monster targetMonster)
        {
            return targetMonster == monster;
        }

        if (target is MonsterList monsterList)
        {
            return monsterList.Monsters.Contains(monster);
        }

        return false;
    }

    public static bool IsTargetableBelongingToPlayer(ITargetable target)
    {
        return target.BelongsToPlayer;
    }

    /// <summary>
    /// A copy of the list without the given monster.
    /// </summary>
    public static MonsterList CreateAllOtherMonsterList(MonsterList monsterList, Monster excludedMonster)
    {
        MonsterList result = new MonsterList
        {
            Monsters = new List<Monster>()
        };

        foreach (Monster monster in monsterList.Monsters)
        {
            if (monster != excludedMonster)
            {
                result.Monsters.Add(monster);
            }
        }
        return result;
    }

    /// <summary>
    /// Replaces each description parameter ("[1:3]", "[2:30%]") by its value for the given instance,
    /// scaled by the first passive effect of the source, and highlights it.
    /// </summary>
    public static string ReplaceDescriptionParameters(string description, Referenceable source, SkillInstance instance)
    {
        if (string.IsNullOrEmpty(description))
        {
            return description;
        }

        PassiveEffect passiveEffect = source != null ? source.GetComponent<PassiveEffect>() : null;

        return descriptionParameterRegex.Replace(description, match =>
        {
            int parameterIndex = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            float value = float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            if (instance != null && passiveEffect != null)
            {
                value = value * passiveEffect.GetParameterMultiplier(instance, parameterIndex) + passiveEffect.GetParameterBonus(instance, parameterIndex);
            }

            string valueText = Mathf.Approximately(value, Mathf.Round(value))
                ? Mathf.RoundToInt(value).ToString(CultureInfo.InvariantCulture)
                : value.ToString("0.##", CultureInfo.InvariantCulture);
            return ColorCodes.InfoText(valueText + match.Groups[3].Value);
        });
    }

    #endregion

    #region Animation

    public static bool HasAnimationEvent(AnimationClip clip, string functionName)
    {
        if (clip == null)
        {
            return false;
        }

        foreach (AnimationEvent animationEvent in clip.events)
        {
            if (animationEvent.functionName == functionName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The time of the first event calling the given function. Without such an event: 0, or the clip's length if useClipLengthIfMissing.
    /// </summary>
    public static float GetAnimationEventTime(AnimationClip clip, string functionName, bool useClipLengthIfMissing = false)
    {
        if (clip == null)
        {
            return 0f;
        }

        foreach (AnimationEvent animationEvent in clip.events)
        {
            if (animationEvent.functionName == functionName)
            {
                return animationEvent.time;
            }
        }
        return useClipLengthIfMissing ? clip.length : 0f;
    }

    #endregion

    #region GameObjects and Rendering

    public static bool IsPrefab(GameObject gameObject)
    {
        return !gameObject.scene.IsValid();
    }

    public static void SetLayerForGameObjectAndChilds(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            SetLayerForGameObjectAndChilds(child.gameObject, layer);
        }
    }

    public static void SetAllSpriteRendererEnabled(GameObject gameObject, bool enabled)
    {
        foreach (SpriteRenderer spriteRenderer in gameObject.GetComponentsInChildren<SpriteRenderer>(true))
        {
            spriteRenderer.enabled = enabled;
        }
    }

    public static void SetOverlayColor(GameObject gameObject, Color color)
    {
        SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.material.SetColor("_OverlayColor", color);
        }
    }

    /// <summary>
    /// Fills a sliced sprite bar from its left edge: its width becomes maxWidth * percent, in whole pixels.
    /// </summary>
    public static void SetFillForSlicedSprite(SpriteRenderer sprite, float maxWidth, float percent, bool hideWhenEmpty = false)
    {
        int width = (int)(maxWidth * Mathf.Clamp01(percent));
        sprite.size = new Vector2(width, sprite.size.y);
        if (hideWhenEmpty)
        {
            sprite.enabled = width > 0;
        }
    }

    public static Rect WorldRectToScreenRect(Rect rect, bool isWorldSpace)
    {
        Camera camera = isWorldSpace ? CameraController.Instance.GameCamera : CameraController.Instance.UiCamera;
        Vector3 min = camera.WorldToScreenPoint(new Vector3(rect.xMin, rect.yMin, 0f));
        Vector3 max = camera.WorldToScreenPoint(new Vector3(rect.xMax, rect.yMax, 0f));
        return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
    }

    #endregion

    #region UI

    /// <summary>
    /// Starts every tween below the object whose trigger is the given one (and stops position tweens with it as stop trigger).
    /// With instant the tweens jump to their end state.
    /// </summary>
    public static void TriggerTweens(GameObject gameObject, ETweenTrigger trigger, bool instant = false, bool includeInactive = false)
    {
        foreach (PositionTween tween in gameObject.GetComponentsInChildren<PositionTween>(includeInactive))
        {
            if (tween.Trigger == trigger)
            {
                tween.RestartTween();
                if (instant && tween.CurrentTween != null)
                {
                    tween.EndTween();
                }
            }
            else if (tween.StopTrigger == trigger)
            {
                tween.StopTween(tween.ResetPositionOnStop);
            }
        }

        foreach (ScaleTween tween in gameObject.GetComponentsInChildren<ScaleTween>(includeInactive))
        {
            if (tween.Trigger == trigger)
            {
                tween.RestartTween();
                if (instant && tween.CurrentTween != null)
                {
                    tween.EndTween();
                }
            }
        }

        foreach (RotationTween tween in gameObject.GetComponentsInChildren<RotationTween>(includeInactive))
        {
            if (tween.Trigger == trigger)
            {
                tween.RestartTween();
                if (instant && tween.CurrentTween != null)
                {
                    tween.EndTween();
                }
            }
        }

        foreach (ColorTween tween in gameObject.GetComponentsInChildren<ColorTween>(includeInactive))
        {
            if (tween.Trigger == trigger)
            {
                tween.RestartTween();
                if (instant && tween.CurrentTween != null)
                {
                    tween.EndTween();
                }
            }
        }

        foreach (TextTween tween in gameObject.GetComponentsInChildren<TextTween>(includeInactive))
        {
            if (tween.Trigger == trigger)
            {
                tween.RestartTween();
                if (instant && tween.CurrentTween != null)
                {
                    tween.EndTween();
                }
            }
        }

        foreach (OutlineTween tween in gameObject.GetComponentsInChildren<OutlineTween>(includeInactive))
        {
            if (tween.Trigger == trigger)
            {
                tween.RestartTween();
                if (instant)
                {
                    OutlineTween.EndTween(tween.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Links every mouse event handler below the object to the menu's input, so it only reacts while that input is enabled.
    /// </summary>
    public static void AssignInputToMouseEventHandlers(InputActions input, GameObject gameObject)
    {
        foreach (MouseEventHandler handler in gameObject.GetComponentsInChildren<MouseEventHandler>(true))
        {
            handler.LinkedInput = input;
        }
    }

    /// <summary>
    /// Opens Steam's on-screen keyboard over the text field (Steam Deck / Big Picture). Does nothing without Steam.
    /// </summary>
    public static void ShowOverlayKeyboard(MenuListItem item, EOverlayKeyboardMode mode)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        Rect screenRect = WorldRectToScreenRect(item.GetBounds(), false);
        EFloatingGamepadTextInputMode steamMode;
        switch (mode)
        {
            case EOverlayKeyboardMode.MultiLine:
                steamMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeMultipleLines;
                break;
            case EOverlayKeyboardMode.eMail:
                steamMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeEmail;
                break;
            default:
                steamMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine;
                break;
        }

        SteamUtils.ShowFloatingGamepadTextInput(steamMode, (int)screenRect.x, Screen.height - (int)screenRect.yMax, (int)screenRect.width, (int)screenRect.height);
    }

    #endregion
}
