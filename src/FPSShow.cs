/*
 * Counts frames in Update, and once a second a coroutine shows that count as the frame rate,
 * stores it in currentFps and resets it. The text is red under 30, yellow from 30 to 49, and green
 * from 50 up.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FPSShow : MonoBehaviour
{
    public static int currentFps;
    Text fpsText;
    private int fpsCounter;

    void Start()
    {
        // Outside the editor and debug builds the component is disabled, so Update stops counting,
        // but the coroutine keeps running and blanks the text each second.
        enabled = Application.isEditor || Debug.isDebugBuild;
        fpsText = this.GetComponent<Text>();
        StartCoroutine(FPSRefresher());
    }

    IEnumerator FPSRefresher()
    {
        while (true)
        {
            if (!enabled)
            {
                fpsText.text = string.Empty;
            }
            else
            {
                if (fpsCounter < 30)
                {
                    fpsText.color = Color.red;
                }
                else if (fpsCounter < 50)
                {
                    fpsText.color = Color.yellow;
                }
                else
                {
                    fpsText.color = Color.green;
                }
                
                currentFps = fpsCounter;
                fpsText.text = fpsCounter.ToString();
                fpsCounter = 0;
            }
            
            yield return new WaitForSeconds(1);
        }
    }

    void Update()
    {
        fpsCounter = fpsCounter + 1;
    }
}
