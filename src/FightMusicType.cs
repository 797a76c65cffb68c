/// <summary>
/// Two fight music kinds, Classic (default) and WendigoSuspence.
/// </summary>
public enum FightMusicType
{
	Classic,
	WendigoSuspence
}
