/*
 * Puts the localized text for locID into the Text on the same object and applies it again on each
 * language change. It can uppercase the text, space out its letters and append addTextAfter. It
 * can also size the rect to the text's preferred width and size a background to that width plus
 * backgroundOffset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class SimpleLocalization : MonoBehaviour
{
    public string addTextAfter = string.Empty;
    [FormerlySerializedAs("locID")]
    [SerializeField] string _locID;
    /// <summary>
    /// Assigning locID runs UpdateLocalization at once, so the text follows the new key.
    /// </summary>
    public string locID { get { return _locID; } set { _locID = value; UpdateLocalization(); } }
    [SerializeField] bool toUpper;
    [SerializeField] bool spaceAfterLetters;
    [SerializeField] bool preferredWidth;
    [SerializeField] RectTransform backgroundToFit;
    [SerializeField] float backgroundOffset;

    private bool fitRectDone;


    private Text myText;
    private RectTransform myRect;


    private void Awake()
    {
        // This runs in Awake, before Start subscribes to language changes.
        UpdateLocalization();
    }


    private void Start()
    {
        myText = GetComponent<Text>();
        myRect = GetComponent<RectTransform>();

        LocalizationSystem.GetInstance().LanguageChangedEvent += UpdateLocalization;
    }

    private void OnDestroy()
    {
        LocalizationSystem.GetInstance().LanguageChangedEvent -= UpdateLocalization;
    }

    public void UpdateLocalization()
    {
        // Components are fetched on every call because Awake and the locID setter can run before
        // Start.
        myText = GetComponent<Text>();
        myRect = GetComponent<RectTransform>();

        myText.text = LocalizationSystem.GetInstance().GetText(locID);

        if (toUpper)
        {
            myText.text = myText.text.ToUpper();
        }

        if (spaceAfterLetters)
        {
            // Every character except the last gets a trailing space, so "ABC" becomes "A B C".
            string temp = string.Empty;
            int i = 0;
            foreach (char c in myText.text)
            {
                i++;
                if (i != myText.text.Length)
                {
                    temp = temp + c + ' ';
                }
                else
                {
                    temp += c;
                }
            }

            myText.text = temp;
        }

        if (addTextAfter != string.Empty)
        {
            myText.text += addTextAfter;
        }

        if (preferredWidth)
        {
            FitRect();
        }

        if (backgroundToFit != null)
        {
            if (!fitRectDone)
            {
                FitRect();
            }
            
            // The width is set on every call, not only on the first FitRect. With a preferred
            // width of 100 and an offset of 20, the rect becomes 100 wide and the background 120.
            myRect.sizeDelta = new Vector2(myText.preferredWidth, myRect.sizeDelta.y);
            backgroundToFit.sizeDelta = new Vector2(myRect.sizeDelta.x + backgroundOffset, backgroundToFit.sizeDelta.y);
        }
    }

    void FitRect()
    {
        myRect.sizeDelta = new Vector2(myText.preferredWidth, myRect.sizeDelta.y);

        fitRectDone = true;
    }
}
