namespace fcleaner
{
    /// <summary>
    /// Capitalization mode with its title
    /// </summary>
    public class CapitalizationItem
    {
        public CapitalizationMode mode;
        public string Name { get; set; }

        /// <summary>
        /// Keeps both values unchecked; a null name is stored as is.
        /// </summary>
        public CapitalizationItem(CapitalizationMode mode, string name)
        {
            this.mode = mode;
            Name = name;
        }
    }
}
