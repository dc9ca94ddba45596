// A stand-in for the Revit API: the arguments of the document and application events.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }

    public class DocumentCreatedEventArgs : EventArgs
    {
        public DocumentCreatedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }

    /// <summary>
    /// Carries only the document; Revit's also gives the added, modified and deleted element ids.
    /// </summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        Document document;

        public DocumentChangedEventArgs(Document document)
        {
            this.document = document;
        }

        public Document GetDocument()
        {
            return document;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    using Autodesk.Revit.DB;

    public class ApplicationClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Empty here; Revit's has SetRaiseWithoutDelay.
    /// </summary>
    public class IdlingEventArgs : EventArgs
    {
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }
}
