/*
 * Button with a font icon and a busy state. Setting Glyph replaces ImageSource with that
 * MaterialIcons glyph. Setting IsInProgress runs CambiarEstado, which swaps the text and the
 * enabled state.
 */
namespace CymeTec.Views
{
    /// <summary>
    /// Botón con icono que, mientras IsInProgress, muestra LoadingText y no se puede tocar.
    /// </summary>
    public class LoadingButton : Button
    {
        public static readonly BindableProperty GlyphProperty =
            BindableProperty.Create(nameof(Glyph), typeof(string), typeof(LoadingButton), string.Empty,
                propertyChanged: (b, o, n) => ((LoadingButton)b).ImageSource = new FontImageSource { FontFamily = "MaterialIcons", Glyph = (string)n });

        public static readonly BindableProperty IsInProgressProperty =
            BindableProperty.Create(nameof(IsInProgress), typeof(bool), typeof(LoadingButton), false,
                propertyChanged: (b, o, n) => ((LoadingButton)b).CambiarEstado((bool)n));

        public static readonly BindableProperty LoadingTextProperty =
            BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(LoadingButton), string.Empty);

        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public bool IsInProgress { get => (bool)GetValue(IsInProgressProperty); set => SetValue(IsInProgressProperty, value); }
        public string LoadingText { get => (string)GetValue(LoadingTextProperty); set => SetValue(LoadingTextProperty, value); }

        private string? texto;

        private void CambiarEstado(bool enCurso)
        {
            if (enCurso)
            {
                // Text "Enviar" with LoadingText "Enviando" shows "Enviando", and shows "Enviar"
                // again when progress ends.
                texto = Text;
                Text = LoadingText;
            }
            else if (texto != null)
            {
                // Nothing is restored if progress ends without having started; text set while busy
                // is replaced by the saved text.
                Text = texto;
            }
            IsEnabled = !enCurso;
        }
    }
}
