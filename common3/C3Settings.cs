using System;
using System.IO;
using System.Xml.Serialization;

namespace common3
{
    // Program settings, kept between runs as XML in the user's application data folder
    public class C3Settings
    {
        /// <summary>
        /// Program log
        /// </summary>
        public static C3Log log = new C3Log();
        /// <summary>
        /// Help file, beside the program
        /// </summary>
        public static string HelpFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, log.asmb.Name + ".chm");
        /// <summary>
        /// Folder of the settings and the log
        /// </summary>
        public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), log.asmb.Name);

        /// <summary>
        /// Source file of the last run
        /// </summary>
        public string LastSourceFile = "";
        /// <summary>
        /// Last project file
        /// </summary>
        public string LastProject = "";
        /// <summary>
        /// Main window position; Width 0 when never saved
        /// </summary>
        public double Left, Top, Width, Height;

        /// <summary>
        /// Built from Folder on each use, so a change to Folder applies to the next save or read.
        /// </summary>
        private static string FileName { get { return Path.Combine(Folder, "settings.xml"); } }

        /// <summary>
        /// Save the settings
        /// </summary>
        public void Save()
        {
            try
            {
                // Created here as well, so Save does not depend on Initialize having made the
                // folder.
                Directory.CreateDirectory(Folder);
                // GetType() lets a derived settings class write its own fields too.
                using (StreamWriter sw = new StreamWriter(FileName))
                    new XmlSerializer(GetType()).Serialize(sw, this);
            }
            catch (Exception e)
            {
                // A failed save is only logged; the program goes on with its settings in memory.
                log.Write("Settings not saved: " + e.Message);
            }
        }

        /// <summary>
        /// Read the saved settings
        /// </summary>
        /// <returns>The saved settings, or these when none could be read</returns>
        public C3Settings Read()
        {
            try
            {
                // With no file yet, as on a first start, this object is returned with its
                // defaults.
                if (File.Exists(FileName))
                    using (StreamReader sr = new StreamReader(FileName))
                        return (C3Settings)new XmlSerializer(GetType()).Deserialize(sr);
            }
            catch (Exception e)
            {
                // A file that cannot be parsed is logged, and the defaults are kept.
                log.Write("Settings not read: " + e.Message);
            }
            // The caller must use the returned object, because a file that was read gives a new
            // instance, not this one.
            return this;
        }
    }
}
