/*
 * Holds a key and value pair as plain properties, with the value turned to lower case when it is
 * set.
 */
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class ComboBoxItemData
    {
        private string _key;

        public string Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _key; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _key = value; }
        }

        private string _value;
        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _value; }
            // Lowercasing on assignment means a value set as "Fire" reads back as "fire", while
            // the key keeps its case.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _value = value.ToLower(); }
        }


    }
}
