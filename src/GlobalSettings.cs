/*
 * On Start, compares the active scene's name with Scenes.MainMenu and then calls Init.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlobalSettings : MonoBehaviour
{
    private void Start()
    {
        var isMainMenu = SceneManager.GetActiveScene().name == Scenes.MainMenu;
        Init();
    }

    public void Init()
    {
    }
}
