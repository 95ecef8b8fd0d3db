// Stand-in for the Photon game server: a relay on loopback TCP that keeps the rooms, their players,
// the room's level and its live networked objects, and passes everything else on to the others in the room.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Photon.Realtime;

public class Player
{
    public string NickName = "";
    public string UserId;
    public int ActorNumber;
}

public class RoomInfo
{
    public string Name;
    public bool RemovedFromList;
}

public class Room : RoomInfo
{
    public int MaxPlayers;
}

internal static class Wire
{
    /// <summary>A message is a count and that many length-prefixed strings.</summary>
    public static void Send(BinaryWriter writer, string[] message)
    {
        lock (writer)
        {
            writer.Write(message.Length);
            foreach (var part in message)
                writer.Write(part);
            writer.Flush();
        }
    }

    public static string[] Read(BinaryReader reader)
    {
        var message = new string[reader.ReadInt32()];
        for (int i = 0; i < message.Length; i++)
            message[i] = reader.ReadString();
        return message;
    }
}

internal class Server
{
    class Client
    {
        public BinaryWriter writer;
        public string nickName, userId;
        public int actor;
        public ServerRoom room;
        public bool inLobby;
        public HashSet<string> listed = new();
    }

    class ServerRoom
    {
        public string name;
        public int maxPlayers, nextActor = 1, master, level = -1;
        public List<Client> players = new();
        public List<string[]> objects = new();
    }

    readonly Dictionary<string, ServerRoom> rooms = new();
    readonly List<Client> clients = new();

    public static void Start(IPEndPoint endPoint)
    {
        var server = new Server();
        var listener = new TcpListener(endPoint);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var tcp = listener.AcceptTcpClient();
                new Thread(() => server.Serve(tcp)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    void Serve(TcpClient tcp)
    {
        var client = new Client { writer = new BinaryWriter(tcp.GetStream()) };
        var reader = new BinaryReader(tcp.GetStream());
        lock (this)
            clients.Add(client);
        try
        {
            while (true)
            {
                var message = Wire.Read(reader);
                lock (this)
                    Handle(client, message);
            }
        }
        catch (IOException) { }
        lock (this)
        {
            Leave(client);
            clients.Remove(client);
        }
    }

    void Handle(Client client, string[] message)
    {
        var room = client.room;
        switch (message[0])
        {
            case "lobby":
                client.inLobby = true;
                client.listed.Clear();
                Send(client, "lobby");
                List(client);
                break;
            case "create":
                if (rooms.ContainsKey(message[1]))
                    Send(client, "createfail", "32766", $"A room named {message[1]} already exists");
                else
                    Join(client, rooms[message[1]] = new ServerRoom { name = message[1], maxPlayers = int.Parse(message[4]) }, message);
                break;
            case "join":
                if (!rooms.TryGetValue(message[1], out room))
                    Send(client, "joinfail", "32758", $"Room {message[1]} does not exist");
                else if (room.maxPlayers > 0 && room.players.Count >= room.maxPlayers)
                    Send(client, "joinfail", "32765", $"Room {message[1]} is full");
                else
                    Join(client, room, message);
                break;
            case "leave":
                Leave(client);
                Send(client, "leftroom");
                break;
            case "level" when room != null:
                room.level = int.Parse(message[1]);
                Others(client, message);
                break;
            case "inst" when room != null:
                room.objects.Add(message);
                Others(client, message);
                break;
            case "destroy" when room != null:
                room.objects.RemoveAll(o => o[1] == message[1]);
                Others(client, message);
                break;
            default:
                Others(client, message);
                break;
        }
    }

    void Join(Client client, ServerRoom room, string[] message)
    {
        client.room = room;
        client.actor = room.nextActor++;
        client.nickName = message[2];
        client.userId = message[3];
        client.inLobby = false;
        room.players.Add(client);
        if (room.players.Count == 1)
            room.master = client.actor;
        var joined = new List<string> { "joined", room.name, room.maxPlayers.ToString(), room.master.ToString(), client.actor.ToString(), message[0] };
        foreach (var player in room.players)
            joined.AddRange(new[] { player.actor.ToString(), player.nickName, player.userId });
        Send(client, joined.ToArray());
        Others(client, new[] { "enter", client.actor.ToString(), client.nickName, client.userId });
        if (room.level >= 0)
            Send(client, "level", room.level.ToString());
        foreach (var obj in room.objects)
            Send(client, obj);
        Lists();
    }

    void Leave(Client client)
    {
        var room = client.room;
        if (room == null)
            return;
        string actor = client.actor.ToString();
        Others(client, new[] { "left", actor });
        room.players.Remove(client);
        room.objects.RemoveAll(o => o[2] == actor);
        client.room = null;
        if (room.players.Count == 0)
            rooms.Remove(room.name);
        else if (room.master == client.actor)
        {
            room.master = room.players[0].actor;
            foreach (var player in room.players)
                Send(player, "master", room.master.ToString());
        }
        Lists();
    }

    void Lists()
    {
        foreach (var client in clients.Where(c => c.inLobby))
            List(client);
    }

    /// <summary>The rooms new since this client's last list (every room after "lobby"), then those gone since, marked removed.</summary>
    void List(Client client)
    {
        var message = new List<string> { "rooms" };
        foreach (var name in rooms.Keys.Except(client.listed))
            message.AddRange(new[] { name, "0" });
        foreach (var name in client.listed.Except(rooms.Keys))
            message.AddRange(new[] { name, "1" });
        client.listed = new HashSet<string>(rooms.Keys);
        Send(client, message.ToArray());
    }

    void Others(Client client, string[] message)
    {
        foreach (var player in client.room?.players.Where(p => p != client) ?? Enumerable.Empty<Client>())
            Send(player, message);
    }

    static void Send(Client client, params string[] message)
    {
        try { Wire.Send(client.writer, message); }
        catch (IOException) { }
    }
}
