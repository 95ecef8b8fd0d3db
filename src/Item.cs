/*
 * Component pairing an item's data asset with the GameObject that represents it.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
    public ItemInfo itemInfo;
    public GameObject itemGameObject;
}
