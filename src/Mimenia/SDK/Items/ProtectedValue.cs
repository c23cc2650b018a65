/*
 * Stores an int as two fields whose sum is the value. On every write, cnt1 takes the next entry of
 * a static table shared by all instances, and Value holds the rest. Every change, whether through
 * Add, Dec, the operators or the implicit conversion, goes through count and so re-splits the
 * pair.
 */
using UnityEngine;
using System;

namespace Mimenia.SDK.Items
{
    /// <summary> Структура для хранения защищённого от читов значения </summary>
    [Serializable]
    public struct ProtectedValue
    {
        /// <summary>
        /// Cursor into the table, shared across all instances and advanced by every write.
        /// </summary>
        private static int _randomNum = 0;
        private static readonly sbyte[] _randomValues = new sbyte[]
        {
            1,
            -51,
            110,
            51,
            2,
            92,
            123,
            23,
            94,
            97,
            13,
            -55,
            -98,
            53,
            11,
            -80,
            -1,
            1,
            56,
            14,
            -87,
            23
        };
        
        /// <summary> Внутреннее значение </summary>
        [SerializeField]
        #pragma warning disable 649
        #pragma warning disable 414
        private int Value;
        [SerializeField]
        sbyte cnt1;
        #pragma warning restore 414



        /// <summary> Защищённое значение </summary>
        public ProtectedValue(int cnt)
        {
            // Both fields are assigned first because a struct constructor must set all fields
            // before it can call the count setter.
            Value = 0;
            cnt1 = 0;
            count = cnt;
        }

        private static sbyte random
        {
            get
            {
                // The cursor advances before reading, so the first write uses index 1; at index 21
                // the next is (21 + 1) % 22 = 0.
                _randomNum = (_randomNum + 1) % _randomValues.Length;
                return _randomValues[_randomNum];
            }
        }

        /// <summary> Значение </summary>
        public int count
        {
            get
            {
                return Value + cnt1;
            }
            set
            {
                cnt1 = random;
                // Example: storing 100 with a cnt1 of 5 puts 95 in Value, and the getter adds them
                // back to 100. Near the int limits, the subtraction wraps in unchecked arithmetic
                // and the addition wraps back.
                Value = value - cnt1;
            }
        }

        public void Add(int cnt)
        {
            count += cnt;
        }

        public void Dec(int cnt)
        {
            count -= cnt;
        }

        /// <summary>
        /// The operator changes its own copy and returns it; C# then assigns that result to the
        /// incremented variable.
        /// </summary>
        public static ProtectedValue operator ++(ProtectedValue _value)
        {
            _value.count++;
            return _value;
        }
        public static ProtectedValue operator --(ProtectedValue _value)
        {
            _value.count--;
            return _value;
        }
        public static implicit operator int(ProtectedValue _value)
        {
            return _value.count;
        }

        /// <summary>
        /// Each conversion from int builds a new value and draws a new table entry.
        /// </summary>
        public static implicit operator ProtectedValue(int _value)
        {
            return new ProtectedValue(_value);
        }

        public override string ToString()
        {
            return count.ToString();
        }
    }
}
