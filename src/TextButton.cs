/*
 * Button that also recolours its child Text on each selection state change, using the colours from
 * the button's ColorBlock.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextButton : Button {

    public Text title { get; private set; }

    protected override void Awake()
    {
        // Finds the first Text on this object or its children; DoStateTransition assumes it
        // exists.
        title = GetComponentInChildren<Text>();
        base.Awake();
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        switch (state)
        {
            case SelectionState.Normal:
                title.color = colors.normalColor;
                break;
            case SelectionState.Highlighted:
                title.color = colors.normalColor;
                break;
            case SelectionState.Pressed:
                title.color = colors.pressedColor;
                break;
            case SelectionState.Disabled:
                title.color = colors.disabledColor;
                break;
            // Any other state leaves the text colour unchanged.
            default:
                break;
        }
    }
}
