/*
 * Shell content that carries two bindable strings for Android: an icon glyph, empty by default,
 * and a badge text, "0" by default.
 */
namespace CymeTec.Controls
{
    /// <summary>
    /// Controla para manejar el badge para Android
    /// </summary>
    class ShellContentWithBadge : ShellContent
    {
        public ShellContentWithBadge() { }

        public static readonly BindableProperty IconGlyphProperty =
            BindableProperty.Create(nameof(IconGlyphProperty), typeof(string), typeof(ShellContentWithBadge), string.Empty, BindingMode.TwoWay);

        public string IconGlyph
        {
            get { return (string)GetValue(IconGlyphProperty); }
            set { SetValue(IconGlyphProperty, value); }
        }

        public static readonly BindableProperty BadgeProperty =
            BindableProperty.Create(nameof(Badge), typeof(string), typeof(ShellContentWithBadge), "0", BindingMode.TwoWay);

        public string Badge
        {
            get { return (string)GetValue(BadgeProperty); }
            // Setting Badge in code trims the text and turns null into "0", so " 5 " becomes "5".
            // Values pushed by a binding call SetValue directly and skip this step.
            set { SetValue(BadgeProperty, value?.ToString()?.Trim() ?? "0"); }
        }
    }
}
