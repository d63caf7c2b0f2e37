// Stand-in for the HandyControl WPF control library (not served by NuGet here): only the
// controls and the attached property this program's windows and pages use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    /// <summary>The main window's base class.</summary>
    public class Window : System.Windows.Window
    {
    }

    /// <summary>Shows its content (the page frame).</summary>
    public class TransitioningContentControl : ContentControl
    {
    }

    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }

    /// <summary>An item of a side menu: a header over its sub-items.</summary>
    public class SideMenuItem : HeaderedItemsControl
    {
    }

    /// <summary>Corner radius for the element's border, set as an attached property.</summary>
    public static class BorderElement
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius", typeof(CornerRadius), typeof(BorderElement),
            new FrameworkPropertyMetadata(default(CornerRadius), FrameworkPropertyMetadataOptions.Inherits));

        public static void SetCornerRadius(DependencyObject element, CornerRadius value) => element.SetValue(CornerRadiusProperty, value);

        public static CornerRadius GetCornerRadius(DependencyObject element) => (CornerRadius)element.GetValue(CornerRadiusProperty);
    }

    /// <summary>Picks a colour from a palette of swatches into SelectedBrush.</summary>
    public class ColorPicker : ContentControl
    {
        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register(
            nameof(SelectedBrush), typeof(SolidColorBrush), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SolidColorBrush SelectedBrush
        {
            get => (SolidColorBrush)GetValue(SelectedBrushProperty);
            set => SetValue(SelectedBrushProperty, value);
        }

        public ColorPicker()
        {
            var palette = new WrapPanel();
            foreach (var color in new[] { Colors.Red, Colors.Orange, Colors.Yellow, Colors.Lime, Colors.Cyan, Colors.Blue, Colors.Purple, Colors.White })
            {
                var swatch = new Button { Width = 24, Height = 24, Margin = new Thickness(2), Background = new SolidColorBrush(color) };
                swatch.Click += (sender, e) => SelectedBrush = (SolidColorBrush)((Button)sender).Background;
                palette.Children.Add(swatch);
            }
            Content = palette;
        }
    }
}
