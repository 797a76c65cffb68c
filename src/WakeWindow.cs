/*
 * Declares fields only: inspector references to a canvas group, a toggle, a fill image and labels,
 * plus a Cost, sleep-state flags, an onWake event and a coroutine handle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NetObjects;


public class WakeWindow : MonoBehaviour
{
    public CanvasGroup myCanvasGroup;

    public Toggle autoSleepToggle;
    public Text toggleText;

    public Image fillImage;
    public Text timeLeftText;

    public Cost sleepCost;

    public bool isSleeping;

    public delegate void Delegate();

    public event Delegate onWake;

    private string sleepingId = "Sleeping";
    private Effect sleeping;
    private bool isAutoSleep;

    private Coroutine timerCoroutine;
}
