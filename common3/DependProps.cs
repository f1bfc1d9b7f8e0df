/*
 * Holds one dependent database object's type text and its possibly schema-qualified name, and
 * derives a display name, a schema and an image path from them.
 */
using System;
using System.Linq;
using System.Windows;

namespace common3 {
    public class DependProps {     
        public DependProps(string type, string objName){
            Type = type;
            ObjName = objName;
        }

        public string Type { get; set; }
        public string ObjName { get; set; }        

        public string Name
        {
            get
            {
                // Splits on dots, so "dbo.Orders" gives "Orders"; with three parts such as "a.b.c"
                // only the second part "b" is returned.
                string[] mas = ObjName.Split('.');
                return (mas.Length == 1) ? ObjName : mas[1];                
            }           
        }

        public string Schema
        {
            get
            {
                string[] mas = ObjName.Split('.');
                // An unqualified name has an empty schema; otherwise the schema is the text before
                // the first dot.
                return (mas.Length == 1) ? "" : mas[0];
            }
        }

        public string Picture { get {
                // Checks run in this order with case-sensitive substring matching, so a stored
                // procedure gets the trigger image, and any type matching none of them gets the
                // table image.
                if (Type.Contains("stored procedure"))
                {
                    return "res/trigger.png";
                }
                else if (Type.Contains("func"))
                {
                    return "res/function.png";
                }
                //check it is a view 
                else if (Type.Contains("view"))
                {
                    return "res/view.png";
                }
                else
                {//it is a table
                    return "res/table.png";
                }
            } 
        }
    }
}
