using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class ExplorationMonsterInfoActionList : MonoBehaviour
{
    [Header("References - Self")]
    public Transform ActionsContainer;
    public SpriteRenderer BackgroundBox;
    public SpriteRenderer BackgroundBorder;

    [Header("References - Assets")]
    public ExplorationMonsterInfoActionDescription ActionPrefab;

    [Header("Settings")]
    public float EntryBuffer = 8;
    public float Margins = 6;
    public float DividerHeight = 3f;
    float totalHeight;


    List<ExplorationMonsterInfoActionDescription> actionItems;
    public Monster Monster { get; private set; }    

    public void Init(Monster monster)
    {
        this.Monster = monster;
        actionItems = new List<ExplorationMonsterInfoActionDescription>();
        ClearActions();
        PopulateActions();
        AdjustBoxSize();
    }

    void ClearActions()
    {
        foreach (Transform child in ActionsContainer)
        {
            Destroy(child.gameObject);
        }

        ActionsContainer.DetachChildren();
        actionItems.Clear();
    }

    void PopulateActions()
    {
        List<SkillInstance> playerActions = new List<SkillInstance>();
        foreach (SkillInstance action in Monster.SkillManager.Actions)
        {
            if (!action.HideInInspector)
            {
                playerActions.Add(action);
            }
        }

        SkillInstance defaultAttack = playerActions.Where(action => action.Action.gameObject == Prefabs.Instance.DefaultAttack).FirstOrDefault();
        if(defaultAttack != null)
        {
            playerActions.Remove(defaultAttack);
        }

        SkillInstance resetPoiseAction = playerActions.Where(action => action.Action.IsResetPoiseAction()).FirstOrDefault();
        if (resetPoiseAction != null)
        {
            playerActions.Remove(resetPoiseAction);
        }


        if (playerActions.Count == 0)
        {
            playerActions.Add(new SkillInstance(WorldData.Instance.GetReferenceable(ActionPrefab.EmptyActionPrefab.GetComponent<BaseAction>().ID), Monster));
        }

        totalHeight = 0;

        for (int i=0; i< playerActions.Count; i++)
        {
            ExplorationMonsterInfoActionDescription actionDescription = Instantiate(ActionPrefab, ActionsContainer);
            actionDescription.SetAction(playerActions[i], i < playerActions.Count-1);

            actionDescription.ActionName.ForceMeshUpdate();
            actionDescription.transform.localPosition = new Vector3(0, -totalHeight, 0);
            actionDescription.Divider.transform.localPosition = new Vector3(0, -(actionDescription.ActionName.textBounds.size.y + EntryBuffer), actionDescription.Divider.transform.localPosition.z);
            totalHeight += actionDescription.ActionName.textBounds.size.y + DividerHeight + EntryBuffer;
            actionItems.Add(actionDescription);
        }
    }

    void AdjustBoxSize()
    {
        float newSize = Margins * 2 + totalHeight - DividerHeight; 
        float originalWidth = BackgroundBox.size.x;
        BackgroundBox.size = new Vector2(originalWidth, newSize);
        BackgroundBorder.size = new Vector2(originalWidth, newSize);
    }

    public List<ExplorationMonsterInfoActionDescription> GetItems()
    {
        return actionItems;
    }
}
