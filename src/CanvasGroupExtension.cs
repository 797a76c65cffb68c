/*
 * Shows or hides a CanvasGroup as a unit by switching alpha, interactivity and raycast blocking
 * together.
 */
using UnityEngine;

public static class CanvasGroupExtension {
    public static void SetActive(this CanvasGroup group, bool active) {
        group.alpha = active ? 1 : 0;
        group.interactable = active;
        group.blocksRaycasts = active;
    }

    public static void SetAlpha(this CanvasGroup group, float alpha) {
        group.alpha = alpha;
    }
}
