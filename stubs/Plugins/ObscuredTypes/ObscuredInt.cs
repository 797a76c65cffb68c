// Stand-in for Anti-Cheat Toolkit's ObscuredInt: holds a plain int and behaves as one.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private int value;

        private ObscuredInt(int value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);

        public static implicit operator int(ObscuredInt value) => value.value;

        public override string ToString() => value.ToString();
    }
}
