/*
 * Holds a read-only id and name set once by the constructor; ToString returns the id, so
 * formatting a Group as text shows its id, not its name.
 */
namespace SeltaVo.ViewModel {
    public class Group {
        private string _id;

        private string _name;

        public Group(string id, string name) {
            this._id = id;
            this._name = name;
        }

        public string Id {
            get {
                return this._id;
            }
        }

        public string Name {
            get {
                return this._name;
            }
        }

        public override string ToString() {
            return this._id;
        }
    }
}
