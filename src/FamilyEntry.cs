using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Windows;
using System.Windows.Controls;
using Grid = System.Windows.Controls.Grid;

namespace ParameterSliders
{
    /// <summary>
    /// This class encapsulates a Family's group of parameters, and their links to
    /// this family instance (if any).
    /// </summary>
    class FamilyEntry
    {
        //the family instnace
        private Element f;
        public Element F
        {
            get { return f; }
        }

        // the family id
        private ElementId id;
        public ElementId ID
        {
            get { return id; }
        }

        private SliderWindow window;


        // the group box containing the content
        private GroupBox box;
        public GroupBox Control
        {
            get { return box; }
        }

        private CheckBox headerBox;
        public bool Pinned
        {
            // Reading Value throws if the check box is in the indeterminate state, with IsChecked
            // null.
            get { return headerBox.IsChecked.Value; }
        }

        // the grid holding the parameters
        private Grid grid;

        // this event is called when somethign is changed.
        UpdateReporter ur;

        // used to store parameters from various docs, to know if they are shared.
        List<Parameter> paramList = new List<Parameter>();

        // used to store entries
        private List<DocumentParameterEntry> docEntries = new List<DocumentParameterEntry>();


        private List<FamilyParameterEntry> famEntries = new List<FamilyParameterEntry>();

        /// <summary>
        /// Constructor sets up the group from an element.
        /// </summary>
        /// <param name="f">The element to base the entry off of</param>
        public FamilyEntry(Element f, SliderWindow window, UpdateReporter ur)
        {
            this.f = f;
            // The id is stored separately so the group can still be matched to an element once the
            // element itself has been replaced.
            this.id = f.Id;
            this.window = window;
            this.ur = ur;
            makeComponents();
            makeParameters(ur);
        }

        /// <summary>
        /// Sets up the Grouop objects.
        /// </summary>
        private void makeComponents()
        {
            box = new GroupBox();
            Border headerBorder = new Border();
            // FindResource throws if a named style is missing from the window's resources.
            headerBorder.Style = (Style)window.FindResource("HeaderBorder");
            Grid headerGrid = new Grid();
            headerGrid.Style = (Style)window.FindResource("ParamGrid");
            headerGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            Label title = new Label();
            title.Style = (Style)window.FindResource("FamilyLabel");
            title.Content = f.Name;
            Grid.SetColumn(title, 0);
            Grid.SetRow(title, 0);
            headerGrid.Children.Add(title);

            headerBox = new CheckBox();
            headerBox.Style = (Style)window.FindResource("FamilyCheckBox");
            Grid.SetColumn(headerBox, 1);
            Grid.SetRow(headerBox, 0);
            headerGrid.Children.Add(headerBox);

            box.Header = headerBorder;
            headerBorder.Child = headerGrid;
            box.Style = (Style)window.FindResource("ParamGroup");

            grid = new Grid();
            grid.Style = (Style)window.FindResource("ParamGrid");
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The third column has a fixed width; 150 units is the space given to the slider
            // itself.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(150) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            box.Content = grid;
        }

        /// <summary>
        /// Creates list of suitable parameters.
        /// </summary>
        private void makeParameters(UpdateReporter ur)
        {
            // Only editable numeric parameters of allowed types get a slider; graphics-group ones
            // are left out. Dedupe by id so a parameter already in the list is not added twice.
            foreach (Parameter param in f.Parameters)
            {
                if (Machinary.Instance.allowedTypes.Contains(param.Definition.ParameterType)
                    && !param.IsReadOnly
                    && !param.Definition.IsReadOnly
                    && !param.Definition.ParameterGroup.Equals(BuiltInParameterGroup.PG_GRAPHICS)
                    && !paramList.Any(p => p.Id.IntegerValue == param.Id.IntegerValue))
                {
                    paramList.Add(param);
                }
            }
            // Drops parameters kept from an earlier run that are no longer on the element.
            paramList = paramList.Where(p => f.Parameters.Cast<Parameter>()
                .Any(param => param.Id.IntegerValue == p.Id.IntegerValue)).ToList();

            // Keep existing entries for parameters still present; only the others get new entries.
            docEntries = paramList.Select(p => docEntries.FirstOrDefault(pe => pe.P == p)
                ?? new DocumentParameterEntry(p, window, ur)).ToList();

            // Rows are rebuilt from scratch, one row an entry in the order of docEntries.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            foreach (DocumentParameterEntry pe in docEntries)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                foreach (UIElement c in new UIElement[] { pe.Label, pe.Min, pe.Slider, pe.Max })
                {
                    Grid.SetRow(c, grid.RowDefinitions.Count - 1);
                    grid.Children.Add(c);
                }
            }
        }

        /// <summary>
        /// Should be called whenever a document is reloaded
        /// </summary>
        public void Update(Document doc)
        {
            // Parameters are rebuilt before the entries are refreshed, so the refresh covers the
            // current document.
            makeParameters(ur);
            foreach (DocumentParameterEntry e in docEntries)
            {
                // Only document entries are refreshed here; family entries are left as they are.
                e.Update();
            }
        }
     
        /// <summary>
        /// Disables all event handlers
        /// </summary>
        public void DisableHanders()
        {
            // Both lists are covered so that no entry keeps responding to a window that is closing
            // or to a document that has changed.
            foreach (DocumentParameterEntry e in docEntries)
            {
                e.DisableEvents();
            }
            foreach (FamilyParameterEntry e in famEntries)
            {
                e.DisableEvents();
            }
        }
    }
}
