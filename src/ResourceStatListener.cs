/*
 * Shows a stat value as text: ValueChanged writes the received float into myText through
 * float.ToString, so 12.5 appears as "12.5".
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceStatListener : MonoBehaviour
{
    public Text myText;
    public StatType type;
    public Stat listeningStat;

    private void ValueChanged(Stat sender, float value)
    {
        myText.text = value.ToString();
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
    }
}
