using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Autodesk.Revit.DB;

namespace ParameterSliders
{
    /// <summary>
    /// This class encapsulates a parameter/slider control.  It contains all
    /// controls for locking, typing, and displaying a parameter.  It 
    /// interfaces with the DB API, but not the UI API, and so has some
    /// dependency on the prarent classe for showing a dialog.  All error
    /// handling is done here.
    /// </summary>
    public class DocumentParameterEntry : ParameterEntry<Parameter, UpdateReporter>
    {
        /// <summary>
        /// Constructor fills all fields of this class and sets up the
        /// sliders accordingly.
        /// </summary>
        /// <param name="p">parameter associated with this gui component</param>
        /// <param name="window">form to show dialogs on</param>
        public DocumentParameterEntry(Parameter p, SliderWindow window, UpdateReporter update)
            : base()
        {
            this.p = p;
            this.window = window;
            this.r = update;

            // Reads the current value first, because the slider range below is derived from it.
            updateInternalValue();
            min = 0;
            if (p.StorageType.Equals(StorageType.Integer))
            {
                // The integer slider spans twice the current value, so the thumb starts in the
                // middle; a value of 5 gives a range of 0 to 10. A value of zero or less gives an
                // empty range that updateBar skips.
                max = 2 * value;
            }
            else if (p.StorageType.Equals(StorageType.Double))
            {
                if (p.Definition.ParameterType.Equals(ParameterType.Angle))
                {
                    // Angles use a fixed range in degrees, while the stored value is in radians.
                    max = 359.5;
                }
                else
                {
                    // A length of 3.14 gives a maximum of 6.3, rounded to one decimal.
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
            if (p != null && p.HasValue && !dragging)
            {
                // get the current value from the document
                if (p.StorageType.Equals(StorageType.Integer))
                {
                    value = p.AsInteger();
                }
                else if (p.StorageType.Equals(StorageType.Double))
                {
                    value = p.AsDouble();
                }
                // update tooltip accordingly
                if (p.Definition.ParameterType.Equals(ParameterType.Integer))
                {
                    // Integer parameters show the raw number, and all other types show the
                    // unit-formatted string from the document.
                    thumbTT.Content = p.AsInteger();
                }
                else
                {
                    thumbTT.Content = p.AsValueString();
                }
            }
        }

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
                thumbTT.Content = slider.Value;
            }
            // Forces the tooltip to resize now, so longer text is not clipped while dragging.
            thumbTT.UpdateLayout();
        }

        /// <summary>
        /// Sets any reference to the document or the parameter to null, so
        /// that an old document or element can be garbage collected.
        /// </summary>
        protected override void invalidateParameter()
        {
            p = null;
            r = null;
        }

        // listener delegates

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
                // One pixel equals one tick; a range of 0 to 10 on a 200-pixel slider gives 0.05.
                // This must wait until the slider has been rendered, because its width is zero
                // before that.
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
                // The width is read again in case the slider was resized after loading.
                slider.TickFrequency = (max - min) / slider.RenderSize.Width;
            }
            // While this is set, updateInternalValue and updateBar leave the value alone.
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
                // Degrees from the slider are converted to the radians the document stores; 180
                // becomes pi.
                value = slider.Value * Math.PI / 180;
            }
            else
            {
                value = slider.Value;
            }
            // The reporter is called before dragging is cleared, so a refresh it causes does not
            // overwrite the slider mid-update.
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
                // A failure is shown on this entry only, so the other entries keep updating.
                this.SetError(e.Message);
            }
        }

    }

}
