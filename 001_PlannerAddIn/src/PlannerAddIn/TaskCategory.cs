namespace PlannerAddIn
{
    /// <summary>
    /// One Planner label: Id is its number ("category3" or "3", as the caller lists them), Map its
    /// colour or slot name, Name the plan's name for it and Status whether the task carries it.
    /// </summary>
    public class TaskCategory
    {
        public string Id { get; set; }
        public string Map { get; set; }
        public string Text { get; set; }
        public string Name { get; set; }
        public bool Status { get; set; }
        /// <summary>The brush the label is drawn with (object, so the back end loads without WPF).</summary>
        public object BgColor { get; set; }
    }
}
