/*
 * Teleports the using player to a fixed destination point behind a black-screen fade. The teleport
 * can require the player to have one of a listed set of item IDs equipped. The authority runs
 * AuthPerform, which either calls Teleport or, in tutorial mode, raises quest and thought hints.
 * Teleport opens the black screen, plays a sound to that player only and starts the Teleporting
 * coroutine, which moves the player and then closes the screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NewNetMsg;

[RequireComponent(typeof(Sound))]
public class ClickTeleporter : UsableCmd, ISimpleHintOwner
{
	public event System.Action HintChanged;

    [SerializeField]
    private string m_HintText = "Dialog:HomeTutorial:Hatch";

    public string HintText
    {
        get { return m_HintText; }
    }

    public Vector3 HintOffset { get { return Vector3.zero; } }

	public Transform HintTransform { get { return transform; } }

	[SerializeField]
	private Transform _DestinationPoint;

    [SerializeField]
    private List<string> _requiredEquipedItemID = new List<string>();

    [SerializeField]
    private bool _Tutorial = true;

    [SerializeField]
    private Transform m_UsableTransform;

    public override Transform UsableTransform
    {
        get
        {
            // Falls back to the base transform when no override is assigned in the inspector.
            return m_UsableTransform != null ? m_UsableTransform : base.UsableTransform;
        }
    }

    [SerializeField]
    private string m_TeleportSound;

    private Sound m_Sound;

    private Sound Sound { get { return m_Sound ?? (m_Sound = GetComponent<Sound>()); } }

    public override bool CanBeUsedWithItemBy(Player sender, Item item)
    {
        // Using this object with an item is never accepted; only plain use reaches AuthPerform.
        return false;
    }

    public override void AuthPerform(KeyValueStorage.UID sender)
    {
        var player = Locator.ObjectCreator.Get<Player>(sender);
        if (player == null)
        {
            Debug.LogError($"There is no player in {sender}");
            return;
        }

        // An empty list, or one holding only null or empty strings, imposes no requirement, so
        // {"", null} lets anyone teleport. Base AuthPerform is not called here, so UsedAuth
        // subscribers are not raised.
        if (_requiredEquipedItemID.Count == 0 || _requiredEquipedItemID.Where(s => !string.IsNullOrEmpty(s)).FirstOrDefault() == null)
        {
            Teleport(player);
            return;
        }

        foreach (var item in player.equipment.GetAllItems())
        {
            if (_requiredEquipedItemID.Any(s => s == item.id))
            {
                Teleport(player);
                return;
            }
        }

        // Reached only when requirements exist and no equipped item matches any of them.
        if (_Tutorial)
        {
            player.QuestSystem.NotifyEvent(new QuestEvent.Custom("FirstCellar"));
            player.MindSystem.Think("TorchTutorial");
        }
    }
    

    private void Teleport(Player player)
    {
        player.Windows.OpenOrQueueWindow(BrandNewUI.WindowType.BlackScreen);
        StartCoroutine(Teleporting(player));

        if (!string.IsNullOrEmpty(m_TeleportSound))
        {
            // Played selectively for the teleported player's UID, at range 10.
            Sound?.AuthPlaySelectively(m_TeleportSound, player.UID, 10f, true);
        }
    }

    private IEnumerator Teleporting(Player player)
    {
        // The first 0.8 s lets the black screen cover the view before the move, and the second 0.8
        // s follows it, so the sequence lasts about 1.6 s.
        yield return new WaitForSeconds(0.8f);

		if ( BrandNewUI.CameraMovement.instance != null )
			BrandNewUI.CameraMovement.instance.ResetPosition();

        if(_Tutorial)
            player.QuestSystem.NotifyEvent(new QuestEvent.Custom("SecondCellar"));

        // Only the position is replaced by the destination's; the player keeps its current
        // rotation.
        player.SendCommand(new SetTransformCmd()
        {
            Position = _DestinationPoint.transform.position,
            Rotation = player.transform.rotation
        });
        yield return new WaitForSeconds(0.8f);
        player.Windows.CloseOrQueueWindow(BrandNewUI.WindowType.BlackScreen);
    }
}
