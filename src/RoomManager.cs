/*
 * A persistent singleton that survives scene loads and toggles fullscreen on F11. When scene index
 * 1 loads, it spawns this client's PlayerManager over the network and records it in
 * playerManagers. The scene-loaded handler is hooked in OnEnable and unhooked in OnDisable, so a
 * disabled or destroyed manager stops spawning.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;

public class RoomManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// This is the singleton for the RoomManager
    /// </summary>
    public static RoomManager Instance { get; private set; }
    /// <summary>
    /// Filled in OnSceneLoaded with the manager this client spawns.
    /// </summary>
    public List<PlayerManager> playerManagers = new List<PlayerManager>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Kept across the lobby-to-game load so OnSceneLoaded can react to it.
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Debug.Log("RoomManager.Instances already exists, destorying object");
            // Removes only the duplicate component, not its GameObject.
            Destroy(this);
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.F11))
        {
            if (Screen.fullScreen)
                Screen.fullScreenMode = FullScreenMode.Windowed;
            else
                Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if(scene.buildIndex == 1)
        {
            string prefab = PrefabManager.GetPrefab("PlayerManager");
            var playerManager = PhotonNetwork.Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<PlayerManager>();
            // Sets the owner to the local player straight away, matching what PlayerManager.Awake
            // reads from its view.
            playerManager.player = PhotonNetwork.LocalPlayer;
            playerManagers.Add(playerManager);
        }
    }
}
