/*
 * Content page whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BrivoNex.Pages.Protect
{
	public partial class ProtectPage : global::Xamarin.Forms.ContentPage
	{	
		public  ProtectPage ()
		{
			// Loads the XAML-declared layout into this page.
			this.InitializeComponent ();
		}
	}
}
