/*
 * Counts down from 30 seconds and shows the whole seconds left, after clearing the title and
 * description in Awake. Below zero it disables itself, which stops Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShuteyeWindow : MonoBehaviour
{
    [SerializeField] Text title;
    [SerializeField] Text description;
    [SerializeField] Text timer;

    private float time = 30.0f;

    private void Awake()
    {
        LocalizationSystem loc = LocalizationSystem.GetInstance();

        title.text = "";
        description.text = "";
        timer.text = time.ToString();
    }

    private void Update()
    {
        time -= Time.deltaTime;
        if (time < 0)
        {
            TimeOut();
            time = 0;
        }

        // The cast truncates, so 4.7 seconds left shows as "4".
        timer.text = ((int)time).ToString();
    }

    private void TimeOut()
    {
        enabled = false;
    }
}
