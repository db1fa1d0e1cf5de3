/*
 * Turns a Border into a drop-target indicator. While something is dragged over it, a bar of
 * BarThickness appears on the edge nearer the pointer: left or right for Horizontal, top or bottom
 * for Vertical. The bar is drawn as BorderThickness, and the opposite side gets equal Padding, so
 * the content keeps its position. When idle, or after a leave or drop, padding on both sides
 * reserves the same space. The behavior overwrites the Border's own Padding and BorderThickness.
 */
using System.Windows;
using System.Windows.Controls;
using WpfResources.Enums;
using System.Windows.Interactivity;

namespace WpfResources.Behaviors
{ 
    public class DroppableBorderBehavior : Behavior<Border>
    {
        /// <summary>
        /// Defaults to 3. A change while attached resets the Border to idle padding on both sides
        /// for the current orientation.
        /// </summary>
        public static readonly DependencyProperty BarThicknessProperty = DependencyProperty.Register("BarThickness", typeof(uint), typeof(DroppableBorderBehavior), new UIPropertyMetadata(3u, PropertyChangedCallback));

        public uint BarThickness
        {
            get { return (uint)GetValue(BarThicknessProperty); }
            set { SetValue(BarThicknessProperty, value); }
        }
       

        /// <summary>
        /// This is a plain CLR property, so changing it raises no callback. The new value is used
        /// at the next drag event or BarThickness change.
        /// </summary>
        public WpfResources.Enums.DropOrientation DropOrientation { get; set; }


        private static void PropertyChangedCallback(
            DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var thickness = (uint)dependencyPropertyChangedEventArgs.NewValue;
            var self = dependencyObject as DroppableBorderBehavior;
            if (self != null && self.AssociatedObject != null)
            {
                self.AssociatedObject.Padding = GetBarThickness(thickness, BorderVisibility.Both, self.DropOrientation);
            }
        }

        private Thickness GetBarThickness(uint thickness, BorderVisibility borderVisibility)
        {
            return GetBarThickness(thickness, borderVisibility, DropOrientation);
        }
        /// <summary>
        /// Maps the flags to a Thickness in the order left, top, right, bottom. First is left or
        /// top and Second is right or bottom, depending on orientation. For example, 3 with First
        /// and Vertical gives (0,3,0,0), and 3 with Both and Horizontal gives (3,0,3,0).
        /// </summary>
        private static Thickness GetBarThickness(uint thickness, BorderVisibility borderVisibility, DropOrientation orientation)
        {
            return new Thickness(
                    orientation.Equals(DropOrientation.Horizontal) && borderVisibility.HasFlag(BorderVisibility.First) ? thickness : 0,
                    orientation.Equals(DropOrientation.Vertical) && borderVisibility.HasFlag(BorderVisibility.First) ? thickness : 0,
                    orientation.Equals(DropOrientation.Horizontal) && borderVisibility.HasFlag(BorderVisibility.Second) ? thickness : 0,
                    orientation.Equals(DropOrientation.Vertical) && borderVisibility.HasFlag(BorderVisibility.Second) ? thickness : 0
                    );
        }

        protected override void OnAttached()
        {
            AssociatedObject.DragOver += DragUpdate;
            AssociatedObject.DragEnter += DragUpdate;
            AssociatedObject.DragLeave += DragClear;
            AssociatedObject.Drop += DragClear;

            AssociatedObject.Padding = GetBarThickness(BarThickness, BorderVisibility.Both);
            
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DragOver -= DragUpdate;
            AssociatedObject.DragEnter -= DragUpdate;
            AssociatedObject.DragLeave -= DragClear;
            AssociatedObject.Drop -= DragClear;

            base.OnDetaching();
        }

        private void DragClear(object sender, DragEventArgs e)
        {
            AssociatedObject.BorderThickness = new Thickness(0);
            AssociatedObject.Padding = GetBarThickness(BarThickness, BorderVisibility.Both);
        }


        private void DragUpdate(object sender, DragEventArgs e)
        {
            
            // The pointer is in the first half when it is left of the middle (Horizontal) or above
            // it (Vertical). For example, with ActualWidth 200, X 99 shows the bar on the left and
            // X 100 shows it on the right.
            if ((e.GetPosition(AssociatedObject).X < AssociatedObject.ActualWidth / 2 && DropOrientation == DropOrientation.Horizontal)
                || (e.GetPosition(AssociatedObject).Y < AssociatedObject.ActualHeight / 2 && DropOrientation == DropOrientation.Vertical))
            {
                AssociatedObject.BorderThickness = GetBarThickness(BarThickness, BorderVisibility.First);
                AssociatedObject.Padding = GetBarThickness(BarThickness, BorderVisibility.Second);
            }
            else
            {
                AssociatedObject.BorderThickness = GetBarThickness(BarThickness, BorderVisibility.Second);
                AssociatedObject.Padding = GetBarThickness(BarThickness, BorderVisibility.First);
            }

            // Marks the drag event handled, so handlers further along the route that skip handled
            // events do not run.
            e.Handled = true;
        }

        
    }

    /// <summary>
    /// Flags naming which side along the drop orientation gets the bar. Both combines the two bits,
    /// giving value 3.
    /// </summary>
    [System.Flags]
    public enum BorderVisibility
    { 
        First = 1<<0,
        Second = 1<<1,

        Both = (1 << 0) + (1 << 1)
    }
}
