// Stand-in for the CommunityToolkit.Maui package, which the package registry here does not serve.
// Only the members this app calls: popups, toasts, three behaviors and the builder extension.
// Popups and toasts are shown through the phone stand-in (Stubs.Phone), which prints them.
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// In this stub the builder comes back unchanged and nothing is registered, unlike the
        /// toolkit, whose call registers its handlers and services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    public enum DockPosition { None, Top, Bottom, Left, Right }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast : IToast
    {
        public string Text { get; private set; } = string.Empty;
        public ToastDuration Duration { get; private set; }
        public double TextSize { get; private set; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new Toast { Text = message, Duration = duration, TextSize = textSize };

        public Task Show(CancellationToken token = default)
        {
            Stubs.Phone.Show("toast", Text);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A popup is a content view shown over the page until Close is called.</summary>
    public class Popup : ContentView
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        readonly TaskCompletionSource<object> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        internal Task<object> Result => result.Task;

        public void Close(object result = null)
        {
            if (this.result.TrySetResult(result))
                Stubs.Phone.ClosePopup(this);
        }

        /// <summary>
        /// In this stub the token is ignored and the task is already complete, because closing only
        /// settles the result and removes the popup from the phone's list.
        /// </summary>
        public Task CloseAsync(object result = null, CancellationToken token = default)
        {
            Close(result);
            return Task.CompletedTask;
        }

        /// <summary>What a tap outside the popup does: closes it with no result when allowed.</summary>
        public void TapOutside()
        {
            if (CanBeDismissedByTappingOutsideOfPopup)
                Close(null);
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page page, Popup popup) => _ = page.ShowPopupAsync(popup);

        /// <summary>
        /// In this stub the token is ignored and the phone only records and prints the popup; the
        /// task ends with the object later passed to Close, or null after a tap outside.
        /// </summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            popup.Parent = page;
            Stubs.Phone.OpenPopup(popup);
            return popup.Result;
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>Runs Command when the named event of the attached element fires.</summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string EventName { get; set; }

        VisualElement element;
        System.Reflection.EventInfo eventInfo;
        Delegate handler;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            eventInfo = bindable.GetType().GetEvent(EventName) ?? throw new ArgumentException($"No event {EventName}");
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, nameof(OnEvent));
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = element.BindingContext;

        void OnEvent(object sender, EventArgs e)
        {
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    /// <summary>Tints an image; with no renderer here it only keeps the colour.</summary>
    public class IconTintColorBehavior : Behavior<View>
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));

        public Color TintColor { get => (Color)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
    }

    /// <summary>Runs LongPressCommand when the user long-presses the attached element (LongPress).</summary>
    public class TouchBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(TouchBehavior));
        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(TouchBehavior));

        public ICommand LongPressCommand { get => (ICommand)GetValue(LongPressCommandProperty); set => SetValue(LongPressCommandProperty, value); }
        public object LongPressCommandParameter { get => GetValue(LongPressCommandParameterProperty); set => SetValue(LongPressCommandParameterProperty, value); }

        VisualElement element;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += (s, e) => BindingContext = element.BindingContext;
        }

        public void LongPress()
        {
            if (LongPressCommand?.CanExecute(LongPressCommandParameter) == true)
                LongPressCommand.Execute(LongPressCommandParameter);
        }
    }
}
