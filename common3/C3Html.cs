using System;
using System.IO;

namespace common3
{
    // HTML report writer: callers pass text that is already HTML. Does nothing while no file is open.
    public class C3Html
    {
        /// <summary>
        /// Why the last Begin failed
        /// </summary>
        public string ErrorMessage = "";

        private StreamWriter sw = null;
        private bool bHeaderRow = false;

        /// <summary>
        /// Create the report file and start the page
        /// </summary>
        /// <param name="file">Report file name</param>
        /// <returns>FALSE if the file could not be created</returns>
        public bool Begin(string file)
        {
            // Closes any earlier report, with its closing tags, before the new file takes its
            // place.
            End(true);
            try
            {
                // FALSE means an existing file is overwritten.
                sw = new StreamWriter(file, false);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
            ErrorMessage = "";
            // Only the file name in the title is HTML-encoded; every later Write passes its text
            // unchanged.
            Write("<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\"><title>" + System.Net.WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(file)) + "</title></head><body>\r\n");
            return true;
        }

        /// <summary>
        /// Write HTML text
        /// </summary>
        public void Write(string text)
        {
            if (sw != null)
                sw.Write(text);
        }

        public void TableRowBegin(bool header, string attributes)
        {
            // Remembered so that this row's cells and their end tags use th for a header row and
            // td otherwise. Call this before the row's cells.
            bHeaderRow = header;
            // attributes must not be null; an empty string gives a bare tag.
            Write(attributes.Length > 0 ? "<tr " + attributes + ">" : "<tr>");
        }

        public void TableRowEnd()
        {
            Write("</tr>\r\n");
        }

        public void TableElem(string text)
        {
            TableElemBegin("");
            Write(text);
            TableElemEnd();
        }

        public void TableElemBegin(string attributes)
        {
            string sTag = bHeaderRow ? "th" : "td";
            Write(attributes.Length > 0 ? "<" + sTag + " " + attributes + ">" : "<" + sTag + ">");
        }

        public void TableElemEnd()
        {
            Write(bHeaderRow ? "</th>" : "</td>");
        }

        public void TableEnd()
        {
            // Closes a table that HtmlTableHeader in C3Project opened.
            Write("</table>\r\n");
        }

        /// <summary>
        /// End the page
        /// </summary>
        /// <param name="bClose">TRUE to close the file</param>
        public void End(bool bClose)
        {
            if (sw == null)
                return;
            // Written for both values of bClose. With FALSE the file stays open, and later writes
            // land after the closing tags.
            Write("</body></html>\r\n");
            if (bClose)
            {
                sw.Close();
                sw = null;
            }
        }
    }
}
