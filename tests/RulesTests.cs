using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, through the game's own classes in this process.</summary>
public class RulesTests
{
    /// <summary>
    /// Static, so view ids keep rising across every test in the run, the first being 501.
    /// </summary>
    static int lastViewId = 500;

    static RulesTests() => Engine.Build(Program.Prefabs);

    /// <summary>
    /// Reads a non-public instance field by name; a wrong name makes GetField return null and the
    /// call throw.
    /// </summary>
    static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>A networked copy of the prefab, owned by that player, as PUN makes it.</summary>
    static GameObject Spawn(string prefab, Player owner, params object[] data) =>
        Engine.Instantiate(Resources.Load<GameObject>(prefab), null, Vector3.zero, Quaternion.identity, copy =>
        {
            var view = copy.GetComponent<PhotonView>();
            view.ViewID = ++lastViewId;
            view.Owner = owner;
            view.InstantiationData = data;
        });

    /// <summary>
    /// The manager is spawned first and its view id becomes the controller's instantiation data.
    /// </summary>
    static PlayerController Body(Player owner) =>
        Spawn(PrefabManager.GetPrefab("PlayerController"), owner, Spawn(PrefabManager.GetPrefab("PlayerManager"), owner).GetComponent<PhotonView>().ViewID).GetComponent<PlayerController>();

    static T Inactive<T>() where T : Component
    {
        var holder = new GameObject();
        holder.SetActive(false);
        return holder.AddComponent<T>();
    }

    [Fact]
    public void Ammo_is_counted_per_type()
    {
        var ammo = new AmmoHolder { ARAmmo = 2 };
        Assert.False(ammo.HasAmmo(AmmoTypes.ShotgunAmmo));
        Assert.True(ammo.HasAmmo(AmmoTypes.ARAmmo, 2));
        Assert.False(ammo.HasAmmo(AmmoTypes.ARAmmo, 3));
        ammo.Remove(AmmoTypes.ARAmmo, 1);
        ammo.Add(AmmoTypes.ShotgunAmmo, 4);
        ammo.Set(AmmoTypes.ChaingunAmmo, 7);
        Assert.Equal((1, 4, 7), (ammo.ARAmmo, ammo.ShotgunAmmo, ammo.Get(AmmoTypes.ChaingunAmmo)));
        var fresh = new AmmoHolder { PRAmmo = 1 };
        fresh.Add(AmmoTypes.PRAmmo, 2);
        Assert.Equal(3, fresh.PRAmmo);
    }

    [Fact]
    public void Menus_open_by_name()
    {
        var manager = Inactive<MenuManager>();
        var menus = new[] { "A", "B", "A" }.Select(name => new GameObject(name).AddComponent<Menu>()).ToArray();
        manager.GetType().GetField("menus", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, menus);
        manager.SetMainScreen("B");
        Assert.Equal(new[] { false, true, false }, menus.Select(m => m.gameObject.activeSelf));
        manager.SetMainScreen("C");
        Assert.DoesNotContain(menus, m => m.gameObject.activeSelf);
        manager.OpenMenu("A");
        Assert.Equal(new[] { true, false, true }, menus.Select(m => m.gameObject.activeSelf));
    }

    [Fact]
    public void Chat_keeps_the_eight_newest_first()
    {
        var chat = new GameObject().AddComponent<ChatSystem>();
        chat.gameObject.SetActive(false);
        for (int i = 1; i <= 9; i++)
            ChatSystem.SendNonPlayerMessage("m" + i);
        var messages = Field<List<ChatSystem.ChatMessage>>(chat, "chatMessages");
        // Nine messages go in and m9 down to m2 remain, newest first; the oldest, m1, is dropped.
        Assert.Equal(Enumerable.Range(2, 8).Reverse().Select(i => "m" + i), messages.Select(m => m.message));
    }

    [Fact]
    public void Players_are_hurt_by_others_only_and_on_the_owner()
    {
        var me = PhotonNetwork.LocalPlayer;
        var bob = new Player { NickName = "Bob", UserId = "bob" };
        var mine = Body(me);
        var bobs = Body(bob);
        ((IDamageable)mine).TakeDamage(DamageSource.DamageFromPlayer(me), 100);
        ((IDamageable)mine).TakeDamage(DamageSource.DamageFromPlayer(bob), 30);
        ((IDamageable)bobs).TakeDamage(DamageSource.DamageFromPlayer(me), 30);
        // The 100 the local player deals to himself is ignored and Bob's 30 leaves 70; Bob's body,
        // owned by another player, keeps its 100 on this client.
        Assert.Equal(70f, Field<float>(mine, "currentHealth"));
        Assert.Equal(100f, Field<float>(bobs, "currentHealth"));
    }

    [Fact]
    public void A_killed_enemy_leaves_its_spawner_and_a_copy_dies_too()
    {
        var spawner = Inactive<Spawner>();
        spawner.spawnedEnemies = new List<Enemy>();
        var own = Spawn(PrefabManager.GetEnemyPrefab("Zombie"), PhotonNetwork.LocalPlayer).GetComponent<Enemy>();
        var copy = Spawn(PrefabManager.GetEnemyPrefab("Zombie"), new Player()).GetComponent<Enemy>();
        own.SetSpawner(spawner);
        spawner.spawnedEnemies.Add(own);
        own.TakeDamage(DamageSource.Empty, 25);
        copy.TakeDamage(DamageSource.Empty, 25);
        // One engine frame lets both killed enemies go, so they compare equal to null through
        // Unity's overloaded equality.
        Engine.Frame();
        Assert.Empty(spawner.spawnedEnemies);
        Assert.True(own == null && copy == null);
    }

    [Fact]
    public void Projectiles_die_on_a_hit_or_after_their_time()
    {
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0, 0, 3);
        wall.AddComponent<BoxCollider>();
        var flying = Spawn(PrefabManager.GetProjectilePrefab("TestProjectile"), PhotonNetwork.LocalPlayer).GetComponent<Projectile>();
        var idle = Spawn(PrefabManager.GetProjectilePrefab("TestProjectile"), PhotonNetwork.LocalPlayer).GetComponent<Projectile>();
        // The idle projectile sits at z = -5 and is never set up, so it is expected to go only
        // once its time runs out.
        idle.transform.position = new Vector3(0, 0, -5);
        flying.SetUp(DamageSource.Empty, Vector3.forward, 10, 10);
        for (int i = 0; i < 25; i++)
            Engine.Frame();
        // The flying one, sent along +z toward the wall at z = 3, must be gone within 25 frames.
        Assert.True(flying == null);
        Assert.False(idle == null);
        for (int i = 0; i < 130; i++)
            Engine.Frame();
        Assert.True(idle == null);
        // The world is shared across tests, so the wall is removed.
        Object.Destroy(wall);
    }
}
