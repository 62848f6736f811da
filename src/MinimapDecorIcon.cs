/*
 * Registers this object's decor icon with the Minimap singleton, optionally during Awake, and can
 * later swap in the updated sprite pair or register an entry with no sprites.
 */
using UnityEngine;

public class MinimapDecorIcon : MonoBehaviour
{
    [SerializeField] bool AtMinimapIconAtAwake;
    [SerializeField] Sprite MinimapIcon;
    [SerializeField] Sprite MapIcon;
    [SerializeField] Sprite MinimapIconUpdated;
    [SerializeField] Sprite MapIconUpdated;

    void Awake()
    {
        if (AtMinimapIconAtAwake)
        {
            AddMinimapIcon();
        }
    }

    public void AddMinimapIcon()
    {
        Minimap.Instance.AddDecorIcon(gameObject, gameObject, MinimapIcon, MapIcon);
    }

    public void AddEmptyMinimapIcon()
    {
        Minimap.Instance.AddDecorIcon(gameObject, gameObject, null, null);
    }

    public void UpdateIcon()
    {
        // Passes this gameObject as the key, the same object given when the icon was added.
        Minimap.Instance.UpdateDecorIcon(gameObject, MinimapIconUpdated, MapIconUpdated);
    }
}
