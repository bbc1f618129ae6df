/*
 * Fills a list with the resource text of each message code from 1 up to, but not including, End.
 * When the button is clicked, it shows the selected message through the application's message box
 * so each one can be viewed.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Angle.Tools;

namespace Angle
{
    /// <summary>
    /// Interaction logic for MessageDebugWindow.xaml
    /// </summary>
    public partial class MessageDebugWindow : Window
    {
        public MessageDebugWindow()
        {
            InitializeComponent();

            // Insert code required on object creation below this point.
            this.ShowInTaskbar = false;

            // Code 0 is skipped, so list position i - 1 holds code i. The resource key is the enum
            // member's name.
            for (int i = 1; i < (int)AngleMessageManager.MessageCode.End; ++i)
            {
                this.Control_ListBox.Items.Add((string)Application.Current.FindResource(((AngleMessageManager.MessageCode)i).ToString()));
            }
        }

        /// <summary>
        /// Control_Buttonの押下イベント
        /// 選択中のメッセージボックスを表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen.
            if (this.Control_ListBox.SelectedIndex > -1)
            {
                // Adding 1 undoes the offset from the constructor's loop.
                AngleMessageManager.MessageCode messageCode = (AngleMessageManager.MessageCode)(this.Control_ListBox.SelectedIndex + 1);

                switch (messageCode)
                {
                    case AngleMessageManager.MessageCode.Error_Connection:
                    case AngleMessageManager.MessageCode.Error_Other:
                        ( ( App ) Application.Current ).MyMessageBox.Show( messageCode , "test" );
                        break;
                    case AngleMessageManager.MessageCode.Information_WaitCameraResponse:
                        ( ( App ) Application.Current ).MyMessageBox.ShowWaitCameraResponse();
                        // The wait dialog stays up for two seconds while this sleep blocks the UI
                        // thread, and is then closed.
                        Thread.Sleep(2000);
                        ( ( App ) Application.Current ).MyMessageBox.CloseWaitCameraResponse();
                        break;
                    default:
                        ( ( App ) Application.Current ).MyMessageBox.Show( messageCode );
                        break;
                }

            }
        }
    }
}
