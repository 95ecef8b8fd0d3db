/*
 * Runs a networked chat overlay. Pressing T opens an IMGUI text field, and Return sends the text
 * by RPC to every client. Each client keeps the newest eight messages, each shown for 15 seconds.
 * Update opens input and counts the timers down, OnGUI draws the prompt or field and the message
 * list, and SendChat is the one place messages are added. The static helpers post lines with no
 * sender and call SendChat directly rather than by RPC, so they reach only the local list.
 */
using System.Collections.Generic;

using UnityEngine;

using Photon.Pun;
using Photon.Realtime;

public class ChatSystem : MonoBehaviourPun
{
    public static ChatSystem Instance { get; private set; }

    [System.Serializable]
    public class ChatMessage
    {
        public Player sender;
        public string message = "";
        public float timer;
    }

    private string chatInput = "";
    private bool isChatting = false;

    private List<ChatMessage> chatMessages = new List<ChatMessage>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Debug.Log("ChatSystem.Instances already exists, destorying object");
            Destroy(this);
        }
    }
    /// <summary>
    /// The view ID is forced to 1 on every client, whether the view was found or added, so an RPC
    /// sent from one peer resolves to this same component on the others.
    /// </summary>
    private void Start()
    {
        if (!gameObject.GetComponent<PhotonView>())
        {
            PhotonView addedView = gameObject.AddComponent<PhotonView>();
            addedView.ViewID = 1;
        }
        else photonView.ViewID = 1;
    }
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.T) && !isChatting)
        {
            isChatting = true;
            chatInput = "";
        }

        for (int i = 0; i < chatMessages.Count; i++)
        {
            if (chatMessages[i].timer > 0)
            {
                chatMessages[i].timer -= Time.deltaTime;
            }
        }
    }

    private void OnGUI()
    {
        GUIStyle style = new GUIStyle();
        style.fontSize = 30;

        // Not chatting, display prompt to chat:
        if (!isChatting)
        {
            GUI.Label(new Rect(10, Screen.height - 50f, 400, 50), "Press 'T' to chat", style);
        }
        else // Chatting:
        {
            if (Event.current.type == EventType.KeyDown)
            {
                if (Event.current.keyCode == KeyCode.Return)
                {
                    isChatting = false;

                    // Only spaces are stripped for the emptiness check, so input of three spaces
                    // is dropped while any other character sends.
                    if (chatInput.Replace(" ", "") != "")
                    {
                        photonView.RPC(nameof(SendChat), RpcTarget.All, PhotonNetwork.LocalPlayer, chatInput);
                    }

                    chatInput = "";
                }
            }

            GUI.SetNextControlName("ChatField");
            GUI.Label(new Rect(10, Screen.height - 50f, 400, 50), "Say:", style);
            GUIStyle guiStyle = GUI.skin.GetStyle("box");
            guiStyle.alignment = TextAnchor.MiddleLeft;
            guiStyle.fontSize = 30;
            // The field caps input at 120 characters.
            chatInput = GUI.TextField(new Rect(70, Screen.height - 54f, 400, 44), chatInput, 120, guiStyle);
            GUI.FocusControl("ChatField");
        }

        // Index 0 is the newest message and is drawn lowest, 100 px above the bottom, and each
        // older one sits 50 px higher, so the eighth is at 450 px. While chatting, expired
        // messages are shown too.
        for (int i = 0; i < chatMessages.Count; i++)
        {
            if (chatMessages[i].timer > 0 || isChatting)
            {
                string message = chatMessages[i].message;

                if (chatMessages[i].sender != null)
                {
                    message = chatMessages[i].sender.NickName + ": " + chatMessages[i].message;
                }

                GUI.Label(new Rect(10, (Screen.height - 100) - (50f * i), 100, 50), message, style);
            }
        }
    }

    public static void SendNonPlayerMessage(string message)
    {
        Instance.SendChat(null, message);
    }

    public static void SendDeathMessage(DamageSource damageSource, Player player)
    {
        Instance.SendChat(null, damageSource.ToString(player));
    }

    /// <summary>
    /// Inserting at the front and trimming the tail keeps at most eight messages, so a ninth pushes
    /// out the oldest.
    /// </summary>
    [PunRPC]
    private void SendChat(Player sender, string message)
    {
        ChatMessage chatMessage = new ChatMessage();
        chatMessage.sender = sender;
        chatMessage.message = message;
        chatMessage.timer = 15f;

        chatMessages.Insert(0, chatMessage);

        if (chatMessages.Count > 8)
        {
            chatMessages.RemoveAt(chatMessages.Count - 1);
        }
    }
}
