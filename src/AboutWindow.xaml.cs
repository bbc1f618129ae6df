using System;
using System.Windows;
using System.Reflection;
using System.Diagnostics;
using Selnevel.Common.Tools;

namespace Angle 
{
    public partial class AboutWindow : Window
    {
        public AboutWindow() 
        {
            InitializeComponent();

            //テキストフォーマットモードの設定
            TextFormattingModeSetup.SetTextFormattingMode(this);
            
            //タスクバーに起動中AplをどのWindowを開いても表示されない様に設定
            this.ShowInTaskbar = false;

            //バージョン情報の取得
            FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        	//アイコン名,アプリ名,バージョン表記,copyright文字列の設定
            Control_Image_AppIcon.Source = System.Windows.Media.Imaging.BitmapFrame.Create(
              new System.Uri("pack://application:,,,/angle;component/Image/angle.ico"
              , UriKind.RelativeOrAbsolute));
            // FindResource throws if the key is absent from the application resources, so both
            // keys must exist before this dialog opens.
            Control_Label_ApplicationName.Content =  (string)Application.Current.FindResource("Other_ApplicationName");
            // For example, a header "Version" and a ProductVersion "1.2.0" produce "Version
            // 1.2.0".
            Control_Label_ApplicationVersion.Content = (string)Application.Current.FindResource("Other_ApplicationVersionHeader")  
              + " " + vInfo.ProductVersion;
            Control_Label_Copyright.Content = vInfo.LegalCopyright;
        }

        #region ボタンクリックイベントハンドラ

        private void Control_Button_OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns true.
            this.DialogResult = true;
        }
        #endregion
    }
}
