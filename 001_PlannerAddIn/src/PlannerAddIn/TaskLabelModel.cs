using System.Collections.Generic;

namespace PlannerAddIn
{
    /// <summary>A task row's labels: the row's number (Id), its label text and the labels read from it.</summary>
    public class TaskLabelModel
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public List<TaskCategory> Categories { get; set; }
    }
}
