/*
 * Pairs a heading with a list of strings as plain settable properties, with no change
 * notification.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class GroupBoxObject
    {
        private string heading;
        /// <summary>
        /// The list is not created here: Items stays null until a caller assigns one, and the
        /// assigned list itself is stored rather than copied.
        /// </summary>
        private List<string> items;

        public string Heading
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return heading; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { heading = value; }
        }
        public List<string> Items
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return items; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { items = value; }
        }


    }

}
