/*
 * Fills one objective row with its text and enables the check box image when the objective is
 * completed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveListLine : MonoBehaviour
{
    [SerializeField] private Image checkBox;
    [SerializeField] private Text objectiveText;

    public void SetObjective(string _text, bool _isCompleted)
    {
        if(_isCompleted)
        {
            checkBox.enabled = true;
        }
        objectiveText.text = _text;
    }

}
