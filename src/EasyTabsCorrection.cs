/*
 * Runs in the editor and at play time. Each frame while AutoUpdate is on, it sets the alpha of
 * every listed background and line image from two percentage sliders and keeps each image's RGB.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class EasyTabsCorrection : MonoBehaviour
{
  public bool AutoUpdate = true;
  [Range(0.0f, 100f)]
  public float backgroundTransparencyPercents = 100f;
  [Range(0.0f, 100f)]
  public float linesTransparencyPercents = 100f;
  [SerializeField]
  public List<Image> Backgrounds;
  [SerializeField]
  public List<Image> Lines;

  private void Update()
  {
    if (!this.AutoUpdate)
      return;
    // Converts percent to alpha: 40 becomes 0.4, and Clamp01 bounds any value outside 0 to 100.
    float backgroundAlpha = Mathf.Clamp01((float) (this.backgroundTransparencyPercents / 100.0));
    foreach (Image background in this.Backgrounds)
      background.color = new Color(background.color.r, background.color.g, background.color.b, backgroundAlpha);
    float linesAlpha = Mathf.Clamp01((float) (this.linesTransparencyPercents / 100.0));
    foreach (Image line in this.Lines)
      line.color = new Color(line.color.r, line.color.g, line.color.b, linesAlpha);
  }
}
