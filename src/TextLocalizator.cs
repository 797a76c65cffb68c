/*
 * Keeps a UI Text set to the localized string of textId plus an untranslated suffix, refreshing it
 * on every language change until destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalizator : MonoBehaviour
{
    public string textId;
    public string addition;
    public bool isUpper;
    public bool isLower;

    Text textObj;
    
    void Start()
    {
        textObj = GetComponent<Text>();

        LocalizationSystem.GetInstance().LanguageChangedEvent += LanguageChanged;
        LanguageChanged();
    }

    private void LanguageChanged()
    {
        // isUpper takes precedence over isLower, and the case change applies to the translation
        // only, not to addition.
        if (isUpper)
            textObj.text = textId.T().ToUpper() + addition;
        else if (isLower)
            textObj.text = textId.T().ToLower() + addition;
        else
            textObj.text = textId.T() + addition;
    }

    private void OnDestroy()
    {
        LocalizationSystem.GetInstance().LanguageChangedEvent -= LanguageChanged;
    }
}
