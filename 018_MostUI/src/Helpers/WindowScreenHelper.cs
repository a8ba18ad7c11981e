/*
 * Holds window placement helpers and a grid-length animation. The placement helpers check whether
 * a window rectangle fits a screen area, find the screen and DPI of a window, convert a drawing
 * rectangle to a WPF rect, and center a window. GridLengthAnimation lets a storyboard animate
 * GridLength properties, such as row or column sizes, between two pixel values.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace Most.UI.Helpers
{
    public static class WindowScreenHelper
    {
        /// <summary>
        /// Returns true only when the whole window rectangle lies inside screenRect. When no
        /// screenRect is given, it uses the virtual screen that spans all monitors.
        /// </summary>
        public static bool IsWindowRectCompletelyWithinScreenBounds(double left, double top, double width, double height, Rect? screenRect = null)
        {
            // A zero-sized window counts as not within bounds, so an unset size is never treated
            // as a valid placement.
            if (width == 0 || height == 0)
            {
                return false;
            }

            var windowRect = new Rect(left, top, width, height);

            if (!screenRect.HasValue)
            {
                screenRect = new Rect(x: SystemParameters.VirtualScreenLeft,
                                      y: SystemParameters.VirtualScreenTop,
                                      width: SystemParameters.VirtualScreenWidth,
                                      height: SystemParameters.VirtualScreenHeight);
            }

            if (!screenRect.Value.IntersectsWith(windowRect))
            {
                return false;
            }

            Rect intersectRect = Rect.Intersect(screenRect.Value, windowRect);

            // Full containment is tested by comparing areas, truncated to int. Example: a 100x100
            // window at left -10 on a screen starting at 0 overlaps 90x100, which is 9000 against
            // 10000, so the result is false.
            int geomArea = (int)(windowRect.Width * windowRect.Height);
            int intersectArea = (int)(intersectRect.Width * intersectRect.Height);

            return geomArea == intersectArea;
        }

        /// <summary>
        /// Uses the window's Win32 handle to find the Windows Forms screen it is on, so the window
        /// needs a handle for this to be meaningful.
        /// </summary>
        public static WinForms.Screen GetActualScreen(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            return WinForms.Screen.FromHandle(interopHelper.Handle);
        }

        public static DpiScale GetDpiScale(Window window)
        {
            return VisualTreeHelper.GetDpi(window);
        }

        /// <summary>
        /// An empty rectangle maps to Rect.Empty rather than a zero-sized rect at the origin.
        /// </summary>
        public static Rect ConvertToRect(this System.Drawing.Rectangle rectangle)
        {
            if (rectangle.IsEmpty)
            {
                return Rect.Empty;
            }

            return new Rect(rectangle.X, rectangle.Y, rectangle.Size.Width, rectangle.Size.Height);
        }

        /// <summary>
        /// Centers using the given rect's width and height, or the primary screen's size when none
        /// is given. The rect's own position is not added to Left or Top.
        /// </summary>
        public static void CenterWindowOnScreen(Window window, Rect? rect = null, DpiScale? dpi = null)
        {
            double screenWidth;
            double screenHeight;
            if (!rect.HasValue)
            {
                screenWidth = SystemParameters.PrimaryScreenWidth;
                screenHeight = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                screenWidth = rect.Value.Width;
                screenHeight = rect.Value.Height;
            }


            // Size is scaled by DPI, and the offset is then divided by the same scale. Example:
            // screen width 1920, ActualWidth 400 and scale 1.5 give Left = (960 - 300) / 1.5 =
            // 440.
            double actualWidth = window.ActualWidth * (dpi.HasValue ? dpi.Value.DpiScaleX : 1);
            double actualHeight = window.ActualHeight * (dpi.HasValue ? dpi.Value.DpiScaleY : 1);

            window.Left = (screenWidth / 2 - actualWidth / 2) / (dpi.HasValue ? dpi.Value.DpiScaleX : 1);
            window.Top = (screenHeight / 2 - actualHeight / 2) / (dpi.HasValue ? dpi.Value.DpiScaleY : 1);
        }

    }

    /// <summary>
    /// A timeline whose From and To are dependency properties, so a storyboard can set them and
    /// freeze clones of the animation.
    /// </summary>
    public class GridLengthAnimation : System.Windows.Media.Animation.AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength From
        {
            get => (GridLength)GetValue(FromProperty);
            set => SetValue(FromProperty, value);
        }

        public GridLength To
        {
            get => (GridLength)GetValue(ToProperty);
            set => SetValue(ToProperty, value);
        }

        public override Type TargetPropertyType => typeof(GridLength);

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, System.Windows.Media.Animation.AnimationClock animationClock)
        {
            GridLength fromValue = (GridLength)GetValue(FromProperty);
            GridLength toValue = (GridLength)GetValue(ToProperty);

            // When From and To use different unit types, no interpolation is done and the To value
            // is returned at every tick.
            if (fromValue.GridUnitType != toValue.GridUnitType)
            {
                return toValue;
            }
            else
            {
                double fromValLength = fromValue.Value;
                double toValLength = toValue.Value;

                // Both branches compute the same linear interpolation, giving From at progress 0
                // and To at progress 1, always as Pixel units. Example: From 300, To 100, progress
                // 0.25 gives 0.75 * 200 + 100 = 250. A missing progress counts as 0.
                if (fromValLength > toValLength)
                {
                    return new GridLength((1 - animationClock.CurrentProgress.GetValueOrDefault()) * (fromValue.Value - toValue.Value) + toValue.Value, GridUnitType.Pixel);
                }
                else
                {
                    return new GridLength(animationClock.CurrentProgress.GetValueOrDefault() * (toValue.Value - fromValue.Value) + fromValue.Value, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Freezable needs this factory to make the copies that WPF uses when it clones or freezes
        /// the animation.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }
    }
}
