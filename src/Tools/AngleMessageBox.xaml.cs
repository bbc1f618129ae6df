#region "using"
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Interop;
#endregion

namespace Angle.Tools
{
	/// <summary>
	/// Window processing class for error message display
	/// </summary>
	public partial class AngleMessageBox : Window
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AngleMessageBox()
		{
			InitializeComponent();
			// Taskbar is not displayed
			this.ShowInTaskbar = false;
		}

		#region "Common message display process"

		/// <summary>
		/// Display the error message
		/// </summary>
		/// <param name="msgResourceKey">Error message's resource's key。</param>
		/// <param name="errorInfo">Error message's thrown exception description</param>
		/// <param name="button">Button type been buttonized。</param>
		/// <returns>Error message dialog's return result。</returns>
		public MessageBoxResult Show(string msgResourceKey, string errorInfo, MessageBoxButton button)
		{
			// None is returned only if something throws below, since every other path sets OK, Yes
			// or No.
			MessageBoxResult result = MessageBoxResult.None;
			try
			{
				// Icon selection by the type of the message
				if (msgResourceKey.StartsWith("Error"))
				{
					this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Error.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				}
				else if (msgResourceKey.StartsWith("Warning"))
				{
					this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Warning.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				}
				else if (msgResourceKey.StartsWith("Information"))
				{
					this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				}
				
				// Place a message on the error message display
				//Replaced NewLine with \n because it displays the character code "&#x0d;&#x0a;" when SRID notation is displayed altogether by two characters by newline code.
				Control_TextBlock_Message.Text = string.Format((string)Application.Current.FindResource(msgResourceKey), "\n");

				// When outputting exception information, process control is given to display it
				if (!string.IsNullOrEmpty(errorInfo))
				{
					//Large size dialog for exception information output
					Control_StackPanel_AngleMessageBox.Width = Control_TextBox_Exception.Width + Control_StackPanel_Options.Margin.Left + Control_StackPanel_Options.Margin.Right;
					//Break line of message
					Control_TextBlock_Message.TextWrapping = TextWrapping.Wrap;

					// Put exception information in text box
					this.Control_TextBox_Exception.Text = errorInfo;

					//Exception information output process
					this.Control_StackPanel_Options.Visibility = Visibility.Visible;
					this.Control_Button_ShowException.Visibility = Visibility.Visible;
					// OK and Yes- right alignment of No button
					this.Control_StackPanel_ButtonGroup.HorizontalAlignment = HorizontalAlignment.Right;
				}

				//case of button which has only OK
				//case of button which has Yes and No
				if (button == MessageBoxButton.OK)
				{
					this.Control_Button_OK.Visibility = Visibility.Visible;
				}
				else
				{
					this.Control_Button_Yes.Visibility = Visibility.Visible;
					this.Control_Button_No.Visibility = Visibility.Visible;
				}

				// When there is a created message dialog, set the owner window and display location centering on the owner window
				this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
				// The owner is set only when MainWindow is loaded, because a window that has not
				// been shown cannot be an owner; otherwise the dialog centres on the screen.
				if (Application.Current != null && ((App)Application.Current).MainWindow is MainWindow && ((App)Application.Current).MainWindow.IsLoaded)
				{
					this.Owner = ((App)Application.Current).MainWindow;
					//Change the display location centered on the owner window
					this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				}

				//Judgment and output of the display result of dialog
				ShowDialog();
				// With OK only, closing by any means counts as OK.
				if (button == MessageBoxButton.OK)
				{
					result = MessageBoxResult.OK;
				}
				else
				{
					// Closing with the title bar button leaves DialogResult false, which counts as
					// No.
					if (this.DialogResult != null && this.DialogResult.Value == true)
					{
						result = MessageBoxResult.Yes;
					}
					else
					{
						result = MessageBoxResult.No;
					}
				}
			}
			catch
			{ }

			return result;
		}
		#endregion

		#region "Common message display processing with check box"

		/// <summary>
		/// Display the message of the specified ID
		/// </summary>
		/// <param name="msgResourceKey">Error message the resource key</param>
		/// <param name="button">Button to take</param>
		/// <param name="isDisplay">Set to false when the check box is checked</param>
		/// <returns>Error message dialog return result</returns>
		public MessageBoxResult ShowCheckBox(string msgResourceKey, MessageBoxButton button, ref bool isDisplay)
		{
			MessageBoxResult result = MessageBoxResult.None;
			try
			{
				// Place a message on the error message display
				//Replaced NewLine with\n because it displays the character code "&#x0d;&#x0a;" when SRID notation is displayed altogether by two characters by newline code.)
				this.Control_TextBlock_Message.Text = string.Format((string)Application.Current.FindResource(msgResourceKey),"\n");
				// Icon display
				this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

				// Adjust the start margin to the message
				this.Control_CheckBox_NotDisplayed.Margin = new Thickness(
					this.Control_StackPanel_MessageGroup.Margin.Left + this.Control_Image_Icon.Source.Width + this.Control_Image_Icon.Margin.Left + this.Control_Image_Icon.Margin.Right,
					this.Control_CheckBox_NotDisplayed.Margin.Top,
					this.Control_CheckBox_NotDisplayed.Margin.Right,
					this.Control_CheckBox_NotDisplayed.Margin.Bottom);

				// Display check box
				this.Control_StackPanel_Options.Visibility = Visibility.Visible;
				this.Control_CheckBox_NotDisplayed.Visibility = Visibility.Visible;


				// Button adjustment
				if (button == MessageBoxButton.OK)
				{
					this.Control_Button_OK.Visibility = Visibility.Visible;
				}
				else
				{
					this.Control_Button_Yes.Visibility = Visibility.Visible;
					this.Control_Button_No.Visibility = Visibility.Visible;
				}

				// When there is a created message dialog, set the owner window and display location centering on the owner window
				// As in Show, only a loaded MainWindow can be the owner.
				if (Application.Current != null && ((App)Application.Current).MainWindow is MainWindow && ((App)Application.Current).MainWindow.IsLoaded)
				{
					this.Owner = ((App)Application.Current).MainWindow;
					this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				}

				//Judgment and output of the display result of dialog
				ShowDialog();
				// isDisplay is only ever set to false here, never back to true, so callers keep a
				// suppression once made.
				if (this.Control_CheckBox_NotDisplayed.IsChecked != null && this.Control_CheckBox_NotDisplayed.IsChecked.Value == true)
				{
					isDisplay = false;
				}

				if (button == MessageBoxButton.OK)
				{
					result = MessageBoxResult.OK;
				}
				else
				{
					if (this.DialogResult != null && this.DialogResult.Value == true)
					{
						result = MessageBoxResult.Yes;
					}
					else
					{
						result = MessageBoxResult.No;
					}
				}
			}
			catch
			{ }

			return result;
		}
		#endregion

		#region "Common message display processing(Non-Modal-OK button nonpreparation)"

		/// <summary>
		/// Display the message of the specified ID and don't arrange the OK button
		/// </summary>
		/// <param name="msgResourceKey">Error message's resource's key</param>
		public void ShowNoButton(string msgResourceKey)
		{
			try
			{
				// Place a message on the error message display
				this.Control_TextBlock_Message.Text = (string)Application.Current.FindResource(msgResourceKey);
				// Display icon
				this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

				//Without frame
				this.WindowStyle = System.Windows.WindowStyle.None;

				//Set the display position and owner window. Owner window is the ANGLEWindow
				if (Application.Current != null && ((App)Application.Current).MainWindow is MainWindow && ((App)Application.Current).MainWindow.IsLoaded)
				{
					this.Owner = ((App)Application.Current).MainWindow;
					this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				}

				//Display as non-modal
				Show();
			}
			catch
			{ }
		}
		#endregion

		#region "Common method"

		/// <summary>
		/// Display the exception detail
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_Button_ShowException_Click(object sender, RoutedEventArgs e)
		{
			//Exception information dialog display
			this.Control_TextBox_Exception.Visibility = Visibility.Visible;
			// Disabled after one click because the details cannot be hidden again.
			Control_Button_ShowException.IsEnabled = false;
		}

		/// <summary>
		///Close the dialog when the OK button is pressed
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
		{
			//This closed dialog
			this.Close();
		}

		/// <summary>
		/// Return the return value of TRUE to the calling source when the Yes button is pressed
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_Button_Yes_Click(object sender, RoutedEventArgs e)
		{
			//Setting DialogResult closes the dialog
			this.DialogResult = true;
		}

		/// <summary>
		/// Return the return value of FALSE to the calling source when the No button is pressed
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_Button_No_Click(object sender, RoutedEventArgs e)
		{
			//Setting DialogResult closes the dialog
			this.DialogResult = false;
		}

		#endregion
	}
}
