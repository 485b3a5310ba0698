/*
 * Plain mutable holder pairing a display name with an identifier string.
 */
namespace PlannerAddIn.UI
{
    public class SelectionObject
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _id;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

    }
}
