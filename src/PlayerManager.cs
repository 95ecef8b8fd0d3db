/*
 * One per client in the game scene. The owning client spawns a PlayerController and passes its own
 * view ID so the controller can find it. On death it posts the death message, destroys that
 * controller over the network and spawns a new one.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour
{
    public PlayerController playerController;
    public Player player;

    PhotonView PV;

    void Awake()
    {
        PV = GetComponent<PhotonView>();
        // The owner of this view is the player whose deaths and nickname this manager reports.
        player = PV.Owner;
    }

    void Start()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        if (PV.IsMine)
        {
            CreateController();
        }
    }

    void CreateController()
    {
        Debug.Log("Instantiated Player Controller");

        string prefab = PrefabManager.GetPrefab("PlayerController");
        // Spawned 5 units above the origin in group 0, with this manager's view ID as
        // instantiation data.
        playerController = PhotonNetwork.Instantiate(prefab, Vector3.up * 5f, Quaternion.identity, 0, new object[]{PV.ViewID}).GetComponent<PlayerController>();
    }

    public void Die(DamageSource damageSource)
    {
        ChatSystem.SendDeathMessage(damageSource, player);
        PhotonNetwork.Destroy(playerController.gameObject);
        CreateController();
    }
}
