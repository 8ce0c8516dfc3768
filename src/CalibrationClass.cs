/*
 * Draws progress for WPF views: a one-way converter multiplies a bound number by its converter
 * parameter, and two user controls show a fraction from 0 to 1 as a circular arc. Each control's
 * setPercent first moves itself onto the UI thread. It then turns the fraction into an angle and
 * asks its nested Utils helper for the arc's end point on a circle around a fixed centre. That
 * point goes into the arc segment named arc, which comes from the control's markup. The two
 * controls differ in radius and centre and in how they show the finished state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace com.dormetro.iw_driver
{
    public class ScalerConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both the bound value and the parameter are parsed with the invariant culture, so a
            // parameter string such as "0.5" means the same on every locale; value 200 with
            // parameter "0.5" gives 100.0.
            double val = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double scale = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return val * scale;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }





    /// <summary>
    /// Interaction logic for LoadingProgress.xaml
    /// </summary>
    public partial class LoadingProgress : System.Windows.Controls.UserControl
    {


        /// <summary>
        /// Delegate type that lets setPercent queue a call to itself through Dispatcher.Invoke.
        /// </summary>
        public delegate void dele_setPercent(float percent);

        public LoadingProgress()
        {
            InitializeComponent();
            // At 0 the arc's end point is the same as its start at the top of the circle, so the
            // control starts with no visible sweep.
            setPercent(0);
        }

        public void setPercent(float percent)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // From a worker thread the call re-enters on the UI thread, and Invoke blocks the
                // caller until the arc is updated.
                this.Dispatcher.Invoke(new dele_setPercent(setPercent), percent);
                return;
            }
            // Only a value of exactly 1 collapses the whole control; any other value, including
            // one above 1, keeps it visible and draws the arc.
            if (percent == 1)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                this.Visibility = System.Windows.Visibility.Visible;
            }


            double startAngle = 0;
            double arcAngle = percent * 360f;
            double mRadius = 23;


            double centerX = 23;
            double centerY = 23;
            // Example: 0.25 gives 90 degrees, the helper returns (23, 0), and the offset gives
            // (46, 23), the right edge of the circle.
            Point ptEnd = Utils.ComputeCartesianCoordinate(startAngle + arcAngle, mRadius);
            ptEnd.Offset(centerX, centerY);
            // Past half a turn the segment must take the long way round; otherwise WPF draws the
            // shorter arc to the same end point.
            bool bIsLargeAngle = arcAngle > 180.0;

            arc.IsLargeArc = bIsLargeAngle;
            arc.Point = new Point(ptEnd.X, ptEnd.Y);

        }


        public static class Utils
        {
            /// <summary>
            /// Subtracting 90 degrees puts angle 0 at the top of the circle, and because the WPF y
            /// axis points down, larger angles run clockwise; for example 180 gives (0, radius),
            /// straight below the centre. The point is relative to the centre, so callers must
            /// offset it.
            /// </summary>
            public static Point ComputeCartesianCoordinate(double angle, double radius)
            {
                // convert to radians
                double angleRad = (Math.PI / 180.0) * (angle - 90);

                double x = radius * Math.Cos(angleRad);
                double y = radius * Math.Sin(angleRad);


                return new Point(x, y);
            }
        }
    }

    /// <summary>
    /// Interaction logic for LoadingProgress_2.xaml
    /// </summary>
    public partial class LoadingProgress_2 : System.Windows.Controls.UserControl
    {
        public delegate void dele_setPercent(float percent);

        public LoadingProgress_2()
        {
            InitializeComponent();
            setPercent(0);
        }

        public void setPercent(float percent)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new dele_setPercent(setPercent), percent);
                return;
            }
            // At exactly 1 the end point would land back on the start, so this control hides the
            // arc path and shows the separate full_circle element instead of collapsing itself.
            if (percent == 1)
            {
                PathFillColor.Visibility = System.Windows.Visibility.Collapsed;
                full_circle.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.Visibility = System.Windows.Visibility.Visible;
                PathFillColor.Visibility = System.Windows.Visibility.Visible;
                full_circle.Visibility = System.Windows.Visibility.Collapsed;

                double startAngle = 0;
                double arcAngle = percent * 360f;
                // Example on this 80-unit circle: 0.5 gives 180 degrees and an end point of (40,
                // 80) after the offset.
                double mRadius = 40;//tmpl 82x82 defailts mRadius = 23;


                double centerX = 40;//tmpl 82x82 defailts centerX = 23;
                double centerY = 40;//tmpl 82x82 defailts centerY = 23;
                Point ptEnd = Utils.ComputeCartesianCoordinate(startAngle + arcAngle, mRadius);
                ptEnd.Offset(centerX, centerY);
                bool bIsLargeAngle = arcAngle > 180.0;

                arc.IsLargeArc = bIsLargeAngle;
                arc.Point = new Point(ptEnd.X, ptEnd.Y);
            }


        }


        public static class Utils
        {
            public static Point ComputeCartesianCoordinate(double angle, double radius)
            {
                // convert to radians
                double angleRad = (Math.PI / 180.0) * (angle - 90);

                double x = radius * Math.Cos(angleRad);
                double y = radius * Math.Sin(angleRad);


                return new Point(x, y);
            }
        }
    }


}
