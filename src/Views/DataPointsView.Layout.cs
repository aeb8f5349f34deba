/*
 * Builds the data points page in code: it creates its controls up front, registers seven of them
 * by name in the page's name scope and copies them into fields, then styles and binds each one and
 * assembles them top to bottom into a root stack that becomes the page content. Colours, styles
 * and fonts come from FindStaticResource, which tries the page's own dictionary before the
 * application's, and localized labels come from Translate. Almost every binding has no explicit
 * source, so it resolves against the page's BindingContext. Several pairs of views share one grid
 * cell and are switched by visibility bindings that read the same flag in opposite senses.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using CyreRo.Behaviors;
using CyreRo.Converters;
using CyreRo.Languages;
using CyreRo.ViewModels;

namespace CyreRo.Views
{
	public partial class DataPointsView : ContentPage
	{
		/// <summary>
		/// Each of these fields is assigned in InitializeComponent to the same object registered
		/// under its name; DataPointInterface points at the page itself.
		/// </summary>
		private DataPointsView DataPointInterface;
		private Entry SearchBar;
		private StackLayout ColumnBar;
		private SwipeGestureRecognizer SwipeUp;
		private SwipeGestureRecognizer SwipeDown;
		private ImageButton DatapointView;
		private ImageButton ClockDateView;

		/// <summary>
		/// Must run before anything reads the fields or expects Content; until it runs, all seven
		/// fields are null.
		/// </summary>
		private void InitializeComponent ()
		{
			// One converter instance is stored in the page resources under InverseBool and is also
			// passed directly to the three bindings below that need a negated flag.
			var inverseBoolConverter = new InverseBoolConverter ();
			var resources = new ResourceDictionary ();

			var titlebar = new TitlebarView ();
			var titleGrid = new Grid ();
			var topSeparator = new BoxView ();
			var searchIcon = new Image ();
			var searchEntry = new Entry ();
			var searchBehavior = new EventToCommandBehavior ();
			var searchStack = new StackLayout ();
			var searchFrame = new Frame ();
			var searchBarStack = new StackLayout ();

			var swipeUp = new SwipeGestureRecognizer ();
			var swipeDown = new SwipeGestureRecognizer ();
			var dateRangeLabel = new Label ();
			var dateRangeStack = new StackLayout ();

			var dateColumnTap = new TapGestureRecognizer ();
			var dateArrow = new Image ();
			var dateLabel = new Label ();
			var dateColumn = new StackLayout ();

			var statusColumnTap = new TapGestureRecognizer ();
			var statusArrow = new Image ();
			var statusLabel = new Label ();
			var statusColumn = new StackLayout ();

			var datapointColumnTap = new TapGestureRecognizer ();
			var datapointArrow = new Image ();
			var datapointLabel = new Label ();
			var datapointColumn = new StackLayout ();

			var datapointViewButton = new ImageButton ();
			var clockDateViewButton = new ImageButton ();
			var toggleStack = new StackLayout ();
			var toggleFrame = new Frame ();
			var columnGrid = new Grid ();
			var columnBar = new StackLayout ();

			var bottomSeparator = new BoxView ();
			var loadingIndicator = new LoadingIndicator ();
			var errorLabel = new Label ();
			var errorStack = new StackLayout ();
			var dataPointList = new CollectionView ();
			var dateList = new CollectionView ();
			var listGrid = new Grid ();
			var datapointStack = new StackLayout ();
			var rootStack = new StackLayout ();

			// Reuses a name scope already attached to the page, or creates one, and attaches it so
			// the names registered below are kept with this page.
			INameScope nameScope = NameScope.GetNameScope (this) ?? new NameScope ();
			NameScope.SetNameScope (this, nameScope);
			RegisterElementName (nameScope, "DataPointInterface", this);
			RegisterElementName (nameScope, "SearchBar", searchEntry);
			RegisterElementName (nameScope, "ColumnBar", columnBar);
			RegisterElementName (nameScope, "SwipeUp", swipeUp);
			RegisterElementName (nameScope, "SwipeDown", swipeDown);
			RegisterElementName (nameScope, "DatapointView", datapointViewButton);
			RegisterElementName (nameScope, "ClockDateView", clockDateViewButton);
			// The fields get the very instances just registered, so field access and name lookup
			// reach the same object.
			DataPointInterface = this;
			SearchBar = searchEntry;
			ColumnBar = columnBar;
			SwipeUp = swipeUp;
			SwipeDown = swipeDown;
			DatapointView = datapointViewButton;
			ClockDateView = clockDateViewButton;

			// Resources is assigned before the first FindStaticResource call, so lookups check
			// this dictionary, which holds only InverseBool, before falling back to the
			// application's.
			Resources = resources;
			resources.Add ("InverseBool", inverseBoolConverter);
			SetValue (ViewModelLocator.AutoWireViewModelProperty, true);
			SetValue (Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

			rootStack.Spacing = 0d;
			rootStack.BackgroundColor = Color.White;

			// Title bar
			titleGrid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter ().ConvertFromInvariantString ("auto");
			// The title bar's back button runs BackButtonCommand; the grid has a single auto-sized
			// row, and the bar sits in row 0.
			titlebar.SetBinding (TitlebarView.BackButtonCommandProperty, new Binding ("BackButtonCommand"));
			Grid.SetRow (titlebar, 0);
			titleGrid.Children.Add (titlebar);
			rootStack.Children.Add (titleGrid);

			topSeparator.HeightRequest = 1d;
			topSeparator.BackgroundColor = (Color)FindStaticResource ("col_frameBorderColor");
			rootStack.Children.Add (topSeparator);

			// Search bar
			searchBarStack.Style = (Style)FindStaticResource ("Style_Stacklayout_Horizontal_Base");
			searchBarStack.Padding = new Thickness (25d, 10d, 25d, 10d);
			searchBarStack.BackgroundColor = (Color)FindStaticResource ("col_titlebar_bg");
			// This stack is shown or hidden only through IsSearchBarVisible; the swipes on the
			// column bar further down send their direction to SearchBarVisibilityCommand.
			searchBarStack.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsSearchBarVisible"));

			searchFrame.Style = (Style)FindStaticResource ("Style_Frame_Border");
			searchFrame.Margin = new Thickness (0d);
			searchFrame.BackgroundColor = Color.White;

			searchStack.Orientation = StackOrientation.Horizontal;

			searchIcon.Source = ImageSource.FromFile ("search_gray");
			searchIcon.Style = (Style)FindStaticResource ("Style_Image_Icon_Base");
			searchStack.Children.Add (searchIcon);

			searchEntry.AutomationId = "EntrySearch";
			// The Entry refuses input past 20 characters, so the search command's parameter is
			// never longer than that.
			searchEntry.MaxLength = 20;
			searchEntry.Style = (Style)FindStaticResource ("Style_Entry");
			searchBehavior.SetValue (EventToCommandBehavior.EventNameProperty, "TextChanged");
			searchBehavior.SetBinding (EventToCommandBehavior.CommandProperty, new Binding ("DatapointSearchCommand"));
			// The parameter binding names searchEntry as its source, so it reads the entry's
			// current Text instead of a BindingContext property; it is the only binding here with
			// an explicit source.
			searchBehavior.SetBinding (EventToCommandBehavior.CommandParameterProperty, new Binding ("Text", source: searchEntry));
			searchEntry.Behaviors.Add (searchBehavior);
			searchStack.Children.Add (searchEntry);

			searchFrame.Content = searchStack;
			searchBarStack.Children.Add (searchFrame);
			rootStack.Children.Add (searchBarStack);

			// Data point area
			datapointStack.AutomationId = "DatapointStack";
			datapointStack.Spacing = 0d;

			columnBar.BackgroundColor = (Color)FindStaticResource ("col_titlebar_bg");
			columnBar.HorizontalOptions = LayoutOptions.FillAndExpand;
			columnBar.Padding = new Thickness (15d);
			columnBar.Spacing = 0d;

			// Both swipes sit on the column bar and share SearchBarVisibilityCommand; only the
			// string parameter, Up or Down, tells the command which direction was swiped.
			swipeUp.Direction = SwipeDirection.Up;
			swipeUp.SetBinding (SwipeGestureRecognizer.CommandProperty, new Binding ("SearchBarVisibilityCommand"));
			swipeUp.CommandParameter = "Up";
			columnBar.GestureRecognizers.Add (swipeUp);

			swipeDown.Direction = SwipeDirection.Down;
			swipeDown.SetBinding (SwipeGestureRecognizer.CommandProperty, new Binding ("SearchBarVisibilityCommand"));
			swipeDown.CommandParameter = "Down";
			columnBar.GestureRecognizers.Add (swipeDown);

			// Bound through the inverse converter, so the date range shows while
			// IsDatapointToggleSelected is false; the status and data point columns bind the same
			// flag directly and show in the opposite state.
			dateRangeStack.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsDatapointToggleSelected", converter: inverseBoolConverter));
			dateRangeStack.Padding = new Thickness (0d, 10d, 0d, 10d);
			dateRangeLabel.AutomationId = "DateRangeLbl";
			dateRangeLabel.SetBinding (Label.TextProperty, new Binding ("DateRange"));
			dateRangeLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
			dateRangeLabel.Style = (Style)FindStaticResource ("Style_Label_ControlName");
			dateRangeLabel.TextColor = (Color)FindStaticResource ("PrimaryColor");
			dateRangeLabel.FontFamily = (string)FindStaticResource ("Font_Control_Value");
			dateRangeStack.Children.Add (dateRangeLabel);
			columnBar.Children.Add (dateRangeStack);

			columnGrid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter ().ConvertFromInvariantString ("*,*,*");
			// Row height depends on the device idiom: 50 on tablets, 30 on phones; any other idiom
			// leaves the grid's row definitions at their default.
			if (Device.Idiom == TargetIdiom.Tablet)
				columnGrid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter ().ConvertFromInvariantString ("50");
			else if (Device.Idiom == TargetIdiom.Phone)
				columnGrid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter ().ConvertFromInvariantString ("30");
			columnGrid.VerticalOptions = LayoutOptions.CenterAndExpand;

			// Date column
			dateColumn.Orientation = StackOrientation.Horizontal;
			// Shares row 0, column 0 with the status column; the two bind
			// IsDatapointToggleSelected in opposite senses, so they take turns in that cell.
			Grid.SetRow (dateColumn, 0);
			Grid.SetColumn (dateColumn, 0);
			dateColumn.Spacing = 10d;
			dateColumn.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsDatapointToggleSelected", converter: inverseBoolConverter));
			// A single tap anywhere in the column stack, arrow or label, runs DateColumnCommand.
			dateColumnTap.NumberOfTapsRequired = 1;
			dateColumnTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("DateColumnCommand"));
			dateColumn.GestureRecognizers.Add (dateColumnTap);
			dateArrow.Source = ImageSource.FromFile ("arrow_gray");
			dateArrow.Style = (Style)FindStaticResource ("Style_Image_SortingColumnIcon");
			// The arrow's angle is read from the view model, so its orientation changes without
			// any code here.
			dateArrow.SetBinding (VisualElement.RotationProperty, new Binding ("RotateDateColumnArrow"));
			dateColumn.Children.Add (dateArrow);
			dateLabel.AutomationId = "DateLbl";
			// The label text is a binding produced by Translate for the DateColumnLabel key, not a
			// fixed string.
			dateLabel.SetBinding (Label.TextProperty, Translate ("DateColumnLabel"));
			dateLabel.Style = (Style)FindStaticResource ("Style_Label_SortingColumn");
			dateColumn.Children.Add (dateLabel);
			columnGrid.Children.Add (dateColumn);

			// Status column
			statusColumn.Orientation = StackOrientation.Horizontal;
			Grid.SetRow (statusColumn, 0);
			Grid.SetColumn (statusColumn, 0);
			statusColumn.Spacing = 10d;
			// Visible when IsDatapointToggleSelected is true, the opposite of the date column it
			// shares a cell with.
			statusColumn.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsDatapointToggleSelected"));
			statusColumnTap.NumberOfTapsRequired = 1;
			statusColumnTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("StatusColumnCommand"));
			statusColumn.GestureRecognizers.Add (statusColumnTap);
			statusArrow.Source = ImageSource.FromFile ("arrow_gray");
			statusArrow.Style = (Style)FindStaticResource ("Style_Image_SortingColumnIcon");
			statusArrow.SetBinding (VisualElement.RotationProperty, new Binding ("RotateStatusColumnArrow"));
			statusColumn.Children.Add (statusArrow);
			statusLabel.AutomationId = "StatusLbl";
			statusLabel.SetBinding (Label.TextProperty, Translate ("StatusColumnLabel"));
			statusLabel.Style = (Style)FindStaticResource ("Style_Label_SortingColumn");
			statusColumn.Children.Add (statusLabel);
			columnGrid.Children.Add (statusColumn);

			// Data point column
			datapointColumn.Orientation = StackOrientation.Horizontal;
			Grid.SetRow (datapointColumn, 0);
			// The data point column always takes column 1, beside whichever of the date or status
			// columns is showing; column 2 holds the view toggle.
			Grid.SetColumn (datapointColumn, 1);
			datapointColumn.Spacing = 10d;
			datapointColumn.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsDatapointToggleSelected"));
			datapointColumnTap.NumberOfTapsRequired = 1;
			datapointColumnTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("DatapointColumnCommand"));
			datapointColumn.GestureRecognizers.Add (datapointColumnTap);
			datapointArrow.Source = ImageSource.FromFile ("arrow_gray");
			datapointArrow.Style = (Style)FindStaticResource ("Style_Image_SortingColumnIcon");
			datapointArrow.SetBinding (VisualElement.RotationProperty, new Binding ("RotateDatapointColumnArrow"));
			datapointColumn.Children.Add (datapointArrow);
			datapointLabel.AutomationId = "DataPointLbl";
			datapointLabel.SetBinding (Label.TextProperty, Translate ("DatapointColumnLabel"));
			datapointLabel.Style = (Style)FindStaticResource ("Style_Label_SortingColumn");
			datapointColumn.Children.Add (datapointLabel);
			columnGrid.Children.Add (datapointColumn);

			// View toggle
			Grid.SetRow (toggleFrame, 0);
			Grid.SetColumn (toggleFrame, 2);
			toggleFrame.BorderColor = (Color)FindStaticResource ("PrimaryColor");
			// Border padding depends on platform and idiom: 1 on iOS, 2 on Android tablets, 1 on
			// Android phones. Any other platform, or Android with another idiom, keeps the Frame's
			// default padding.
			if (Device.RuntimePlatform == Device.iOS)
				toggleFrame.Padding = new Thickness (1d);
			else if (Device.RuntimePlatform == Device.Android && Device.Idiom == TargetIdiom.Tablet)
				toggleFrame.Padding = new Thickness (2d);
			else if (Device.RuntimePlatform == Device.Android && Device.Idiom == TargetIdiom.Phone)
				toggleFrame.Padding = new Thickness (1d);

			toggleStack.Orientation = StackOrientation.Horizontal;
			toggleStack.Spacing = 0d;

			// Background colour, icon and command of both toggle buttons come from the view model,
			// so which button looks selected is decided there, not in this layout.
			datapointViewButton.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("DatapointViewButtonBg"));
			datapointViewButton.AutomationId = "DatapointView";
			datapointViewButton.SetBinding (ImageButton.SourceProperty, new Binding ("DatapointIcon"));
			datapointViewButton.Style = (Style)FindStaticResource ("Style_ImageButton_ToggleButton");
			datapointViewButton.SetBinding (ImageButton.CommandProperty, new Binding ("DatapointViewCommand"));
			toggleStack.Children.Add (datapointViewButton);

			clockDateViewButton.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("DateViewButtonBg"));
			clockDateViewButton.AutomationId = "ClockDateView";
			clockDateViewButton.SetBinding (ImageButton.SourceProperty, new Binding ("DateIcon"));
			clockDateViewButton.Style = (Style)FindStaticResource ("Style_ImageButton_ToggleButton");
			clockDateViewButton.SetBinding (ImageButton.CommandProperty, new Binding ("DateViewCommand"));
			toggleStack.Children.Add (clockDateViewButton);

			toggleFrame.Content = toggleStack;
			columnGrid.Children.Add (toggleFrame);
			columnBar.Children.Add (columnGrid);
			// The column bar, with its swipes, date range and column grid, goes first inside the
			// data point area, above the separator, loading indicator, error message and lists.
			datapointStack.Children.Add (columnBar);

			bottomSeparator.HeightRequest = 1d;
			bottomSeparator.BackgroundColor = (Color)FindStaticResource ("col_frameBorderColor");
			// Negative horizontal margins let the separator extend 15 units past each side of its
			// stack.
			bottomSeparator.Margin = new Thickness (-15d, 0d, -15d, 0d);
			datapointStack.Children.Add (bottomSeparator);
			datapointStack.Children.Add (loadingIndicator);

			// Error message
			errorLabel.SetBinding (Label.TextProperty, new Binding ("ErrorMessage"));
			// Visibility comes from ShowError and text from ErrorMessage, two separate properties;
			// setting the message alone does not show the label.
			errorLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ShowError"));
			errorLabel.Style = (Style)FindStaticResource ("Style_Label_NoQuickLinksErrorMessage");
			errorLabel.AutomationId = "NoDatapointsErrorMessage";
			errorStack.Children.Add (errorLabel);
			datapointStack.Children.Add (errorStack);

			// Data point list
			dataPointList.SetBinding (ItemsView.ItemsSourceProperty, new Binding ("DataPointInfoList"));
			dataPointList.HeightRequest = 50000d;
			// The VerticalGrid string is parsed by the type converter into a vertical grid items
			// layout; no span is given in the string.
			dataPointList.ItemsLayout = (IItemsLayout)new ItemsLayoutTypeConverter ().ConvertFromInvariantString ("VerticalGrid");
			// Single selection here, while the date list uses none.
			dataPointList.SelectionMode = SelectionMode.Single;
			dataPointList.BackgroundColor = Color.White;
			dataPointList.VerticalOptions = LayoutOptions.FillAndExpand;
			dataPointList.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
			// Hidden while IsDateViewVisible is true; the date list binds the same flag directly,
			// and both lists sit in the same cell of listGrid, so one takes the other's place.
			dataPointList.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsDateViewVisible", converter: inverseBoolConverter));
			// Each item view is built by calling LoadDataPointItem.
			var dataPointTemplate = new DataTemplate (LoadDataPointItem);
			dataPointList.ItemTemplate = dataPointTemplate;
			listGrid.Children.Add (dataPointList);

			// Date list
			dateList.SetBinding (ItemsView.ItemsSourceProperty, new Binding ("DateViewData"));
			dateList.HeightRequest = 50000d;
			dateList.ItemsLayout = (IItemsLayout)new ItemsLayoutTypeConverter ().ConvertFromInvariantString ("VerticalGrid");
			dateList.VerticalOptions = LayoutOptions.FillAndExpand;
			dateList.BackgroundColor = Color.White;
			dateList.SelectionMode = SelectionMode.None;
			// Visible when IsDateViewVisible is true, the opposite of the data point list above.
			dateList.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsDateViewVisible"));
			// Date items are built by calling LoadDateItem.
			var dateTemplate = new DataTemplate (LoadDateItem);
			dateList.ItemTemplate = dateTemplate;
			listGrid.Children.Add (dateList);

			datapointStack.Children.Add (listGrid);
			rootStack.Children.Add (datapointStack);
			// Content is assigned last, once the whole tree is assembled.
			Content = rootStack;
		}

		/// <summary>
		/// Registers the element under its name and, only if StyleId is still null, uses the name
		/// as StyleId; an existing StyleId is kept. Example: the search entry gets StyleId
		/// SearchBar unless it already had one.
		/// </summary>
		private static void RegisterElementName (INameScope nameScope, string name, Element element)
		{
			nameScope.RegisterName (name, element);
			if (element.StyleId == null)
				element.StyleId = name;
		}

		/// <summary>
		/// Checks the page's Resources first, skipping it if null, then falls back to the
		/// application's resources by indexer. Example: InverseBool is found on the page, while
		/// col_titlebar_bg falls through to Application.Current.Resources. The fallback needs
		/// Application.Current to be set, and the indexer throws KeyNotFoundException for a missing
		/// key instead of returning null. Callers cast the result, so a resource of the wrong type
		/// fails at the cast.
		/// </summary>
		private object FindStaticResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources [key];
		}

		/// <summary>
		/// Wraps the key in a TranslateExtension and asks it for a BindingBase through the generic
		/// markup-extension interface, passing null as the service provider; the returned binding
		/// is then applied like any other.
		/// </summary>
		private static BindingBase Translate (string text)
		{
			var extension = new TranslateExtension { Text = text };
			return ((IMarkupExtension<BindingBase>)extension).ProvideValue (null);
		}
	}
}
