/*
 * Usable behaviour data that identifies itself to network sync as NetDataType.UsableBehaviour.
 */
using NetObjects;
using UnityEngine;

public class UsableData : UsableBehaviourData
{
    /// <summary>
    /// Field: (readonly) Data type to be synchronized on the network.
    /// </summary>
    /// <value>Net data type in the project</value>
    public override NetDataType DataType
    {
        get
        {
            return NetDataType.UsableBehaviour;
        }
    }

}
