/*
 * Handles the in-game pause overlay and leaving the match. Pause swaps the visibility of the pause
 * menu and the crosshair, frees the cursor while paused and locks it again on resume.
 */
using UnityEngine;

using Photon.Pun;
using UnityEngine.SceneManagement;

public class GameMenuManager : MonoBehaviour
{
    public static GameMenuManager Instance { get; private set; }

    public bool isPaused = false;

    private GameObject pauseMenu;
    private GameObject crossHair;
    private Canvas canvas;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Debug.Log("GameMenuManager.Instances already exists, destorying object");
            Destroy(this);
        }

        // Children are fetched by index, so the crosshair must be the first child and the pause
        // menu the second.
        canvas = GetComponent<Canvas>();
        crossHair = transform.GetChild(0).gameObject;
        pauseMenu = transform.GetChild(1).gameObject;
    }

    public void Pause(bool value)
    {
        isPaused = value;
        pauseMenu.SetActive(isPaused);
        crossHair.SetActive(!isPaused);
        if (isPaused)
            Cursor.lockState = CursorLockMode.None;
        else
            Cursor.lockState = CursorLockMode.Locked;

        Cursor.visible = isPaused;
    }

    public void TogglePause()
    {
        Pause(!isPaused);
    }

    /// <summary>
    /// Leaves the Photon room, then loads build scene 0.
    /// </summary>
    public void Leave()
    {
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene(0);
    }
}
