// Stand-in for Anti-Cheat Toolkit's ObscuredInt (namespace CodeStage.AntiCheat.ObscuredTypes).
// A working obscured int: it keeps the value XORed with a random per-value key, never the plain
// value, and converts to and from int implicitly, so arithmetic and comparisons work on the int.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        private int key;
        private int hidden;

        private ObscuredInt(int value)
        {
            key = System.Random.Shared.Next(1, int.MaxValue);
            hidden = value ^ key;
        }

        private int Value
        {
            get { return hidden ^ key; }
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.Value;
        }

        public static ObscuredInt operator ++(ObscuredInt value)
        {
            return new ObscuredInt(value.Value + 1);
        }

        public static ObscuredInt operator --(ObscuredInt value)
        {
            return new ObscuredInt(value.Value - 1);
        }

        public bool Equals(ObscuredInt other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ObscuredInt)
            {
                return Equals((ObscuredInt)obj);
            }
            return obj is int && (int)obj == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public string ToString(string format)
        {
            return Value.ToString(format);
        }
    }
}
