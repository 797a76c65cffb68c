/*
 * On use, calls the named method on every component of this GameObject through SendMessage, but
 * only when enabled and a name is set.
 */
using UnityEngine;


public class UnityMessageSender : UsableBehaviour {

    public string methodName = string.Empty;
    public bool isEnable = true;

    public SendMessageOptions option;

    public override void Perform (KeyValueStorage.UID sender)
    {
        base.Perform(sender);

        if (isEnable && methodName != string.Empty)
            SendMessage(methodName, option);

    }
}
