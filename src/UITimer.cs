/*
 * Holds inspector references for a day and time display and its illustration. The shown behaviour
 * localises the day label at Start and hides or shows the whole panel through its CanvasGroup.
 * IllustrationRotate ends at once and Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class UITimer : MonoBehaviour
{
    public CanvasGroup myCanvasGroup;
    public RectTransform bgRect;
    public RectTransform dayCountRect;
    public RectTransform illustrationRect;

    public Text dayCount;
    public Text ampm;
    public Text time;
    public float timerOffsets;

    [Header("Illustration")]
    public RectTransform rotationAxisRect;
    public Animator thisAnimator;
    public Animator sunAnimator;
    public Animator moonAnimator;
    public Image sunImage;
    public Image moonImage;
    public Image starsImage;

    public float rotateAngle;

    private int currentDay;
    private bool am;
    private bool daySetted;
    private bool nightSetted;
    private string minutes;
    private Color tmpColor;
    private Vector3 rotateVector = Vector3.zero;

    private Vector3 nextRotateVector = Vector3.zero;
    private string dayText = "";

    private void Start()
    {
        dayText = "Interface:Day".T();
    }

    public void SetInvisible(bool _isInvisible)
    {
        // Invisible means alpha 0 with raycast blocking and interaction turned off; visible
        // restores all three.
        myCanvasGroup.blocksRaycasts = myCanvasGroup.interactable = !_isInvisible ? true : false;
        myCanvasGroup.alpha = _isInvisible ? 0 : 1;
    }

    private IEnumerator IllustrationRotate(bool _isDay)
    {
        yield break;
    }

    private void Update()
    {
     

    } 
}
