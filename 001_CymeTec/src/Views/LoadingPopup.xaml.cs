/*
 * Popup holding a bindable string that its constructor fills once, after the XAML is loaded.
 */
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Primitives;
using Color = Microsoft.Maui.Graphics.Color;
using Rect = Microsoft.Maui.Graphics.Rect;
using Size = Microsoft.Maui.Graphics.Size;

namespace CymeTec.Views;

public partial class LoadingPopup : Popup
{
	/// <summary>
	/// Defaults to an empty string and binds two-way unless a binding sets its own mode.
	/// </summary>
	public static readonly BindableProperty TextoProperty =
		BindableProperty.Create(
			nameof(Texto),
			typeof(string),
			typeof(LoadingPopup),
			"",
			BindingMode.TwoWay);

	public string Texto
	{
		get => (string)GetValue(TextoProperty);
		// The private setter leaves the constructor as the class's only place that assigns it.
		private set => SetValue(TextoProperty, value);
	}
	public LoadingPopup(string texto)
	{
		InitializeComponent();
		Texto = texto;
	}
}
