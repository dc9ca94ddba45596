using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace ParameterSliders
{
    #region New
    /// <summary>
    /// A delegate that is used to push updates to main modal window
    /// </summary>
    /// <param name="pe">Entry that changed</param>
    public delegate void UpdateReporter(DocumentParameterEntry pe);
    #endregion New

    /// <summary>
    /// A delegate that is used to push family parameter updates to main modal window
    /// </summary>
    /// <param name="pe">Entry that changed</param>
    public delegate void UpdateFamilyReporter(FamilyParameterEntry pe);

    /// <summary>
    /// Holds the slider entries of all suitable family parameters.
    /// </summary>
    internal class FamilyDocumentEntry
    {
        /// <summary>
        /// A list of all family parameters.
        /// </summary>
        private List<FamilyParameter> paramList = new List<FamilyParameter>();
        /// <summary>
        /// A list of parmameter entries.
        /// </summary>
        private List<FamilyParameterEntry> paramEntries = new List<FamilyParameterEntry>();

        private FamilyManager fm;

        public FamilyManager FM { get { return fm; } }

        /// <summary>
        /// Window with controls.
        /// </summary>
        private SliderWindow window;
        
        /// <summary>
        /// Main grid which holds all labels, sliders and dimentions.
        /// </summary>
        private System.Windows.Controls.Grid grid;

        public System.Windows.Controls.Grid Control { get { return grid; } }

        UpdateFamilyReporter ur;

        /// <summary>
        /// Initialize function for all class variables.
        /// </summary>
        public FamilyDocumentEntry(FamilyManager fm,
                                   SliderWindow window,
                                   UpdateFamilyReporter ur)
        {
            this.fm = fm;
            this.window = window;
            this.ur = ur;
            // The grid must exist before makeParameters, which adds rows to it.
            makeComponents();

            makeParameters(ur);
        }

        /// <summary>
        /// Creates list of suitable parameters.
        /// </summary>
        private void makeParameters(UpdateFamilyReporter ur)
        {
            // Nothing is rebuilt when the family has no current type or no parameters, so the
            // previous rows stay as they were.
            if (fm.CurrentType != null && fm.Parameters.Size > 0)
            {
                foreach (FamilyParameter param in fm.Parameters)
                {
                    // Only editable numeric parameters of allowed types get a slider; locked,
                    // formula-driven, reporting and graphics-group ones are left out.
                    if (Machinary.Instance.allowedTypes.Contains(
                            param.Definition.ParameterType)
                        && !param.IsReadOnly
                        && !param.Definition.IsReadOnly
                        && !fm.IsParameterLocked(param)
                        && !param.IsDeterminedByFormula
                        && !param.IsReporting
                        &&!param.Definition.ParameterGroup.Equals(BuiltInParameterGroup.PG_GRAPHICS)
                        )
                    {
                        bool pass = true;
                            // Dedupe by element id so a parameter already in the list is not added
                            // twice when this runs again on update.
                            foreach (FamilyParameter p in paramList)
                            {
                                if (p.Id.IntegerValue ==param.Id.IntegerValue)
                                {
                                    pass=false;
                                    break;
                                }
                            }
                        if (pass)
                            paramList.Add(param);
                    }
                }
                // Second pass drops parameters kept from an earlier run that are no longer in the
                // family manager, for example after being deleted from the family.
                List<FamilyParameter> temp = new List<FamilyParameter>(paramList);
                paramList.Clear();
                
                foreach (FamilyParameter p in temp)
                {
                    bool pass=false;
                    foreach (FamilyParameter param in fm.Parameters)
                    {
                        if (param.Id.IntegerValue == p.Id.IntegerValue)
                        {
                            pass=true;
                            break;
                        }
                    }
                    if (pass)
                        paramList.Add(p);
                }
                
                // Keep existing entries for parameters still present so their controls and
                // handlers survive a refresh; only parameters left in temp get new entries.
                temp = new List<FamilyParameter>(paramList);
                List<FamilyParameterEntry> newEntries = new List<FamilyParameterEntry>();
                foreach (FamilyParameterEntry pee in paramEntries)
                {
                    // Contains and Remove here use the list's default equality on FamilyParameter,
                    // not the id comparison used above.
                    if (temp.Contains(pee.P))
                    {
                        newEntries.Add(pee);
                        temp.Remove(pee.P);
                    }
                }
                foreach (var p in temp)
                {
                    newEntries.Add(new FamilyParameterEntry(p, fm, window, ur));
                }
                paramEntries = new List<FamilyParameterEntry>(newEntries);
                
                // Rows are rebuilt from scratch each time, so entry controls are detached and
                // re-added; row index equals the entry's position in paramEntries.
                grid.Children.Clear();
                grid.RowDefinitions.Clear();
                foreach (FamilyParameterEntry pe in paramEntries)
                {
                    grid.RowDefinitions.Add(
                        new System.Windows.Controls.RowDefinition()
                        {
                            Height = System.Windows.GridLength.Auto
                        });
                    // The row just added, so with three entries the rows are 0, 1 and 2.
                    int ind = grid.RowDefinitions.Count - 1;

                    System.Windows.Controls.Grid.SetRow(pe.Label, ind);
                    grid.Children.Add(pe.Label);
                    System.Windows.Controls.Grid.SetRow(pe.Min, ind);
                    grid.Children.Add(pe.Min);
                    System.Windows.Controls.Grid.SetRow(pe.Slider, ind);
                    grid.Children.Add(pe.Slider);
                    System.Windows.Controls.Grid.SetRow(pe.Max, ind);
                    grid.Children.Add(pe.Max);
                }
            }

        }

        /// <summary>
        /// Initializaes new main grid and sets its static properties.
        /// </summary>
        private void makeComponents()
        {
            // Columns are label, min, slider and max; the slider column is fixed at 150 units
            // wide. The ParamGrid style must exist in the window's resources.
            grid = new System.Windows.Controls.Grid();
            grid.Style = window.FindResource("ParamGrid") as System.Windows.Style;
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition()
                                       {Width=new System.Windows.GridLength(150) });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
        }

        public void Update(Document doc)
        {
            {
                // The family manager is re-read from the document so filtering and refresh use the
                // family's current state.
                fm = doc.FamilyManager;
                makeParameters(ur);
                // Each kept or new entry refreshes its own values after the row list has been
                // rebuilt.
                foreach (FamilyParameterEntry fpe in paramEntries)
                {
                    fpe.Update();
                }
            }
        }

        /// <summary>
        /// Stops event handling on every current entry, for example before the window changes
        /// parameters itself.
        /// </summary>
        public void DisableHanders()
        {
            foreach (FamilyParameterEntry pe in paramEntries)
                pe.DisableEvents();
        }
    }
}
