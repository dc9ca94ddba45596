/*
 * Keeps one shared object that hooks the Revit application's document, view and idling events and
 * uses them to drive the slider window and the updaters. SetWindow must run before any hooked
 * event arrives, because every handler uses the stored window. Document and view events reset the
 * window and clear the updaters. The Idling handler, on every eleventh call, checks the active
 * document, switches the window layout and steps the updaters.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Events;
using System.Threading;

namespace ParameterSliders
{
    class Machinary
    {
        /// <summary>
        /// Created on first access to Instance; NoInstanceYet reports whether that has happened.
        /// </summary>
        static Machinary instance;
        SliderWindow window;
        UIApplication app;
        /// <summary>
        /// Static counter that IdleCall uses to skip most Idling events.
        /// </summary>
        static int idleCount = 0;
        /// <summary>
        /// Set after the first error dialog and never cleared, so later exceptions in IdleCall are
        /// swallowed without a message.
        /// </summary>
        bool hasError = false;

        /// <summary>
        /// The constructor fills this with seven parameter types, and this class never changes it.
        /// </summary>
        public List<ParameterType> allowedTypes = new List<ParameterType>();

        private Machinary()
        {
            allowedTypes.Add(ParameterType.Area);
            allowedTypes.Add(ParameterType.Angle);
            allowedTypes.Add(ParameterType.Length);
            allowedTypes.Add(ParameterType.Number);
            allowedTypes.Add(ParameterType.Slope);
            allowedTypes.Add(ParameterType.Volume);
            allowedTypes.Add(ParameterType.Integer);
        }

        public static Machinary Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Machinary();
                }
                return instance;
            }
        }

        public static bool NoInstanceYet
        {
            get
            {
                return instance == null;
            }
        }

        public void SetApp(UIApplication app)
        {
            this.app = app;
            app.Application.DocumentClosing += documentClosing;
            app.Application.DocumentOpened += documentOpened;
            app.Application.DocumentCreated += documentCreated;
            app.Application.DocumentChanged += documentChanged;
            app.ViewActivated += viewActivated;
            app.Idling += IdleCall;
        }

        private void viewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Resets the window to the no-document layout before refreshing the selection for the
            // new view's document; a later Idling pass restores the family or project layout.
            window.NoDocument();
            FamilyDocumentUpdater.Instance.Clear();
            SelectionUpdater.Instance.Clear(e.Document);
            SelectionUpdater.Instance.UpdateSelection(e.Document);
        }

        private void documentCreated(object sender, DocumentCreatedEventArgs e)
        {
            window.NoDocument();
            FamilyDocumentUpdater.Instance.Clear();
            SelectionUpdater.Instance.Clear(e.Document);
            SelectionUpdater.Instance.UpdateSelection(e.Document);
        }

        private void documentOpened(object sender, DocumentOpenedEventArgs e)
        {
            window.NoDocument();
            FamilyDocumentUpdater.Instance.Clear();
            SelectionUpdater.Instance.Clear(e.Document);
            SelectionUpdater.Instance.UpdateSelection(e.Document);
        }

        private void documentClosing(object sender, DocumentClosingEventArgs e)
        {
            // Unlike the open, create and activate handlers, this only clears the selection and
            // does not refresh it.
            window.NoDocument();
            FamilyDocumentUpdater.Instance.Clear();
            SelectionUpdater.Instance.Clear(e.Document);
        }

        private void documentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Any exception from the family-entry refresh is discarded so it cannot escape the
            // event handler.
            try
            {
                SelectionUpdater.Instance.updateFamilyEntries(e.GetDocument());
            }
            catch
            {
            }            
        }

        public void SetWindow(SliderWindow window)
        {
            this.window = window;
            SelectionUpdater.Instance.SetWindow(window);
            FamilyDocumentUpdater.Instance.SetWindow(window);
        }

        public void WindowClosed()
        {
            // Only the idling handler is removed; the document and view handlers stay attached and
            // still call the window.
            app.Idling -= IdleCall;
        }

        public void IdleCall(object sender, IdlingEventArgs e)
        {
            Thread.Sleep(1);

            // Post-increment: calls that read 0 through 9 return early, and the call that reads 10
            // falls through and resets the counter, so the body runs once per eleven Idling
            // events.
            if (idleCount++ < 10)
            {
                return;
            }

            idleCount = 0;

            try
            {
                if (!window.IsVisible)
                {
                    return;
                }

                // Read-only documents are treated as no document, so nothing is stepped for them.
                if ((sender as UIApplication).ActiveUIDocument == null || (sender as UIApplication).ActiveUIDocument.Document.IsReadOnly)
                {
                    window.NoDocument();
                    FamilyDocumentUpdater.Instance.Clear();
                    return;
                }

                Document doc = (sender as UIApplication).ActiveUIDocument.Document;

                if (doc.IsFamilyDocument)
                {
                    window.FamilyDocument();
                    FamilyDocumentUpdater.Instance.Update(doc);
                    FamilyParameterUpdater.Instance.Step(doc);
                }
                else
                {
                    window.ProjectDocument();
                    FamilyDocumentUpdater.Instance.Clear();
                }

                SelectionUpdater.Instance.UpdateSelection(doc);

                ParameterUpdater.Instance.Step(doc);
            }
            catch (Exception msg)
            {
                if (!hasError)
                {
                    // The exception message is passed as the dialog title and the stack trace as
                    // its main text.
                    Autodesk.Revit.UI.TaskDialog.Show(msg.Message, "Sorry, there was an error. \n" + msg.StackTrace);
                    hasError = true;
                }
            }
        }
    }
}
