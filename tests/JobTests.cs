/*
 * Each test starts one or two copies of the example program on its own port, drives them with
 * typed commands and checks the screen dumps they print. Objects pulls view ids and positions out
 * of a dump with a regular expression, and AimAtZombie uses it to wait for a zombie and turn
 * toward it; the tests compare positions, line counts and messages with what a player should see.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>One test a job, each playing example/ as a user does; two games share one server.</summary>
public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own free port and passes it
    /// to every Game it starts.
    /// </summary>
    readonly int port = Game.FreePort();

    /// <summary>
    /// Group 1 is the optional view id with its trailing space and groups 2 to 4 the coordinates;
    /// "object: Zombie(Clone) #3 (1.5, 0, -2)" gives ("#3 ", 1.5, 0, -2), and the name only has to
    /// start the object's name.
    /// </summary>
    static (string id, float x, float y, float z)[] Objects(string screen, string name) =>
        Regex.Matches(screen, "object: " + Regex.Escape(name) + @"\S* (#\d+ )?\((\S+), (\S+), (\S+)\)").Select(m => (m.Groups[1].Value, F(m, 2), F(m, 3), F(m, 4))).ToArray();

    /// <summary>
    /// Invariant culture makes "1.5" parse the same under any system locale.
    /// </summary>
    static float F(Match match, int group) => float.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture);

    /// <summary>Waits for the nearest zombie to stand by the player, turns to it and returns its view id.</summary>
    static string AimAtZombie(Game game)
    {
        for (int tries = 0; ; tries++)
        {
            var screen = game.Screen();
            var me = Objects(screen, "PlayerController")[0];
            var zombie = Objects(screen, "Zombie").OrderBy(z => Math.Abs(z.x - me.x) + Math.Abs(z.z - me.z)).First();
            // Closeness is the sum of the x and z gaps, ignoring height; after 31 looks the
            // nearest zombie is aimed at however far it is.
            if (Math.Abs(zombie.x - me.x) + Math.Abs(zombie.z - me.z) < 3 || tries > 30)
            {
                // Atan2 of the x gap over the z gap gives the yaw from +z toward +x in radians,
                // sent as a quarter of its degrees: a zombie straight along +x gives π/2, so
                // "mouse 22.5 0", the same turn the movement test uses to walk along x.
                game.Send(FormattableString.Invariant($"mouse {Math.Atan2(zombie.x - me.x, zombie.z - me.z) * 45 / Math.PI} 0"));
                return zombie.id;
            }
            game.Send("wait 0.3");
        }
    }

    [Fact]
    public void Connects_to_the_title_screen()
    {
        using var game = new Game(port);
        game.Expect("Joined Lobby");
        Assert.Contains("menu: Title Screen\nfield Username: \nfield RoomName: \nbutton: Create Room", game.Screen());
    }

    [Fact]
    public void Creates_a_room_after_checking_names()
    {
        using var alice = new Game(port);
        alice.Expect("Joined Lobby");
        alice.Send("click Create Room").Screen("text: Failed to create room: Invalid Username");
        alice.Send("click Back", "type Username Alice", "click Create Room").Screen("text: Failed to create room: Invalid Room Name");
        alice.Send("click Back", "type RoomName R1", "click Create Room").Screen("text: R1\ntext: 1/0\ntext: Alice\nbutton: Start Game");
        using var bob = new Game(port, "Bob");
        bob.Expect("Joined Lobby");
        bob.Send("type Username Bob", "type RoomName R1", "click Create Room").Screen("text: Failed to create room: A room named R1 already exists");
    }

    [Fact]
    public void Joins_a_listed_room()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob");
        bob.Screen("button: R1");
        using var carol = new Game(port, "Carol").Host("R2");
        // Waiting for R2 on Bob's list and then finding R1 there too shows the list keeps the
        // older room.
        Assert.Contains("button: R1", bob.Screen("button: R2"));
        bob.Send("click R1").Screen("text: Failed to join room: Invalid Username");
        bob.Send("click Back", "type Username Bob", "click R1").Screen("text: R1\ntext: 2/0\ntext: Alice\ntext: Bob\nbutton: Leave Room");
    }

    [Fact]
    public void Room_screen_follows_players_and_hands_on_start()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        alice.Screen("text: 2/0\ntext: Alice\ntext: Bob");
        bob.Send("click Leave Room");
        Assert.DoesNotContain("Bob", alice.Screen("text: 1/0"));
        bob.Send("wait button: R1", "click R1");
        // A player who joins gets no Start Game button; once the host leaves, Bob's screen shows
        // it.
        Assert.DoesNotContain("button: Start Game", bob.Screen("text: 2/0"));
        alice.Send("click Leave Room");
        bob.Screen("text: 1/0\ntext: Bob\nbutton: Start Game");
    }

    [Fact]
    public void Leaves_a_room_for_the_title_screen()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob");
        bob.Screen("button: R1");
        alice.Send("click Leave Room").Expect("Left Room!");
        alice.Screen("menu: Title Screen");
        Assert.DoesNotContain("R1", bob.Send("wait 1").Screen());
    }

    [Fact]
    public void Starts_the_game_for_everyone_in_the_room()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        alice.Start();
        var seenByAlice = alice.Screen("label: Bob");
        var seenByBob = bob.Screen("label: Alice");
        Assert.Equal(2, Game.Count(seenByAlice, "object: PlayerController(Clone)"));
        Assert.Equal(2, Game.Count(seenByBob, "object: PlayerController(Clone)"));
        // Each player sees two player objects but a name label only over the other one.
        Assert.DoesNotContain("label: Alice", seenByAlice);
        Assert.DoesNotContain("label: Bob", seenByBob);
    }

    [Fact]
    public void Moves_looks_jumps_and_dashes()
    {
        using var game = new Game(port).Host().Start();
        var walked = Objects(game.Send("wait 1.5", "mouse 22.5 0", "hold W", "wait 0.5", "release W", "wait 0.3").Screen(), "PlayerController")[0];
        Assert.InRange(walked.x, 3f, 6f);
        Assert.InRange(walked.z, -0.5f, 0.5f);
        Assert.True(Objects(game.Send("key Space", "wait 0.2").Screen(), "PlayerController")[0].y > 2f);
        // The dash starts while walking forward and must carry the player more than 15 units
        // further along x than the plain walk did.
        var dashed = Objects(game.Send("wait 1.5", "hold W", "key LeftShift", "wait 0.3", "release W", "wait 0.3").Screen(), "PlayerController")[0];
        Assert.True(dashed.x - walked.x > 15f);
    }

    [Fact]
    public void Shoots_enemies_until_out_of_ammo()
    {
        using var game = new Game(port).Host().Start();
        string zombie = AimAtZombie(game.Send("wait 1", "hold W", "wait 1.7", "release W", "wait 0.5"));
        var shot = game.Send("key Mouse0").Screen();
        // The zombie's view id gone from the screen shows the shot removed it.
        Assert.DoesNotContain(zombie, shot);
        Assert.Contains("object: GunFirePartical(Clone)", shot);
        Assert.Matches(@"object: HitPartical\(Clone\).*RGBA\(1\.000, 0\.000, 0\.000", shot);
        // Five more shots after the first, 0.3 seconds apart, must end with the out-of-ammo
        // message.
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
        Assert.InRange(Objects(dead, "PlayerController(Clone) #2")[0].z, -0.5f, 0.5f);
        // Holding D walks Bob sideways until the fall death message shows.
        bob.Send("hold D").Screen("gui: Bob fell out the world.");
    }

    [Fact]
    public void Chats_with_every_player()
    {
        using var alice = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        alice.Start();
        bob.Expect("Instantiated Player Controller");
        // The second message is only spaces; Alice's screen must then hold a single chat line from
        // her, so a blank message is not shown.
        alice.Send("key T", "text hello", "key Return", "key T", "text    ", "key Return");
        bob.Screen("gui: Alice: hello");
        Assert.Equal(1, Game.Count(alice.Screen("Alice: hello"), "gui: Alice"));
        Assert.DoesNotContain("hello", bob.Send("wait 15").Screen());
    }

    [Fact]
    public void Pauses_resumes_and_leaves_for_a_second_game()
    {
        using var game = new Game(port).Host().Start();
        game.Send("key Escape").Screen("button: Resume\nbutton: Leave\ngui: Press 'T' to chat\ncursor: None, visible");
        game.Send("click Resume").Screen("cursor: Locked, hidden");
        game.Send("key Escape", "click Leave").Expect("Joined Lobby");
        game.Send("wait Title Screen", "type Username Alice", "type RoomName R2", "click Create Room", "wait Start Game", "click Start Game", "wait 2");
        // The second game must show only its own player object, not one left from the first.
        Assert.Equal(1, Game.Count(game.Screen(), "object: PlayerController(Clone)"));
    }

    [Fact]
    public void Spawners_keep_their_maximum()
    {
        using var game = new Game(port).Host();
        using var bob = new Game(port, "Bob").Join();
        var screen = game.Start().Send("wait 4").Screen();
        Assert.Equal(2, Game.Count(screen, "object: Zombie(Clone)"));
        Assert.Equal(2, Game.Count(screen, "object: Archer(Clone)"));
    }

    [Fact]
    public void Enemies_patrol_chase_and_attack()
    {
        using var game = new Game(port).Host().Start();
        var first = game.Screen("Zombie(Clone)");
        // The first zombie's id or position differs after two seconds, so it has moved.
        Assert.NotEqual(Objects(first, "Zombie")[0], Objects(game.Send("wait 2").Screen(), "Zombie")[0]);
        game.Send("hold W", "wait 1.8", "release W").Screen("gui: Alice was killed by Zombie.");
        // Backing away with S brings an archer projectile, and the archer's kill follows.
        game.Send("wait 1", "hold S", "wait 1.8", "release S").Screen("object: TestProjectile(Clone)");
        game.Screen("gui: Alice was killed by Archer.");
    }

    [Fact]
    public void Toggles_full_screen_and_quits()
    {
        using var game = new Game(port);
        game.Expect("Joined Lobby");
        game.Send("key F11").Screen("fullscreen: True");
        game.Send("click Quit");
        Assert.True(game.Exited(10));
    }
}
