/*
 * Collects the children of the level generator's prop parent. Every UpdateInterval seconds, it
 * deactivates the props farther than VisibilityDistance from the player and reactivates hidden
 * props that are back in range. hiddenProps records only the props this manager switched off, so a
 * prop disabled elsewhere is never turned back on by it. SetUpPropVisibilityManager has to run
 * after the props are placed, and Disable undoes all the hiding and forgets the list.
 */
using System.Collections.Generic;
using UnityEngine;

// Hides the placed props that are far away from the player and shows them again when the player comes close
public class PropVisibilityManager : MonoBehaviour
{
    public static PropVisibilityManager Instance { get; private set; }

    [Header("Settings")]
    public float VisibilityDistance = 640f;
    public float UpdateInterval = 0.25f;

    private readonly List<GameObject> props = new List<GameObject>();
    private readonly HashSet<GameObject> hiddenProps = new HashSet<GameObject>();
    private bool isActive;
    private float timer;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void SetUpPropVisibilityManager()
    {
        // Calling Disable first restores props hidden in an earlier level and empties the list, so
        // a second setup does not add any prop twice.
        Disable();

        foreach (Transform prop in LevelGenerator.Instance.PropGenerator.PrefabParentGO.transform)
        {
            props.Add(prop.gameObject);
        }

        isActive = true;
        timer = 0f;
        // A first pass runs at once, so far props are hidden without waiting for the first
        // interval.
        UpdateVisibility();
    }

    public void Disable()
    {
        isActive = false;

        // show everything this manager has hidden
        foreach (GameObject prop in hiddenProps)
        {
            if (prop != null)
            {
                prop.SetActive(true);
            }
        }
        hiddenProps.Clear();
        props.Clear();
    }

    private void Update()
    {
        if (!isActive || PlayerMovementController.Instance == null)
        {
            return;
        }

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            // With the default of 0.25 s, a check runs about four times a second instead of every
            // frame.
            timer = UpdateInterval;
            UpdateVisibility();
        }
    }

    private void UpdateVisibility()
    {
        Vector2 center = PlayerMovementController.Instance.transform.position;

        foreach (GameObject prop in props)
        {
            if (prop == null)
            {
                continue;
            }

            bool inRange = Vector2.Distance(prop.transform.position, center) <= VisibilityDistance;
            if (!inRange && prop.activeSelf)
            {
                prop.SetActive(false);
                hiddenProps.Add(prop);
            }
            else if (inRange && hiddenProps.Contains(prop))
            {
                prop.SetActive(true);
                hiddenProps.Remove(prop);
            }
        }
    }
}
