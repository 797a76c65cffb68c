/*
 * Dialog that shows a save-error title set through Init. Cancel acts only for the id
 * "SaveException": it sets time scale back to 1 and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveExceptionMessage : MonoBehaviour
{
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _text;

    private const float MaxScale = 1f;

    void Start()
    {
    }

    public void Init(string title)
    {
        _titleText.text = title;
    }

    private void Cancel(string id)
    {
        if (id != "SaveException")
        {
            return;
        }
        Time.timeScale = 1;
        Destroy(gameObject);
    }

    public void OnCloseButton()
    {
    }
}
