/*
 * At start, nudges the object by a random offset and, when CanBeFlipped is set, mirrors every
 * SpriteRenderer on it or its children in about half of cases.
 */
using UnityEngine;

public class TilemapPrefabPositionRandomizer : MonoBehaviour
{
    [SerializeField] private float MovementHorizontal;
    [SerializeField] private float MovementVertical;
    [SerializeField] private bool CanBeFlipped;

    void Start()
    {
        // E.g. MovementHorizontal 0.5 gives an x shift anywhere from -0.5 to 0.5; z stays
        // unchanged.
        gameObject.transform.position += new Vector3(Random.Range(MovementHorizontal * -1, MovementHorizontal), Random.Range(MovementVertical * -1, MovementVertical), 0);
        if (CanBeFlipped && Random.value <= .50f)
        {
            var renderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (var renderer in renderers)
            {
                renderer.flipX = true;
            }
        }
    }
}
