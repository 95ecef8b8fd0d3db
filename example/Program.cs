// The start. It plays the Unity engine's part and no more: builds scene 0 (menu), scene 1 (game) and the
// prefabs from the game's own classes, loads scene 0, runs 50 frames a second of real time and turns each
// line of standard input into the player's input, taking the next once the last is done (README lists the
// commands). End of input quits.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static GameObject roomListItem, playerListItem;

    static void Main()
    {
        Engine.Build(Prefabs);
        Engine.Scenes.Add(MenuScene);
        Engine.Scenes.Add(GameScene);
        SceneManager.LoadScene(0);

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        IEnumerator command = null;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (long frame = 1; Engine.Running; frame++)
        {
            while (command == null || !command.MoveNext())
            {
                command = lines.TryTake(out var line) ? Run(line) : null;
                if (command == null)
                    break;
            }
            if (command == null && lines.IsCompleted)
                break;
            Engine.Frame();
            long ahead = frame * 20 - clock.ElapsedMilliseconds;
            if (ahead > 0)
                Thread.Sleep((int)ahead);
        }
    }

    static IEnumerator Run(string line)
    {
        var words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "type":
                var parts = rest.Split(' ', 2);
                var field = Shown<TMP_InputField>().FirstOrDefault(f => f.name == parts[0]);
                if (field == null)
                {
                    Console.WriteLine("no field " + parts[0]);
                    break;
                }
                field.text = parts.Length > 1 ? parts[1] : "";
                field.onEndEdit.Invoke();
                break;
            case "click":
                var button = Shown<Button>().FirstOrDefault(b => b.name == rest || Label(b) == rest);
                if (button == null)
                    Console.WriteLine("no button " + rest);
                else
                    button.onClick.Invoke();
                break;
            case "key":
                Input.SetKey(Enum.Parse<KeyCode>(rest), true);
                yield return null;
                Input.SetKey(Enum.Parse<KeyCode>(rest), false);
                yield return null;
                break;
            case "hold":
            case "release":
                Input.SetKey(Enum.Parse<KeyCode>(rest), words[0] == "hold");
                break;
            case "mouse":
                var move = rest.Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                Input.Feed(move[0], move[1], "");
                yield return null;
                break;
            case "text":
                Input.Feed(0, 0, rest);
                yield return null;
                break;
            case "wait":
                float start = Time.time;
                bool timed = float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds);
                while (timed ? Time.time - start < seconds : !ScreenText().Contains(rest))
                {
                    if (!timed && Time.time - start > 30)
                    {
                        Console.WriteLine("wait timed out: " + rest);
                        break;
                    }
                    yield return null;
                }
                break;
            case "show":
                Console.WriteLine($"screen at {Time.time:F2} s");
                Console.WriteLine(ScreenText());
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    static IEnumerable<GameObject> Tree(GameObject root) => new[] { root }.Concat(root.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject)));
    static IEnumerable<T> Shown<T>() => Engine.Roots.SelectMany(Tree).Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
    static string Label(Button button) => button.GetComponentInChildren<Text>()?.text ?? button.name;

    static string ScreenText()
    {
        var screen = new StringBuilder();
        foreach (var component in Shown<Component>())
        {
            string shown = component switch
            {
                Menu menu => "menu: " + menu.name,
                TMP_InputField field => $"field {field.name}: {field.text}",
                TMP_Text text => "text: " + text.text,
                Text text => "text: " + text.text,
                TextMesh text => "label: " + text.text,
                Button button => "button: " + Label(button),
                _ => null,
            };
            if (shown != null)
                screen.AppendLine(shown);
        }
        foreach (var label in GUI.Drawn)
            screen.AppendLine("gui: " + label);
        screen.AppendLine($"cursor: {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}");
        screen.AppendLine("fullscreen: " + Screen.fullScreen);
        foreach (var root in Engine.Roots.Where(g => g.activeInHierarchy && !g.GetComponent<Canvas>()))
        {
            var view = root.GetComponent<PhotonView>();
            var particles = root.GetComponent<ParticleSystem>();
            screen.AppendLine($"object: {root.name}{(view ? " #" + view.ViewID : "")} {root.transform.position}{(particles ? " " + particles.color : "")}");
        }
        return screen.ToString();
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, float z = 0)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = new Vector3(x, y, z);
        return child;
    }

    static GameObject AddButton(GameObject parent, string name, UnityEngine.Object target, string method, object argument = null)
    {
        var button = Child(parent, name);
        button.AddComponent<Button>().onClick.AddPersistentCall(target, method, argument);
        return button;
    }

    static readonly Dictionary<string, GameObject> prefabs = new();

    static GameObject Prefab(string path)
    {
        var prefab = prefabs[path] = new GameObject(path.Split('/').Last());
        prefab.AddComponent<PhotonView>();
        return prefab;
    }

    internal static void Prefabs()
    {
        roomListItem = new GameObject("RoomListItem");
        var item = roomListItem.AddComponent<RoomListItem>();
        roomListItem.AddComponent<Button>().onClick.AddPersistentCall(item, nameof(RoomListItem.OnClick));
        item.RoomName = Child(roomListItem, "Name").AddComponent<Text>();
        prefabs["RoomListItem"] = roomListItem;

        playerListItem = prefabs["PlayerListItem"] = new GameObject("PlayerListItem");
        Set(playerListItem.AddComponent<PlayerListItem>(), "PlayerName", Child(playerListItem, "Name").AddComponent<Text>());

        Prefab(PrefabManager.GetPrefab("PlayerManager")).AddComponent<PlayerManager>();

        var player = Prefab(PrefabManager.GetPrefab("PlayerController"));
        player.layer = 3;
        player.AddComponent<PhotonTransformView>();
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<Rigidbody>();
        var controller = player.AddComponent<PlayerController>();
        controller.ammo = new AmmoHolder { ARAmmo = 5 };
        controller.cameraHolder = Child(player, "CameraHolder", 0, 0.6f, 0);
        Child(controller.cameraHolder, "Camera").AddComponent<Camera>();
        var gunObject = Child(controller.cameraHolder, "Gun", 0, -0.2f, 0.3f);
        gunObject.AddComponent<Animator>();
        var gun = gunObject.AddComponent<Gun>();
        gun.firePoint = Child(gunObject, "FirePoint", 0, 0, 0.4f).transform;
        gun.gun = ScriptableObject.CreateInstance<GunInfo>();
        gun.gun.damage = 25;
        gun.gun.range = 100;
        gun.gun.bulletConcentration = 1;
        gun.gun.shotTime = 0.2f;
        var feet = Child(player, "GroundCheck", 0, -1, 0);
        feet.AddComponent<SphereCollider>().isTrigger = true;
        feet.GetComponent<SphereCollider>().radius = 0.3f;
        feet.AddComponent<PlayerGroundCheck>();
        var label = Child(player, "NameLabel", 0, 1.4f, 0);
        label.AddComponent<TextMesh>();
        label.AddComponent<PlayerName>();

        AddEnemy<MeleeEnemy>("Zombie", 10, 1.5f);
        var archer = AddEnemy<RangedEnemy>("Archer", 12, 10);
        archer.FirePoint = Child(archer.gameObject, "FirePoint", 0, 0, 1).transform;
        archer.projectileSpeed = 12;

        var projectile = Prefab(PrefabManager.GetProjectilePrefab("TestProjectile"));
        projectile.AddComponent<SphereCollider>().radius = 0.2f;
        projectile.AddComponent<Rigidbody>().useGravity = false;
        projectile.AddComponent<Projectile>().despawnTime = 3;

        Prefab(PrefabManager.GetParticalPrefab("HitPartical")).AddComponent<ParticleSystem>().duration = 0.5f;
        Prefab(PrefabManager.GetParticalPrefab("GunFirePartical")).AddComponent<ParticleSystem>().duration = 0.5f;

        foreach (var prefab in prefabs)
            Resources.Add(prefab.Key, prefab.Value);
    }

    static T AddEnemy<T>(string name, float sightRange, float attackRange) where T : Enemy
    {
        var prefab = Prefab(PrefabManager.GetEnemyPrefab(name));
        prefab.AddComponent<CapsuleCollider>();
        prefab.AddComponent<NavMeshAgent>().speed = 3;
        var enemy = prefab.AddComponent<T>();
        enemy.Name = name;
        enemy.walkPointRange = 2;
        enemy.timeBetweenAttacks = 2;
        enemy.sightRange = sightRange;
        enemy.attackRange = attackRange;
        return enemy;
    }

    static void MenuScene()
    {
        var launcher = new GameObject("Launcher").AddComponent<Launcher>();
        new GameObject("RoomManager").AddComponent<RoomManager>();
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        var menuManager = canvas.AddComponent<MenuManager>();
        var menus = new[] { "Loading Screen", "Title Screen", "Room Screen", "Error Screen" }.Select(n => Child(canvas, n).AddComponent<Menu>()).ToArray();
        Set(menuManager, "menus", menus);
        GameObject loading = menus[0].gameObject, title = menus[1].gameObject, room = menus[2].gameObject, error = menus[3].gameObject;

        Child(loading, "Loading").AddComponent<TMP_Text>().text = "Loading...";
        var username = Child(title, "Username").AddComponent<TMP_InputField>();
        username.onEndEdit.AddPersistentCall(launcher, nameof(Launcher.UpdateUsername));
        Set(launcher, "UsernameInputField", username);
        Set(launcher, "CreateRoomInputField", Child(title, "RoomName").AddComponent<TMP_InputField>());
        AddButton(title, "Create Room", launcher, nameof(Launcher.CreateRoom));
        AddButton(title, "Quit", launcher, nameof(Launcher.QuitGame));
        Set(launcher, "RoomListContent", Child(title, "Room List").transform);
        Set(launcher, "RoomListItemPrefab", roomListItem);

        Set(launcher, "RoomNameText", Child(room, "Room Name").AddComponent<TMP_Text>());
        Set(launcher, "PlayerCountText", Child(room, "Player Count").AddComponent<TMP_Text>());
        Set(launcher, "PlayerListContent", Child(room, "Player List").transform);
        Set(launcher, "PlayerListItemPrefab", playerListItem);
        Set(launcher, "StartGameButton", AddButton(room, "Start Game", launcher, nameof(Launcher.StartGame)));
        AddButton(room, "Leave Room", launcher, nameof(Launcher.LeaveRoom));

        Set(launcher, "ErrorScreenText", Child(error, "Error").AddComponent<TMP_Text>());
        AddButton(error, "Back", menuManager, nameof(MenuManager.SetMainScreen), menus[1]);
        foreach (var menu in menus.Skip(1))
            menu.Close();
    }

    static void GameScene()
    {
        var ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(80, 1, 80);

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        var gameMenu = canvas.AddComponent<GameMenuManager>();
        Child(canvas, "Crosshair").AddComponent<Text>().text = "+";
        var pauseMenu = Child(canvas, "Pause Menu");
        AddButton(pauseMenu, "Resume", gameMenu, nameof(GameMenuManager.Pause), false);
        AddButton(pauseMenu, "Leave", gameMenu, nameof(GameMenuManager.Leave));
        pauseMenu.SetActive(false);

        new GameObject("Chat").AddComponent<ChatSystem>();
        AddSpawner("Zombie", 25);
        AddSpawner("Archer", -25);
    }

    static void AddSpawner(string prefab, float z)
    {
        var spawner = new GameObject(prefab + " Spawner").AddComponent<Spawner>();
        spawner.transform.position = new Vector3(0, 1, z);
        spawner.prefab = prefab;
        spawner.time = 1;
        spawner.radius = 1;
        spawner.max = 2;
    }
}
