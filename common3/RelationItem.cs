/*
 * Describes one foreign-key relation between two tables, with matching column lists on both sides
 * and numeric update and delete rules that ActionName turns into text.
 */
using System.Collections.Generic;

namespace common3 {
    public class RelationItem {
        public string FromTable;
        public string FromSchema;
        public string FromKeyName;
        public string ToTable;
        public string ToSchema;
        public string ToKeyName;
        public int UpdateRule;
        public int DeleteRule;
        public bool IsIdent;
        public bool up;
        public List<string> FromColumn = new List<string>();
        public List<string> ToColumn = new List<string>();
        /// <summary>
        /// A relation is self-referencing only when both the table and the schema match.
        /// </summary>
        public bool IsSelf() { return FromTable == ToTable && FromSchema == ToSchema; }
        /// <summary>
        /// Codes other than 0, 1 and 2 map to an empty string.
        /// </summary>
        public static string ActionName(int action) {
            switch (action) {
                case 0: return "Cascade";
                case 1: return "No action";
                case 2: return "Set NULL";
                default: return "";
            }
        }
    }
}
