/*
 * Immutable holder pairing a name and numeric id with a ChangeKind, all fixed in the constructor
 * and exposed read-only.
 */
using ns12;

namespace Colors {
    public sealed class NamedItem {
        private readonly string _name;

        private readonly long _id;

        private readonly ChangeKind _type;

        public NamedItem(string name, long id, ChangeKind type) {
            this._name = name;
            this._id = id;
            this._type = type;
        }

        public string Name {
            get {
                return this._name;
            }
        }

        public long Id {
            get {
                return this._id;
            }
        }

        public ChangeKind GetKind() {
            return this._type;
        }
    }
}
