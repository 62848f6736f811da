/*
 * On Awake moves itself by (-1, -33) and registers with the prop generator as a fence prop
 * spawner; GetProp returns a random entry of its prop list, or null when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropSpawner : MonoBehaviour
{
    [SerializeField] List<GameObject> possibleProps = new List<GameObject>();

    private void Awake() 
    {
        ///Correcting for the fence offset of -1, -33, -16
        transform.position += new Vector3(-1, -33);

        LevelGenerator.Instance.PropGenerator.AddFencePropSpawner(this);
    }

    public GameObject GetProp()
    {
        if (possibleProps.Count == 0) return null; 
        return possibleProps[Mathf.RoundToInt(Random.value * (possibleProps.Count - 1))];
    }

}
