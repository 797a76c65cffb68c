/*
 * UI compass whose rotation setter changes only the z Euler angle of the arrow, keeping x and y.
 * SetInvisible hides the canvas group and stops it from taking input.
 */
using UnityEngine;
using UnityEngine.UI;

public class Compas : MonoBehaviour {

    public CanvasGroup myCanvasGroup;

    [SerializeField] private Image m_ArrowImg;

    public float rotation {
        set
        {
            var fixedRotation = m_ArrowImg.transform.rotation.eulerAngles;
            fixedRotation.z = value;
            m_ArrowImg.transform.rotation = Quaternion.Euler(fixedRotation);
        }
    }

    public void SetInvisible(bool _isInvisible) {
        myCanvasGroup.alpha = _isInvisible ? 0 : 1;
        myCanvasGroup.interactable = myCanvasGroup.blocksRaycasts = !_isInvisible;
    }
}
