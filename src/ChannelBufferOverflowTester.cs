using NetObjects;

/// <summary>
/// Debug global object "ChannelBufferOverflowTester": created with the other global systems and
/// bound to its scene instance by NetObjectCreator.
/// </summary>
public class ChannelBufferOverflowTester : NetBehaviourWithoutData
{
}
