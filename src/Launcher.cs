/*
 * Drives the lobby menu over Photon PUN. It connects on start, joins the lobby, keeps the room
 * browser in sync, and fills the room screen with the player list and count. User actions call
 * CreateRoom, JoinRoom and LeaveRoom, which start a Photon request and show the loading screen;
 * Photon's callbacks then switch MenuManager to the room, title or error screen. Only the master
 * client sees the start button, and StartGame loads scene 1 for everyone through scene sync.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Launcher : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Set by the first Awake; later copies remove their Launcher component.
    /// </summary>
    public static Launcher Instance { get; private set; }

    [SerializeField] TMP_InputField CreateRoomInputField;
    [SerializeField] TMP_InputField UsernameInputField;


    [Space]
    [SerializeField] TMP_Text RoomNameText;
    [SerializeField] TMP_Text PlayerCountText;
    [SerializeField] TMP_Text ErrorScreenText;

    [Space]
    [SerializeField] Transform RoomListContent;
    [SerializeField] GameObject RoomListItemPrefab;
    // Listed rooms by name, kept across updates, since an update carries only the rooms that changed.
    Dictionary<string, RoomInfo> listedRooms = new Dictionary<string, RoomInfo>();

    [Space]
    [SerializeField] Transform PlayerListContent;
    [SerializeField] GameObject PlayerListItemPrefab;

    [Space]
    [SerializeField] GameObject StartGameButton;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }
        else if(Instance != this)
        {
            Debug.Log("Launcher.Instance already exists, destorying object");
            Destroy(this);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Connecting to master");
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to master");
        PhotonNetwork.JoinLobby();
        // Lets LoadLevel on the master client move every client in the room to the same scene.
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    public override void OnJoinedLobby()
    {
        Debug.Log("Joined Lobby");
        // The first update after joining the lobby holds every room.
        listedRooms.Clear();
        MenuManager.Instance.SetMainScreen("Title Screen");
    }

    /**
     * Update room list when connected
     */

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        // Remove existing rooms
        foreach (Transform trans in RoomListContent)
        {
            // Every entry is rebuilt from the kept rooms, updated with roomList.
            Destroy(trans.gameObject);
        }

        foreach (RoomInfo room in roomList)
        {
            // Closed, hidden or removed rooms arrive with this flag and leave the list.
            if (!room.RemovedFromList)
            {
                // Keyed by name, so a changed room replaces its old entry.
                listedRooms[room.Name] = room;
            }
            else
            {
                listedRooms.Remove(room.Name);
            }
        }

        // Create new room listing
        foreach (RoomInfo room in listedRooms.Values)
        {
            Instantiate(RoomListItemPrefab, RoomListContent).GetComponent<RoomListItem>().SetUp(room);
        }
    }

    /**
     * Create a new room
     */

    public void CreateRoom()
    {
        Debug.Log("Creating Room...");
        if (string.IsNullOrEmpty(UsernameInputField.text))
        {
            // Validation failures reuse the failure callback with return code 0, so they reach the
            // same error screen as Photon errors.
            OnCreateRoomFailed(0, "Invalid Username");
            return;
        }
        if (string.IsNullOrEmpty(CreateRoomInputField.text))
        {
            OnCreateRoomFailed(0, "Invalid Room Name");
            return;
        }
        // The result arrives later through OnCreatedRoom and OnJoinedRoom, or through
        // OnCreateRoomFailed.
        PhotonNetwork.CreateRoom(CreateRoomInputField.text);
        MenuManager.Instance.SetMainScreen("Loading Screen");
    }

    public override void OnCreatedRoom()
    {
        Debug.Log("Created Room");
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("Failed to create room!");
        MenuManager.Instance.SetMainScreen("Error Screen");
        ErrorScreenText.text = $"Failed to create room: {message}";
    }

    /**
     * Join a game room
     */

    public void JoinRoom(RoomInfo room)
    {
        if (string.IsNullOrEmpty(UsernameInputField.text))
        {
            OnJoinRoomFailed(0, "Invalid Username");
            return;
        }
        Debug.Log("Joining Room...");
        // Joins by name only; the RoomInfo's other fields are not used.
        PhotonNetwork.JoinRoom(room.Name);
        MenuManager.Instance.SetMainScreen("Loading Screen");
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Joined Room");
        MenuManager.Instance.SetMainScreen("Room Screen");
        RoomNameText.text = PhotonNetwork.CurrentRoom.Name;

        UpdatePlayerCount();
        // Shows the start button only to the master client; OnMasterClientSwitched refreshes it
        // when that role moves.
        StartGameButton.SetActive(PhotonNetwork.IsMasterClient);

        // Remove previous players
        foreach (Transform trans in PlayerListContent)
        {
            Destroy(trans.gameObject);
        }

        // Create a new list of players
        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
        {
            Instantiate(PlayerListItemPrefab, PlayerListContent).GetComponent<PlayerListItem>().SetUp(player);
        }
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log("Failed to join room!");
        MenuManager.Instance.SetMainScreen("Error Screen");
        ErrorScreenText.text = $"Failed to join room: {message}";
    }

    /**
     * Leave a game room
     */

    public void LeaveRoom()
    {
        Debug.Log("Leaving Room...");
        PhotonNetwork.LeaveRoom();
        MenuManager.Instance.SetMainScreen("Loading Screen");
    }

    public override void OnLeftRoom()
    {
        Debug.Log("Left Room!");
        MenuManager.Instance.SetMainScreen("Title Screen");
    }

    public void UpdateUsername()
    {
        if (string.IsNullOrEmpty(UsernameInputField.text))
        {
            return;
        }
        // Empty input leaves the previous nickname in place.
        PhotonNetwork.NickName = UsernameInputField.text;
    }

    public void UpdatePlayerCount()
    {
        // Shown as current/maximum, so 3 players in a room of 8 reads 3/8.
        PlayerCountText.text = $"{PhotonNetwork.PlayerList.Length}/{PhotonNetwork.CurrentRoom.MaxPlayers}";
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        UpdatePlayerCount();
        // Adds one entry for the newcomer instead of rebuilding the whole list.
        Instantiate(PlayerListItemPrefab, PlayerListContent).GetComponent<PlayerListItem>().SetUp(newPlayer);
    }

    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        // Only the count is refreshed here; the list entries are not touched in this method.
        UpdatePlayerCount();
    }

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        StartGameButton.SetActive(PhotonNetwork.IsMasterClient);
    }

    public void StartGame()
    {
        // Build index 1 is the scene RoomManager watches to spawn each client's PlayerManager.
        PhotonNetwork.LoadLevel(1);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
