/*
 * Code-behind for a XAML view whose date and time buttons hand input focus to their matching
 * pickers.
 */
using System;
namespace CyreRo.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DataPointValueView : Xamarin.Forms.ContentView
    {
        public DataPointValueView()
        {
            // Builds the XAML tree and sets the picker fields that the click handlers use.
            InitializeComponent();
        }

        void OnDateButton_Clicked(object sender, EventArgs e)
        {
            CounterDataDatePicker.Focus();
        }
        void OnTimeButton_Clicked(object sender, EventArgs e)
        {
            CounterDataTimePicker.Focus();
        }

    }
}
