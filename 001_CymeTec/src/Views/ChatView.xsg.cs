/*
 * Builds the chat screen in code: a hidden label's background color tints the faint backdrop
 * image, and sent and received messages get separate templates.
 */
using CommunityToolkit.Maui.Behaviors;
using CymeTec.Controls;
using CymeTec.Converters;
using CymeTec.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace CymeTec.Views;
public partial class ChatView
{
	/// <summary>
	/// While the bound Scroll flag is true, a trigger keeps the list's scroll offset instead of
	/// following new messages, and the scroll button is shown.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("Ref")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("MessagesView")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("messageEntry")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("sendButton")]
	private void InitializeComponent()
	{
		var layout = new AbsoluteLayout();
		Ref = new Label();
		var background = new Image();
		var chatGrid = new Grid();
		MessagesView = new CollectionView();
		var inputGrid = new Grid();
		messageEntry = new Entry();
		sendButton = new Button();
		var scrollButton = new Button();

		var templates = new ResourceDictionary();
		var enviadoTemplate = new DataTemplate(LoadEnviadoTemplate);
		templates.Add("EnviadoTemplate", enviadoTemplate);
		var recibidoTemplate = new DataTemplate(LoadRecibidoTemplate);
		templates.Add("RecibidoTemplate", recibidoTemplate);
		var messageTemplateSelector = new MessageTemplateSelector
		{
			EnviadoTemplate = enviadoTemplate,
			RecibidoTemplate = recibidoTemplate
		};
		templates.Add("MessageDataTemplateSelector", messageTemplateSelector);

		SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");
		Resources.Add("estadoString", new Estado2String());
		Resources.Add("estadoColor", new Estado2Color());
		Resources.Add("fechaString", new Fecha2String());
		Resources.Add("fechaVisible", new FechaIsVisible());
		Resources.Add(templates);

		layout.HorizontalOptions = LayoutOptions.FillAndExpand;
		layout.VerticalOptions = LayoutOptions.Fill;

		Ref.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryTextColor");
		Ref.IsEnabled = false;
		Ref.IsVisible = false;
		layout.Add(Ref);

		AbsoluteLayout.SetLayoutBounds(background, new Rect(0, 0, 1, 1));
		AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);
		background.Aspect = Aspect.AspectFill;
		background.Opacity = 0.1;
		background.Source = ImageSource.FromFile("fondo.svg");
		var tint = new IconTintColorBehavior();
		tint.SetBinding(IconTintColorBehavior.TintColorProperty, new Binding("BackgroundColor", source: Ref));
		background.Behaviors.Add(tint);
		layout.Add(background);

		AbsoluteLayout.SetLayoutBounds(chatGrid, new Rect(0, 0, 1, 1));
		AbsoluteLayout.SetLayoutFlags(chatGrid, AbsoluteLayoutFlags.All);
		chatGrid.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto));

		Grid.SetRow(MessagesView, 0);
		MessagesView.Margin = new Thickness(10, 10, 10, 5);
		MessagesView.ItemTemplate = messageTemplateSelector;
		MessagesView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Mensajes"));
		MessagesView.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
		MessagesView.Scrolled += MessagesView_Scrolled;
		MessagesView.SelectionMode = SelectionMode.None;
		MessagesView.SizeChanged += MessagesView_SizeChanged;
		MessagesView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 5 };
		var scrollTrigger = new DataTrigger(typeof(CollectionView)) { Binding = new Binding("Scroll"), Value = "True" };
		scrollTrigger.Setters.Add(new Setter { Property = ItemsView.ItemsUpdatingScrollModeProperty, Value = ItemsUpdatingScrollMode.KeepScrollOffset });
		MessagesView.Triggers.Add(scrollTrigger);
		chatGrid.Add(MessagesView);

		Grid.SetRow(inputGrid, 1);
		inputGrid.Padding = new Thickness(15, 5, 15, 5);
		inputGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "MessageBackColor");
		inputGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto));
		inputGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
		inputGrid.VerticalOptions = LayoutOptions.End;

		Grid.SetColumn(messageEntry, 0);
		messageEntry.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
		messageEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
		messageEntry.Keyboard = Keyboard.Text;
		messageEntry.Placeholder = "Escribe un mensaje";
		messageEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "MessagePHColor");
		messageEntry.SetBinding(Entry.ReturnCommandProperty, new Binding("SendCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ChatViewModel))));
		messageEntry.ReturnType = ReturnType.Send;
		messageEntry.SetBinding(Entry.TextProperty, new Binding("Texto", BindingMode.TwoWay));
		messageEntry.SetDynamicResource(Entry.TextColorProperty, "MessageTextColor");
		inputGrid.Add(messageEntry);

		Grid.SetColumn(sendButton, 1);
		sendButton.Padding = new Thickness(2);
		sendButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ButtonSendBackgroundColor");
		sendButton.SetBinding(Button.CommandProperty, new Binding("SendCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ChatViewModel))));
		sendButton.CornerRadius = 20;
		sendButton.FontFamily = "MaterialIcons";
		sendButton.FontSize = 22;
		sendButton.HeightRequest = 40;
		sendButton.HorizontalOptions = LayoutOptions.End;
		sendButton.IsEnabled = true;
		sendButton.Text = "\uE163";
		sendButton.SetDynamicResource(Button.TextColorProperty, "ButtonSendTextColor");
		sendButton.VerticalOptions = LayoutOptions.CenterAndExpand;
		sendButton.WidthRequest = 40;
		var emptyTextTrigger = new DataTrigger(typeof(Button)) { Binding = new Binding("Text.Length", source: messageEntry), Value = "0" };
		emptyTextTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
		emptyTextTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Microsoft.Maui.Controls.Internals.DynamicResource("ButtonSendDisableColor") });
		sendButton.Triggers.Add(emptyTextTrigger);
		inputGrid.Add(sendButton);
		chatGrid.Add(inputGrid);
		layout.Add(chatGrid);

		scrollButton.Margin = new Thickness(0, 0, 20, 66);
		scrollButton.Padding = new Thickness(0);
		AbsoluteLayout.SetLayoutBounds(scrollButton, new Rect(0, 0, 1, 1));
		AbsoluteLayout.SetLayoutFlags(scrollButton, AbsoluteLayoutFlags.All);
		scrollButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ButtonScrollBackgroundColor");
		scrollButton.Clicked += ScrollButton_Clicked;
		scrollButton.CornerRadius = 16;
		scrollButton.FontAttributes = FontAttributes.Bold;
		scrollButton.FontFamily = "MaterialIcons";
		scrollButton.FontSize = 14;
		scrollButton.HeightRequest = 32;
		scrollButton.HorizontalOptions = LayoutOptions.End;
		scrollButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Scroll"));
		scrollButton.Rotation = 90d;
		scrollButton.Text = "\uEA50";
		scrollButton.SetDynamicResource(Button.TextColorProperty, "ButtonScrollTextColor");
		scrollButton.VerticalOptions = LayoutOptions.End;
		scrollButton.WidthRequest = 32;
		layout.Add(scrollButton);

		Content = layout;
	}
}
