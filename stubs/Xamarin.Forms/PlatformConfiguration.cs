// Stand-in for Xamarin.Forms (not served here), headless, written for Launchpad GALVADOR: the iOS page setting
// a XAML file names (kept, no effect on Android).
namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific;

public static class Page
{
    public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page));

    public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
}
