// Stands in for Syncfusion's badge view package, whose namespace a page imports without using a
// type of it: a plain content view that makes the namespace exist.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public class SfBadgeView : ContentView
    {
    }
}
