// A stand-in for the Revit API: the user interface that an add-in reaches.
using System;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>
    /// The application as an add-in's OnStartup and OnShutdown see it.
    /// </summary>
    public class UIControlledApplication
    {
        public UIControlledApplication(ControlledApplication controlledApplication)
        {
            ControlledApplication = controlledApplication;
        }

        public ControlledApplication ControlledApplication { get; private set; }

        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            // The stub's panel is attached to nothing, whereas Revit puts the panel on the Add-Ins
            // tab.
            return new RibbonPanel();
        }

        /// <summary>
        /// Revit has no public method to raise this; the example's Program calls it to stand in for
        /// closing.
        /// </summary>
        public void RaiseApplicationClosing()
        {
            if (ApplicationClosing != null)
            {
                ApplicationClosing(this, new ApplicationClosingEventArgs());
            }
        }
    }

    public class RibbonPanel
    {
        public PushButton AddItem(PushButtonData itemData)
        {
            // The stub keeps no item and shows nothing, whereas Revit adds the button to the
            // panel.
            return new PushButton();
        }
    }

    /// <summary>
    /// A button that runs the external command named by ClassName from the assembly at
    /// AssemblyName.
    /// </summary>
    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Name { get; private set; }
        public string Text { get; private set; }
        public string AssemblyName { get; private set; }
        public string ClassName { get; private set; }
    }

    public class PushButton
    {
        public string ToolTip { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; private set; }
    }

    /// <summary>
    /// The running application with its active document. Idling is raised with the UIApplication
    /// as sender.
    /// </summary>
    public class UIApplication
    {
        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }
        /// <summary>
        /// Settable here; in Revit ActiveUIDocument can only be read.
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }

#pragma warning disable 67
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
#pragma warning restore 67
        public event EventHandler<IdlingEventArgs> Idling;

        /// <summary>
        /// Revit has no public method to raise Idling; the example's timer calls this one.
        /// </summary>
        public void RaiseIdling()
        {
            if (Idling != null)
            {
                Idling(this, new IdlingEventArgs());
            }
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }

        public Selection.Selection Selection
        {
            get { return new Selection.Selection(Document); }
        }

        /// <summary>
        /// The stand-in draws no view.
        /// </summary>
        public void RefreshActiveView()
        {
        }
    }

    /// <summary>
    /// The console stands in for the dialog.
    /// </summary>
    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// A new set of the document's selected elements.
        /// </summary>
        public ElementSet Elements
        {
            get
            {
                ElementSet set = new ElementSet();
                foreach (Element e in document.SelectedElements)
                {
                    set.Insert(e);
                }
                return set;
            }
        }
    }
}
