/*
 * Holds a title and an image value for one item, both kept as strings and stored exactly as
 * assigned, with no parsing or change notification.
 */
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class SliderItems
    {
        private string imageData;
        private string title;

        public string ImageData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return imageData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { imageData = value; }
        }
        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return title; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { title = value; }
        }

    }
}
