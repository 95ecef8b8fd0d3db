/*
 * Lobby row showing one player's nickname. The row destroys itself when that player leaves, or
 * when the local client leaves the room.
 */
using UnityEngine;
using UnityEngine.UI;

using Photon.Realtime;
using Photon.Pun;

public class PlayerListItem : MonoBehaviourPunCallbacks
{
    [SerializeField] Text PlayerName;

    Player player;

    public void SetUp(Player player)
    {
        this.player = player;
        PlayerName.text = player.NickName;
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (otherPlayer == player)
        {
            Destroy(gameObject);
        }
    }

    public override void OnLeftRoom()
    {
        Destroy(gameObject);
    }
}
