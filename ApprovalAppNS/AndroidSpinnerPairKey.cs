/*
 * Holds a key together with a display text. ToString returns only the value, so anything that
 * displays the object through ToString shows the text while Key stays available for lookups.
 */
namespace ApprovalAppNS
{
    class AndroidSpinnerPairKey {
        private string key;
        private string value;

        public AndroidSpinnerPairKey(string key, string value) {
            this.key = key;
            this.value = value;
        }

        public override string ToString() {
            return this.value;
        }

        public string Key {
            get { return key; }
            set { key = value; }
        }

        public string Value {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
