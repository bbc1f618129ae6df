/*
 * Exchanges raw SIO packets with a camera over TCP port 65311, opening a new connection for every
 * SendData or ReceiveData call and closing it in finally. The constructor strips the port from a
 * host string and picks IPv4 or IPv6. Connect resolves the host and creates the socket, Send and
 * Receive lazily open the shared stream, and Disconnect closes the stream and then the socket.
 * Receive fills a 1024-byte buffer as two 512-byte slots, one per entry of srec, and ReceiveData
 * copies out the slot whose id matches the request.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using Angle.Network;


namespace Angle.Network
{
    /// <summary>
    /// TcpClientForSio
    /// </summary>
    public class TcpClientForSio
    {
        /// <summary>
        /// SIOコネクションを確立するポート６５３１１を使用する
        /// </summary>
        private const int SIO_PORT = 65311;

        //NetworkSio statusslotrecord size
        public const int SIO_RECEIVE_UNIT_SIZE = 512;

        /// <summary>
        /// TcpClient.ReceiveTimeout is in milliseconds, so this is 10,000,000 ms. It is applied
        /// after the socket connects.
        /// </summary>
        private const int RECEIVE_TIMEOUT = 1000 * 10000;

        /// <summary>
        /// client and stream are non-null only between Connect and Disconnect, and Connect refuses
        /// to run while client is still set.
        /// </summary>
        private TcpClient client = null;
        private NetworkStream stream = null;

        /// <summary>
        /// Set once by the constructor. The port part is dropped because Connect always uses
        /// SIO_PORT.
        /// </summary>
        private string hostname = string.Empty;
        private AddressFamily addressFamily = AddressFamily.InterNetwork;
        /// <summary>
        /// TcpClientForSio
        /// </summary>
        /// <param name="hostname">hostname</param>
        public TcpClientForSio( string hostname )
        {
            //パラメータで渡されてきたホスト名を解析して、[ コロンはポート指定で分解 ]、IPv6アドレスならばIPアドレスを[ ]で囲んで接続先のホスト名とする
            string host = hostname;

            //コロンで区切ったホスト名からコロンを削除する
            string[] array = host.Split(':');

            // Bracketed IPv6 with a port: "[fe80::1]:80" splits into four parts, and rejoining all
            // but the last with ':' gives "[fe80::1]". Removing the brackets leaves "fe80::1" with
            // the IPv6 family. These are the forms SetHostNameWithPortNumber builds.
            if (host.Contains("[") && host.Contains("]"))
            {
                host = (array.Length > 1) ? string.Join(":", array, 0, array.Length - 1) : hostname;
                host = host.Replace("[", "");
                host = host.Replace("]", "");
                addressFamily = AddressFamily.InterNetworkV6;
            }
            else// for ipv4
            {
                host = (array.Length > 1) ? string.Join(string.Empty, array, 0, array.Length - 1) : host;
            }

            this.hostname = host;
        }
        /// <summary>
        /// Create connection to camera server's port 65311 and wait to receive the status.
        /// </summary>
        /// <returns>Is connected</returns>
        public bool Connect()
        {
            try
            {
                // Returning false while client is set stops a second socket being opened over a
                // live one.
                if ((this.client != null) ||
                    (string.IsNullOrEmpty(this.hostname)))
                {
                    return false;
                }

                // The socket is created for the family chosen in the constructor, so the address
                // that follows must be of that family for the connect to succeed.
                this.client = new TcpClient(this.addressFamily);

                IPAddress ipAddress;
                IPHostEntry ipHostEntry;

                //引数で指定されたホスト名が、IPv6のIPアドレスなら、IPアドレスにしたものを接続先ホスト名とする
                try
                {
                    ipAddress = IPAddress.Parse(this.hostname);
                }
                catch (FormatException)
                {
                    //FormatException : ホスト名にIPアドレス形式でない時はドメイン名から、IPv6のIPアドレスを解決する
                    ipHostEntry = Dns.GetHostEntry(this.hostname);
                    // A name that is not a literal address is resolved through DNS, and the first
                    // address returned is used.
                    ipAddress = ipHostEntry.AddressList[0];
                }

                // The port always comes from SIO_PORT, never from the host string.
                IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, TcpClientForSio.SIO_PORT);
                this.client.Connect(ipEndPoint);

                this.client.ReceiveTimeout = TcpClientForSio.RECEIVE_TIMEOUT;
            }
            // SocketException : HTTPとpingはSocketExceptionをチェックするのみだが、TCPは稀にフリーズしてしまっており
            // 通信事態が出来本前提にしてしまいSocketExceptionを一種類しか確認していないと、
            // App内で無限ループしてしまう。今回のケースではFormatExceptionなども追加しないと、
            // TCPクライアントが（特にwindows環境において）フリーズすることが確認されたため、追加した。 
            catch (SocketException)//SocketException：例外を受けたら
            {                
                //SocketException:setupcheckを読み込み中にカメラをリブートすると、ここにくる
                if (this.client != null)
                {
                    this.client.Close();
                }
                this.client = null;   
                // エラーの場合
                return false;
            }            
            catch (Exception)//Exception:引数で渡したホスト名が不正
            {                
                // Any failure closes the socket and leaves client null so the next Connect can retry.
                if (this.client != null)
                {
                    this.client.Close();
                }
                this.client = null;      
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disconnect.
        /// </summary>
        /// <returns></returns>
        public bool Disconnect()
        {
            try
            {
                // The stream is closed and cleared even when no client is set, so Send and Receive
                // fetch a fresh stream after the next Connect.
                if (this.stream != null)
                {
                    this.stream.Close();
                    this.stream = null;
                }

                if ( this.client == null )
                {
                    // false means there was no socket to close.
                    return false;
                }
                else
                {
                    this.client.Close();
                }
            }
            catch ( SocketException exception )
            {
                return false;
            }
            catch ( Exception exception )
            {
                return false;
            }

            // client is cleared only after Close succeeds.
            this.client = null;

            return true;
        }

        /// <summary>
        /// Send.
        /// </summary>
        /// <param name="data">sending data byte[]</param>
        /// <returns>Is send</returns>
        private bool Send(byte[] data)
        {
            if (this.client == null)
            {
                return false;
            }

            if (this.stream == null)
            {
                // The stream is fetched once per connection and kept for later Send and Receive
                // calls until Disconnect clears it.
                this.stream = this.client.GetStream();
            }

            if (this.stream.CanWrite)
            {
                // The whole array is written in one call.
                this.stream.Write(data, 0, data.Length);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Receive.
        /// </summary>
        /// <param name="data">reference receive data</param>
        /// <param name="datasize">receive data size</param>
        /// <returns>Is receive</returns>
        private bool Receive(byte[] data, int datasize)
        {
            if (this.client == null)
            {
                return false;
            }

            if (this.stream == null)
            {
                this.stream = this.client.GetStream();
            }

            if (this.stream.CanRead)
            {
                //create receive buffer
                if (data == null)
                {
                    data = new byte[datasize];
                }

                // One 4-byte header is read per srec entry, in table order, and its first byte is
                // compared with that entry's sid. On a mismatch those bytes are discarded and the
                // next entry is tried.
                for (int i = 0; i < TcpClientForSio.srec.Length; i++)
                {
                    byte[] rdata = new byte[4];
                    int n = 0;

                    n = stream.Read(rdata, 0, rdata.Length);

                    //statusrecord data is arrived
                    if (TcpClientForSio.srec[i].sid == rdata[0])
                    {
                        // Bytes 2 and 3 hold the payload length big-endian, and the added 4 covers
                        // the header itself. For example 0x01 and 0x00 give 256 + 4 = 260 bytes.
                        int data_size = ((rdata[2] << 8) + rdata[3]) + 4;

                        //receive buffer is enough
                        System.Array.Copy(rdata, 0, data, TcpClientForSio.srec[i].dataIndex, n);

                        //continue to receive
                        int nRec = n;

                        do
                        {
                            // Each read lands right after the bytes already copied into the slot
                            // starting at dataIndex. The loop ends once data_size bytes are in or
                            // the stream returns 0.
                            int read = stream.Read(data, TcpClientForSio.srec[i].dataIndex + nRec, data_size - nRec);
                            if (read <= 0)
                            {
                                break;
                            }
                            nRec += read;
                        } while (nRec < data_size);
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Send all data.
        /// </summary>
        /// <param name="data">sending data byte[]</param>
        /// <returns>Is send</returns>
        //sendとreceiveでコネクション管理して通信を行うと、たまにカメラからまったく情報が来ないことがある。
        //コーディング的にはtcpClientForSioは１回の通信ごとにコネクションの開閉を行い、TcpClient stream wait.で、受信確認をしている。
        //が、paserからの獲得では出なかったが、システム情報取得ボタンを押したときにコネクションを確立できない場合があり、
        //システムインフォメーションの取得が完了しない問題が発生する。接続のたびにconnectDisconnectを行うことで修正
        public bool SendData(byte[] data)
        {
            try
            {
                bool ret = false;

                ret = Connect();
                if (ret == false)
                {
                    return false;
                }

                ret = Send(data);
                if (ret == false)
                {
                    return false;
                }
            }
            catch ( SocketException exception )
            {
                return false;
            }
            catch ( Exception exception )
            {
                return false;
            }
            finally
            {
                // Disconnect in finally closes the socket even when Connect or Send fails or
                // throws.
                Disconnect();
            }

            return true;
        }

        /// <summary>
        /// Receive all data.
        /// </summary>
        /// <param name="data">reference receive data</param>
        /// <param name="size">receive data size</param>
        /// <param name="dataId">receive data id</param>
        /// <returns>Is receive</returns>
        //SIO受信
        public bool ReceiveData(ref byte[] data, ref int size, uint dataId)
        {
            try
            {                
                bool ret = false;

                ret = Connect();
                if (ret == false)
                {
                    return false;
                }

                //sio tcp response length is 1024
                byte[] rdata = new byte[1024];

                // Receive fills slot 0 from offset 0 and slot 1 from offset 512 of this buffer.
                ret = Receive(rdata, rdata.Length);
                if (ret == false)
                {
                    return false;
                }

                //SIOパケットのヘッダSZ(2byte)にペイロード領域とヘッドヘッダの長さも含む。(0x10 + PL(長さ)) 
                int index = 0;
                int i;

                //D_0 ~ D_511, D_512 ~ D_1024
                //index 0 ~ 
                for (i = 0; i < 2; i++)
                {
                    // index is the running sum of dataIndex values: 0 for the first slot and 0x200
                    // (512) for the second, matching where Receive placed each packet.
                    index += TcpClientForSio.srec[i].dataIndex;
                    // Length is read the same way as in Receive. For dataId 0x81 the first slot is
                    // passed over and size comes from bytes 514 and 515.
                    size = ((rdata[index + 2] << 8) + rdata[index + 3]) + 4;

                    //found SIOパケット・ステータス is NOT 't', response raw data
                    if (TcpClientForSio.srec[i].sid == dataId)
                    {
                        // data must hold at least size bytes. If no slot's sid matches dataId,
                        // data is left untouched and size keeps the length read from the last slot
                        // checked.
                        System.Array.Copy(rdata, index, data, 0, size);

                        break;
                    }
                }
            }
            catch (SocketException exception)
            {                
                return false;
            }
            catch (Exception exception)
            {
                return false;
            }
            finally
            {
                //shut down stream
                Disconnect();
            }
            // true means the connection and receive succeeded, whether or not a slot matched
            // dataId.
            return true;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct StatusSlotRec
        {
            /// <summary>
            /// sid is matched against the first header byte of a packet, and dataIndex is the
            /// slot's offset in the 1024-byte receive buffer. The two slots are
            /// SIO_RECEIVE_UNIT_SIZE (512) bytes apart.
            /// </summary>
            public uint sid;
            public uint size;
            public int dataIndex;
        }

        /// <summary>
        /// Table order sets the order in which Receive reads packets and in which ReceiveData
        /// searches them.
        /// </summary>
        private static StatusSlotRec[] srec = new StatusSlotRec[]
        {
            new StatusSlotRec{sid = 0xF8, size = 0x00, dataIndex = 0x00},//10ms status //意味不明
            new StatusSlotRec{sid = 0x81, size = 0x00, dataIndex = 0x200},//character status ここになんかデータ入れないときもList更新かかるっぽい
        };
    }
}
