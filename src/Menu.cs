/*
 * Menu screen that opens and closes by toggling its own GameObject.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
    public string menuName;

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
