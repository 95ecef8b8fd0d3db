/*
 * Empty base asset type for item data, which GunInfo extends.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "BDoom Mutliplayer/Item Info")]
public class ItemInfo : ScriptableObject
{

}
