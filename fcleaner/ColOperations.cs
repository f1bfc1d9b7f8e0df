namespace fcleaner
{
    /// <summary>
    /// Cleaning rules of a column
    /// </summary>
    public class ColOperations
    {
        /// <summary>
        /// Defaults to CM_NONE, and every flag below defaults to false.
        /// </summary>
        public CapitalizationMode mode = CapitalizationMode.CM_NONE;
        public bool bLeadingSpaces;
        public bool bTrailingSpaces;
        /// <summary>
        /// Remove duplicated middle spaces
        /// </summary>
        public bool bDupSpaces;
        /// <summary>
        /// Add missed spaces after punctuation
        /// </summary>
        public bool bLostSpaces;
        public bool bDelNonPrint;
    }

    /// <summary>
    /// Cleaning rules of the project
    /// </summary>
    public class PrOperations
    {
        /// <summary>
        /// Rules of the columns without their own
        /// </summary>
        public ColOperations col = new ColOperations();
        /// <summary>
        /// Kept outside col, so no column can set these two.
        /// </summary>
        public bool bRemoveDupes;
        public bool bRemoveEmpty;
    }
}
