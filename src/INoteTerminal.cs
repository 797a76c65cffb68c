/// <summary>
/// Terminal contract that supplies a window title and window text.
/// </summary>
public interface INoteTerminal
{
	string TextWindow { get; }

	string TitleWindow { get; }
}
