using System.Collections.Generic;

namespace PlannerAddIn
{
    /// <summary>
    /// Compatible wrapper for resolved tree
    /// </summary>
    public class ResolvedTreeLinkSetting
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string TreeName { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string TaskLinkName { get; set; }
    }

    /// <summary>
    /// Compatible wrapper for resolved tasksetting
    /// </summary>
    public class ResolvedTaskLinkSetting
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string TaskName { get; set; }

        /// <summary>
        /// Gets or sets the child settings.
        /// </summary>
        /// <value>
        /// The child settings.
        /// </value>
        public List<ResolvedTaskLinkSetting> ChildsName { get; set; }
    }
}
