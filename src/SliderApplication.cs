/*
 * Startup adds a ribbon button whose command is this same class, and creates the one shared
 * SliderWindow through Singleton. Each command run passes the Revit application and that window to
 * the shared Machinary instance, then shows the window if it is hidden. Application closing and
 * shutdown close the window if it is visible. Quit tells Machinary and hides the window.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ParameterSliders {
    /// <summary>
    /// With manual transaction mode, Revit opens no transaction around Execute, so any model change
    /// must start and commit its own.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual), Journaling(JournalingMode.NoCommandData)]
    public class SliderApplication : IExternalApplication, IExternalCommand {
        private UIApplication app;

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public Result OnStartup(UIControlledApplication application) {
            application.ApplicationClosing += this.AppClosing;

            RibbonPanel panel = application.CreateRibbonPanel(@"Sliders");
            // The class name given here points back to this class, so clicking the button has
            // Revit create an instance of it and call Execute.
            PushButton pb = panel.AddItem(new PushButtonData(@"Sliders",
                @"Sliders",
                Assembly.GetExecutingAssembly().Location,
                @"ParameterSliders.SliderApplication")) as PushButton;

            // Specify label and text for button (tooltip).
            pb.ToolTip = @"Launch Sliders";

            // Add an image to the button.
            System.Drawing.Icon icon = ParameterSliders.Properties.Resources.Icon;
            // The icon is turned into a GDI bitmap and then into a WPF BitmapSource, which the
            // ribbon image requires. The BitmapSource keeps its own copy, so the GDI handle and
            // the bitmap are released after.
            System.Drawing.Bitmap bitmap = System.Drawing.Bitmap.FromHicon(icon.Handle);
            IntPtr hBitmap = bitmap.GetHbitmap();
            pb.LargeImage = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            bitmap.Dispose();

            // The first GetInstance call creates the window at startup; Execute, OnShutdown,
            // AppClosing and Quit all get this same object.
            SliderWindow window = Singleton<SliderWindow>.GetInstance();
            window.SetApp(this);

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application) {
            try {
                if (Singleton<SliderWindow>.GetInstance().IsVisible) {
                    Singleton<SliderWindow>.GetInstance().Close();
                }
                return Result.Succeeded;
            } catch (Exception e) {
                application.ControlledApplication.WriteJournalComment(e.Message, false);
                return Result.Failed;
            }
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            // The UIApplication is stored on each run, because commandData is only available
            // inside Execute.
            app = commandData.Application;
            Machinary m = Machinary.Instance;
            SliderWindow window = Singleton<SliderWindow>.GetInstance();
            // Machinary receives the window and app before the window is shown, so its work sees
            // the current session.
            m.SetWindow(window);
            m.SetApp(app);
            window.SetApp(this);

            // When the window is already open, the command returns without showing a second one.
            if (!window.IsVisible) {
                window.NoDocument();
                // Takes the main window of the Revit process this runs in as owner, so the floating
                // window stays over it.
                WindowInteropHelper helper = new WindowInteropHelper(window);
                helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
                window.Show();
            }
            return Result.Succeeded;
        }

        private void AppClosing(object sender, Autodesk.Revit.UI.Events.ApplicationClosingEventArgs args) {
            if (Singleton<SliderWindow>.GetInstance().IsVisible) {
                Singleton<SliderWindow>.GetInstance().Close();
            }
        }

        public void Quit() {
            // The window is hidden rather than closed, because a closed WPF window cannot be shown
            // again and this singleton is reused by later Execute calls.
            Machinary.Instance.WindowClosed();
            Singleton<SliderWindow>.GetInstance().Hide();
        }
    }
}
