/// <summary>
/// Power control with on, off and toggle calls, all parameterless.
/// </summary>
public interface IPowered
{
	void CmdPowerOn();

	void CmdPowerOff();

	void CmdToggle();
}
