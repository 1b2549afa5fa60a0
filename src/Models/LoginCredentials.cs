/*
 * Holds an email and password pair and raises PropertyChanged only when either value actually
 * changes.
 */
using System;
using System.ComponentModel;

namespace BrivoNex.Models
{
	public class LoginCredentials : INotifyPropertyChanged
    {
		string email;
		string password;

		public string Email
		{
			get { return email; }
			set
			{
				// Ordinal comparison that treats two nulls as equal, so reassigning the same value
				// raises no event.
				if (string.Equals(email, value))
					return;

				email = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Email)));
			}
		}

		public string Password
		{
			get { return password;}
			set
			{
				if (string.Equals(password, value))
					return;

				password = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Password)));
			}
		}

		/// <summary>
		/// Keeps the event's backing field, and thus its subscribers, out of serialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}

    
}
