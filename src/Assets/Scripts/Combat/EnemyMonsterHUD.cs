/*
 * Shows the combat HUD above a monster that does not belong to the player: a health bar, one or
 * several previews of the actions its AI has picked, and reset-poise icons. Init must run before
 * anything else, because it stores the Monster that every other method reads, parents the HUD to
 * that monster, and hides everything for player-owned units. Show then sets which previews are
 * visible from the AI's preview count, fills them with the picked actions and refreshes the health
 * bar. PreviewAction and ClearPreview pass hover state to the health bar and toggle stagger or
 * interrupt markers on the previews, which GetPreviewByIndex maps from action index to preview
 * object.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class EnemyMonsterHUD : UIDisableBaseClass
{
    [FormerlySerializedAs("HealthBar")]
    [Header("References")]
    public EnemyMonsterHealthBar EnemyMonsterHealthBar;
    public EnemyActionPreview ActionPreview;
    public List<EnemyActionPreview> AdditionalActionPreviews;
    public SpriteRenderer ResetPoiseIcon;
    public SpriteRenderer ResetPoiseIconBig;

    public Monster Monster { get; private set; }

    private void Awake()
    {
        ActionPreview.gameObject.SetActive(true);
        foreach (EnemyActionPreview actionPreview in AdditionalActionPreviews)
        {
            actionPreview.gameObject.SetActive(true);
        }
        // Both reset-poise icons start hidden; only Show turns them on, when the AI plans a poise
        // reset.
        ResetPoiseIcon.gameObject.SetActive(false);
        ResetPoiseIconBig.gameObject.SetActive(false);
    }

    public void Init(Monster monster)
    {
        Monster = monster;
        // Passing false keeps the HUD's local offset, so it sits at the same spot relative to the
        // monster and follows it.
        transform.SetParent(monster.transform, false);

        // hide enemy HUD for player units
        if (Monster.BelongsToPlayer)
        {
            HideAll();
        }
        else
        {
            EnemyMonsterHealthBar.Init(monster);
            ActionPreview.Init(monster);
            foreach (EnemyActionPreview actionPreview in AdditionalActionPreviews)
            {
                actionPreview.Init(monster);
            }
        }
    }

    public void Show()
    {
        // hide enemy HUD for player units
        if (Monster.BelongsToPlayer)
        {
            return;
        }

        // After activation, the world z is forced to 0 so the HUD sits at depth zero whatever the
        // monster's own z.
        gameObject.SetActive(true);
        Vector3 position = transform.position;
        position.z = 0;
        transform.position = position;

        // Previews stay visible only while the monster has not finished its turn, and the count
        // picks between the single-preview and multi-preview layouts.
        SetActionPreviewVisibility(!Monster.Turn.FinishedTurn, Monster.AI.PreviewActionCount);
        var isGoingToResetPoise = !Monster.BelongsToPlayer && Monster.AI.IsGoingToResetPoise;
        ResetPoiseIcon.gameObject.SetActive(isGoingToResetPoise);
        ResetPoiseIconBig.gameObject.SetActive(isGoingToResetPoise);

        PreviewActions();

        SetHealthBarVisibility(true);
        EnemyMonsterHealthBar.UpdateHealthBar();
    }
    /// <summary>
    /// Covers three cases: several picked actions fill one preview each from PickedActionList, one
    /// action uses PickedAction and PickedTarget on the main preview, and zero passes nulls to
    /// blank the main preview. Subclasses override this to reposition previews.
    /// </summary>
    protected virtual void PreviewActions()
    {
        if (Monster.AI.PreviewActionCount > 1)
        {
            for (int i = 0; i < Monster.AI.PreviewActionCount; ++i)
            {
                GetPreviewByIndex(i).PreviewAIPickedAction(
                    Monster.AI.PickedActionList[i].Action,
                    Monster.AI.PickedActionList[i].Target);
            }
        }
        else if (Monster.AI.PreviewActionCount > 0)
        {
            ActionPreview.PreviewAIPickedAction(Monster.AI.PickedAction, Monster.AI.PickedTarget);
        }
        else
        {
            ActionPreview.PreviewAIPickedAction(null, null);
        }
    }
    public void PreviewAction(bool isSelected, bool isTargetSelection)
    {
        EnemyMonsterHealthBar.PreviewAction(isSelected, isTargetSelection);
        PreviewActionInterrupt();
    }
    public void ClearPreview()
    {
        EnemyMonsterHealthBar.ClearPreview();
        ClearPreviewActionInterrupt();
    }
    /// <summary>
    /// Indices run in reverse. With 3 previewed actions, index 0 maps to
    /// AdditionalActionPreviews[2] and index 2 maps to [0]. With only one action, or a list too
    /// short for the mapped slot, it falls back to the main ActionPreview.
    /// </summary>
    public EnemyActionPreview GetPreviewByIndex(int index)
    {
        if (Monster.AI.PreviewActionCount > 1)
        {
            int index2 = Monster.AI.PreviewActionCount - 1 - index;
            if (AdditionalActionPreviews.Count > index2)
            {
                return AdditionalActionPreviews[index2];
            }
        }
        return ActionPreview;
    }

    public void PreviewActionInterrupt()
    {
        if (Monster.AI.PreviewActionCount == 0)
        {
            return;
        }

        // For each picked action, a predicted stagger takes priority over a predicted purge, and
        // an action with neither flag keeps its current marker.
        for (int i = 0; i < Monster.AI.PreviewActionCount; ++i)
        {
            if (Monster.AI.PickedActionList[i].PreviewStaggered)
            {
                GetPreviewByIndex(i).ShowInterruptPreview(EnemyActionPreview.EPreviewType.Stagger);
            }
            else if (Monster.AI.PickedActionList[i].PreviewPurged)
            {
                GetPreviewByIndex(i).ShowInterruptPreview(EnemyActionPreview.EPreviewType.Interrupt);
            }
        }
    }
    public void ClearPreviewActionInterrupt()
    {
        // Resets the main preview and every additional preview, whatever the current preview
        // count.
        ActionPreview.ShowInterruptPreview(EnemyActionPreview.EPreviewType.NoPreview);
        foreach (EnemyActionPreview additionalActionPreview in AdditionalActionPreviews)
        {
            additionalActionPreview.ShowInterruptPreview(EnemyActionPreview.EPreviewType.NoPreview);
        }
    }

    public void HideAll()
    {
        SetActionPreviewVisibility(false);
        SetHealthBarVisibility(false);
        ResetPoiseIcon.gameObject.SetActive(false);
    }
    public void SetHealthBarVisibility(bool visible)
    {
        if (EnemyMonsterHealthBar != null)
        {
            EnemyMonsterHealthBar.gameObject.SetActive(visible && !Monster.BelongsToPlayer);
        }
    }
    /// <summary>
    /// The main preview is shown only when exactly one action is displayed, and additional preview
    /// i only when previewsToDisplay &gt; i. Example: 2 gives main off, [0] and [1] on, [2] off.
    /// AdditionalActionPreviews must hold at least one element.
    /// </summary>
    public void SetActionPreviewVisibility(bool visible, int previewsToDisplay = 1)
    {
        if (EnemyMonsterHealthBar != null)
        {
            ActionPreview.gameObject.SetActive(visible && !Monster.BelongsToPlayer && previewsToDisplay == 1);
            AdditionalActionPreviews[0].gameObject.SetActive(visible && !Monster.BelongsToPlayer && previewsToDisplay > 1);
            for (int i = 1; i < AdditionalActionPreviews.Count; ++i)
            {
                AdditionalActionPreviews[i].gameObject.SetActive(visible && !Monster.BelongsToPlayer && previewsToDisplay > i);
            }
        }
    }

    public void SetVisibility(bool canShow)
    {
        // Pushes the flag to this HUD, the main preview, the health bar and its buff view.
        CanShow = canShow;
        ActionPreview.CanShow = canShow;
        EnemyMonsterHealthBar.CanShow = canShow;
        EnemyMonsterHealthBar.BuffView.CanShow = canShow;
    }
    
}
