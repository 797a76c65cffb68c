/*
 * Stores a networked counter, serialized as one 32-bit integer. On each authoritative use of the
 * attached UsableCmd, every other use passes a callback to TryTransactionWithSimple with the
 * user's inventory; the callback adds a Wood item built with the current counter, increments the
 * counter and marks the inventory dirty.
 */
using UnityEngine;
using NetObjects;
using Transport;
using KeyValueStorage;

public class TransactionTesterData : NetData
{
    public int Counter = 0;
    public override NetDataType DataType => NetDataType.TransactionTester;

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        Counter = reader.ReadInt32();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Counter);
    }
}

[RequireComponent(typeof(UsableCmd))]
public class TransactionTester : NetBehaviour<TransactionTesterData>
{
    /// <summary>
    /// Starts true, so the first use runs the transaction, the second skips it, the third runs it
    /// again, and so on.
    /// </summary>
    bool m_Toggle = true;

    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo + string.Format("\nCounter: {0}\n", Data.Counter);
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        GetComponent<UsableCmd>().UsedAuth += OnUsedAuth;
    }

    void OnUsedAuth(Player user)
    {
        if (m_Toggle)
        {
            TryTransactionWithSimple(user.Inventory, () => {
                Debug.Log("TransactionTester.OnUsedAuth");
                user.Inventory.AuthAdd(new Item("Wood", Data.Counter));
                Data.Counter++;

                user.Inventory.SetDirty();
            });
        }
        m_Toggle = !m_Toggle;
    }
}
