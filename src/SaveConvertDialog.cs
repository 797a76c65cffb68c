/*
 * Shows and hides a dialog through its CanvasGroup. Opening makes it visible, interactable and
 * raycast-blocking.
 */
using UnityEngine;

public class SaveConvertDialog : MonoBehaviour
{
    private string myID = "saveConvertDialog";

    private CanvasGroup myCanvasGroup;

    private void Start()
    {
        myCanvasGroup = GetComponent<CanvasGroup>();
    }

    private void OpenWindow()
    {
        myCanvasGroup.alpha = 1f;
        myCanvasGroup.interactable = true;
        myCanvasGroup.blocksRaycasts = true;
    }

    private void CloseWindow(string id)
    {
        // The close request is ignored unless its id is "saveConvertDialog"; both methods need
        // Start to have fetched the CanvasGroup first.
        if (id != myID)
        {
            return;
        }

        myCanvasGroup.alpha = 0f;
        myCanvasGroup.interactable = false;
        myCanvasGroup.blocksRaycasts = false;
    }
}
