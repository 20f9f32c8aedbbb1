namespace CymeTec
{
    /// <summary>
    /// Ids de los recursos de Android que usan los servicios, como los genera el build de Android.
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int notification_icon = 0x7F080001;
            public const int splashlogo = 0x7F080002;
        }
    }
}
