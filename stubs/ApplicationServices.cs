// Stand-in of the host program's API (Autodesk.Revit.ApplicationServices): only the members this add-in calls.
using System;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// The host application session.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// The journal is the console here.
        /// </summary>
        public void WriteJournalComment(string comment, bool timeStamp)
        {
            Console.WriteLine(timeStamp ? "' " + DateTime.Now.ToString("s") + " " + comment : "' " + comment);
        }
    }
}
