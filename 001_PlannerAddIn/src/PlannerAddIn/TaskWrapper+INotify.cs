using System.ComponentModel;

namespace PlannerAddIn
{
    /// <summary>
    /// Wrapper for checklist class with INotifyPropertyChanged property
    /// </summary>
    public class TaskChecklist : INotifyPropertyChanged
    {
        private string _id;
        private bool _status;
        /// <summary>
        /// Status starts as false.
        /// </summary>
        private string _name;
        private string _orderHint;

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id
        {
            get => _id;
            set
            {
                // Assigning the same value returns early and leaves the changed flag untouched, so
                // rebinding identical data does not mark the checklist changed.
                if (_id == value)
                {
                    return;
                }

                _id = value;

                NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TaskChecklist"/> is status.
        /// </summary>
        /// <value>
        /// <c>true</c> if status; otherwise, <c>false</c>.
        /// </value>
        public bool Status
        {
            get => _status;
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                 
                NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get => _name;
            set
            {
                // String equality compares by value, but null and empty differ: assigning null to
                // a new item counts as a change.
                if (_name == value )
                {
                    return;
                }

                _name = value;

                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets or sets the order hint.
        /// </summary>
        /// <value>
        /// The order hint.
        /// </value>
        public string OrderHint
        {
            get => _orderHint;
            set
            {
                if (_orderHint == value)
                {
                    return;
                }

                _orderHint = value;

                NotifyPropertyChanged(nameof(OrderHint));
            }
        }

        /// <summary>
        /// Event when some properties are changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Marks the checklist as changed.
        /// </summary>
        /// <param name="propName">Name of the property.</param>
        private void NotifyPropertyChanged(string propName)
        {
            // Sets a static flag shared by every checklist item instead of raising
            // PropertyChanged, so listeners on this event never hear about edits. One edit to any
            // item marks the whole checklist changed until UcTask resets the flag.
            UcTask._isCkListChanged = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskChecklist"/> class.
        /// </summary>
        public TaskChecklist()
        {
            // Fields are set directly rather than through the setters, so building an item does
            // not set the changed flag.
            _id = string.Empty;
            _name = string.Empty;
            _orderHint = string.Empty;
            // An empty handler keeps the event non-null when no listener is attached.
            PropertyChanged = delegate { };
        }
    }

    /// <summary>
    /// Wrapper for attachment class with INotifyPropertyChanged property
    /// </summary>
    public class TaskAttachment : INotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private string _address;

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;

                NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;

                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public string Address
        {
            get => _address;
            set
            {
                if (_address == value)
                {
                    return;
                }

                _address = value;

                NotifyPropertyChanged(nameof(Address));
            }
        }

        /// <summary>Set for a link to the parent task or to a sub-task.</summary>
        public AttachmentType? Type { get; set; }

        /// <summary>The id of the linked task.</summary>
        public string TaskId { get; set; }

        /// <summary>
        /// Event when some properties are changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propName">Name of the property.</param>
        private void NotifyPropertyChanged(string propName)
        {
            // Unlike TaskChecklist, this raises the event so bound views refresh, and it touches
            // no shared flag.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskAttachment"/> class.
        /// </summary>
        public TaskAttachment()
        {
            // Direct field writes raise no events during construction; Id stays empty unless
            // assigned later.
            _id = string.Empty;
            _name = string.Empty;
            _address = string.Empty;
            PropertyChanged = delegate { };
        }
    }
}
