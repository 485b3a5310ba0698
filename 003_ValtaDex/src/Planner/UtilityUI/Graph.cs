/*
 * Defines a class holding three untyped values, each null until set.
 */
namespace ValtaDex.Planner.UtilityUI
{
    public class Graph
    {
        public object X { get; set; }
        public object Y { get; set; }
        public object Z { get; set; }
    }
}
