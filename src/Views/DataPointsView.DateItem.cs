/*
 * Builds the row template for one date entry in the data points list, in code rather than XAML.
 * The row is a grid holding a meter icon, the date, a "values/total" count and an arrow, with a
 * separator line below and a transparent button over the whole row. The texts bind to the row's
 * own binding context. The button's command binds to DateItemCommand on the binding context of the
 * element named "DataPointInterface", and the row's item is passed as the parameter.
 */
using System;
using CyreRo.Languages;
using CyreRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    public partial class DataPointsView : ContentPage
    {
        /// <summary>
        /// The grid is returned without a BindingContext, so its bindings resolve only once the
        /// caller gives it an object with Date, DataPointValueCount and DataPointCount.
        /// </summary>
        Grid LoadDateItem()
        {
            // Column widths are proportional shares: on a phone "10*,40*,40*,10*" gives the date
            // and count columns 40% each. Row 0 has a fixed height of 100 on tablets and 60
            // elsewhere, and row 1 has zero height for the separator.
            var grid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter()
                    .ConvertFromInvariantString(Device.Idiom == TargetIdiom.Tablet ? "6*,44*,44*,6*" : "10*,40*,40*,10*"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter()
                    .ConvertFromInvariantString(Device.Idiom == TargetIdiom.Tablet ? "100,0" : "60,0"),
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 5, 15, 5),
            };

            var meterImage = new Image
            {
                Source = "energymeter_black",
                Margin = new Thickness(0, 0, 5, 0),
                Style = (Style)Application.Current.Resources["Style_Image_Icon_Base"],
            };
            Grid.SetColumn(meterImage, 0);
            Grid.SetRow(meterImage, 0);
            grid.Children.Add(meterImage);

            var dateLabel = new Label
            {
                AutomationId = "Dates",
                Style = (Style)Application.Current.Resources["Style_Label_ListItemHeaderBold"],
            };
            // The "{0:d}" format shows the date in the current culture's short date pattern.
            dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:d}"));
            Grid.SetColumn(dateLabel, 1);
            Grid.SetRow(dateLabel, 0);
            grid.Children.Add(dateLabel);

            var valueCountSpan = new Span();
            valueCountSpan.SetBinding(Span.TextProperty, new Binding("DataPointValueCount"));
            var countSpan = new Span();
            countSpan.SetBinding(Span.TextProperty, new Binding("DataPointCount"));

            // Three spans show the counts as, for example, "3/5" when DataPointValueCount is 3 and
            // DataPointCount is 5.
            var countLabel = new Label
            {
                Style = (Style)Application.Current.Resources["Style_Label_Medium_ControlValue"],
                HorizontalOptions = LayoutOptions.End,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        valueCountSpan,
                        new Span { Text = "/" },
                        countSpan,
                    }
                },
            };
            Grid.SetColumn(countLabel, 2);
            Grid.SetRow(countLabel, 0);
            grid.Children.Add(countLabel);

            var arrowImage = new Image
            {
                Source = "arrow_gray",
                Margin = new Thickness(5, 0, 5, 0),
                Style = (Style)Application.Current.Resources["Style_Image_Icon_Base"],
                Rotation = 270,
            };
            Grid.SetColumn(arrowImage, 3);
            Grid.SetRow(arrowImage, 0);
            grid.Children.Add(arrowImage);

            // Line
            var line = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["col_listItemSeparator"],
                Margin = new Thickness(-15, -1, -15, 0),
            };
            // The -15 side margins cancel the grid's 15 horizontal padding, so the line runs edge
            // to edge. The -1 top margin gives the box about one unit of height inside the
            // zero-height row.
            Grid.SetRow(line, 1);
            Grid.SetColumnSpan(line, 4);
            grid.Children.Add(line);

            // Button
            var button = new Button
            {
                BackgroundColor = Color.Transparent,
            };
            // The button is added last and sits in row 0 across all columns, so it lies above the
            // other children and takes taps for the whole row, while its transparent background
            // leaves them visible.
            Grid.SetColumnSpan(button, 4);
            // FindByName runs once, when this method runs, so the element named
            // "DataPointInterface" must already exist in the page.
            button.SetBinding(Button.CommandProperty, new Binding("BindingContext.DateItemCommand", source: FindByName("DataPointInterface")));
            // The "." path passes the row's own binding context, the date item, to the command.
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(button);

            return grid;
        }
    }
}
