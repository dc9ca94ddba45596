// Does Revit's part on the stand-in for its API (stubs/RevitAPI): it opens one document, starts the
// add-in, clicks its Sliders button and raises Idling until Enter is pressed. Windows only (WPF).
using System;
using System.Threading;
using System.Windows.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ParameterSliders;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// Each entry becomes one parameter with its starting value: Length is 4, Angle is π/4
        /// radians (shown as 45°), and Count is an integer parameter, so the stub stores its 3
        /// rounded to a whole number, which leaves it 3.
        /// </summary>
        static readonly (string name, ParameterType type, double value)[] parameters =
        {
            ("Length", ParameterType.Length, 4),
            ("Angle", ParameterType.Angle, Math.PI / 4),
            ("Count", ParameterType.Integer, 3)
        };

        /// <summary>
        /// Starts on a project with a selected family instance, or with the argument family on a
        /// family being edited.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application application = new Application();
            // Only a first argument of exactly "family" gives the family document; any other
            // argument, or none at all, gives the project with its selected instance.
            Document doc = args.Length > 0 && args[0] == "family"
                ? familyDocument(application)
                : projectDocument(application);
            // The command reaches the document only through this UIApplication, so the active
            // document is set here, before Execute runs.
            UIApplication uiApp = new UIApplication(application) { ActiveUIDocument = new UIDocument(doc) };
            UIControlledApplication controlled = new UIControlledApplication(new ControlledApplication());

            SliderApplication sliders = new SliderApplication();
            // Like Revit, this starts the add-in before any of its buttons can be clicked; the
            // Result it returns is not looked at.
            sliders.OnStartup(controlled);
            // Execute takes the message by ref so that a command can fill it on failure; it is not
            // read after the call.
            string message = "";
            sliders.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());

            // Raises Idling every 5 ms on the main thread's dispatcher, so the add-in gets calls
            // between user actions as it would in Revit.
            DispatcherTimer idle = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(5) };
            idle.Tick += (sender, e) => uiApp.RaiseIdling();
            idle.Start();

            // Captured on the main STA thread, because the console thread below has to hand its
            // work back to this dispatcher.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // ReadLine blocks, so waiting for Enter needs its own thread while Dispatcher.Run
            // keeps the main thread pumping timer ticks.
            new Thread(() =>
            {
                Console.WriteLine("Press Enter to close Revit.");
                Console.ReadLine();
                // Invoke runs closing on the main thread and waits for it, so ApplicationClosing
                // is raised and OnShutdown finishes before the dispatcher stops.
                dispatcher.Invoke(() =>
                {
                    controlled.RaiseApplicationClosing();
                    sliders.OnShutdown(controlled);
                });
                // Makes Dispatcher.Run return, which ends Main; because the thread is a background
                // one, it does not keep the process alive.
                dispatcher.InvokeShutdown();
            }) { IsBackground = true }.Start();
            // Blocks here, pumping the timer ticks, until InvokeShutdown.
            Dispatcher.Run();
        }

        static Document projectDocument(Application application)
        {
            Document doc = new Document(application, false);
            FamilySymbol type = new FamilySymbol(doc, "Table 1200");
            FamilyInstance instance = new FamilyInstance(doc, "Table", type);
            // Parameter.Set records an undo step, and the stub Document throws if no transaction
            // is open.
            Transaction t = new Transaction(doc);
            t.Start("Example");
            foreach (Element e in new Element[] { type, instance })
            {
                foreach (var p in parameters)
                {
                    // Each new Parameter also adds an element to the document for its own Id. Ids
                    // count up from 1, so the type gets 1, the instance 2, the type's Length,
                    // Angle and Count parameters 3 to 5, and the instance's parameters 6 to 8.
                    new Parameter(e, new Definition(p.name, p.type, BuiltInParameterGroup.PG_GEOMETRY)).Set(p.value);
                }
            }
            // Commit raises the application's DocumentChanged.
            t.Commit();
            // Selection.Elements copies this list, so the instance is what a command finds
            // selected.
            doc.SelectedElements.Add(instance);
            return doc;
        }

        static Document familyDocument(Application application)
        {
            // Passing true gives the document a FamilyManager, which is what makes
            // IsFamilyDocument true.
            Document doc = new Document(application, true);
            FamilyManager fm = doc.FamilyManager;
            // FamilyManager.Set throws when there is no current type, so Type 1 must be created
            // before the values are set.
            fm.NewType("Type 1");
            Transaction t = new Transaction(doc);
            t.Start("Example");
            foreach (var p in parameters)
            {
                // AddParameter also adds an element to the document for the parameter's Id. Set
                // writes the value to Type 1 and records an undo step, which needs the open
                // transaction.
                fm.Set(fm.AddParameter(p.name, BuiltInParameterGroup.PG_GEOMETRY, p.type), p.value);
            }
            t.Commit();
            return doc;
        }
    }
}
