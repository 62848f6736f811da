/*
 * Displays the buff icons of one monster as BuffView objects and reacts to that monster's
 * BuffManager add and remove callbacks. Views are kept in three lists (buffs, debuffs, other
 * notes) that are treated as one sequence in that order. The sequence is split into pages of
 * BuffsPerRow entries, and Update advances to the next page every ChangePageFrequency seconds when
 * more than one page exists. Awake creates the lists; Init must then bind a monster before any
 * callback does work.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;


public class BuffContainer : UIDisableBaseClass
{
    #region Settings

    public GameObject BuffPrefab;

    public GameObject BuffRoot;

    public int BuffsPerRow = 4;

    public int DistanceBetweenBuffs = 10;

    public float ChangePageFrequency = 1.5f;

    /// <summary>
    /// Index of the page shown; UpdatePositions falls back to 0 when it is out of range.
    /// </summary>
    protected int currentBuffPage;

    protected float changePageTimer;
    /// <summary>
    /// Last value passed to UpdateIcons, reused when a new view is added.
    /// </summary>
    protected bool isSelected;

    #endregion

    public Monster Monster { get; protected set; }

    public List<BuffView> Buffs { get; protected set; }

    public List<BuffView> DeBuffs { get; protected set; }

    public List<BuffView> Notes { get; protected set; }

    /// <summary>
    /// Integer division rounds toward zero, so 0 views give (0-1)/4+1 = 1 page, 4 views give 1 and
    /// 5 views give 2 when BuffsPerRow is 4.
    /// </summary>
    public int PageCount => (Buffs.Count + DeBuffs.Count + Notes.Count - 1) / BuffsPerRow + 1;


    protected void Awake()
    {
        Buffs = new List<BuffView>();
        DeBuffs = new List<BuffView>();
        Notes = new List<BuffView>();
    }

    public void Init(Monster monster)
    {
        CleanUp();

        Monster = monster;
        // The callbacks are assigned rather than added, so this container replaces any previous
        // listener on the monster's BuffManager.
        Monster.BuffManager.OnBuffAdded = OnBuffAdded;
        Monster.BuffManager.OnBuffRemoved = OnBuffRemoved;
    }

    public void CleanUp()
    {
        Clear();
        currentBuffPage = 0;
    }

    protected void Update()
    {
        if (PageCount > 1)
        {
            changePageTimer += Time.deltaTime;
            if (changePageTimer >= ChangePageFrequency)
            {
                // The page wraps around: with 2 pages, page 1 moves to (1+1)%2 = 0. SetBuffPage
                // also resets the timer.
                SetBuffPage((currentBuffPage + 1) % PageCount);
            }
        }
    }

    public virtual void OnBuffAdded(BuffInstance buff)
    {
        if(Monster == null)
            return;
        
        // Placed under BuffRoot with the container's layer so it renders with the rest of this UI.
        GameObject buffGameObject = Instantiate(BuffPrefab, BuffRoot.transform, false);
        buffGameObject.layer = gameObject.layer;
        BuffView buffView = buffGameObject.GetComponent<BuffView>();
        buffView.Init(buff, this);

        if (buff.BuffType == EBuffType.Buff)
        {
            Buffs.Add(buffView);
        }
        else if (buff.BuffType == EBuffType.Debuff)
        {
            DeBuffs.Add(buffView);
        }
        else
        {
           Notes.Add(buffView);
        }

        
        
        UpdatePositions();
        UpdateIcons(isSelected);
        
        
        // New views follow the container's current CanShow visibility.
        Utils.SetAllSpriteRendererEnabled(buffGameObject, CanShow);
    }

    protected void SetBuffPage(int page)
    {
        currentBuffPage = page;
        changePageTimer = 0;
        UpdatePositions();
    }

    public virtual void OnBuffRemoved(BuffInstance buff)
    {
        if(Monster == null)
            return;
        
        
        // Only the first view of this instance that is not already disappearing is told to
        // disappear. It is not removed from its list here.
        foreach (var buffView in GainBuffViewList(buff.BuffType))
        {
            if (!buffView.IsDisappearing && buffView.Buff == buff)
            {
                buffView.Disappear();
                break;
            }
        }

        UpdatePositions();
    }

    List<BuffView> GainBuffViewList(EBuffType buffType)
    {
        if (buffType == EBuffType.Buff)
        {
            return Buffs;
        }
        else if (buffType == EBuffType.Debuff)
        {
            return DeBuffs;

        }
        else
        {
            return Notes;
        }
    }

    public void Clear()
    {
        //Delete all children to properly acquire new buff views
        foreach (Transform o in transform)
        {
            Destroy(o.gameObject);
        }

        //Clear lists
        Buffs?.Clear();
        DeBuffs?.Clear();
        Notes?.Clear();
    }

    public virtual void UpdatePositions()
    {
        // After removals the current page can exceed the page count; SetBuffPage(0) repositions
        // again, so this call returns.
        if (currentBuffPage >= PageCount)
        {
            SetBuffPage(0);
            return;
        }

        // Index i runs over buffs, then debuffs, then notes. With BuffsPerRow 4, page 1 shows i =
        // 4 to 7; with 3 buffs, i = 5 is debuff 2 in slot 5 % 4 = 1. All other views are
        // deactivated.
        for (int i = 0; i < Buffs.Count + DeBuffs.Count + Notes.Count; i++)
        {
            //Only show buffs of the current page
            if (i >= BuffsPerRow * currentBuffPage && i < BuffsPerRow * currentBuffPage + BuffsPerRow)
            {
                if (i < Buffs.Count)
                {
                    Buffs[i].gameObject.SetActive(true);
                    Buffs[i].UpdatePosition(i % BuffsPerRow, BuffsPerRow, new Vector3(DistanceBetweenBuffs, 0, 0));
                }
                else if (i < Buffs.Count + DeBuffs.Count)
                {
                    DeBuffs[i-Buffs.Count].gameObject.SetActive(true);
                    DeBuffs[i-Buffs.Count].UpdatePosition(i % BuffsPerRow, BuffsPerRow, new Vector3(DistanceBetweenBuffs, 0, 0));
                }
                else
                {
                    Notes[i-Buffs.Count-DeBuffs.Count].gameObject.SetActive(true);
                    Notes[i-Buffs.Count-DeBuffs.Count].UpdatePosition(i % BuffsPerRow, BuffsPerRow, new Vector3(DistanceBetweenBuffs, 0, 0));
                }
            }
            else
            {
                if (i < Buffs.Count)
                {
                    Buffs[i].gameObject.SetActive(false);
                }
                else if (i < Buffs.Count + DeBuffs.Count)
                {
                    DeBuffs[i-Buffs.Count].gameObject.SetActive(false);
                }
                else
                {
                    Notes[i-Buffs.Count-DeBuffs.Count].gameObject.SetActive(false);
                }
            }
        }        
    }

    /// <summary>
    /// Only views in the Buffs list get the selection update; debuff and note views are not
    /// touched.
    /// </summary>
    public void UpdateIcons(bool selected)
    {
        isSelected = selected;
        foreach (BuffView buffView in Buffs)
        {
            buffView.UpdateIcons(selected);
        }
    }
}
