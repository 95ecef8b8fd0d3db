/*
 * Switches between the serialized menu screens. OpenMenu opens a screen without closing others,
 * while SetMainScreen closes every screen and then opens the requested one. Start shows "Title
 * Screen" this way.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static MenuManager Instance { get; private set; }

    [SerializeField] Menu[] menus;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Debug.Log("MenuManager.Instances already exists, destorying object");
            Destroy(this);
        }
    }

    private void Start()
    {
        SetMainScreen("Title Screen");
    }

    public void CloseAll()
    {
        foreach (Menu menu in menus)
        {
            menu.Close();
        }
    }

    /// <summary>
    /// Matching uses the GameObject name, not the menuName field. Every match opens, and an unknown
    /// name opens nothing.
    /// </summary>
    public void OpenMenu(string menuName)
    {
        foreach (Menu menu in menus)
        {
            if (menu.name == menuName)
            {
                menu.Open();
            }
        }
    }
    public void OpenMenu(Menu menu)
    {
        menu.Open();
    }

    public void SetMainScreen(string menuName)
    {

        CloseAll();

        foreach (Menu menu in menus)
        {
            if (menu.name == menuName)
            {
                menu.Open();
            }
        }
    }
    public void SetMainScreen(Menu menu)
    {
        CloseAll();
        menu.Open();
    }
}
