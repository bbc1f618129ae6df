/*
 * Asks for camera connection settings and, when confirmed, installs them as the application's
 * shared HTTP manager. The constructor prefills host, port, user name and the SSL box from values
 * read through RegistryControl; the password is never prefilled. Ticking or clearing SSL resets
 * the port to the matching default. On OK, GetConnectionData validates the fields and either
 * returns filled data or shows a warning and returns null. Only a Yes to the confirmation replaces
 * App.WVHttpMan and closes the dialog with true. Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;
using Angle.Network;
using Angle.Network.WVHttp;
using Angle.Tools;

namespace Angle
{
	/// <summary>
	/// Interaction logic for ConnectWindow.xaml
	/// </summary>
	public partial class ConnectWindow : Window
	{
		//コンストラクタ
		public ConnectWindow()
		{
			this.InitializeComponent();

            // テキストフォーマットモードの設定
            TextFormattingModeSetup.SetTextFormattingMode(this);
            
            //タスクバーに起動中AplをどのWindowを開いても表示されない様に設定
            this.ShowInTaskbar = false;

            //外部ファイルから接続に使用する情報の取得
            string hostName, port, userName;
            ConnectionData.ConnectionType connType;
            RegistryControl.GetConnectionData(out hostName, out port, out userName, out connType);

            //取得した情報から、UIの設定値を決定
            Control_TextBox_HostName.Text = hostName;
            Control_TextBox_PortNumber.Text = port;
            Control_TextBox_AdminUserName.Text = userName;

            // Any other stored connection type leaves the checkbox as declared in the XAML.
            if (connType == ConnectionData.ConnectionType.SSL)
            {
                this.Control_CheckBox_UseSSL.IsChecked = true;
            }
		}

        #region ボタンクリックイベントハンドラ
                
        private void Control_Button_OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Null means validation failed and the warning was already shown, so the dialog stays
            // open for correction.
            ConnectionDataForAngle connectData = this.GetConnectionData();
            if (connectData != null)
            {
                // Any answer other than Yes leaves the window open and the existing WVHttpMan
                // unchanged.
                if (((App)(Application.Current)).MyMessageBox.Show(
                    AngleMessageManager.MessageCode.Information_StartCameraAngleSetting) == MessageBoxResult.Yes)
                {
                    ((App)(Application.Current)).WVHttpMan = new WVHttpManagerForAngle(connectData);
                    ((App)(Application.Current)).WVHttpMan.IsSaveRegistry = true;
                    // The new manager is stored before DialogResult closes the window, so the
                    // caller sees it as soon as ShowDialog returns.
                    this.DialogResult = true;
                }
            }
        }
        private void Control_Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes without touching WVHttpMan, so the caller keeps any previous connection.
            this.DialogResult = false;
        }

        #endregion


        /// <summary>
        /// SSLチェックボックスクリック時の処理
        /// </summary>
        private void Control_CheckBox_UseSSL_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is nullable, and the indeterminate state counts as unchecked. Either
            // branch overwrites any port the user typed.
            if ((this.Control_CheckBox_UseSSL.IsChecked ?? false) == true)
            {
                //ポート番号に443
                this.Control_TextBox_PortNumber.Text = CheckConnectionDataValue.NORMAL_SSL_PORT_NO.ToString();
            }
            else
            {
                //ポート番号に80
                this.Control_TextBox_PortNumber.Text = CheckConnectionDataValue.NORMAL_PORT_NO.ToString();
            }
        }

        /// <summary>
        /// 設定された情報を返すメソッド
        /// </summary>
        /// <returns>接続に使用する情報。設定が不正な場合はnull</returns>
        private ConnectionDataForAngle GetConnectionData()
        {
            //戻り値用変数
            ConnectionDataForAngle data = null;

            //ダイアログ表示時に表示するメッセージコードを格納する変数
            AngleMessageManager.MessageCode mesCode = AngleMessageManager.MessageCode.None;

            //入力チェックフラフ
            bool isNoError = true;

            //ホスト名, ポート番号のチェック
            string hostname = this.Control_TextBox_HostName.Text;
            if (string.IsNullOrEmpty(hostname))
            {
                mesCode = AngleMessageManager.MessageCode.Warning_SpecifiedHostName;
                isNoError = false;
            }

            string portNo = this.Control_TextBox_PortNumber.Text;
            // Each later check runs only while isNoError is still true, so only the first failing
            // field is reported. For example, an empty host and an empty password show only the
            // host warning.
            if (isNoError == true)
            {
                // The port must be non-empty and accepted by CheckConnectionDataValue.IsPortNo.
                if (string.IsNullOrEmpty(portNo) || !CheckConnectionDataValue.IsPortNo(portNo))
                {
                    mesCode = AngleMessageManager.MessageCode.Warning_SpecifiedPortNumber;
                    isNoError = false;
                };
            }

            //ユーザー名, パスワードのチェック
            string name = this.Control_TextBox_AdminUserName.Text;
            if (isNoError == true)
            {
                if (string.IsNullOrEmpty(name))
                {
                    mesCode = AngleMessageManager.MessageCode.Warning_SpecifiedUserName;
                    isNoError = false;
                };
            }

            string password = this.Control_PasswordBox_AdminPassword.Password;
            if (isNoError == true)
            {
                if (string.IsNullOrEmpty(password))
                {
                    mesCode = AngleMessageManager.MessageCode.Warning_SpecifiedPassword;
                    isNoError = false;
                };
            }

            // On failure the else branch shows the single stored warning code and data stays null.
            if (isNoError == true)
            {
                data = new ConnectionDataForAngle();
                // The validated port string is joined to the host by SetHostNameWithPortNumber
                // rather than stored separately.
                data.SetHostNameWithPortNumber(hostname, portNo);
                data.UserName = name;
                data.Password = password;

                // The connection type follows the checkbox at the moment OK is pressed,
                // independent of the port. For example, SSL ticked with port 8080 gives an SSL
                // connection on 8080.
                if ((this.Control_CheckBox_UseSSL.IsChecked ?? false) == true)
                {
                    data.ConnectType = ConnectionData.ConnectionType.SSL;
                }
                else
                {
                    data.ConnectType = ConnectionData.ConnectionType.HTTP;
                }
            }
            else
            {
                ((App)(Application.Current)).MyMessageBox.Show(mesCode);
            }

            return data;
        }
    }
}
