/*
 * Turns focus on the before or after timespan field of this compiled XAML modal into a named
 * MessagingService message, so other code can react to which field is being edited.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsToolkit;

namespace BrivoNex.Pages.Manage.Modals
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FiltersModalPage : ContentPage
	{
		public FiltersModalPage()
		{
			InitializeComponent();
		}

        void Handle_BeforeFocused(object sender, FocusEventArgs e)
        {
            _timespanChanged("Before");
		}

        void Handle_AfterFocused(object sender, FocusEventArgs e)
        {
            _timespanChanged("After");
        }

        void _timespanChanged(string type)
        {
            // Only an exact, case-sensitive "After" sends the after message; any other string,
            // including "Before", sends the before message.
            if (type.Equals("After"))
                MessagingService.Current.SendMessage("FiltersAfterTimespanChanged");
            else
                MessagingService.Current.SendMessage("FiltersBeforeTimespanChanged");
        }
	}
}
