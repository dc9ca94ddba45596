using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Windows.Markup;
using System.Windows.Threading;

namespace ParameterSliders {
    /// <summary>
    /// Base for one slider row: a name label, an editable min box, the slider and an editable max
    /// box, placed in grid columns 0 to 3. T is the parameter held in P; subclasses supply the
    /// value handling through the abstract members.
    /// </summary>
    public abstract class ParameterEntry<T, R> {
        protected T p;
        public T P {
            get { return this.p; }
            set { this.p = value; }
        }

        /// <summary>
        /// While set, Update leaves the bar alone, so the red error background stays until
        /// ClearError is called.
        /// </summary>
        protected bool isError = false;
        protected R r;
        /// <summary>
        /// represents the current value of the component
        /// </summary>
        protected double value;
        /// <summary>
        /// the minimum value of the entry
        /// </summary>
        protected double min;
        /// <summary>
        /// the maximum value of the entry
        /// </summary>
        protected double max;
        /// <summary>
        /// represents the current state of the entry
        /// </summary>
        protected bool dragging = false;

        private System.Windows.Controls.TextBox minBox, maxBox;
        private System.Windows.Controls.Label parLabel;
        /// <summary>
        /// the UI slider object that displays the parameter on the window
        /// </summary>
        protected System.Windows.Controls.Slider slider;
        /// <summary>
        /// the associated Sliders window
        /// </summary>
        protected SliderWindow window;
        /// <summary>
        /// the name of the parameter, if it has one
        /// </summary>
        protected string name;

        public double Value { get { return this.value; } }
        public System.Windows.Controls.Label Label { get { return this.parLabel; } }
        public System.Windows.Controls.TextBox Min{ get { return this.minBox; } }
        public System.Windows.Controls.Slider Slider { get { return this.slider; } }
        public System.Windows.Controls.TextBox Max { get { return this.maxBox; } }

        /// <summary>
        /// tooltip shown on the slider
        /// </summary>
        protected System.Windows.Controls.ToolTip thumbTT = new System.Windows.Controls.ToolTip();

        /// <summary>
        /// spawns labels to display the parameter's name and range
        /// </summary>
        protected void makeLabels() {
            // The window must be assigned before this runs, because every style is looked up
            // through window.FindResource.
            this.parLabel = new System.Windows.Controls.Label();
            this.parLabel.Style = (Style)window.FindResource("ParamName");
            this.updateLabel();
            System.Windows.Controls.Grid.SetColumn(this.parLabel, 0);

            this.minBox = new System.Windows.Controls.TextBox();
            this.minBox.Style = (Style)window.FindResource("Min");
            this.minBox.Text = this.min.ToString();
            this.minBox.PreviewMouseDown += minBox_MouseDown;
            this.minBox.PreviewKeyDown += minBox_KeyDown;
            this.minBox.LostFocus += minBox_Done;
            this.minBox.LostKeyboardFocus += minBox_Done;
            // Clicking anywhere on the window also commits a pending bound edit, the same as
            // losing focus. Each entry adds its own handler to the shared window, so DisableEvents
            // has to remove them again.
            this.window.MouseDown += minBox_Done;
            System.Windows.Controls.Grid.SetColumn(this.minBox, 1);

            this.maxBox = new System.Windows.Controls.TextBox();
            this.maxBox.Style = (Style)window.FindResource("Max");
            this.maxBox.Text = this.max.ToString();
            this.maxBox.PreviewMouseDown += maxBox_MouseDown;
            this.maxBox.PreviewKeyDown += maxBox_KeyDown;
            this.maxBox.LostFocus += maxBox_Done;
            this.maxBox.LostKeyboardFocus += maxBox_Done;
            this.window.MouseDown += maxBox_Done;
            System.Windows.Controls.Grid.SetColumn(this.maxBox, 3);
        }

        /// <summary>
        /// spawns the actual component pieces
        /// </summary>
        protected void makeComponents() {
            // Labels are built first, so the bound text boxes exist before the slider reads min
            // and max.
            this.makeLabels();
            this.makeSlider();
        }

        /// <summary>
        /// spawns the slider
        /// </summary>
        protected void makeSlider() {
            this.slider = new System.Windows.Controls.Slider();
            this.slider.Style = (Style)window.FindResource("ParamSlider");
            // The template has to be applied before PART_Track can be found; without it FindName
            // returns null and reading Thumb throws.
            this.slider.ApplyTemplate();
            this.slider.Minimum = this.min;
            this.slider.Maximum = this.max;
            // Snapping means the slider only takes tick positions, so a value can move to the
            // nearest tick.
            this.slider.IsSnapToTickEnabled = true;
            this.slider.Loaded += slider_Loaded;
            System.Windows.Controls.Primitives.Thumb parThumb = (this.slider.Template.FindName("PART_Track", this.slider) as System.Windows.Controls.Primitives.Track).Thumb;
            parThumb.MouseEnter += thumb_MouseEnter;
            parThumb.DragStarted += thumb_DragStarted;
            parThumb.DragDelta += thumb_DragDelta;
            parThumb.DragCompleted += thumb_DragCompleted;
            this.slider.ToolTip = this.thumbTT;
            this.slider.MouseDown += slider_MouseDown;
            System.Windows.Controls.Grid.SetColumn(this.slider, 2);
        }

        /// <summary>
        /// Removes every handler that makeLabels and makeSlider added. This includes the two on the
        /// shared window, which would otherwise keep this entry alive and let it react to clicks.
        /// It then calls invalidateParameter.
        /// </summary>
        public void DisableEvents() {
            this.minBox.PreviewMouseDown -= this.minBox_MouseDown;
            this.minBox.PreviewKeyDown -= this.minBox_KeyDown;
            this.minBox.LostFocus -= this.minBox_Done;
            this.minBox.LostKeyboardFocus -= this.minBox_Done;
            this.window.MouseDown -= this.minBox_Done;

            this.maxBox.PreviewMouseDown -= this.maxBox_MouseDown;
            this.maxBox.PreviewKeyDown -= this.maxBox_KeyDown;
            this.maxBox.LostFocus -= this.maxBox_Done;
            this.maxBox.LostKeyboardFocus -= this.maxBox_Done;
            this.window.MouseDown -= this.maxBox_Done;

            this.slider.Loaded -= this.slider_Loaded;
            System.Windows.Controls.Primitives.Thumb parThumb = (this.slider.Template.FindName("PART_Track", this.slider) as System.Windows.Controls.Primitives.Track).Thumb;
            parThumb.MouseEnter -= this.thumb_MouseEnter;
            parThumb.DragStarted -= this.thumb_DragStarted;
            parThumb.DragDelta -= this.thumb_DragDelta;
            parThumb.DragCompleted -= this.thumb_DragCompleted;
            this.slider.MouseDown -= this.slider_MouseDown;

            this.invalidateParameter();
        }

        /// <summary>
        /// elicits a red highlight for the entry
        /// </summary>
        /// <param name="text">message to be displayed as a tooltip (?)</param>
        public void SetError(string text) {
            this.isError = true;
            // Half-transparent red: alpha 0.5, red 1, green 0, blue 0 on the scRGB scale.
            this.slider.Background = new SolidColorBrush(System.Windows.Media.Color.FromScRgb(0.5F, 1, 0, 0));
        }

        /// <summary>
        /// turns off red highlight
        /// </summary>
        public void ClearError() {
            this.isError = false;
            this.slider.Background = Brushes.Transparent;
        }

        protected void slider_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                if (e.MouseDevice.Captured == null) {
                    ;
                }
            }
        }

        /// <summary>
        /// starts dragging the slider thumb when the mouse enters it with the left button held
        /// </summary>
        protected void thumb_MouseEnter(object sender, MouseEventArgs e) {
            // Pressing on the track and then sliding onto the thumb does not start a drag by
            // itself. When nothing holds mouse capture, a synthetic left-button-down is raised on
            // the thumb so it picks up the drag.
            if (e.LeftButton == MouseButtonState.Pressed) {
                if (e.MouseDevice.Captured == null) {
                    MouseButtonEventArgs evt = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                    evt.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
                    (sender as System.Windows.Controls.Primitives.Thumb).RaiseEvent(evt);
                    this.dragging = true;
                }
            }
        }

        /// <summary>
        /// updates the slider object to represent the value of the parameter
        /// </summary>
        public void Update() {
            if (!this.isError) {
                updateBar();
            }
        }

        protected abstract void slider_Loaded(object sender, RoutedEventArgs e);

        protected abstract void thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e);

        protected abstract void thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e);

        protected abstract void thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e);

        protected abstract void updateInternalValue();

        /// <summary>
        /// updates the colors of the bars around the slider and the tooltip to represent the internal value
        /// </summary>
        protected abstract void updateBar();

        protected abstract void invalidateParameter();

        private void maxBox_MouseDown(object sender, MouseButtonEventArgs e) {
            this.maxBox.IsReadOnly = false;
            this.maxBox.SelectAll();
            this.maxBox.Style = (Style)window.FindResource("Edit");
            this.maxBox.Focus();
        }

        private void minBox_MouseDown(object sender, MouseButtonEventArgs e) {
            this.minBox.IsReadOnly = false;
            this.minBox.SelectAll();
            this.minBox.Style = (Style)window.FindResource("Edit");
            this.minBox.Focus();
        }

        private void maxBox_KeyDown(object sender, KeyEventArgs e) {
            // Enter commits the edit through the same path used when focus is lost.
            if (e.Key == Key.Return) {
                this.maxBox_Done(sender, e);
            }
            // Escape restores the last accepted bound and the read-only style. The edit is
            // dropped.
            if (e.Key == Key.Escape) {
                this.maxBox.Text = this.max.ToString();
                this.maxBox.Style = (Style)window.FindResource("Max");
            }
        }

        private void minBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                this.minBox_Done(sender, e);
            }
            if (e.Key == Key.Escape) {
                this.minBox.Text = this.min.ToString();
                this.minBox.Style = (Style)window.FindResource("Min");
            }
        }

        private void maxBox_Done(object sender, object e) {
            this.updateMaxBox();
            this.validateSlider();
        }

        private void minBox_Done(object sender, object e) {
            this.updateMinBox();
            this.validateSlider();
        }

        private void updateMaxBox(){
            double maxBoxInput;
            // Text that cannot be parsed reverts to the stored max, and min and max stay
            // unchanged.
            if(!Double.TryParse(this.maxBox.Text, out maxBoxInput)) {
                this.maxBox.Text = this.max.ToString();
            } else {
                // Keeps min <= max. For example, with min 10 and max 50, typing 5 into max leaves
                // max at 50, moves min to 5 and shows 5 in the min box.
                if(maxBoxInput < this.min) {
                    // the entered max is lower than the min: erase the max value and shift the min
                    this.maxBox.Text = this.max.ToString();
                    this.min = maxBoxInput;
                    this.minBox.Text = maxBoxInput.ToString();
                } else {
                    this.max = maxBoxInput;
                }
                // Update only redraws when no error is shown.
                this.Update();
            }
            this.maxBox.Style = (Style)window.FindResource("Max");
        }

        private void updateMinBox() {
            double minBoxInput;
            if (!Double.TryParse(this.minBox.Text, out minBoxInput)) {
                this.minBox.Text = this.min.ToString();
            }else {
                // Mirror of updateMaxBox. For example, with min 10 and max 50, typing 80 into min
                // leaves min at 10, moves max to 80 and shows 80 in the max box.
                if(minBoxInput > this.max) {
                    // the entered min is higher than the max: erase the min value and shift the max
                    this.minBox.Text = this.min.ToString();
                    this.max = minBoxInput;
                    this.maxBox.Text = minBoxInput.ToString();
                } else {
                    this.min = minBoxInput;
                }
                this.Update();
            }
            this.minBox.Style = (Style)window.FindResource("Min");
        }

        protected void updateLabel() {
            this.parLabel.Content = this.name;
        }

        /// <summary>
        /// Clamps the slider value into the current bounds, then runs the drag-completed logic with
        /// null arguments. Overrides of thumb_DragCompleted must therefore accept null sender and
        /// args.
        /// </summary>
        protected void validateSlider() {
            // The slider range follows the bounds here too, since Update skips updateBar while an
            // error is shown and updateBar skips an empty range.
            this.slider.Minimum = this.min;
            this.slider.Maximum = this.max;
            if (this.slider.Value < this.min) {
                this.slider.Value = min;
            }
            if (this.slider.Value > this.max) {
                this.slider.Value = max;
            }
            // do internal parameter updates if necessary
            this.thumb_DragCompleted(null, null);
        }
    }
}
