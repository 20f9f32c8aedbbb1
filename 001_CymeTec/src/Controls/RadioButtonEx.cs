/*
 * A RadioButton with an extra bindable boolean, Badge, that bindings and styles can read or set.
 * It is false by default and bound two-way.
 */
namespace CymeTec.Controls
{
    public class RadioButtonEx : RadioButton
    {
        public RadioButtonEx()
        {
        }

        public static readonly BindableProperty BadgeProperty =
            BindableProperty.Create(nameof(Badge), typeof(bool), typeof(RadioButtonEx), false, BindingMode.TwoWay);

        public bool Badge
        {
            get => (bool)GetValue(BadgeProperty);
            set => SetValue(BadgeProperty, value);
        }
    }
}
