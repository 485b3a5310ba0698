/*
 * Holds an id, display name, mail and assigned flag; mail starts empty and ignores null writes, so
 * it never reads as null.
 */
namespace ValtaDex.Planner.UtilityUI {
    internal class PeopleWrapper {
        private string _mail;

        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string Mail {
            get {
                return _mail;
            }

            set {
                // Assigning null keeps the previous mail rather than clearing it.
                if(value != null) {
                    this._mail = value;
                }
            }
        }

        public bool Assigned { get; set; }

        public PeopleWrapper() { this._mail = string.Empty; }
    }
}
