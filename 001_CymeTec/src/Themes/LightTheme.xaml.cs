/*
 * Code-behind that loads the light theme's XAML resource dictionary.
 */
namespace CymeTec.Themes
{
    public partial class LightTheme : Microsoft.Maui.Controls.ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
