using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>One test a job, each playing example/ as a user does; two games share one server.</summary>
public class JobTests
{
    readonly int port = Game.FreePort();

    static float[][] Positions(string screen, string name) => Regex.Matches(screen, Regex.Escape("object: " + name) + @".*?\((\S+), (\S+), (\S+)\)")
        .Select(m => m.Groups.Cast<Group>().Skip(1).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray()).ToArray();

    static float[] Position(string screen, string name) => Positions(screen, name)[0];

    /// <summary>Waits for the nearest zombie to stand by the player, turns to it and returns its line.</summary>
    static string AimAtZombie(Game game)
    {
        for (int tries = 0; ; tries++)
        {
            var screen = game.Screen();
            var me = Position(screen, "PlayerController");
            var zombie = Positions(screen, "Zombie(Clone)").OrderBy(z => Distance(z, me)).First();
            if (Distance(zombie, me) < 3 || tries > 30)
            {
                double yaw = System.Math.Atan2(zombie[0] - me[0], zombie[2] - me[2]) * 180 / System.Math.PI;
                game.Send(string.Format(CultureInfo.InvariantCulture, "mouse {0} 0", yaw / 4));
                return screen.Split('\n').First(line => line.Contains("Zombie(Clone)") && line.Contains(string.Format(CultureInfo.InvariantCulture, "({0:F2}, ", zombie[0])));
            }
            game.Send("wait 0.3");
        }
    }

    static float Distance(float[] a, float[] b) => (float)System.Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[2] - b[2]) * (a[2] - b[2]));

    [Fact]
    public void Connects_to_the_title_screen()
    {
        using var game = new Game(port);
        game.Expect("Joined Lobby");
        var screen = game.Screen();
        Assert.Contains("menu: Title Screen", screen);
        Assert.Contains("button: Create Room", screen);
    }

    [Fact]
    public void Creates_a_room_after_checking_names()
    {
        using var alice = new Game(port);
        alice.Expect("Joined Lobby");
        alice.Send("click Create Room");
        Assert.Contains("text: Failed to create room: Invalid Username", alice.Screen("menu: Error Screen"));
        alice.Send("click Back", "type Username Alice", "click Create Room");
        Assert.Contains("text: Failed to create room: Invalid Room Name", alice.Screen("menu: Error Screen"));
        alice.Send("click Back", "type RoomName R1", "click Create Room");
        var room = alice.Screen("menu: Room Screen");
        Assert.Contains("text: R1\ntext: 1/0\ntext: Alice\nbutton: Start Game", room);

        using var bob = new Game(port, "Bob");
        bob.Expect("Joined Lobby");
        bob.Send("type Username Bob", "type RoomName R1", "click Create Room");
        Assert.Contains("text: Failed to create room: A room named R1 already exists", bob.Screen("menu: Error Screen"));
    }

    [Fact]
    public void Joins_a_listed_room()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob");
        bob.Expect("Joined Lobby");
        bob.Send("click R1");
        Assert.Contains("text: Failed to join room: Invalid Username", bob.Screen("menu: Error Screen"));
        bob.Send("click Back", "type Username Bob", "click R1");
        var room = bob.Screen("menu: Room Screen");
        Assert.Contains("text: R1\ntext: 2/0\ntext: Alice\ntext: Bob\nbutton: Leave Room", room);
    }

    [Fact]
    public void Room_screen_follows_players_and_hands_on_start()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        Assert.Contains("text: 2/0\ntext: Alice\ntext: Bob", alice.Screen("text: Bob"));
        bob.Send("click Leave Room");
        bob.Expect("Left Room!");
        var alone = alice.Screen("text: 1/0");
        Assert.DoesNotContain("Bob", alone);

        bob.Send("click R1");
        bob.Expect("Joined Room");
        Assert.DoesNotContain("button: Start Game", bob.Screen());
        alice.Send("click Leave Room");
        Assert.Contains("text: 1/0\ntext: Bob\nbutton: Start Game", bob.Screen("button: Start Game"));
    }

    [Fact]
    public void Leaves_a_room_for_the_title_screen()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob");
        bob.Expect("Joined Lobby");
        bob.Screen("button: R1");
        alice.Send("click Leave Room");
        alice.Expect("Left Room!");
        Assert.Contains("menu: Title Screen", alice.Screen("Title Screen"));
        bob.Send("wait 1");
        Assert.DoesNotContain("R1", bob.Screen());
    }

    [Fact]
    public void Starts_the_game_for_everyone_in_the_room()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        alice.Start();
        bob.Expect("Instantiated Player Controller");
        var seenByAlice = alice.Screen("label: Bob");
        var seenByBob = bob.Screen("label: Alice");
        Assert.Equal(2, Game.Count(seenByAlice, "object: PlayerController(Clone)"));
        Assert.Equal(2, Game.Count(seenByBob, "object: PlayerController(Clone)"));
        Assert.DoesNotContain("label: Alice", seenByAlice);
        Assert.DoesNotContain("label: Bob", seenByBob);
    }

    [Fact]
    public void Moves_looks_jumps_and_dashes()
    {
        using var game = new Game(port).Host().Start();
        game.Send("wait 1.5", "mouse 22.5 0", "hold W", "wait 0.5", "release W", "wait 0.3");
        var walked = Position(game.Screen(), "PlayerController");
        Assert.InRange(walked[0], 3f, 6f);
        Assert.InRange(walked[2], -0.5f, 0.5f);

        game.Send("key Space", "wait 0.2");
        Assert.True(Position(game.Screen(), "PlayerController")[1] > 2f);

        game.Send("wait 1.5", "hold W", "key LeftShift", "wait 0.3", "release W", "wait 0.3");
        Assert.True(Position(game.Screen(), "PlayerController")[0] - walked[0] > 15f);
    }

    [Fact]
    public void Shoots_enemies_until_out_of_ammo()
    {
        using var game = new Game(port).Host().Start();
        game.Send("wait 1", "hold W", "wait 1.5", "release W", "wait 0.5");
        string zombie = AimAtZombie(game).Split(' ')[2];
        game.Send("key Mouse0");
        var shot = game.Screen();
        Assert.DoesNotContain(zombie + " ", shot);
        Assert.Contains("object: GunFirePartical(Clone)", shot);
        Assert.Matches(@"object: HitPartical\(Clone\).*RGBA\(1\.000, 0\.000, 0\.000", shot);
        game.Send("wait 0.3", "key Mouse0", "wait 0.3", "key Mouse0", "wait 0.3", "key Mouse0", "wait 0.3", "key Mouse0", "wait 0.3", "key Mouse0");
        game.Expect("No More Ammo");
    }

    [Fact]
    public void Dies_to_another_player_and_to_the_void_and_respawns()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        alice.Start();
        bob.Send("wait 1.5", "hold W", "wait 0.4", "release W", "wait 1");
        alice.Send("wait 2", "key Mouse0", "wait 0.3", "key Mouse0", "wait 0.3", "key Mouse0", "wait 0.3", "key Mouse0");
        var dead = bob.Screen("gui: Bob was killed by Alice.");
        Assert.InRange(Position(dead, "PlayerController(Clone) #2")[2], -0.5f, 0.5f);

        bob.Send("hold D");
        bob.Screen("gui: Bob fell out the world.");
    }

    [Fact]
    public void Chats_with_every_player()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        alice.Start();
        bob.Expect("Instantiated Player Controller");
        alice.Send("key T", "text hello", "key Return", "key T", "text    ", "key Return");
        Assert.Contains("gui: Alice: hello", bob.Screen("Alice: hello"));
        Assert.Equal(1, Game.Count(alice.Screen("Alice: hello"), "gui: Alice"));
        bob.Send("wait 15");
        Assert.DoesNotContain("hello", bob.Screen());
    }

    [Fact]
    public void Pauses_resumes_and_leaves_for_a_second_game()
    {
        using var game = new Game(port).Host().Start();
        game.Send("key Escape");
        var paused = game.Screen("button: Leave");
        Assert.Contains("button: Resume", paused);
        Assert.Contains("cursor: None, visible", paused);
        game.Send("click Resume");
        Assert.Contains("cursor: Locked, hidden", game.Screen());
        game.Send("key Escape", "click Leave");
        game.Expect("Joined Lobby");
        game.Send("wait Title Screen", "type Username Alice", "type RoomName R2", "click Create Room", "wait Start Game", "click Start Game", "wait 2");
        Assert.Equal(1, Game.Count(game.Screen(), "object: PlayerController(Clone)"));
    }

    [Fact]
    public void Spawners_keep_their_maximum()
    {
        using var game = new Game(port).Host().Start();
        game.Send("wait 4");
        var screen = game.Screen();
        Assert.Equal(2, Game.Count(screen, "object: Zombie(Clone)"));
        Assert.Equal(2, Game.Count(screen, "object: Archer(Clone)"));
    }

    [Fact]
    public void Enemies_patrol_chase_and_attack()
    {
        using var game = new Game(port).Host().Start();
        var first = game.Screen("Zombie(Clone)");
        game.Send("wait 2");
        Assert.NotEqual(Position(first, "Zombie(Clone)"), Position(game.Screen(), "Zombie(Clone)"));
        game.Send("hold W", "wait 1.8", "release W");
        game.Screen("gui: Alice was killed by Zombie.");

        game.Send("wait 1", "hold S", "wait 1.4", "release S");
        game.Screen("object: TestProjectile(Clone)");
        game.Screen("gui: Alice was killed by Archer.");
    }

    [Fact]
    public void Toggles_full_screen_and_quits()
    {
        using var game = new Game(port);
        game.Expect("Joined Lobby");
        game.Send("key F11");
        Assert.Contains("fullscreen: True", game.Screen());
        game.Send("click Quit");
        Assert.True(game.Exited(10));
    }
}
