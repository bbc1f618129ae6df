#region "using"
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Selnevel.Common.Tools;
using Angle.Network;
using Angle.Tools;
using Selnevel.Common.NetWork;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Text;
using Microsoft.Win32;
#endregion
namespace Angle
{
	/// <summary>
	/// Window processing class for camera selection
	/// </summary>
	public partial class SelectWindow : System.Windows.Window
	{
		/// <summary>
		/// Holds only a list that passed every check in AnalyseCsvFile; it is replaced as a whole,
		/// never edited in place, so ListView index and dataList index stay aligned.
		/// </summary>
		private List<CameraData> dataList = new List<CameraData>();
		private const string DELIMITER = ",";
		// Character string definition of connection type
		private const string CONNECTTYPE_NORMAL = "0";
		private const string CONNECTTYPE_SSL = "1";
		// Maximum number of cameras
		private const int MAX_CAMERA = 30;
		/// <summary>
		/// Camera connection delegate
		/// </summary>
		public delegate void ConnectCameraDelegate();

		/// <summary>
		/// Callback for window enumeration
		/// </summary>
		/// <param name="hWnd">Target window Handle</param>
		/// <param name="lParam">parameter</param>
		/// <returns>Nonzero to continue the enumeration, 0 to stop it</returns>
		private delegate int EnumerateWindowsCallback(IntPtr hWnd, int lParam);

		#region "Events"

		/// <summary>
		/// Camera connection event
		/// </summary>
		public ConnectCameraDelegate ConnectEvent;

		/// <summary>
		/// Camera disconnection event
		/// </summary>
		public MainWindow.DisconnectCameraDelegate1 DisconnectEvent;
		#endregion

		/// <summary>
		/// Constructor of selected window
		/// </summary>
		public SelectWindow()
		{
			InitializeComponent();
			//Set TextFormattingMode
			Selnevel.Common.Tools.TextFormattingModeSetup.SetTextFormattingMode(this);
			// Do not display in taskbar
			this.ShowInTaskbar = false;
		}

		/// <summary>
		/// Processing when a CSV file is specified
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_Button_ReadCameraList_Click(object sender, RoutedEventArgs e)
		{
			//Create file selection dialog
			OpenFileDialog dialog = new OpenFileDialog();
			//Set a filter for the file type and a default value for the extension
			dialog.Filter = (string)Application.Current.FindResource("Other_SelectWindow_FilterType");
			dialog.DefaultExt = "csv";
			// This is the process when a file is selected in the file selection dialog
			dialog.FileOk += new System.ComponentModel.CancelEventHandler(FileDialog_FileOk);
			bool? result = null;
			try
			{
				//Display file selection dialog
				result = dialog.ShowDialog();
			}
			catch
			{
				// ShowDialog threw, but the dialog may already be on screen; close any visible
				// window owned by this one before showing the warning.
				EnumWindows(new EnumerateWindowsCallback(EnumerateWindowsForOpenError), 0);
				((App)Application.Current).MyMessageBox.Show(Angle.Tools.AngleMessageManager.MessageCode.Warning_SpecificationFileFailedLoad);
				return;
			}
			if (result == true)
			{
				List<CameraData> tmpDataList = AnalyseCsvFile(dialog.FileName);
				if (tmpDataList == null)
				{
					//Show the error message for the file acquisition failure
					((App)Application.Current).MyMessageBox.Show(Angle.Tools.AngleMessageManager.MessageCode.Warning_SpecificationFileFailedLoad);
					return;
				}
				// Checked after parsing because AnalyseCsvFile can return up to MAX_CAMERA + 1
				// entries; exactly 30 is accepted.
				if (tmpDataList.Count > MAX_CAMERA)
				{
					//Show the error message when the maximum number of cameras is exceeded
					((App)Application.Current).MyMessageBox.Show(Angle.Tools.AngleMessageManager.MessageCode.Warning_SpecificationFileTooLarge);
					return;
				}

				//Assign to camera data member
				dataList = tmpDataList;
				//Clear display list
				Control_ListView_SelectCamera.Items.Clear();
				// Clear the contents of the detailed information display
				Control_Label_RegisterNameValue.Content = string.Empty;
				Control_Label_HostNameValue.Content = string.Empty;
				Control_Label_PortValue.Content = string.Empty;
				Control_Label_SSLValue.Content = string.Empty;
				for (int i = 0; i < dataList.Count; i++)
				{
					// Add camera data to display list
					Control_ListView_SelectCamera.Items.Add(dataList[i]);
				}
			}
		}
		/// <summary>
		/// Processing when a file is selected in the file selection screen
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void FileDialog_FileOk(object sender, CancelEventArgs e)
		{
			FileDialog dialog = sender as FileDialog;

			if (dialog != null)
			{
				// Paths of 260 characters or more are refused while the dialog is still open, so
				// the user can pick another file.
				if (dialog.FileName.Length >= 260)
				{
					if (sender is OpenFileDialog)
					{
						((App)Application.Current).MyMessageBox.Show(Angle.Tools.AngleMessageManager.MessageCode.Warning_SpecificationFileFailedLoad);
					}
					//Cancel the event here to prevent the dialog from closing
					e.Cancel = true;
				}
				return;
			}
		}

		/// <summary>
		/// Method to find and close the file dialog when opening it fails
		/// </summary>
		/// <param name="hWnd">Target window Handle</param>
		/// <param name="lParam">parameter</param>
		/// <returns>0 to stop the enumeration once the dialog has been closed, otherwise 1</returns>
		private int EnumerateWindowsForOpenError(IntPtr hWnd, int lParam)
		{
			if (IsWindowVisible(hWnd) != 0)
			{
				// Only a visible top-level window whose owner is this window is taken to be the
				// file dialog.
				if (GetParent(hWnd).Equals(new WindowInteropHelper(this).Handle))
				{
					//Since the file open dialog is a window associated with the SelectWindow window as a parent window, it retrieves hWnd of the VisibleWidow whose parent window is the SelectWindow window.
					//Since the hWnd retrieved here is hWnd of the file open dialog, close the file open dialog to cancel the file loading.
					const int WM_CLOSE = 16;
					// PostMessage queues the close instead of waiting for the dialog to handle it.
					PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
					// Returning 0 stops EnumWindows after the first match, so at most one window
					// is closed.
					return 0;
				}
			}
			return 1;
		}

		/// <summary>
		/// Method to enumerate loaded window
		/// </summary>
		/// <param name="hWnd">Target window Handle</param>
		/// <param name="lParam">parameter</param>
		/// <returns>Nonzero if successful, 0 otherwise</returns>
		[DllImport("user32", CharSet = CharSet.Auto)]
		static extern int EnumWindows(EnumerateWindowsCallback lpEnumFunc, int lParam);

		/// <summary>
		/// Whether the window indicated by hWnd is displayed
		/// </summary>
		/// <param name="hWnd">Target window Handle</param>
		/// <returns>Nonzero if parameter specified window is visible, zero otherwise</returns>
		[DllImport("user32", CharSet = CharSet.Auto)]
		static extern int IsWindowVisible(IntPtr hWnd);
		/// <summary>
		/// Method to get the parent window of the window
		/// </summary>
		/// <param name="hwnd">Target window Handle</param>
		/// <returns>Returns the parent window where the window has a parent window</returns>
		[DllImport("user32", CharSet = CharSet.Auto)]
		static extern IntPtr GetParent(IntPtr hwnd);
		/// <summary>
		/// Post a message to the message queue of the window
		/// </summary>
		/// <param name="hwnd">Target window Handle</param>
		/// <param name="msg">Message to be posted to the window procedure</param>
		/// <param name="wparam">Additional message specific</param>
		/// <param name="lparam">Additional message specific</param>
		/// <returns>If the function succeeds, the return value is nonzero</returns>
		[DllImport("user32", CharSet = CharSet.Auto)]
		static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		/// <summary>
		/// Analyze specified file and return camera data
		/// </summary>
		/// <param name="filePath">Full path of file to analyze</param>
		/// <returns>null if the analysis fails, otherwise the analysis result</returns>
		private List<CameraData> AnalyseCsvFile(string filePath)
		{
			List<CameraData> retDataList = new List<CameraData>();
			bool isError = false;
			try
			{
				// A first pass with a plain reader rejects an empty file (ReadLine returns null,
				// so Split throws) or an all-empty first line before TextFieldParser is used.
				using (StreamReader sr = new StreamReader(filePath, Encoding.Default))
				{
					//Column check at the beginning
					string firstLine = sr.ReadLine();
					// This split is a plain comma split with no quote handling; it is only used to
					// test for emptiness, while field parsing below uses TextFieldParser.
					string[] firstDataList = firstLine.Split(',');
					if (IsAllEmpty(firstDataList))
					{
						isError = true;
					}
				}
			}
			catch (Exception)
			{
				isError = true;
			}

			if (isError)
			{
				return null;
			}

			// Exceptions other than MalformedLineException (such as a read failure here) are not
			// caught in this method and go to the caller.
			using (TextFieldParser parser = new TextFieldParser(filePath, Encoding.Default))
			{
				try
				{
					//Specify delimited format
					parser.TextFieldType = FieldType.Delimited;
					//Set the delimiter
					parser.SetDelimiters(DELIMITER);
					//Number of columns
					int indexCount = Enum.GetValues(typeof(DataIndex)).Length;

					string[] row = null;
					row = parser.ReadFields();
					// Read from column after number of columns expected
					if (row != null)
					{
						//Count the non-empty columns beyond the expected number of columns
						for (int i = Enum.GetValues(typeof(DataIndex)).Length; i < row.Length; i++)
						{
							if (!string.IsNullOrEmpty(row[i]))
							{
								indexCount++;
							}
						}
					}

					//Check if the number of columns expected matches the number of acquired columns
					if (indexCount == Enum.GetValues(typeof(DataIndex)).Length)
					{
						// The loop allows MAX_CAMERA + 1 entries so that a 31st valid row is still
						// read and the caller can report the file as too large instead of silently
						// cutting it.
						for (int i = 0; i < MAX_CAMERA + 1; )
						{
							//Read one line to the end break
							if (parser.EndOfData)
							{
								break;
							}
							row = parser.ReadFields();
							//If the check of the read data is OK, the camera data is retained
							if (CheckData(row))
							{
								CameraData data = new CameraData();
								// Numbers start at 1 and count only accepted rows, so skipped
								// blank rows leave no gaps; e.g. rows data, blank, data give
								// CameraNo 1 and 2.
								data.CameraNo = ++i;
								data.RegisterName = row[(int)DataIndex.RegistName];
								data.UserName = row[(int)DataIndex.UserName];
								data.Password = row[(int)DataIndex.Password];
								// CheckData has already confirmed this field parses and is
								// accepted by IsConnectionType, so this parse cannot fail here.
								data.ConnectType = (ConnectionData.ConnectionType)int.Parse(row[(int)DataIndex.ConnectType]);
								// Set the entered host name and port number
								data.SetHostNameWithPortNumber(row[(int)DataIndex.HostName], row[(int)DataIndex.PortNo]);
								retDataList.Add(data);
								//The loop control variable i is incremented only when a camera is added, not in the for statement
							}
							//Skip the line if all column values are empty
							else if (IsAllEmpty(row))
							{
								continue;
							}
							//Acquisition failure if data format and data value are not correct
							else
							{
								// One bad line discards every camera read so far; the caller then
								// keeps its previous list untouched.
								retDataList = null;
								break;
							}
						}
					}
					else
					{
						//Acquisition failure if number of columns does not match
						retDataList = null;
					}
				}
				//Error processing at the time of illegal format.
				catch (MalformedLineException)
				{
					retDataList = null;
				}
			}
			return retDataList;
		}
		/// <summary>
		/// Check if all column values are empty
		/// </summary>
		/// <param name="row">Column data to check</param>
		/// <returns>true = all column values are empty</returns>
		private bool IsAllEmpty(string[] row)
		{
			bool ret = true;

			foreach (string value in row)
			{
				if (!string.IsNullOrEmpty(value))
				{
					//If even one value is entered, exit from the determination loop because it is determined that all column value is not empty
					ret = false;
					break;
				}
			}

			return ret;
		}
		/// <summary>
		/// Check if column value is correct
		/// </summary>
		/// <param name="row">Column data to check</param>
		/// <returns>true: Confirmation OK = no problem with column value, false: Confirmation NG = Some problem with column value</returns>
		private bool CheckData(string[] row)
		{
			bool ret = true;
			//Number of columns
			int indexCount = Enum.GetValues(typeof(DataIndex)).Length;
			// The length is checked first because every index below assumes exactly one field per
			// DataIndex value.
			if (row.Length != indexCount)
			{
				ret = false;
			}

			if (ret)
			{
				if (string.IsNullOrEmpty(row[(int)DataIndex.RegistName]) || !CheckConnectionDataValue.IsCameraName(row[(int)DataIndex.RegistName]))
				{
					ret = false;
				}
			}
			if (ret)
			{
				if (string.IsNullOrEmpty(row[(int)DataIndex.HostName]) || !CheckConnectionDataValue.IsHostName(row[(int)DataIndex.HostName]))
				{
					ret = false;
				}
			}
			if (ret)
			{
				if (string.IsNullOrEmpty(row[(int)DataIndex.PortNo]) || !CheckConnectionDataValue.IsPortNo(row[(int)DataIndex.PortNo]))
				{
					ret = false;
				}
			}
			if (ret)
			{
				if (string.IsNullOrEmpty(row[(int)DataIndex.UserName]) || !CheckConnectionDataValue.IsUserName(row[(int)DataIndex.UserName]))
				{
					ret = false;
				}
			}
			if (ret)
			{
				if (string.IsNullOrEmpty(row[(int)DataIndex.Password]) || !CheckConnectionDataValue.IsPassword(row[(int)DataIndex.Password]))
				{
					ret = false;
				}
			}
			if (ret)
			{
				if (string.IsNullOrEmpty(row[(int)DataIndex.ConnectType]))
				{
					ret = false;
				}
				else
				{
					//Check for numbers
					try
					{
						// int.Parse throws on non-numeric or out-of-range text; that is caught and
						// treated as an invalid row.
						ret = CheckConnectionDataValue.IsConnectionType(int.Parse(row[(int)DataIndex.ConnectType]));
					}
					catch (Exception)
					{
						ret = false;
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Processing when the selection of the list box to list the list is specified
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_ListView_SelectCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is used directly as an index into dataList, which relies on Items
			// being filled in the same order as dataList.
			if (Control_ListView_SelectCamera.SelectedIndex != -1 && dataList.Count != 0)
			{
				Control_Label_RegisterNameValue.Content = dataList[Control_ListView_SelectCamera.SelectedIndex].RegisterName;
				Control_Label_HostNameValue.Content = dataList[Control_ListView_SelectCamera.SelectedIndex].DisplayHostName;
				Control_Label_PortValue.Content = dataList[Control_ListView_SelectCamera.SelectedIndex].DisplayPortNumber;
				if (dataList[Control_ListView_SelectCamera.SelectedIndex].ConnectType == ConnectionData.ConnectionType.SSL)
				{
					Control_Label_SSLValue.Content = (string)Application.Current.FindResource("Other_SelectWindow_ConnectType_Use");
				}
				else
				{
					Control_Label_SSLValue.Content = (string)Application.Current.FindResource("Other_SelectWindow_ConnectType_NotUse");
				}
				Control_Button_Connect.IsEnabled = true;

				// Disable the select button when the last item is selected
				if (Control_ListView_SelectCamera.SelectedIndex == dataList.Count - 1)
				{
					Control_Button_SelectNext.IsEnabled = false;
				}
				else
				{
					Control_Button_SelectNext.IsEnabled = true;
				}
			}
			else
			{
				Control_Label_RegisterNameValue.Content = string.Empty;
				Control_Label_HostNameValue.Content = string.Empty;
				Control_Label_PortValue.Content = string.Empty;
				Control_Label_SSLValue.Content = string.Empty;
				Control_Button_SelectNext.IsEnabled = false;
				Control_Button_Connect.IsEnabled = false;
			}
		}

		/// <summary>
		/// Camera connect process
		/// </summary>
		private void ConnectCamera()
		{
			// If nothing is selected, no process
			if (Control_ListView_SelectCamera.SelectedIndex > -1 && dataList.Count != 0)
			{
				// Return control to ANGLE
				((App)Application.Current).MainWindow.Focus();

				// Terminate the camera connection processing in preparation for new camera connection
				DisconnectEvent();

				if (((App)Application.Current).MyMessageBox.Show(Angle.Tools.AngleMessageManager.MessageCode.Information_StartCameraAngleSetting) == MessageBoxResult.Yes)
				{
					//Create Camera Access Class
					((App)Application.Current).WVHttpMan = new Network.WVHttp.WVHttpManagerForAngle(dataList[Control_ListView_SelectCamera.SelectedIndex]);

					// Raise a camera connection event
					ConnectEvent();
				}

				// Brings this window back to the front after the message box and MainWindow have
				// taken focus.
				Activate();
			}
		}
		/// <summary>
		/// Processing when the Camera Connect button is pressed
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_Button_Connect_Click(object sender, RoutedEventArgs e)
		{
			ConnectCamera();
		}
		/// <summary>
		/// Processing when the select button is pressed
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_Button_SelectNext_Click(object sender, RoutedEventArgs e)
		{
			if (Control_ListView_SelectCamera.SelectedIndex != Control_ListView_SelectCamera.Items.Count - 1)
			{
				if (dataList.Count != 0)
				{
					Control_ListView_SelectCamera.SelectedIndex += 1;
					Control_ListView_SelectCamera.ScrollIntoView(Control_ListView_SelectCamera.Items[Control_ListView_SelectCamera.SelectedIndex]);

					// Determine whether to automatically establish a connection depending on whether there is a connection when connection is established
					if (((App)Application.Current).WVHttpMan != null)
					{
						ConnectCamera();
					}
				}
			}
		}

		/// <summary>
		/// Processing when the mouse is double clicked on the camera list
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Control_ListView_SelectCamera_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (sender is ListView)
			{
				//Determine if it is an item
				if (ItemsControl.ContainerFromElement(Control_ListView_SelectCamera, e.OriginalSource as DependencyObject) is ListViewItem)
				{
					ConnectCamera();
				}
			}
		}

		/// <summary>
		/// Processing when this window is closed 
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event information</param>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			//Do not process if it is NULL (when calling on the designer etc.)
			if (Application.Current != null && ((App)Application.Current).MainWindow != null)
			{
				((App)Application.Current).MainWindow.Focus();
			}
			// Closing only hides the window; cancelling keeps the instance and its loaded list for
			// the next time it is shown.
			Hide();
			e.Cancel = true;
		}

		/// <summary>
		/// Data list management data storage class
		/// </summary>
		private class CameraData : ConnectionDataForAngle
		{
			public string RegisterName { get; set; }
			public int CameraNo { get; set; }
		}

		/// <summary>
		/// Definition of data list correspondence table
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32")]
		private enum DataIndex : int
		{
			/// <summary>
			/// Values are field positions in each CSV row; their count also sets the expected
			/// column count, so adding a member changes the accepted file format.
			/// </summary>
			RegistName = 0,
			HostName = 1,
			PortNo = 2,
			UserName = 3,
			Password = 4,
			ConnectType = 5
		}
	}
}
