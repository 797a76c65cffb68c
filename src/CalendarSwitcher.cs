using UnityEngine;

/// <summary>
/// флагом указываем праздники, в которые этот объект будет включен
/// Ex: selectedHolidays = Holiday.Halloween | Holiday.Christmas указывают, что активен он будет только на рождество и на хеллоуин
/// </summary>
public class CalendarSwitcher : MonoBehaviour
{
    [EnumFlag("Selected holidays")]
    [SerializeField]
    private Holiday selectedHolidays;

    /// <summary>
    /// Checked once at Start, so a date change during play is not picked up.
    /// </summary>
    private void Start() {
        gameObject.SetActive((selectedHolidays & Calendar.Current()) != 0);
    }

    /// <summary>
    /// In the editor the component removes itself when the parent-side search finds an
    /// IObjectModel.
    /// </summary>
    private void OnValidate() {
        if (gameObject.FindInterfaceInGameObject<IObjectModel>(ComponentHelper.SeekPriority.ParentOnly) != null) {
            Debug.LogError("Can't add a calendar switcher to an object model!");
            DestroyImmediate(this);
        }
    }
}
