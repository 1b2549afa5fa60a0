/*
 * A Xamarin.Forms list cell that exposes two bindable string values, Name and IsSelected, so a
 * data template can bind to them. Each setter stores a new value only when it differs ordinally
 * from the current one, and then raises PropertyChanged for that property.
 */
using System;
using Xamarin.Forms;

namespace BrivoNex.CustomClasses.Ingress
{
    public class ChoiceViewCell : ViewCell
    {
        public static readonly BindableProperty NameProperty =
        BindableProperty.Create("Name", typeof(string), typeof(ChoiceViewCell), "");
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set
            {
                if (!string.Equals(Name, value, StringComparison.Ordinal))
                {
                    SetValue(NameProperty, value);
                    OnPropertyChanged("Name");
                }
            }
        }

        public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create("IsSelected", typeof(string), typeof(ChoiceViewCell), "");
        /// <summary>
        /// IsSelected holds text, not a bool, and its default is an empty string.
        /// </summary>
        public string IsSelected {
            get { return (string)GetValue(IsSelectedProperty); }
            set
            {
                if (!string.Equals(IsSelected, value, StringComparison.Ordinal))
                {
                    SetValue(IsSelectedProperty, value);
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
