// Stand-in for Code Stage Anti-Cheat Toolkit's ObscuredString (CodeStage.AntiCheat.ObscuredTypes): a string kept as it is, converting from string.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public sealed class ObscuredString
    {
        private readonly string value;

        private ObscuredString(string value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }

        public override bool Equals(object obj) { return obj is ObscuredString && ((ObscuredString)obj).value == value; }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value; }
    }
}
