/*
 * Pairs a float Value with a display Name, both raising change notices, and defines equality and
 * hashing by Value alone, so two objects with the same number match whatever their names.
 */
using Ixviro.Common;
using System;

namespace Ixviro.Models
{
    public class KeyFloatObject : BindableBase, IEquatable<KeyFloatObject>
    {
        public KeyFloatObject(float p_Value, string p_Name)
        {
            Value = p_Value;
            Name = p_Name;
        }

        private float _Value;
        private string _Name;

        public float Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Null is never equal and the same reference always is; otherwise only Value counts, so
        /// (2.5, "A") equals (2.5, "B"). float.Equals treats NaN as equal to NaN.
        /// </summary>
        public bool Equals(KeyFloatObject other)
        {
            if (Object.ReferenceEquals(other, null)) return false;
            if (Object.ReferenceEquals(other, this)) return true;
            return Value.Equals(other.Value);
        }
        /// <summary>
        /// Anything that is not a KeyFloatObject gives false; otherwise the call is handed to the
        /// typed Equals.
        /// </summary>
        public sealed override bool Equals(Object obj)
        {
            KeyFloatObject keyFloatObj = obj as KeyFloatObject;
            if (Object.ReferenceEquals(keyFloatObj, null)) return false;
            return keyFloatObj.Equals(this);
        }
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Object.Equals returns true for two nulls and false for one null before calling the
        /// overridden Equals, so == works with null operands.
        /// </summary>
        public static bool operator ==(KeyFloatObject left, KeyFloatObject right)
        {
            return Object.Equals(left, right);
        }
        public static bool operator !=(KeyFloatObject left, KeyFloatObject right)
        {
            return !(left == right);
        }
    }
}
