/*
 * Lets the user choose how a connected device handles focus between day and night (no control, One
 * Shot AF, or compensation for a chosen light type) and writes that choice over an SIO link.
 * InitializeSetting must run first: it builds the CGI client from the app's current connection,
 * starts the SIO server, and has GetCurrentSettings read the current mode from page 81 into the
 * mode and light fields, which SetControlStatus then shows in the controls. The save buttons copy
 * the UI choice back into those same fields and run SetCurrentSettings on a BackgroundWorker; it
 * sends length-prefixed commands built by CommandStringToBytes through SendSioCommand. When the
 * save finishes the dialog closes, passing the result to the SaveDaynightFocusSetting callback on
 * some models, and closing disconnects the TCP client and stops the SIO server in the background.
 * The app's China-spec and M-series flags decide which controls are shown and which reply bytes
 * are read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel; 
using System.Net;
using System.Threading;
using Selnevel.Common.Tools;


namespace Angle
{
    public partial class DayNightFocusWindow : System.Windows.Window
    {
        /// <summary>
        /// Maximum number of start or stop attempts for the SIO server; only an HTTP 500 reply or a
        /// false result leads to another attempt.
        /// </summary>
        private const int sioStartStopRetryLimit = 10;
        /// <summary>
        /// Maximum number of complete read or write sequences in GetCurrentSettings and
        /// SetCurrentSettings; a failed step restarts the sequence from its first command.
        /// </summary>
        private const int sioRWRetryLimit = 5;
        /// <summary>
        /// Page addresses passed to ReceiveData. SendSioCommand also compares the first byte of a
        /// page-81 reply with this value to confirm the reply is for that page.
        /// </summary>
        private const uint PAGE_81_STATUS_ADDRESS = 0x81;
        private const uint PAGE_F8_STATUS_ADDRESS = 0xF8;
        /// <summary>
        /// Byte index 16 in the page-81 reply, where the mode or light value is read. Models that
        /// are neither China-spec nor M-series read it 4 bytes later, at index 20.
        /// </summary>
        private const uint COMPENSATION_MODE_OFFSET = 0x10;
        private const uint COMPENSATION_VALUE_OFFSET = 0x10;
        /// <summary>
        /// Hex command strings. Each is turned into a length-prefixed byte array by
        /// CommandStringToBytes just before it is sent.
        /// </summary>
        private const string CMD_STR_F7_STATUS_DELETE = "8401f700";
        private const string CMD_STR_F7_STATUS_VALIDATE = "8401f701";
        private const string CMD_STR_F8_STATUS_VALIDATE = "8401f801";
        private const string CMD_STR_81_STATUS_VALIDATE = "84018101";
        private const string CMD_STR_81_STATUS_INVALIDATE = "84018100";
        private const string CMD_STR_MEMORY_PAGE_ON = "80080710";
        //for M series:dn_focus_control_value
        private const string CMD_STR_DISPLAY_DN_FOCUS_VALUE = "8010E0101402";
        /// <summary>
        /// SetCurrentSettings appends four hex digits of the compensation value to this write
        /// command, and sends it only on M-series models.
        /// </summary>
        private const string CMD_STR_WRITE_DN_FOCUS_VALUE = "8010E1101402";
        //for otherModel:dn_focus_control_mode
        private const string CMD_STR_DISPLAY_DN_FOCUS_MODE = "8010E000E701";
        /// <summary>
        /// SetCurrentSettings appends two hex digits to this write command: the mode, or the light
        /// index when the mode is ForLight. It is sent on every model.
        /// </summary>
        private const string CMD_STR_WRITE_DN_FOCUS_MODE = "8010E100E701";
        private const string CMD_STR_ADJUST_PAGE_ON = "80080706";
        /// <summary>
        /// Turns a zoom position and light type into a compensation value. Used only when the mode
        /// being saved is ForLight.
        /// </summary>
        private Angle.Tools.DayNightFocusCompensation converter = new Angle.Tools.DayNightFocusCompensation();
        /// <summary>
        /// Mode and light shared between the UI thread and the save worker. GetCurrentSettings
        /// fills them, the click handlers overwrite them, and SetCurrentSettings writes them to the
        /// device.
        /// </summary>
        private Angle.Tools.DayNightFocusCompensation.DayNightFocusMode currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.NotControl;
        private Angle.Tools.DayNightFocusCompensation.DayNightFocusLight currentDayNightFocusLight = Tools.DayNightFocusCompensation.DayNightFocusLight.None;

        /// <summary>
        /// Starts at Int32.MinValue. Each save attempt sets it, either from the converter or to
        /// DEFAULT_COMPENSATION_VALUE, before it is written or passed to the callback.
        /// </summary>
        private int compensationValue = Int32.MinValue; 
            

        public delegate void SaveDaynightFocusSettingDelegate(bool isOneShotAF, int compensationValue);
        /// <summary>
        /// Invoked after a successful save, and only on models that are neither China-spec nor
        /// M-series. It receives whether One Shot AF was chosen and the computed compensation
        /// value.
        /// </summary>
        public SaveDaynightFocusSettingDelegate SaveDaynightFocusSetting = null;
        /// <summary>
        /// Set by the save worker to the result of SetCurrentSettings, so the owner can read it
        /// after the dialog closes.
        /// </summary>
        public bool IsSaveSioSucceed = false;
        private Angle.Network.ControlCgiBin controlCgiBin; 
        /// <summary>
        /// Created by GetCurrentSettings for each attempt, or by SetCurrentSettings if it is still
        /// null. Window_Closing disconnects it and sets it back to null.
        /// </summary>
        private Angle.Network.TcpClientForSio sioClient = null;
        //生成backgroundWorker时产生的参数
        protected System.ComponentModel.BackgroundWorker backgroundWorker_save;
        /// <summary>
        /// Runs StopSioServer off the UI thread once the window is closing, so the close itself is
        /// not held up by the retries.
        /// </summary>
        protected System.ComponentModel.BackgroundWorker backgroundWorker_stop;
        public DayNightFocusWindow()
        {
            // Fills the light list and chooses which controls to show. The current mode is not
            // shown until SetControlStatus is called.
            this.InitializeComponent();
            TextFormattingModeSetup.SetTextFormattingMode(this);
            this.ShowInTaskbar = false;

            //一个项目特定的镜头控制模式只有以下几种模式，所以在界面上做show hide的处理。
            this.Control_ComboBox_LightList.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_LightList_SelectLight" , Content = (string)this.FindResource("Other_SelectLight")});
            this.Control_ComboBox_LightList.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_LightList_Fluorescent", Content = (string)this.FindResource("Other_Fluorescent") });
            this.Control_ComboBox_LightList.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_LightList_Halogen", Content = (string)this.FindResource("Other_Halogen") });
            this.Control_ComboBox_LightList.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_LightList_Infrared_740", Content = (string)this.FindResource("Other_Infrared_740") });
            this.Control_ComboBox_LightList.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_LightList_Infrared_850", Content = (string)this.FindResource("Other_Infrared_850") });
            this.Control_ComboBox_LightList.Items.Add(new ComboBoxItem() { Name = "Control_ComboBoxItem_LightList_Infrared_940", Content = (string)this.FindResource("Other_Infrared_940") });
            // Index 0 is the placeholder. While "compensation for light" is checked and index 0 is
            // selected, SetSaveSettingButtonStatus keeps both save buttons disabled.
            this.Control_ComboBox_LightList.SelectedIndex = 0; //默认都选中第一个。
            //模式选择。
            if ((!((App)System.Windows.Application.Current).IsChinaSpecVersion && ((App)System.Windows.Application.Current).IsMSeries) || ((App)System.Windows.Application.Current).IsChinaSpecVersion)
            {
                this.Control_RadioButton_OneShotAF.Visibility = Visibility.Hidden;
                this.Control_StackPanel_SaveButton.Visibility = Visibility.Visible;
                this.Control_StackPanel_Save.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Control_RadioButton_OneShotAF.Visibility = Visibility.Visible;
                this.Control_StackPanel_SaveButton.Visibility = Visibility.Hidden;
                this.Control_StackPanel_Save.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns false if there is no HTTP manager, if the SIO server cannot be started, or if
        /// the current settings cannot be read. controlCgiBin is set only when the HTTP manager
        /// exists, and Window_Closing checks for it before stopping the server.
        /// </summary>
        public bool InitializeSetting()
        {
            bool isSucceed = false;
            if (((App)System.Windows.Application.Current).WVHttpMan != null)
            {
                this.controlCgiBin = new Angle.Network.ControlCgiBin(
                    ((App)System.Windows.Application.Current).WVHttpMan.CurrentConnectionData);

                if (!this.StartSioServer())
                {
                    return isSucceed;
                }
                
                // Gives the server 200 ms after starting before the first SIO command goes out.
                Thread.Sleep(200);

                if (!this.GetCurrentSettings())
                {
                    return isSucceed;
                }

                isSucceed = true;
            }

            return isSucceed;
        }

        /// <summary>
        /// Calls StartSioSync up to 10 times. A false return moves straight to the next attempt. An
        /// HTTP 500 reply waits 200 ms and then retries. Any other exception ends the loop, so the
        /// method returns false.
        /// </summary>
        private bool StartSioServer()
        {
            bool isSucceed = false;

            for (int i = 0; i < sioStartStopRetryLimit; ++i)
            {
                try
                {
                    if (controlCgiBin.StartSioSync())
                    {
                        isSucceed = true;
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Only a WebException that carries an HTTP response has a status code to
                    // check. Every other failure falls through to the break below.
                    if (e is WebException
                        && ((WebException)e).Response is HttpWebResponse)
                    {
                        var statusCode
                            = ((HttpWebResponse)((WebException)e).Response).StatusCode;

                        switch (statusCode)
                        {
                            case HttpStatusCode.InternalServerError:
                                {
                                    // wait a moment, then retry
                                    Thread.Sleep(200);

                                    continue;
                                }
                            default:
                                break;
                        }
                    }

                    break;
                }
            }

            return isSucceed;
        }

        /// <summary>
        /// Stops the SIO server with the same retry rules as StartSioServer: up to 10 attempts,
        /// retrying on a false result or on HTTP 500 after a 200 ms pause.
        /// </summary>
        private bool StopSioServer()
        {
            bool isSucceed = false;

            for (int i = 0; i < sioStartStopRetryLimit; ++i)
            {
                try
                {
                    if (controlCgiBin.StopSioSync())
                    {
                        isSucceed = true;
                        break;
                    }
                }
                catch (Exception e)
                {
                    if (e is WebException
                        && ((WebException)e).Response is HttpWebResponse)
                    {
                        var statusCode
                            = ((HttpWebResponse)((WebException)e).Response).StatusCode;

                        switch (statusCode)
                        {
                            case HttpStatusCode.InternalServerError:
                                {
                                    // wait a moment, then retry
                                    Thread.Sleep(200);

                                    continue;
                                }
                            default:
                                break;
                        }
                    }

                    break;
                }
            }

            return isSucceed;
        }

        /// <summary>
        /// Reads the current mode from the device. Each attempt opens a new TCP client, then sends,
        /// in order: F7 delete, F8 validate, page-81 validate, memory page on, and display mode. It
        /// then reads the page-81 reply and finally restores page 81 and F7. Any failed command
        /// starts the next of up to 5 attempts. An exception ends the read and returns false.
        /// </summary>
        private bool GetCurrentSettings()
        {
            bool isSucceed = false;

            if (((App)System.Windows.Application.Current).WVHttpMan == null)
            {
                return isSucceed;
            }

            try
            {
                var connectionData = ((App)System.Windows.Application.Current).WVHttpMan.CurrentConnectionData;

                for (int i = 0; i < sioRWRetryLimit; ++i)
                {
                    bool isSioOneCommandSuccessed = false;
            
                    // Overwrites any client from an earlier attempt. The client left here is the
                    // one SetCurrentSettings reuses, because it only creates a new client when the
                    // field is null.
                    this.sioClient = new Network.TcpClientForSio(connectionData.HostName);
                    //F7属性を削除する。
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_F7_STATUS_DELETE));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }
                    //アドレス8401F801XXXXのF8属性を有効にする。
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_F8_STATUS_VALIDATE));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }
                    //ページ81の情報を発信するに有効にする。
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_81_STATUS_VALIDATE));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }       
                    //仮想メモリーモードをオン。
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_MEMORY_PAGE_ON));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }
                    //アドレス8010E000E701: nightFocusモード値
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_DISPLAY_DN_FOCUS_MODE));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }
                                    
                    // The buffer size is a fixed receive unit. ReceiveData may update dataLen, but
                    // the offsets read below are fixed indexes into the buffer.
                    byte[] sioData = new byte[Network.TcpClientForSio.SIO_RECEIVE_UNIT_SIZE];
                    int dataLen = sioData.Length;
                    isSioOneCommandSuccessed = this.sioClient.ReceiveData(ref sioData, ref dataLen, PAGE_81_STATUS_ADDRESS);

                    // If the page-81 read fails, the restore commands below are skipped and the
                    // loop moves on to the next attempt.
                    if (isSioOneCommandSuccessed)
                    {
                        if (((App)System.Windows.Application.Current).IsChinaSpecVersion) //for chine spec machine.
                        {
                            // On China-spec models a nonzero byte at index 16 is the light value
                            // itself. For example, 2 gives ForLight with light value 2, and 0
                            // leaves NotControl and None.
                            int dayNightFocusMode = sioData[COMPENSATION_MODE_OFFSET];
                            this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.NotControl; //初期化
                            this.currentDayNightFocusLight = Tools.DayNightFocusCompensation.DayNightFocusLight.None;
                            if (dayNightFocusMode != 0)
                            {
                                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight;
                                this.currentDayNightFocusLight = (Tools.DayNightFocusCompensation.DayNightFocusLight)dayNightFocusMode;
                            }
                        }
                        else //上面的些地区を除き。
                        {
                            //M以外の補正モード読み出しはオフセットが+4する
                            uint compensation_mode_offset = COMPENSATION_MODE_OFFSET;
                            // On models that are neither China-spec nor M-series the byte is read
                            // at index 20 instead of index 16.
                            if (!((App)System.Windows.Application.Current).IsMSeries)
                            {
                                compensation_mode_offset += 4;
                            }
                            int dayNightFocusMode = sioData[compensation_mode_offset];
                            this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.NotControl; //初期化
                            this.currentDayNightFocusLight = Tools.DayNightFocusCompensation.DayNightFocusLight.None;
                            // The app-level One Shot AF flag takes priority over the byte read
                            // from the device: when it is set, the light stays None whatever the
                            // byte holds.
                            if (((App)System.Windows.Application.Current).IsDaynightOneShotAF)
                            {
                                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.OneShotAF;
                            }
                            else if (dayNightFocusMode != 0)
                            {
                                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight;
                                this.currentDayNightFocusLight = (Tools.DayNightFocusCompensation.DayNightFocusLight)dayNightFocusMode;
                            }
                        }//end of else //上面的些地区を除き。
                        

                        //ページ81の情報を発信するに無効にする。
                        isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_81_STATUS_INVALIDATE));//戻し処理
                        if (!isSioOneCommandSuccessed)
                        {
                            continue;
                        } 
                        //アドレス8401F701XXXXのF7属性を有効にする。
                        isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_F7_STATUS_VALIDATE));
                        if (!isSioOneCommandSuccessed)
                        {
                            continue;
                        } 
                        isSucceed = true;
                        break;
                    }
                }
                
            }
            catch (Exception se)
            { 
                // do nothing
            }

            return isSucceed;
        }

        /// <summary>
        /// Writes the current mode and light, running on the save worker thread. Each attempt
        /// repeats the F7, F8 and page-81 setup; for ForLight it also reads the zoom from page F8
        /// and computes the compensation value. It writes that value on M-series models, then
        /// writes the mode on every model, then restores page 81 and F7. Up to 5 attempts are made,
        /// and an exception returns false.
        /// </summary>
        private bool SetCurrentSettings()
        {
            bool isSucceed = false;
            if (((App)System.Windows.Application.Current).WVHttpMan == null)
            {
                return isSucceed;
            }

            try
            {
                var connectionData = ((App)System.Windows.Application.Current).WVHttpMan.CurrentConnectionData;
                // Creates and connects a client only if GetCurrentSettings has not already left
                // one in the field.
                if (this.sioClient == null)
                {
                    this.sioClient = new Network.TcpClientForSio(connectionData.HostName);
                    this.sioClient.Connect();
                }

                for (int i = 0; i < sioRWRetryLimit; ++i)
                {
                    bool isSioOneCommandSuccessed = false;
                    
                    //「補正のためのライト」の場合はまずZoom,Lightから補正値を計算する。
                    //One Shot AFの場合は補正値を出荷値にする。
                    //F7属性を削除する。
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_F7_STATUS_DELETE));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }
                    //アドレス8401F801XXXXのF8属性を有効にする。
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_F8_STATUS_VALIDATE));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }
                    //ページ81の情報を発信するに有効にする。
                    isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_81_STATUS_VALIDATE));
                    if (!isSioOneCommandSuccessed)
                    {
                        continue;
                    }
                    //計算Zoom、LightをF8の焦点値に入れる
                    //仮想メモリーモードをオン : 8008 0710 XXXX
                    if (this.currentDayNightFocusMode == Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight)
                    {
                        //get compensation value.
                        isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_MEMORY_PAGE_ON));
                        if (!isSioOneCommandSuccessed)
                        {
                            continue;
                        }
                        byte[] sioData = new byte[Network.TcpClientForSio.SIO_RECEIVE_UNIT_SIZE];
                        int dataLen = sioData.Length;
                        isSioOneCommandSuccessed = this.sioClient.ReceiveData(ref sioData, ref dataLen, PAGE_F8_STATUS_ADDRESS);
                        // Zoom is the big-endian 16-bit value in bytes 18 and 19 of the F8 reply.
                        // For example, bytes 0x01 and 0x2C give 1 × 256 + 44 = 300.
                        int zoomValue = (sioData[18] * 256) + sioData[19];
                        if (!isSioOneCommandSuccessed)
                        {
                            continue;
                        } 
                        // If the converter cannot map this zoom and light pair, the default
                        // compensation value is used and the attempt carries on.
                        isSioOneCommandSuccessed = converter.ZoomAndLightToValue((uint)zoomValue, this.currentDayNightFocusLight, ref this.compensationValue);
                        if (!isSioOneCommandSuccessed)
                        {
                            this.compensationValue = Tools.DayNightFocusCompensation.DEFAULT_COMPENSATION_VALUE;
                        }
                    }
                    else
                    {
                        this.compensationValue = Tools.DayNightFocusCompensation.DEFAULT_COMPENSATION_VALUE;
                    }

                    // The outer condition is true for China-spec or M-series models, but the inner
                    // check narrows it so only M-series models write the compensation value.
                    if ((!((App)System.Windows.Application.Current).IsChinaSpecVersion && ((App)System.Windows.Application.Current).IsMSeries) || ((App)System.Windows.Application.Current).IsChinaSpecVersion)
                    {
                        //For M serial，补正値を設定する。
                        if (((App)System.Windows.Application.Current).IsMSeries)
                        {
                            // Truncated to 16 bits and formatted as four hex digits, so negative
                            // values appear in two's complement. For example, -5 becomes "FFFB"
                            // and the command becomes "8010E1101402FFFB".
                            short compensationValue = (short)this.compensationValue;
                            string hex_compensationValue = string.Format("{0:X4}", compensationValue);
                            byte[] commandMValueSet = CommandStringToBytes(CMD_STR_WRITE_DN_FOCUS_VALUE + hex_compensationValue);
                            isSioOneCommandSuccessed = SendSioCommand(commandMValueSet, true);
                            if (!isSioOneCommandSuccessed)
                            {
                                continue;
                            }
                        }
                    }
                    
                    // Two hex digits of the mode value. In ForLight mode the light value is sent
                    // instead; for example, light 4 appends "04".
                    string hex_currentDayNightFocusMode = string.Format("{0:X2}", (int)currentDayNightFocusMode);
                    if (this.currentDayNightFocusMode == Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight)
                    {
                       hex_currentDayNightFocusMode = string.Format("{0:X2}", (int)currentDayNightFocusLight);
                    }
                    //一切地区。補正モード、補正光種類を設定する。
                    byte[] commandValue = CommandStringToBytes(CMD_STR_WRITE_DN_FOCUS_MODE + hex_currentDayNightFocusMode);
                    // Written with verification. If it fails, no restore commands are sent and the
                    // loop simply runs the next attempt.
                    isSioOneCommandSuccessed = SendSioCommand(commandValue, true);
                    if (isSioOneCommandSuccessed)
                    {
                        //ページ81の情報を発信するに無効にする。
                        isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_81_STATUS_INVALIDATE));//戻し処理
                        if (!isSioOneCommandSuccessed)
                        {
                            continue;
                        }
                        //アドレス8401F701XXXXのF7属性を有効にする。
                        isSioOneCommandSuccessed = SendSioCommand(CommandStringToBytes(CMD_STR_F7_STATUS_VALIDATE));//戻し処理
                        if (!isSioOneCommandSuccessed)
                        {
                            continue;
                        }
                        isSucceed = true;
                        break;
                    }
                } 
            }
            catch (Exception se)
            {
                // do nothing
            }

            return isSucceed;
        }

        /// <summary>
        /// Sends one command and always waits 200 ms afterwards. With isNeedVerify set, it also
        /// sends the adjust-page command, waits another 200 ms, reads page 81, and returns false if
        /// the read fails or the first reply byte is not the page-81 address.
        /// </summary>
        private bool SendSioCommand(byte[] command, bool isNeedVerify = false) //default:bool isNeedVerify = false--默认参数
        {
            bool isSucceed = false; //状態値初期化
            isSucceed = sioClient.SendData(command);//コマンド送信
            if (!isSucceed)
            {
                return false;
            }
            //コマンド送信完了
            //待つ200ms
            Thread.Sleep(200);

            if (isNeedVerify)
            {
                //SIO返回数据校验 发送 80080706XXXX命令 返回数据检证
                isSucceed = sioClient.SendData(CommandStringToBytes(CMD_STR_ADJUST_PAGE_ON));
                if (!isSucceed)
                {
                    return false;
                }
                //待つ200ms
                Thread.Sleep(200);

                byte[] PageData = new byte[Network.TcpClientForSio.SIO_RECEIVE_UNIT_SIZE];
                int dataLen = PageData.Length;
                isSucceed = sioClient.ReceiveData(ref PageData, ref dataLen, DayNightFocusWindow.PAGE_81_STATUS_ADDRESS);//81のページの返信データ
                if (!isSucceed)
                {
                    return false;//获取数据失败了
                }
                if (PageData[0] != PAGE_81_STATUS_ADDRESS)
                {
                    return false;
                }
                // command[0] is the length prefix, so command[3] is the third command byte. For
                // "8010E100E701…" that is 0xE1. It is compared with reply byte 4 on China-spec and
                // M-series models, and with reply byte 8 on the other models, each followed by the
                // value 2.
                uint sendDataPage = command[3];
                uint sendDataMode = 2;
                if (!((App)System.Windows.Application.Current).IsChinaSpecVersion)
                {
                    if (((App)System.Windows.Application.Current).IsMSeries)
                    {
                        if (PageData[4] == sendDataPage && PageData[5] == sendDataMode)
                        {
                            isSucceed = true;
                        }
                    }//end of if
                    else
                    {
                        if (PageData[8] == sendDataPage && PageData[9] == sendDataMode)
                        {
                            isSucceed = true;
                        }
                    }
                }
                else
                {
                    if (PageData[4] == sendDataPage && PageData[5] == sendDataMode)
                    {
                        isSucceed = true;
                    }
                }
            }
            else
            {
                isSucceed = true;
            }
            return isSucceed;
        }

        /// <summary>
        /// Turns a hex string into bytes, with a leading byte that holds the byte count. For
        /// example, "0aff" becomes { 2, 0x0A, 0xFF }. A string of odd length returns null, and a
        /// character that is not hex makes Convert.ToByte throw.
        /// </summary>
        private byte[] CommandStringToBytes(string command)
        {
            string cmd = command.ToUpper();
            if (cmd.Length % 2 != 0)
            {
                return null;
            }
            // One extra slot is made for the count byte, which is why data bytes are stored
            // starting at index 1.
            byte[] bytes = new byte[cmd.Length / 2 + 1]; //存放数组初始化。（数据个数+1）决定数组大小。
            bytes[0] = (byte)(cmd.Length / 2);//第一个byte的值为（数组大小減1）
            for (int i = 1; i < cmd.Length; i = i + 2)
            {
                // i walks the odd string positions 1, 3, 5 and so on, so each Substring reads the
                // two characters starting at i - 1. For i = 3 that is characters 2 and 3, stored
                // in bytes[2].
                bytes[(i - 1) / 2 + 1] = Convert.ToByte(cmd.Substring((i - 1), 2), 16);
            }
            return bytes;
        }
        /// <summary>
        /// Save setting button
        /// </summary>
        private void Control_Button_SaveSetting_Click(object sender, RoutedEventArgs e)
        {
            // Disables the whole window while saving, so Window_Closing refuses to close until the
            // worker has set DialogResult.
            this.IsEnabled = false; 
                // This handler has no One Shot AF branch. If that choice is checked, the mode
                // stays as Control_RadioButton_ControlMode_Click last set it.
                if (this.Control_RadioButton_NotControl.IsChecked.HasValue
                   && ((bool)this.Control_RadioButton_NotControl.IsChecked))
                {
                    this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.NotControl;
                }
                else if (this.Control_RadioButton_CompensationForLight.IsChecked.HasValue
                   && ((bool)this.Control_RadioButton_CompensationForLight.IsChecked))
                {
                    this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight;
                    // The light comes from the list index. The save button is only enabled when
                    // the index is not 0, so the placeholder is never saved from this path.
                    this.currentDayNightFocusLight = (Tools.DayNightFocusCompensation.DayNightFocusLight)this.Control_ComboBox_LightList.SelectedIndex;
                }
            this.backgroundWorker_save = new System.ComponentModel.BackgroundWorker();//创建保存worker
            this.backgroundWorker_save.WorkerSupportsCancellation = true;//允许取消
            this.backgroundWorker_save.DoWork += new DoWorkEventHandler(this.DNSSaveWorker);//创建处理
            this.backgroundWorker_save.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.DNSSaveWorkerCompleted);//创建完成时
            this.backgroundWorker_save.RunWorkerAsync();
        }
        /// <summary>
        /// Save button
        /// 设定任何受日夜控制的模式
        /// </summary>
        private void Control_Button_Save_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
           
            if (this.Control_RadioButton_NotControl.IsChecked.HasValue
               && ((bool)this.Control_RadioButton_NotControl.IsChecked))
            {
                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.NotControl;
            }
            else if (this.Control_RadioButton_OneShotAF.IsChecked.HasValue
              && ((bool)this.Control_RadioButton_OneShotAF.IsChecked)
              && !((App)System.Windows.Application.Current).IsChinaSpecVersion)
            {
                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.OneShotAF;
            }
            else if (this.Control_RadioButton_CompensationForLight.IsChecked.HasValue
               && ((bool)this.Control_RadioButton_CompensationForLight.IsChecked))
            {
                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight;
                this.currentDayNightFocusLight = (Tools.DayNightFocusCompensation.DayNightFocusLight)this.Control_ComboBox_LightList.SelectedIndex;
            }

            // A new worker is created for each click. The disabled window prevents a second click
            // while one is running.
            this.backgroundWorker_save = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker_save.WorkerSupportsCancellation = true;
            this.backgroundWorker_save.DoWork += new DoWorkEventHandler(this.DNSSaveWorker);
            this.backgroundWorker_save.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.DNSSaveWorkerCompleted);
            this.backgroundWorker_save.RunWorkerAsync();
        }
        /// <summary>
        /// Runs SetCurrentSettings on a worker thread. An exception is swallowed, in which case
        /// Result stays unset.
        /// </summary>
        private void DNSSaveWorker(object sender, DoWorkEventArgs args)
        {
            try
            {
                //保存SIO设定
                this.IsSaveSioSucceed = this.SetCurrentSettings();
                args.Result = this.IsSaveSioSucceed;
            }
            catch (Exception e)
            {
                // no op
            }
        }
        /// <summary>
        /// Runs when the save worker finishes. A failed save still closes the dialog with
        /// DialogResult true, but it skips the callback. A cancelled run leaves the window open and
        /// disabled.
        /// </summary>
        private void DNSSaveWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                return; //用户取消掉任务。
            }
            else if(false == (bool)args.Result)
            {
                // DialogResult is set before Close so that Window_Closing, seeing the window still
                // disabled, allows the close.
                DialogResult = true;
                this.Close();
                return;
            }
            // Only models that are neither China-spec nor M-series receive the callback, and only
            // when the owner has assigned one.
            if (!((App)System.Windows.Application.Current).IsChinaSpecVersion)
            {
                if (this.SaveDaynightFocusSetting != null
                    && !((App)System.Windows.Application.Current).IsMSeries)
                {
                    this.SaveDaynightFocusSetting(this.currentDayNightFocusMode
                                == Tools.DayNightFocusCompensation.DayNightFocusMode.OneShotAF,
                                this.compensationValue);
                }
            }
            //result = true  … 成功
            DialogResult = true;
            this.Close(); //閉じる。
        }

        /// <summary>
        /// 绑定对应的日夜控制模式
        /// </summary>
        private void Control_RadioButton_ControlMode_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the mode field in step with the checked choice, and enables the light list
            // only for "compensation for light".
            if (this.Control_RadioButton_NotControl.IsChecked.HasValue
                 && ((bool)this.Control_RadioButton_NotControl.IsChecked))
            {
                this.Control_StackPanel_LightList.IsEnabled = false;
                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.NotControl;
            }
            else if (this.Control_RadioButton_OneShotAF.IsChecked.HasValue
              && ((bool)this.Control_RadioButton_OneShotAF.IsChecked)
              && !((App)System.Windows.Application.Current).IsChinaSpecVersion)
            {
                this.Control_StackPanel_LightList.IsEnabled = false;
                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.OneShotAF;
            }
            else if (this.Control_RadioButton_CompensationForLight.IsChecked.HasValue
              && ((bool)this.Control_RadioButton_CompensationForLight.IsChecked))
            {
                this.Control_StackPanel_LightList.IsEnabled = true;
                // Moving to ForLight from another mode resets the list to the placeholder, which
                // disables saving until a light is chosen. Clicking ForLight again keeps the
                // current choice.
                if (this.currentDayNightFocusMode != Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight)
                {
                    this.Control_ComboBox_LightList.SelectedIndex = 0;
                }
                this.currentDayNightFocusMode = Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight;
            }
            
            this.SetSaveSettingButtonStatus();
        }
        /// <summary>
        /// 「光の種類」下拉菜单项下的新选择项
        /// </summary>
        private void Control_ComboBox_LightList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-checks the save buttons, because choosing the placeholder while in ForLight has
            // to disable them.
            this.SetSaveSettingButtonStatus();
        }
        /// <summary>
        /// 初始化日夜・フォーカス菜单项 界面与内部的一致性设置。
        /// </summary>
        public void SetControlStatus() 
        {
            //選択状態
            if (this.currentDayNightFocusMode == Tools.DayNightFocusCompensation.DayNightFocusMode.NotControl)
            {
                this.Control_RadioButton_NotControl.IsChecked = true;
                this.Control_ComboBox_LightList.SelectedIndex = 0;//一切地区。初期化時，默认都为第一个main项目。
            }
            //菜单中的OneShot只出现在other机型
            else if (this.currentDayNightFocusMode == Tools.DayNightFocusCompensation.DayNightFocusMode.OneShotAF
                && !((App)System.Windows.Application.Current).IsChinaSpecVersion)
            {
                this.Control_RadioButton_OneShotAF.IsChecked = true;
                this.Control_ComboBox_LightList.SelectedIndex = 0; //选main项目
            }
            else if (this.currentDayNightFocusMode == Tools.DayNightFocusCompensation.DayNightFocusMode.ForLight)
            {
                this.Control_RadioButton_CompensationForLight.IsChecked = true;
                // The light value is used directly as the list index, mirroring the cast used when
                // saving.
                this.Control_ComboBox_LightList.SelectedIndex = (int)this.currentDayNightFocusLight; //选对应项
            }

            //lightsection初始化
            if (!(this.Control_RadioButton_CompensationForLight.IsChecked ?? false))
            {
                this.Control_StackPanel_LightList.IsEnabled = false;
            }
            else
            {
                this.Control_StackPanel_LightList.IsEnabled = true;
            }

            //保存设定按钮的有效性判定。「ForLight」で光未選択的場合，按鈕はグレイアウト
            this.SetSaveSettingButtonStatus();
        }

        /// <summary>
        /// Check Button control status.
        /// 按钮控制状态。
        /// </summary>
        private void SetSaveSettingButtonStatus()
        {
            // Both save buttons are handled together, so the rule is the same whichever save panel
            // is visible. They are disabled only when "compensation for light" is checked and the
            // placeholder is selected.
            if (this.Control_RadioButton_CompensationForLight.IsChecked ?? false )
            {
                if (this.Control_ComboBox_LightList.SelectedIndex == 0)
                {
                    this.Control_Button_SaveSetting.IsEnabled = false;
                    this.Control_Button_Save.IsEnabled = false;
                }
                else
                {
                    this.Control_Button_SaveSetting.IsEnabled = true;
                    this.Control_Button_Save.IsEnabled = true;
                }
            }
            else
            {
                this.Control_Button_SaveSetting.IsEnabled = true;
                this.Control_Button_Save.IsEnabled = true;
            }
        }

        /// <summary>
        /// While a save is running (the window is disabled), closing is cancelled unless
        /// DialogResult is already true. Otherwise the handler disconnects the TCP client and stops
        /// the SIO server on a worker.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {        
            if (!this.IsEnabled)
            {
                //保存处理中，不允许关闭窗口。               
                if ((null == this.DialogResult) || (false == (bool)this.DialogResult))
                {
                    e.Cancel = true;//设置正常的返回以避免没有必要的关闭。
                    return;
                }
            }
            //关闭tcp连接
            try
            {
                if (this.sioClient != null)
                {
                    // Errors from Disconnect are ignored so that the close and the server stop
                    // below still go ahead.
                    this.sioClient.Disconnect();
                    this.sioClient = null;
                }
            }
            catch (System.Exception se)
            {
                // no op
            }
            //关闭sio服务器
            if (null != this.controlCgiBin)
            {
                //创建stop worker
                this.backgroundWorker_stop = new System.ComponentModel.BackgroundWorker();
                this.backgroundWorker_stop.WorkerSupportsCancellation = true;
                this.backgroundWorker_stop.DoWork += new DoWorkEventHandler(this.DNSStopWorker);
                this.backgroundWorker_stop.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs StopSioServer with its retries on a worker thread and stores the outcome as the
        /// worker's result.
        /// </summary>
        private void DNSStopWorker(object sender, DoWorkEventArgs args)
        {
            bool isSucceed = this.StopSioServer();
            args.Result = isSucceed;
        }
    }
}
