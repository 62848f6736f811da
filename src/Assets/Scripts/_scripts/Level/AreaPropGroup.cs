/*
 * Hands the children of a group object to the prop generator one by one, each tied to a tilemap
 * area, and then runs a follow-up chosen in the inspector. Disassemble does the hand-over first
 * and the follow-up second. The handed-over children are kept in previousChildren, which the
 * secret room follow-ups pass on. With DisassembleOnAwake set, Awake runs before any later
 * AssignArea call, so each child's area is looked up instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AreaPropGroup : MonoBehaviour
{
    [SerializeField] private bool DisassembleOnAwake = false;
    [SerializeField] private GameObject ParentToDisassemble;
    [SerializeField] private DisassembleType OnDisassembleType;

    private enum DisassembleType
    {
        None,
        Event,
        SecretRoomContent,
        SecretRoomDecoy,
    }

    public UnityEvent OnDisassemble;

    /// <summary>
    /// Grows with each Disassemble or AddPreviousChild call and is never cleared here, so a second
    /// Disassemble adds the same children again.
    /// </summary>
    private List<GameObject> previousChildren = new List<GameObject>();
    private TilemapArea area; // Optional - Used if we disassemble children in a parent that doesn't belong to the hierarchy of the group 
    private void Awake()
    {
        if (DisassembleOnAwake)
        {
            Disassemble();
        }
    }


    public void Disassemble()
    {
        DisassembleChildren();
        TriggerDisassembleEvent();
    }

    public void AddPreviousChild(GameObject child)
    {
        previousChildren.Add(child);
    }

    private void DisassembleChildren()
    {
        if (ParentToDisassemble == null){
            ParentToDisassemble = gameObject;
        }

        // Walks from the last child down, so the indices still to visit stay valid if handing a
        // child over moves it out of this parent.
        for (int i = ParentToDisassemble.transform.childCount - 1; i >= 0; --i)
        {
            GameObject child = ParentToDisassemble.transform.GetChild(i).gameObject;

            // Without an assigned area, each child's area comes from the map cell under its world
            // position.
            if (area == null)
            {
                var map = LevelGenerator.Instance.Map.GetArea(LevelGenerator.Instance.Map.WorldPositionToDataPosition(child.transform.position));
                PropGenerator.Instance.AddPremadeAreaProp(child, map);
            }
            else
            {
                PropGenerator.Instance.AddPremadeAreaProp(child, area);
            }
                
            AddPreviousChild(child);
        }
    }

    public void AssignArea(TilemapArea area)
    {
        this.area = area;
    }

    private void TriggerDisassembleEvent()
    {
        switch (OnDisassembleType)
        {
            default:
            case DisassembleType.None:
                break;

            case DisassembleType.Event:
                OnDisassemble?.Invoke();
                break;

            case DisassembleType.SecretRoomContent:
                // Each entry is cast to SecretRoomInteractable, so an entry of any other type
                // throws InvalidCastException.
                LevelGenerator.Instance.Map.SecretRoomInteractables.ForEach(x => ((SecretRoomInteractable)x).AssignAsContent(previousChildren));
                break;

            case DisassembleType.SecretRoomDecoy:
                LevelGenerator.Instance.Map.SecretRoomInteractables.ForEach(x => ((SecretRoomInteractable)x).AssignAsDecoy(previousChildren));
                break;
        }
    }
}
