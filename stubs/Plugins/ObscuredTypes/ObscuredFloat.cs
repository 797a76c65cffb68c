// Stand-in for Anti-Cheat Toolkit's ObscuredFloat: holds a plain float and behaves as one.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredFloat
    {
        private float value;

        private ObscuredFloat(float value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);

        public static implicit operator float(ObscuredFloat value) => value.value;

        public override string ToString() => value.ToString();
    }
}
