/*
 * Declares the ammo kinds and a weapon data asset that extends ItemInfo with damage, range, firing
 * and ammo settings.
 */
using UnityEngine;

public enum AmmoTypes
{
    ARAmmo,
    ShotgunAmmo,
    PRAmmo,
    RLAmmo,
    BFGAmmo,
    GCAmmo,
    ChaingunAmmo,
}

[CreateAssetMenu(menuName = "BDoom Mutliplayer/Gun Info")]
public class GunInfo : ItemInfo
{
    public int damage;
    public float range;

    [Space]
    public bool isAutomatic;
    public int bulletConcentration;
    public float accuracy;
    public float shotTime;

    [Space]
    public AmmoTypes ammoType;
}
