/*
 * Code-behind for the slider window. It stacks controls one per row in a symbol grid and an
 * instance grid, and switches which panels are visible for the no-document, no-family-manager,
 * family and project states. The quit action is forwarded to the SliderApplication given through
 * SetApp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ParameterSliders
{
    /// <summary>
    /// Interaction logic for SliderWindow.xaml
    /// </summary>
    public partial class SliderWindow : Window
    {
        SliderApplication sapp;

        public void SetApp(SliderApplication app)
        {
            sapp = app;
        }

        public SliderWindow()
        {
            InitializeComponent();
        }

        public void Clear()
        {
            // Both children and row definitions are removed, so the next added control lands in
            // row 0 again.
            instanceGrid.Children.Clear();
            instanceGrid.RowDefinitions.Clear();
            symbolGrid.Children.Clear();
            symbolGrid.RowDefinitions.Clear();
        }

        public void AddSymbol(Control c)
        {
            RowDefinition row = new RowDefinition()
            {
                Height = GridLength.Auto
            };

            symbolGrid.RowDefinitions.Add(row);
            symbolGrid.Children.Add(c);
            // This is the index of the row just added: with two rows already present, the new
            // control goes to row 2.
            Grid.SetRow(c, symbolGrid.RowDefinitions.Count - 1);
            Grid.SetColumn(c, 0);
        }

        public void AddInstance(Control c)
        {
            RowDefinition row = new RowDefinition()
            {
                Height = GridLength.Auto
            };

            instanceGrid.RowDefinitions.Add(row);
            instanceGrid.Children.Add(c);
            Grid.SetRow(c, instanceGrid.RowDefinitions.Count - 1);
            Grid.SetColumn(c, 0);
        }

        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // DragMove needs the left mouse button to be pressed; WPF throws
            // InvalidOperationException otherwise.
            DragMove();
        }

        public void NoDocument()
        {
            // In each state exactly one of noGrid, noFM and mainGrid is visible, and only
            // FamilyDocument shows familyGroup.
            noGrid.Visibility = Visibility.Visible;
            noFM.Visibility = Visibility.Collapsed;
            mainGrid.Visibility = Visibility.Collapsed;
            familyGroup.Visibility = Visibility.Collapsed;
        }

        public void NoFamilyManager()
        {
            noGrid.Visibility = Visibility.Collapsed;
            noFM.Visibility = Visibility.Visible;
            mainGrid.Visibility = Visibility.Collapsed;
            familyGroup.Visibility = Visibility.Collapsed;
        }

        public void FamilyDocument()
        {
            noGrid.Visibility = Visibility.Collapsed;
            noFM.Visibility = Visibility.Collapsed;
            mainGrid.Visibility = Visibility.Visible;
            familyGroup.Visibility = Visibility.Visible;
        }

        public void ProjectDocument()
        {
            noGrid.Visibility = Visibility.Collapsed;
            noFM.Visibility = Visibility.Collapsed;
            mainGrid.Visibility = Visibility.Visible;
            familyGroup.Visibility = Visibility.Collapsed;
        }

        private void quit(object sender, RoutedEventArgs e)
        {
            try
            {
                // If SetApp was never called or Quit throws, the exception is swallowed.
                sapp.Quit();
            }
            catch
            {

            }
        }
    }
}
