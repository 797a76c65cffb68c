using System.Linq;
using System.Reflection;

// Stand-in for Unity's networking MsgType: the message ids of the high-level networking layer.
namespace UnityEngine.Networking
{
    public class MsgType
    {
        public const short Fragment = 17;
        public const short Connect = 32;
        public const short Disconnect = 33;
        /// <summary>The last id the networking layer takes; the game's own ids come after it.</summary>
        public const short Highest = 47;

        /// <summary>The name of the id's constant, "[id]" for an id without one, "" past Highest.</summary>
        public static string MsgTypeToString(short value)
        {
            if (value < 0 || value > Highest)
                return string.Empty;
            var field = typeof(MsgType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.IsLiteral && f.Name != nameof(Highest) && (short)f.GetRawConstantValue() == value);
            return field != null ? field.Name : "[" + value + "]";
        }
    }
}
