/*
 * A terminal that hides its own game object once it visually goes Active. It also exposes a public
 * array of generator terminals.
 */
using UnityEngine;

public class SentinelTrigger : Terminal
{
    public ElectroGeneratorTerminal[] generators;

    private void OnTriggerEnter(Collider collider)
    {
    }

    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        base.gameObject.SetActive(value: false);
    }
}
