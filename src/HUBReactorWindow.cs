/*
 * Shows the hub reactor's state from the day counter reached through the terminal's locator: a
 * fill bar, a day count, an info line and one button. SetData chooses among an error state, a
 * not-yet-activated state, a default countdown and a red last-day warning. PressButton resets the
 * counter and activates the terminal if the reactor was not yet active. It then redraws the
 * default state, which disables the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUBReactorWindow : MonoBehaviour
{
    public RectTransform fillRect;
    public Image fillImage;
    public RectTransform fullRect;
    public Text daysText;
    public Text infoText;
    public Button mainButton;
    public Text buttonText;
    private bool isActive;

    public string myID = "reactor";

    Hub.HubMainGeneratorTerminal myTerminal;
    HubDayCounter hubCounter;

    DayNightControl dayNightControl;

    public void SetData(Hub.HubMainGeneratorTerminal _terminal)
    {
        myTerminal = _terminal;
        dayNightControl = _terminal.Locator.DayNightControl;
        hubCounter = dayNightControl.HubCounter;

        // Rejects data when the count has reached the maximum or the maximum is negative. MaxDays
        // 0 with DayCount 0 fails here and shows the error state with the button disabled.
        if (hubCounter.DayCount >= hubCounter.MaxDays || hubCounter.MaxDays < 0)
        {
            Debug.LogError("Reactor Window - wrong incoming data in SetDays()");
            fillRect.sizeDelta = new Vector2(0, fillRect.sizeDelta.y);
            daysText.text = "";
            infoText.text = StringExtention.T("Simple:Error").ToUpper();
            mainButton.interactable = false;
            buttonText.text = StringExtention.T("Simple:Error").ToUpper();
        }
        else
        {
            // A negative day count is the not-started state: empty bar, activate button, and
            // isActive false so PressButton performs the terminal's activation.
            if (hubCounter.DayCount < 0)
            {
                isActive = false;
                fillRect.sizeDelta = new Vector2(0, fillRect.sizeDelta.y);
                daysText.text = "";
                fillImage.color = Singleton<ColorSystem>.GetInstance().GetColor("orange");
                infoText.text = StringExtention.T("Dialog:S12HomeSweetHome:ReactorInfo1").ToUpper();
                infoText.color = Color.white;
                mainButton.interactable = true;
                buttonText.text = StringExtention.T("Dialog:S12HomeSweetHome:ReactorButtonActivate").ToUpper();
            }
            else
            {
                if (hubCounter.DayCount == 0)
                {
                    SetWindowDefault();
                }
                else
                {
                    // With more than one day left, as with MaxDays 5 and DayCount 3, the countdown
                    // is shown with the button enabled.
                    if ((hubCounter.MaxDays - hubCounter.DayCount) > 1)
                    {
                        SetWindowDefault();
                        mainButton.interactable = true;
                    }
                    else
                    {
                        // After the first check DayCount is below MaxDays, so exactly one day is
                        // left here, as with DayCount 4 of 5; bar, text and button switch to the
                        // red warning.
                        if ((hubCounter.MaxDays - hubCounter.DayCount) == 1)
                        {
                            isActive = true;
                            fillRect.sizeDelta = new Vector2(fullRect.sizeDelta.x * hubCounter.DayPercent(), fillRect.sizeDelta.y);
                            daysText.text = hubCounter.DayCountText();
                            fillImage.color = Singleton<ColorSystem>.GetInstance().GetColor("red");
                            infoText.text = StringExtention.T("Dialog:S12HomeSweetHome:ReactorInfo3").ToUpper();
                            infoText.color = Singleton<ColorSystem>.GetInstance().GetColor("red");
                            mainButton.interactable = true;
                            buttonText.text = StringExtention.T("Dialog:S12HomeSweetHome:ReactorButtonStabilize").ToUpper();

                        }
                    }
                }
            }
        }
    }

    private void SetWindowDefault()
    {
        isActive = true;
        // Bar width is the full bar's width scaled by the counter's day percentage, and the
        // maximum day count replaces [days] in the info text.
        fillRect.sizeDelta = new Vector2(fullRect.sizeDelta.x * hubCounter.DayPercent(), fillRect.sizeDelta.y);
        daysText.text = hubCounter.DayCountText();
        fillImage.color = Singleton<ColorSystem>.GetInstance().GetColor("orange");
        infoText.text = StringExtention.T("Dialog:S12HomeSweetHome:ReactorInfo2").Replace("[days]", hubCounter.MaxDays.ToString()).ToUpper();
        infoText.color = Color.white;
        mainButton.interactable = false;
        buttonText.text = StringExtention.T("Dialog:S12HomeSweetHome:ReactorButtonStabilize").ToUpper();
    }

    public void PressButton()
    {
        BackgroundSound.instance.PlaySound("MouseClick", 0f);
        hubCounter.CmdReset();
        // The counter is reset before this check, and activation runs only from the not-started
        // state set in SetData.
        if (!isActive)
        {
            myTerminal.AuthPerform();
        }
        SetWindowDefault();
    }

    public void InactiveClick()
    {
        // Plays the error sound only while the button is disabled.
        if (mainButton.interactable == false)
        {
            BackgroundSound.instance.PlaySound("NoResources", 0f);
        }
    }

    public void CloseWindowButton()
    {
        BackgroundSound.instance.PlaySound("MouseClick", 0f);
    }
    public void CloseWindow(string _id)
    {
        if (_id == myID)
        {
            Object.Destroy(this.gameObject);
        }
    }
}
