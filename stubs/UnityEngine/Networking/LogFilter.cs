// Stand-in for Unity's networking LogFilter: the log level of the networking layer.
namespace UnityEngine.Networking
{
    public class LogFilter
    {
        public enum FilterLevel
        {
            Developer = 0,
            Debug = 1,
            Info = 2,
            Warn = 3,
            Error = 4,
            Fatal = 5,
        }

        public static int currentLogLevel = (int)FilterLevel.Info;
    }
}
