using CommunityToolkit.Maui.Behaviors;
using CymeTec.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace CymeTec.Views {

    public partial class ChatView : ContentView {

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private Label Ref;
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private CollectionView MessagesView;
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private Entry messageEntry;
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private Button sendButton;

        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private object LoadRecibidoTemplate() => new MensajeRecibidoView();

        private object LoadEnviadoTemplate() {
            var swipeView = new SwipeView {
                Margin = new Thickness(20.0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            swipeView.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentColor");

            var resendItem = new SwipeItem { Text = "" };
            resendItem.SetDynamicResource(SwipeItem.BackgroundColorProperty, "TransparentColor");
            resendItem.SetBinding(MenuItem.CommandProperty, new Binding("ReenviarCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ChatViewModel))));
            resendItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            var swipeItems = new SwipeItems { Mode = SwipeMode.Execute };
            swipeItems.Add(resendItem);
            swipeView.RightItems = swipeItems;

            var bubble = new Border {
                Padding = new Thickness(10.0, 5.0),
                HorizontalOptions = LayoutOptions.End,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10.0, 10.0, 10.0, 10.0) },
                VerticalOptions = LayoutOptions.Start
            };
            bubble.SetDynamicResource(VisualElement.BackgroundColorProperty, "BubbleEnviadoBackColor");
            bubble.SetDynamicResource(Border.StrokeProperty, "BubbleEnviadoBorderColor");

            var touchBehavior = new TouchBehavior();
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, new Binding("BindingContext.ReenviarCommand", source: this));
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, new Binding("."));
            bubble.Behaviors.Add(touchBehavior);

            bubble.Triggers.Add(new DataTrigger(typeof(Border)) {
                Binding = new Binding("ESTADO"),
                Value = "4",
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = new DynamicResource("BubbleEnviadoBackErrorColor")
                    }
                }
            });

            var content = new StackLayout { Padding = new Thickness(5.0) };

            var bodyLabel = new Label {
                FontSize = 16.0,
                HorizontalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.WordWrap
            };
            bodyLabel.SetBinding(Label.TextProperty, new Binding("CUERPO"));
            bodyLabel.SetDynamicResource(Label.TextColorProperty, "BubbleEnviadoTextColor");
            content.Children.Add(bodyLabel);

            var footer = new StackLayout {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 4.0
            };
            footer.SetBinding(VisualElement.IsVisibleProperty, new Binding("FECHA_ALTA",
                converter: (IValueConverter)FindStaticResource("fechaVisible")));

            var dateLabel = new Label {
                FontAttributes = FontAttributes.Italic,
                FontSize = 10.0,
                HorizontalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("FECHA_ALTA",
                converter: (IValueConverter)FindStaticResource("fechaString")));
            dateLabel.SetDynamicResource(Label.TextColorProperty, "BubbleEnviadoTextSecondColor");
            footer.Children.Add(dateLabel);

            var stateLabel = new Label {
                Margin = new Thickness(0),
                FontFamily = "MaterialIcons"
            };
            stateLabel.SetBinding(Label.TextProperty, new Binding("ESTADO",
                converter: (IValueConverter)FindStaticResource("estadoString")));
            stateLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("FECHA_LECTURA", converter: (IValueConverter)FindStaticResource("estadoColor")),
                Value = "false",
                Setters = {
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = new DynamicResource("BubbleEnviadoTextSecondColor")
                    }
                }
            });
            stateLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("FECHA_LECTURA", converter: (IValueConverter)FindStaticResource("estadoColor")),
                Value = "true",
                Setters = {
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = new DynamicResource("BubbleEnviadoLeidoColor")
                    }
                }
            });
            footer.Children.Add(stateLabel);

            content.Children.Add(footer);
            bubble.Content = content;
            swipeView.Content = bubble;
            return swipeView;
        }
    }
}
