using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace ParameterSliders
{
    /// <summary>
    /// This class encapsulates a parameter/slider control.  It contains all
    /// controls for locking, typing, and displaying a parameter.  It 
    /// interfaces with the DB API, but not the UI API, and so has some
    /// dependency on the prarent classe for showing a dialog.  All error
    /// handling is done here.
    /// </summary>
    public class FamilyParameterEntry : ParameterEntry<FamilyParameter, UpdateFamilyReporter>
    {
        FamilyManager fm;
        public FamilyManager FM
        {
            get { return fm; }
            set { fm = value; }
        }

        bool errorAlready = false;

        /// <summary>
        /// Constructor fills all fields of this class and sets up the
        /// sliders accordingly.
        /// </summary>
        /// <param name="p">parameter associated with this gui component</param>
        /// <param name="fm">family manager to get values from</param>
        /// <param name="window">form to show dialogs on</param>
        public FamilyParameterEntry(FamilyParameter p, FamilyManager fm, SliderWindow window, UpdateFamilyReporter update)
            : base()
        {
            this.p = p;
            this.fm = fm;
            this.window = window;
            this.r = update;

            // Reads the current value first, because the slider range below is derived from it.
            updateInternalValue();
            // The range always starts at zero, so a negative value falls outside the slider range
            // and the bar is left unset.
            min = 0;
            if (p.StorageType.Equals(StorageType.Integer))
            {
                // The integer slider spans twice the current value, so the thumb starts in the
                // middle; a value of 5 gives a range of 0 to 10. A value of zero gives max equal
                // to min, and updateBar then never touches the slider.
                max = 2 * value;
            }
            else if (p.StorageType.Equals(StorageType.Double))
            {
                if (p.Definition.ParameterType.Equals(ParameterType.Angle))
                {
                    // Angles use a fixed range in degrees, while the stored value is in radians
                    // and is converted in updateBar and thumb_DragCompleted.
                    max = 359.5;
                }
                else
                {
                    // A length of 3.14 gives a maximum of 6.3; the rounding to one decimal can
                    // move the maximum slightly below or above twice the value.
                    max = Math.Round(2 * value, 1);
                }
            }
            name = p.Definition.Name;
            makeComponents();
            updateBar();
        }

        /// <summary>
        /// Updates this entries value from the doc.
        /// </summary>
        protected override void updateInternalValue()
        {
            // trivially don't update anything while the user is dragging,
            // lest it would cause a wonky lagging cursor free sorta'
            // business
            if (p != null && !dragging)
            {

                // A family with no current type, or a type that holds no number for this
                // parameter, cannot supply a value, so the method leaves value unchanged and
                // returns.
                if (this.fm.CurrentType == null
                    || (!this.fm.CurrentType.AsDouble(p).HasValue
                    && !this.fm.CurrentType.AsInteger(p).HasValue))
                {
                    // The dialog is shown once per entry, because this method runs on every
                    // document change and would otherwise reopen it each time.
                    if (!errorAlready)
                    {
                        TaskDialog.Show("Error",
                            "This family document has no types.  Reality is crumbling before mine own eyes.");
                    }
                    errorAlready = true;
                    return;
                }

                // get the current value from the document
                if (p.StorageType.Equals(StorageType.Integer))
                {
                    value = this.fm.CurrentType.AsInteger(p).Value;
                }
                else if (p.StorageType.Equals(StorageType.Double))
                {
                    value = this.fm.CurrentType.AsDouble(p).Value;
                }
                // update tooltip accordingly
                if (p.Definition.ParameterType.Equals(ParameterType.Integer))
                {
                    // Integer parameters show the raw number, and all other types show the
                    // unit-formatted string from the document.
                    thumbTT.Content = this.fm.CurrentType.AsInteger(p);
                }
                else
                {
                    thumbTT.Content = this.fm.CurrentType.AsValueString(p);
                }
            }
        }

        /// <summary>
        /// Sets any reference to the document or the parameter to null, so
        /// that an old document or element can be garbage collected.
        /// </summary>
        protected override void invalidateParameter()
        {
            p = null;
            r = null;
            // The family manager is cleared as well, because it also holds on to the document.
            this.fm = null;
        }

        // listener delegates

        /// <summary>
        /// Action triggered during slider drags.  Updates the tooltip
        /// showing the current thumb value, and constrains the slider movement
        /// within the appropriate max and min values.
        /// </summary>
        /// <param name="sender">The object which invoked the delegate.</param>
        /// <param name="e">The eventArgs of the listener.</param>
        protected override void thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (p.StorageType.Equals(StorageType.Double))
            {
                // cap the drag at the min and max
                double drag = Math.Round(slider.Value + e.HorizontalChange * slider.TickFrequency, 6);
                if (drag >= max)
                {
                    thumbTT.Content = max;
                }
                else if (drag <= min)
                {
                    thumbTT.Content = min;
                }
                else
                {
                    thumbTT.Content = drag;
                }
            }
            else
            {
                // Integer sliders step by whole ticks, so the slider's own value is already
                // correct to show.
                thumbTT.Content = slider.Value;
            }
            // Forces the tooltip to resize now, so a longer number is not clipped while dragging.
            thumbTT.UpdateLayout();
        }

        /// <summary>
        /// Sets the slider increments according to the ParameterType.  For internal use
        /// since it must wait for the slider to have been rendered.
        /// </summary>
        /// <param name="sender">The object which invoked the delegate.</param>
        /// <param name="e">The eventArgs of the listener.</param>
        protected override void slider_Loaded(object sender, RoutedEventArgs e)
        {
            if (p.StorageType.Equals(StorageType.Integer))
            {
                slider.TickFrequency = 1;
            }
            else if (p.StorageType.Equals(StorageType.Double))
            {
                // One pixel of slider width equals one tick; a range of 0 to 10 on a 200-pixel
                // slider gives 0.05 per tick. This needs the rendered width, which is zero before
                // loading.
                slider.TickFrequency = (max - min) / slider.RenderSize.Width;
            }
        }

        /// <summary>
        /// Updates the slider increment when the drag starts.  This is in case the user
        /// resizes the sldier during their drag.
        /// </summary>
        /// <param name="sender">The object which invoked the delegate.</param>
        /// <param name="e">The eventArgs of the listener.</param>
        protected override void thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (p.StorageType.Equals(StorageType.Integer))
            {
                slider.TickFrequency = 1;
            }
            else if (p.StorageType.Equals(StorageType.Double))
            {
                // The width is read again here because the slider may have been resized since it
                // loaded.
                slider.TickFrequency = (max - min) / slider.RenderSize.Width;
            }
            // While this is set, updates from the document are ignored, so they do not fight the
            // thumb.
            dragging = true;
            thumbTT.IsOpen = true;
        }

        /// <summary>
        /// Updates the document shape when the user has completed dragging the thumb.
        /// </summary>
        /// <param name="sender">The object which invoked the delegate.</param>
        /// <param name="e">The eventArgs of the listener.</param>
        protected override void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (p.Definition.ParameterType.Equals(ParameterType.Angle))
            {
                // The slider shows degrees but the document stores radians; 90 degrees becomes
                // about 1.5708.
                value = slider.Value * Math.PI / 180;
            }
            else
            {
                value = slider.Value;
            }
            // The reporter is called while dragging is still true, so any refresh it triggers does
            // not reset the slider before the new value is written back.
            r(this);
            dragging = false;
            thumbTT.IsOpen = false;
        }

        /// <summary>
        /// Updates the status of of the slider depending on the value
        /// of this entry.  This method gets called whenenver the current
        /// document is changed.
        /// </summary>
        protected override void updateBar()
        {
            try
            {
                this.updateInternalValue();
                // don't update while dragging please.
                if (max > min && !dragging)
                {
                    slider.Minimum = min;
                    slider.Maximum = max;
                    if (p.Definition.ParameterType.Equals(ParameterType.Angle))
                    {
                        // Converts radians back to degrees for display; pi over 2 shows as 90.
                        slider.Value = value * 180 / Math.PI;
                    }
                    else
                    {
                        slider.Value = value;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in reading or applying the value is shown on this entry, so one bad
                // parameter does not stop the others from updating.
                this.SetError(e.Message);
            }
        }

    }

    /// <summary>
    /// A delegate that is used to push updates to main modal window
    /// </summary>
    /// <param name="pe">Entry that changed</param>
    public delegate void UpdateReporter(DocumentParameterEntry pe);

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
