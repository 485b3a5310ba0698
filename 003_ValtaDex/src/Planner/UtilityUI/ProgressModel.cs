/*
 * Pairs a settable name with an unchecked double value, without logic.
 */
namespace ValtaDex.Planner.UtilityUI
{
    public class ProgressModel
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }
}
