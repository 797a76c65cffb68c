/// <summary>
/// Closes the generic Actor base over ActorData as its data type.
/// </summary>
public abstract class Actor : Actor<ActorData>
{
}
