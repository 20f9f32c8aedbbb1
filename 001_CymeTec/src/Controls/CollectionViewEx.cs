/*
 * A CollectionView that, when ScrollToButtom is true, scrolls each newly added child to the end
 * position without animation. Otherwise it acts as a plain CollectionView.
 */
namespace CymeTec.Controls
{
    public class CollectionViewEx : CollectionView
    {
        /// <summary>
        /// Defaults to false, so auto-scrolling stays off until a binding or code turns it on. It
        /// is bound two-way.
        /// </summary>
        public static readonly BindableProperty ScrollToButtomProperty =
           BindableProperty.Create(nameof(ScrollToButtom), typeof(bool), typeof(CollectionViewEx), false, BindingMode.TwoWay);

        public bool ScrollToButtom
        {
            get => (bool)GetValue(ScrollToButtomProperty);
            set => SetValue(ScrollToButtomProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            if (ScrollToButtom)
            {
                Task.Delay(3000);
                // The scroll call is made on the main thread, where UI operations must run.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ScrollTo(child, position: ScrollToPosition.End, animate: false);
                });
            }
        }
    }
}
