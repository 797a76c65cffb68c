namespace Diary
{
    /// <summary>
    /// The diary's database, loaded and unloaded with the other databases by InitializeScene.
    /// </summary>
    public class System
    {
    }
}
