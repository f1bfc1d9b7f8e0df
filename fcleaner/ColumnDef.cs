using System.ComponentModel;
using System.Xml.Serialization;

namespace fcleaner
{
    /// <summary>
    /// Source file's column and its own cleaning rules
    /// </summary>
    public class ColumnDef : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        /// <summary>
        /// TRUE if the column is cleaned by its own rules (op), not the project's
        /// </summary>
        public bool UseCustom { get; set; }
        /// <summary>
        /// Changing op fields directly neither sets UseCustom nor raises PropertyChanged; only the
        /// CapMode setter does.
        /// </summary>
        public ColOperations op = new ColOperations();

        /// <summary>
        /// For serialisation only
        /// </summary>
        public ColumnDef()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Column name</param>
        /// <param name="op">Project's rules: the column starts from their copy</param>
        public ColumnDef(string name, ColOperations op)
        {
            Name = name;
            // Copies each rule into this column's own op instead of keeping the one passed in, so
            // later edits to the column stay out of the project's rules.
            this.op.mode = op.mode;
            this.op.bLeadingSpaces = op.bLeadingSpaces;
            this.op.bTrailingSpaces = op.bTrailingSpaces;
            this.op.bDupSpaces = op.bDupSpaces;
            this.op.bLostSpaces = op.bLostSpaces;
            this.op.bDelNonPrint = op.bDelNonPrint;
        }

        /// <summary>
        /// Bindable: capitalization mode of the column. Setting it makes the column use its own rules.
        /// </summary>
        [XmlIgnore()]
        public int CapMode
        {
            get { return (int)op.mode; }
            set
            {
                // Only a real change marks the column custom and notifies. Setting the mode it
                // already has leaves UseCustom as it was.
                if (value != (int)op.mode)
                {
                    op.mode = (CapitalizationMode)value;
                    UseCustom = true;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("CapMode"));
                }
            }
        }
    }
}
