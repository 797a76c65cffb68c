/*
 * Shows a four-second warning on a Text component when warmth or satiety falls to 50 or 25. Each
 * stat handler maps the current value to a band. It warns only when the value has fallen since the
 * last reading into a band not already reported, then stores the value for the next comparison.
 * Starting a new warning stops any running one, so only the latest warning is on screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class CriticalStateManager : MonoBehaviour {

    private Text myText;
    private string coldText;
    private string hungerText;
    private Color colorOrange;
    private Color colorRed;

    private int hungerState;    // 0 - без изменений, 1 - orange 50, 2 - orange 25, 3 - red.
    /// <summary>
    /// Uses the same band codes as hungerState.
    /// </summary>
    private int coldState;
    /// <summary>
    /// Previous reading, starting at 0, so a first reading above 0 never counts as falling and
    /// shows no warning.
    /// </summary>
    private float hungerPrev;
    private float coldPrev;


    /// <summary>
    /// Labels and colours are fetched here, so no warning may be shown before Start has run.
    /// </summary>
    void Start () {

        // Текст, где будет высвечиваться предупреждение о состоянии еды и холода.
        myText = GetComponent<Text>();

        coldText = LocalizationSystem.GetInstance().GetText("Warm").ToUpper();
        hungerText = LocalizationSystem.GetInstance().GetText("Satiety").ToUpper();

        colorOrange = Singleton<ColorSystem>.GetInstance().GetColor("orange");
        colorRed = Singleton<ColorSystem>.GetInstance().GetColor("red");
    }


    /// <summary>
    /// Проверка состояния холода.
    /// </summary>
    private void ColdStatChange(Stat _cold)
    {
        // Example: a fall from 60 to 40 sets band 1 and shows the 50 warning; a later 35 stays
        // quiet because the band is unchanged; a rise above 50 resets the band to 0, so the next
        // fall warns again.
        if (_cold.value > 50)
        {
            coldState = 0;
        }
        else if (_cold.value > 25)
        {
            // Entering the band while rising, for example from 10 to 30, changes neither the state
            // nor the text.
            if (coldState != 1 && coldPrev > _cold.value)
            {
                coldState = 1;
                CriticalCold(50);
            }
        }
        else if (_cold.value > 0f)
        {
            if (coldState != 2 && coldPrev > _cold.value)
            {
                coldState = 2;
                CriticalCold(25);
            }
        }
        else if (_cold.value <= 0f)
        {
            // Zero or below only records band 3 and shows no text; a later rise to 10 does not
            // warn because the value is rising.
            coldState = 3;
        }

        // Stored after the band checks, so each comparison above uses the reading from the
        // previous call.
        coldPrev = _cold.value;
    }


    /// <summary>
    /// Проверка состояния голода.
    /// </summary>
    private void HungerStatChange(Stat _hunger)
    {    
        // Same bands as the cold check. The falling test for the 0–25 band sits in the outer
        // condition here, with the same outcome, because no later branch accepts such a value.
        if (_hunger.value > 50)
        {
            hungerState = 0;
        }
        else if (_hunger.value > 25)
        {
            if (hungerState != 1 && hungerPrev > _hunger.value)
            {
                hungerState = 1;
                CriticalHunger(50);
            }
        }
        else if (_hunger.value > 0f && hungerPrev > _hunger.value)
        {
            if (hungerState != 2)
            {
                hungerState = 2;
                CriticalHunger(25);
            }
        }
        else if (_hunger.value <= 0f)
        {
            hungerState = 3;
        }

        hungerPrev = _hunger.value;
    }


    /// <summary>
    /// Нужно отобразить, что игрок холодает.
    /// </summary>
    public void CriticalCold(int _percent)
    {
        // Stopping every coroutine cancels a warning still counting down, so its timer cannot hide
        // the new text early.
        StopAllCoroutines();
        StartCoroutine(ShowingCriticalState(0, _percent)); // cold
    }


    /// <summary>
    /// Нужно отобразить, что игрок голодает.
    /// </summary>
    public void CriticalHunger(int _percent)
    {
        StopAllCoroutines();
        StartCoroutine(ShowingCriticalState(1, _percent)); // hungry
    }


    /// <summary>
    /// Анимация и код, отображающий критическое состояние холода или голода.
    /// </summary>
    private IEnumerator ShowingCriticalState(int _type, int _percent)
    {
        // Values above 25 give orange, so the 50 warning is orange and the 25 warning is red.
        if (_percent > 25)
        {
            myText.color = colorOrange;
        }
        else
        {
            myText.color = colorRed;
        }

        // { Отображение текста состояния.
        if (_type == 0)
        {
            // Example: type 0 with 25 gives the upper-cased warmth label followed by " < 25%".
            myText.text = coldText + " < " + _percent.ToString() + "%";
        }
        else
        {
            myText.text = hungerText + " < " + _percent.ToString() + "%";
        }

        myText.enabled = true;

        // The text stays visible for four seconds unless a newer warning stops this coroutine
        // first.
        yield return new WaitForSeconds(4f);

        myText.enabled = false;
        // } Окончание отображения текста состояния.
    }
}
