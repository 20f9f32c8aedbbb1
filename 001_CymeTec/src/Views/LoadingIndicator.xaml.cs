/*
 * Shows a spinner over a background layer while IsLoading is true. Each bindable property has a
 * static change handler that checks that the sender is a LoadingIndicator and that the new value
 * has the expected type, then copies the value onto a named child element. Changes to IsLoading go
 * through ToggleVisibility, which serializes updates on a semaphore shared by every instance
 * before starting or stopping the spinner and showing or hiding the control.
 */
using Microsoft.Maui.Controls.Shapes;

namespace CymeTec.Views;

public partial class LoadingIndicator : ContentView
{
    /// <summary>
    /// TwoWay by default, so a bound source receives values set on the control. Every change,
    /// including a change back to false, is routed to ToggleVisibility.
    /// </summary>
    public static readonly BindableProperty IsLoadingProperty =
            BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(LoadingIndicator), false,
            propertyChanged: HandleIsRunningPropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty LoadingIndicatorColorProperty =
            BindableProperty.Create(nameof(LoadingIndicatorColor), typeof(Microsoft.Maui.Graphics.Color), typeof(LoadingIndicator),
            propertyChanged: HandleSpinnerColorPropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Microsoft.Maui.Graphics.Color), typeof(LoadingIndicator),
            propertyChanged: HandleBackgroundColorPropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Defaults to 0.2. The handler copies each newly set value onto the background element.
    /// </summary>
    public static readonly BindableProperty BackgroundOpacityProperty =
            BindableProperty.Create(nameof(BackgroundOpacity), typeof(double), typeof(LoadingIndicator), defaultValue: 0.2,
            propertyChanged: HandleBackgroundOpacityPropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    private const double FullyTransparent = 0;
    private const uint TogglingVisibilityAnimationDuration = 100;
    /// <summary>
    /// Static with a count of one, so toggles of all indicators in the app run one at a time, not
    /// one per instance.
    /// </summary>
    private static readonly SemaphoreSlim ToggleVisibilityAnimationSemaphoreSlim = new(1);

    private static void HandleBackgroundOpacityPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Returns without effect if the sender is another type or the value is not a double, such
        // as null.
        if (bindable is not LoadingIndicator customActivityIndicator || newValue is not double backgroundOpacity)
        {
            return;
        }

        customActivityIndicator.LoadingBackground.Opacity = backgroundOpacity;
    }

    private static void HandleBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not LoadingIndicator customActivityIndicator ||
            newValue is not Microsoft.Maui.Graphics.Color color)
        {
            return;
        }

        // Colors the background child element, not this view itself.
        customActivityIndicator.LoadingBackground.BackgroundColor = color;
    }

    public LoadingIndicator()
    {
        InitializeComponent();
    }

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }

    public Microsoft.Maui.Graphics.Color LoadingIndicatorColor
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(LoadingIndicatorColorProperty);
        set => SetValue(LoadingIndicatorColorProperty, value);
    }

    public Microsoft.Maui.Graphics.Color BackgroundColor
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }

    public double BackgroundOpacity
    {
        get => (double)GetValue(BackgroundOpacityProperty);
        set => SetValue(BackgroundOpacityProperty, value);
    }

    /// <summary>
    /// The new value is only type-checked. ToggleVisibility reads IsLoading again after taking the
    /// semaphore, so it applies the latest state rather than this one.
    /// </summary>
    private static async void HandleIsRunningPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not LoadingIndicator customActivityIndicator || newValue is not bool isLoading)
        {
            return;
        }

        await ToggleVisibility(customActivityIndicator);
    }

    private static void HandleSpinnerColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not LoadingIndicator customActivityIndicator ||
            newValue is not Microsoft.Maui.Graphics.Color color)
        {
            return;
        }

        // Recolors the spinner. Null or non-color values are ignored, and the spinner keeps its
        // previous color.
        customActivityIndicator.LoadingIndicatorSpinner.Color = color;
    }

    private static async Task ToggleVisibility(LoadingIndicator customActivityIndicator)
    {
        try
        {
            // Stops any animation running on this view before waiting, so an earlier toggle's
            // animation does not keep running after the new state is set.
            customActivityIndicator.CancelAnimations();
            await ToggleVisibilityAnimationSemaphoreSlim.WaitAsync();

            // The spinner's running state and the view's visibility always match: both true while
            // loading, both false otherwise.
            if (customActivityIndicator.IsLoading)
            {
                customActivityIndicator.LoadingIndicatorSpinner.IsRunning = true;
                customActivityIndicator.IsVisible = true;
            }
            else
            {
                customActivityIndicator.LoadingIndicatorSpinner.IsRunning = false;
                customActivityIndicator.IsVisible = false;
            }
        }
        finally
        {
            // Released in finally so that an exception while setting properties does not leave the
            // semaphore held and block every later toggle.
            ToggleVisibilityAnimationSemaphoreSlim.Release();
        }
    }
}
