// A stand-in for the Revit API: the application and its document events.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// The host application. It raises DocumentChanged when a transaction commits; the stand-in
    /// opens, creates and closes no document itself, so it never raises the other three.
    /// </summary>
    public class Application
    {
#pragma warning disable 67
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
#pragma warning restore 67
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        internal void raiseDocumentChanged(Document document)
        {
            if (DocumentChanged != null)
            {
                DocumentChanged(this, new DocumentChangedEventArgs(document));
            }
        }
    }

    /// <summary>
    /// The application as an add-in sees it at startup. The journal is the console.
    /// </summary>
    public class ControlledApplication
    {
        public void WriteJournalComment(string comment, bool timeStamp)
        {
            Console.WriteLine((timeStamp ? DateTime.Now + " " : "") + comment);
        }
    }
}
