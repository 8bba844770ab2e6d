using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Popups
{
    public static class BusyPopup
    {
        /// <summary>
        /// Make a popup holding a busy indicator. The caller shows it and closes it (IsOpen = false) when done
        /// </summary>
        /// <param name="staysOpen">Touching outside the popup does not close it</param>
        /// <param name="title">What the app is busy with</param>
        /// <param name="showHeader">Show the title in the popup's header, else under the indicator</param>
        /// <param name="showFooter">Show the popup's footer</param>
        /// <param name="animationType">Busy indicator animation</param>
        public static SfPopupLayout MakeBusyPopup(bool staysOpen, string title, bool showHeader = true, bool showFooter = false, AnimationTypes animationType = AnimationTypes.CircularMaterial)
        {
            // The title goes on the indicator only when the header is hidden, so it never shows
            // twice.
            SfBusyIndicator busyIndicator = new SfBusyIndicator
            {
                AnimationType = animationType,
                IsBusy = true,
                Title = showHeader ? "" : title
            };

            SfPopupLayout popupLayout = new SfPopupLayout { StaysOpen = staysOpen };
            popupLayout.PopupView.ShowHeader = showHeader;
            // Set even when the header is hidden, so the title is kept if ShowHeader is turned on
            // later.
            popupLayout.PopupView.HeaderTitle = title;
            popupLayout.PopupView.ShowFooter = showFooter;
            // The template always returns the same indicator instance.
            popupLayout.PopupView.ContentTemplate = new DataTemplate(() => busyIndicator);

            return popupLayout;
        }
    }
}
