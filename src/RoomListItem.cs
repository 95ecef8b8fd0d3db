/*
 * Lobby row for one listed room, and clicking it asks Launcher to join the stored room.
 */
using UnityEngine;
using UnityEngine.UI;

using Photon.Realtime;

public class RoomListItem : MonoBehaviour
{
    public Text RoomName;

    RoomInfo info;

    public void SetUp(RoomInfo room)
    {
        info = room;
        RoomName.text = room.Name;
    }

    public void OnClick()
    {
        Launcher.Instance.JoinRoom(info);
    }
}
