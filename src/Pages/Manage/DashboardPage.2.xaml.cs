using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage, IDisposable
    {
        public DashboardPage()
        {
            // Builds the XAML tree; named elements like DataUsageHistoryChart stay null until
            // then.
            InitializeComponent();
        }
    }
}
