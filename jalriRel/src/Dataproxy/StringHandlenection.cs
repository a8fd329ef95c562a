/*
 * Declares an internal class that holds no state and has only an empty public constructor.
 */
namespace jalriRel.Dataproxy {
    class StringHandlenection
    {
        public StringHandlenection() {
        }
    }
}
