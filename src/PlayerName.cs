using Photon.Pun;
using UnityEngine;

public class PlayerName : MonoBehaviour
{
    private PlayerManager localPlayerManager;

    void Awake()
    {
        // The label shows the owner's NickName, taken from the parent controller's view.
        GetComponent<TextMesh>().text = GetComponentInParent<PlayerController>().PV.Owner.NickName;

        // The local PlayerManager is kept, since its controller is replaced at each respawn; any
        // error while finding it removes the label.
        try
        {
            foreach(PlayerManager playerManager in RoomManager.Instance.playerManagers)
            {
                if (playerManager.player == PhotonNetwork.LocalPlayer)
                {
                    localPlayerManager = playerManager;
                }
            }
        }
        catch
        {
            Destroy(gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!GetComponentInParent<PlayerController>().PV.IsMine)
        {
            transform.LookAt(localPlayerManager.playerController.transform.position, Vector3.up);
            // LookAt points the text's forward at the viewer, so it is turned 180 degrees to read
            // correctly.
            transform.Rotate(new Vector3(0, 180, 0));
        }
        else
        {
            // The local player never sees their own name label.
            Destroy(this.gameObject);
        }
    }
}
