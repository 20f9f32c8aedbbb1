/*
 * Code-behind for the dark theme resource dictionary, loading its XAML.
 */
namespace CymeTec.Themes
{
    public partial class DarkTheme
    {
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}
