/*
 * Queues floating numbers, text and buff labels for one monster and spawns them one at a time as
 * prefab instances near its centre. ShowNumber, ShowText and ShowBuff append a ShowNumberData to a
 * queue, and UpdateShowNumbers, called at once and again every frame, releases the front entry
 * when the cooldown has run out. Numbers raised during a combat preview go to PreviewNumbers
 * instead, for the helper methods to count until ClearPreview. Spawned objects are remembered so
 * each new one pushes older ones of its group upward.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.UI.GridLayoutGroup;

public class MonsterNumbers : MonoBehaviour
{
    /// <summary>
    /// Added to the monster's centre at spawn; x is mirrored for player monsters and zeroed for the
    /// aethermancer, so (30, 30, -50) becomes (-30, 30, -50) on the player's side.
    /// </summary>
    public Vector3 NumberOffsetFromCentre = new Vector3(30, 30, -50);

    /// <summary>
    /// Counts down by frame time in Update; a queued entry is released only once it is zero or
    /// below, which spaces the numbers out.
    /// </summary>
    float ShowNumberCooldown = 0f;
    int ShowNumberCounter = 0;


    // <summary>
    // Ref to monster
    // </summary>
    public Monster Monster { get; set; }
    
    /// <summary>
    /// While true, UpdateShowNumbers releases nothing, so queued entries stay in ShowNumberData
    /// until it is false again.
    /// </summary>
    public bool HideNumbers { get; set; }

    #region Members


    // <summary>
    // Collection of Shown Damage Numbers
    // </summary>
    List<ShowNumberData> ShowNumberData = new List<ShowNumberData>();

    /// <summary>
    /// Collection of damage numbers which are for the combat preview order and should be cleared before each combat preview refresh
    /// </summary>
    public List<ShowNumberData> PreviewNumbers { get; set; }

    /// <summary>
    /// Spawned objects of the damage-like group (Damage, Heal, Shield, Text, Corruption); the loops
    /// skip entries that compare equal to null, as destroyed Unity objects do.
    /// </summary>
    List<GameObject> PreviousDamageNumbers = new List<GameObject>();
    /// <summary>
    /// The same record for Buff and Debuff numbers, stacked apart from the damage-like group.
    /// </summary>
    List<GameObject> PreviousBuffNumbers = new List<GameObject>();


    #endregion

    #region Unity Functions

    private void Awake()
    {
        Monster = GetComponent<Monster>();
        PreviewNumbers = new List<ShowNumberData>();
    }

    #endregion

    #region Public Functions

    public void ShowNumber(int number, bool isCritical, EDamageNumberType numberType, Referenceable source, bool showMiss = true)
    {
        if (SceneLoader.Instance.CurrentSceneType != ESceneType.Game)
            return;

        ShowNumberData showNumber = new ShowNumberData();
        showNumber.Number = number;
        showNumber.IsCritical = isCritical;
        showNumber.NumberType = numberType;
        showNumber.ShowMiss = showMiss;
        showNumber.Source = source;

        // A preview number is only recorded for the helpers below and is never spawned.
        if (CombatStateManager.Instance.IsPreview)
        {
            PreviewNumbers.Add(showNumber);
            return;
        }

        ShowNumberData.Add(showNumber);

        // Releases the front entry right away if the cooldown has already run out; otherwise
        // Update releases it on a later frame.
        UpdateShowNumbers();
    }

    public void ShowText(string text, EDamageNumberType type = EDamageNumberType.Text)
    {
        // Unlike ShowNumber, text is dropped entirely during a preview instead of being kept in
        // PreviewNumbers.
        if (SceneLoader.Instance.CurrentSceneType != ESceneType.Game || CombatStateManager.Instance.IsPreview)
            return;

        ShowNumberData showNumber = new ShowNumberData();
        showNumber.Number = 0;
        showNumber.Text = text;
        showNumber.IsCritical = false;
        showNumber.NumberType = type;
        showNumber.ShowMiss = false;

        ShowNumberData.Add(showNumber);

        UpdateShowNumbers();
    }

    public void ShowBuff(Buff buff, int stacks)
    {
        if (SceneLoader.Instance.CurrentSceneType != ESceneType.Game || CombatStateManager.Instance.IsPreview)
            return;

        ShowNumberData showNumber = new ShowNumberData();
        showNumber.Number = 0;
        // Stack counts above one prefix the name, so 3 stacks give "3x " plus the name while 1
        // stack gives the name alone.
        showNumber.Text = (stacks > 1 ? stacks.ToString() + "x " : "") + buff.GetName();
        showNumber.IsCritical = false;
        // Buff and Note types use the buff number; every other buff type uses the debuff number.
        showNumber.NumberType = buff.BuffType == EBuffType.Buff || buff.BuffType == EBuffType.Note ? EDamageNumberType.Buff : EDamageNumberType.Debuff;
        showNumber.ShowMiss = false;
        showNumber.Buff = buff;

        ShowNumberData.Add(showNumber);

        UpdateShowNumbers();
    }

    #endregion

    #region Private Functions

    private void Update()
    {
        ShowNumberCooldown -= Time.deltaTime;
        UpdateShowNumbers();
    }
    
    private void UpdateShowNumbers()
    {
        if (HideNumbers)
            return; // This should be handled upstream, but doesn't hurt to have extra safety.

        if (ShowNumberData.Count > 0 && ShowNumberCooldown <= 0f)
        {
            // The queue is first-in first-out: the front entry is read here and removed at the end
            // of the block.
            ShowNumberData showNumber = ShowNumberData[0];
            
            Vector3 offsetFromCenter = NumberOffsetFromCentre;
            // The aethermancer's numbers spawn centred horizontally and skip the tutorial check;
            // the bool passed to that check is true only for enemy monsters.
            if (Monster.IsAethermancer)
                offsetFromCenter.x = 0;
            else if (Monster.BelongsToPlayer)
            {
                offsetFromCenter.x *= -1;
                DynamicTutorialManager.Instance.CheckForSpecialNumber(showNumber, false);
            }
            else
            {
                DynamicTutorialManager.Instance.CheckForSpecialNumber(showNumber, true);
            }
         
            
            Vector3 numberSpawnPos = Monster.GetCenterPosition() + offsetFromCenter;

            // Heal and Damage choose a critical prefab when IsCritical is set; Text and any type
            // without its own case fall back to the text prefab.
            GameObject numberPrefab = GetNumberType(showNumber);

            GameObject numberObject = Instantiate(numberPrefab, numberSpawnPos, Quaternion.identity);
            
            var damageNumber = numberObject.GetComponent<DamageNumber>();
            damageNumber.numberType = showNumber.NumberType;

            // A non-empty Text wins over Number, so buff and text entries go through InitText
            // while numeric entries go through InitDamage with their ShowMiss flag.
            if (showNumber.Text  != null && showNumber.Text.Length > 0)
            {
                damageNumber.InitText(showNumber.Text, -Monster.MonsterDirection, true);
            }
            else
            {
                damageNumber.InitDamage(showNumber.Number, -Monster.MonsterDirection, showNumber.ShowMiss);
            }
            
            // Numbers don't appear at Boss-Monsters Pos in Battle Prototype
            // Probably because we set the position multiple times afterwards
            // So we try to set the position correctly here one more time
            numberObject.transform.position = numberSpawnPos;
            // The tween's start and end positions, queued tweens included, are treated as offsets
            // and moved by the spawn position, so the animation plays around where the number
            // spawned.
            if (numberObject.GetComponent<PositionTween>() != null)
            {
                numberObject.GetComponent<PositionTween>().TweenData.startPosition += numberSpawnPos;
                numberObject.GetComponent<PositionTween>().TweenData.endPosition += numberSpawnPos;
                foreach (var tweenData in numberObject.GetComponent<PositionTween>().QueuedTweens)
                {
                    tweenData.startPosition += numberSpawnPos;
                    tweenData.endPosition += numberSpawnPos;
                }
            }

            // Each new number in this group pushes every earlier one of the group up by 15 units,
            // moving the transform and all tween positions together; earlier Corruption numbers
            // are never moved, though a new Corruption number still pushes the others.
            if (numberObject.GetComponent<DamageNumber>().numberType == EDamageNumberType.Damage || 
                numberObject.GetComponent<DamageNumber>().numberType == EDamageNumberType.Heal || 
                numberObject.GetComponent<DamageNumber>().numberType == EDamageNumberType.Shield ||
                numberObject.GetComponent<DamageNumber>().numberType == EDamageNumberType.Text ||
                numberObject.GetComponent<DamageNumber>().numberType == EDamageNumberType.Corruption) 
            {
                if (PreviousDamageNumbers.Count != 0)
                {
                    foreach (var number in PreviousDamageNumbers)
                    {
                        Vector3 offset = new Vector3(0, 15, 0);

                        if (number != null && number.GetComponent<PositionTween>() != null && number.GetComponent<DamageNumber>().numberType != EDamageNumberType.Corruption)
                        {
                            number.GetComponent<PositionTween>().TweenData.startPosition += offset;
                            number.GetComponent<PositionTween>().TweenData.endPosition += offset;
                            number.GetComponent<Transform>().position += offset;

                            foreach (var data in number.GetComponent<PositionTween>().QueuedTweens)
                            {
                                data.startPosition += offset;
                                data.endPosition += offset;
                            }
                        }
                    }
                }

                PreviousDamageNumbers.Add(numberObject);
            }
            else if (numberObject.GetComponent<DamageNumber>().numberType == EDamageNumberType.Buff || numberObject.GetComponent<DamageNumber>().numberType == EDamageNumberType.Debuff)
            {
                // Buff and Debuff numbers stack among themselves the same way; Mana and
                // CleanseCorruption numbers join neither list, so they neither move nor get moved.
                if (PreviousBuffNumbers.Count != 0)
                {
                    foreach (var number in PreviousBuffNumbers)
                    {
                        Vector3 offset = new Vector3(0, 15, 0);

                        if (number != null && number.GetComponent<PositionTween>() != null && number.GetComponent<DamageNumber>().numberType != EDamageNumberType.Corruption)
                        {
                            number.GetComponent<PositionTween>().TweenData.startPosition += offset;
                            number.GetComponent<PositionTween>().TweenData.endPosition += offset;
                            number.GetComponent<Transform>().position += offset;

                            foreach (var data in number.GetComponent<PositionTween>().QueuedTweens)
                            {
                                data.startPosition += offset;
                                data.endPosition += offset;
                            }
                        }
                    }   
                }

                PreviousBuffNumbers.Add(numberObject);
            }

            // The count still includes the entry being released, so with 5 queued the next gap is
            // 0.05 seconds and with 3 queued it is 0.1 seconds.
            ShowNumberCooldown = ShowNumberData.Count > 3 ? 0.05f : 0.1f;
            ShowNumberCounter++;
            ShowNumberData.RemoveAt(0);
        }
    }

    private GameObject GetNumberType(ShowNumberData data)
    {
        if (data.NumberType == EDamageNumberType.Heal)
        {
            if (data.IsCritical)
                return Prefabs.Instance.NumberHealCritical;

            return Prefabs.Instance.NumberHeal;
        }
        else if (data.NumberType == EDamageNumberType.Damage)
        {
            if (data.IsCritical)
                return Prefabs.Instance.NumberDamageCritical;
            else
                return Prefabs.Instance.NumberDamage;
        }
        else if (data.NumberType == EDamageNumberType.Shield)
        {
            return Prefabs.Instance.NumberShield;
        }
        else if (data.NumberType == EDamageNumberType.Mana)
        {
            return Prefabs.Instance.NumberMana;
        }
        else if (data.NumberType == EDamageNumberType.Buff)
        {
            return Prefabs.Instance.NumberBuff;
        }
        else if (data.NumberType == EDamageNumberType.Debuff)
        {
            return Prefabs.Instance.NumberDebuff;
        }
        else if (data.NumberType == EDamageNumberType.Corruption)
        {
            return Prefabs.Instance.NumberCorruption;
        }
        else if (data.NumberType is EDamageNumberType.CleanseCorruption)
        {
            return Prefabs.Instance.NumberCleanseCorruption;
        }

        return Prefabs.Instance.NumberText;
    }

    #endregion

    #region Helper Functions

    public bool HasAnyPreviewNumbers()
    {
        // Only Damage, Heal and Shield entries count; a preview holding only other types returns
        // false.
        foreach (ShowNumberData numberData in PreviewNumbers)
        {
            if (numberData.NumberType == EDamageNumberType.Damage || numberData.NumberType == EDamageNumberType.Heal || numberData.NumberType == EDamageNumberType.Shield)
                return true;
        }

        return false;
    }

    public int GetSamePreviewNumbersCount(ShowNumberData otherNumber)
    {
        int count = 0;
        foreach (ShowNumberData number in PreviewNumbers)
        {
            // Matches on type and value, and on whether both entries or neither come from the
            // current PreviewAction; an entry taken from PreviewNumbers itself counts itself.
            if (number.NumberType == otherNumber.NumberType &&
                number.Number == otherNumber.Number &&
                (number.Source == CombatStateManager.Instance.PreviewAction) == (otherNumber.Source == CombatStateManager.Instance.PreviewAction))
            {
                count++;
            }
        }

        return count;
    }

    public void ClearPreview()
    {
        // ShowNumber only ever appends here, so without this call counts from earlier previews
        // would add up.
        PreviewNumbers.Clear();
    }
    #endregion
}
