/*
 * Holds scene references for the assemble window: a player entry, title and timer texts, a grid
 * area and a start button.
 */
using KeyValueStorage;
using UnityEngine;
using UnityEngine.UI;

public class AssembleWindow : MonoBehaviour
{
  public string myID = "assemble";
  public AssembleWindowPlayer playerObject;
  public Text windowName;
  public Text timerText;
  public RectTransform gridRect;
  public Button startButton;
}
