/*
 * Keeps a count per ammo type in serialized public fields and gives keyed access through a
 * dictionary mirror of them. Every keyed read or write first rebuilds the dictionary from the
 * fields, so the fields hold the real counts. Writes then copy the dictionary back into the
 * fields. HasAmmo, Get, Set, Add and Remove all go through this rebuild-then-copy cycle.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AmmoHolder
{
    public int ARAmmo;
    public int ShotgunAmmo;
    public int PRAmmo;
    public int RLAmmo;
    public int BFGAmmo;
    public int GCAmmo;
    public int ChaingunAmmo;

    [HideInInspector]
    private Dictionary<AmmoTypes, int> dict = new Dictionary<AmmoTypes, int>();

    public void UpdateDict()
    {
        // A fresh dictionary each time, so Add never meets an existing key and throws.
        dict = new Dictionary<AmmoTypes, int>();
        dict.Add(AmmoTypes.ARAmmo, ARAmmo);
        dict.Add(AmmoTypes.ShotgunAmmo, ShotgunAmmo);
        dict.Add(AmmoTypes.PRAmmo, PRAmmo);
        dict.Add(AmmoTypes.RLAmmo, RLAmmo);
        dict.Add(AmmoTypes.BFGAmmo, BFGAmmo);
        dict.Add(AmmoTypes.GCAmmo, GCAmmo);
        dict.Add(AmmoTypes.ChaingunAmmo, ChaingunAmmo);
    }

    /// <summary>
    /// Needs UpdateDict to have run first, since a new dictionary is empty and each lookup here
    /// would throw KeyNotFoundException.
    /// </summary>
    public void UpdateInspectorVaribles()
    {
        ARAmmo = dict[AmmoTypes.ARAmmo];
        ShotgunAmmo = dict[AmmoTypes.ShotgunAmmo];
        PRAmmo = dict[AmmoTypes.PRAmmo];
        RLAmmo = dict[AmmoTypes.RLAmmo];
        BFGAmmo = dict[AmmoTypes.BFGAmmo];
        GCAmmo = dict[AmmoTypes.GCAmmo];
        ChaingunAmmo = dict[AmmoTypes.ChaingunAmmo];
    }

    public bool HasAmmo(AmmoTypes type)
    {
        return Get(type) > 0;
    }

    /// <summary>
    /// True when the count covers the amount. For example, 3 rounds with amount 3 is true, and with
    /// amount 4 it is false.
    /// </summary>
    public bool HasAmmo(AmmoTypes type, int amount)
    {
        return Get(type) >= amount;
    }


    public int Get(AmmoTypes type)
    {
        UpdateDict();
        return dict[type];
    }
    public void Set(AmmoTypes type, int amount)
    {
        UpdateDict();
        dict[type] = amount;
        UpdateInspectorVaribles();
    }
    public void Add(AmmoTypes type, int amount)
    {
        // Add, Remove and Set refresh the dict from the fields first, as Get does.
        UpdateDict();
        dict[type] += amount;
        UpdateInspectorVaribles();
    }

    public void Remove(AmmoTypes type, int amount)
    {
        UpdateDict();
        // There is no floor at zero, so removing 5 from 2 leaves -3.
        dict[type] -= amount;
        UpdateInspectorVaribles();
    }
}
