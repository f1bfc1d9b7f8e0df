/*
 * Stores one privilege granted from one user to another, keeping the grantable flag as text; Users
 * joins both names with an arrow for display.
 */
using System.Linq;

namespace common3 {
    public class ObjectPrivelege {
        public ObjectPrivelege(string from, string to, string priv, string grant) {
            UserFrom = from; UserTo = to; Name = priv; IsGrantable = grant;
        }

        public string Users { get => UserFrom+ " -> "+ UserTo; }
        public string UserFrom { get; set; }
        public string UserTo { get; set; }
        public string Name { get; set; }
        public string IsGrantable { get; set; }
    }
}
