// Stand-in for Xamarin.Forms.PancakeView (the library is not served): a ContentView that holds
// its corner radius and border; drawing them is the renderer's part and is not rebuilt.
namespace Xamarin.Forms.PancakeView
{
    public class Border
    {
        public double Thickness { get; set; }

        public Color Color { get; set; }
    }

    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        public static readonly BindableProperty BorderProperty =
            BindableProperty.Create(nameof(Border), typeof(Border), typeof(PancakeView));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Border Border
        {
            get => (Border)GetValue(BorderProperty);
            set => SetValue(BorderProperty, value);
        }
    }
}
