/// <summary>
/// Internal contract with one parameterless Check method that returns a bool.
/// </summary>
internal interface ICheckable
{
	bool Check();
}
