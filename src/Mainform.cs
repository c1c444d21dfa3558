/*
 * Sends a hex image built from an Excel configuration table to an MCU, either over a serial port
 * using a framed protocol or over CAN through CanTpWork. btn_load_Click derives configVersion from
 * the table's file name, runs a batch step on a working copy and fills rtb_SendData with the
 * image. btn_start_Click copies the UI values into fields and runs bw_DoWork or bw_DoWorkCAN on a
 * BackgroundWorker. Each worker sends the version, requests a download to learn the maximum block
 * size, sends counted 36 blocks and ends with an XOR checksum under 37; success sets result, which
 * bw_RunWorkerCompleted shows as PASS or FAIL. Workers reach the UI only through ProgessBarShow
 * and InsertMsg, and btn_can's colour serves as the CAN connection state.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using TBoxEthernetPro.USBCANLib;
using TBoxEthernetPro.USBCANLib.Common;
using CanTp;

namespace CANEthernet_Flash_Tool
{
    public partial class mainForm : Form
    {
        #region 变量初始化
        /// <summary>
        /// Form width and height captured at load; on resize the current size is divided by these
        /// to get the scale factors.
        /// </summary>
        float X = 0, Y = 0;
        /// <summary>
        /// McuCom, SendData and begin are copied from the controls on the UI thread in
        /// btn_start_Click, so the worker reads these fields and not the controls: the COM port
        /// name, the image as hex text and the 8-character start address.
        /// </summary>
        string McuCom = string.Empty;
        string SendData = string.Empty;
        string begin = string.Empty;
        /// <summary>
        /// Set to the raw tb_ver text on every edit, then replaced by two uppercase hex digits when
        /// a table loads.
        /// </summary>
        public static string protocolVersion = "00";
        /// <summary>
        /// Seconds counted by timer1 during a run, reset to 0 at each start.
        /// </summary>
        int elapsedSeconds = 0;
        /// <summary>
        /// Set to true by a worker only after the final checksum step succeeds, and read on the UI
        /// thread in bw_RunWorkerCompleted.
        /// </summary>
        bool result = false;
        /// <summary>
        /// Created anew in each serial run and closed in that run's finally block.
        /// </summary>
        SerialPort sp = null;
        /// <summary>
        /// Lowercase hex text, without separators, of every byte received since the last clear;
        /// sp_DataReceived appends to it and it is cleared before each serial request.
        /// </summary>
        string StrReceiveData = string.Empty;
        /// <summary>
        /// Guards the appends and clears of StrReceiveData, which run on the serial event thread
        /// and the worker thread.
        /// </summary>
        readonly object ReceiveLock = new object();

        /// <summary>
        /// Negative reply codes. The third byte of a reply that starts with 7F is looked up here by
        /// value to log a name, and a code not listed logs no name.
        /// </summary>
        private enum ErrorCode
        {
            NRC_SUCCESS = 0x00,
            NRC_SERVICE_NOT_SUPPORTED = 0x11,
            NRC_SUB_FUNCTION_NOT_SUPPORTED = 0x12,
            NRC_INCORRECT_LENGTH_OR_FORMAT = 0x13,
            NRC_CONDITIONS_NOT_CORRECT = 0x22,
            NRC_REQUEST_OUT_OF_RANGE = 0x31,
            NRC_SECURITY_ACCESS_DENIED = 0x33,
            NRC_INVALID_KEY = 0x35,
            NRC_TOO_MANY_ATTEMPS = 0x36,
            NRC_TIME_DELAY_NOT_EXPIRED = 0x37,
            NRC_WRONG_BLOCK_SEQUENCE_COUNT = 0x73,
            NRC_RESPONSE_PENDING = 0x78,
        }
        /// <summary>
        /// CAN通讯类
        /// </summary>
        private CanTpWork canTpWork;

        /// <summary>
        /// error is filled through ref by every CanTpWork call and shared by all CAN steps;
        /// receivedata holds the last matching reply, or null when none arrived.
        /// </summary>
        string error = "";
        string receivedata = "";

        /// <summary>
        /// configVersion is the first 16 characters of the table's file name as hex text, sent to
        /// the device before the image; fileName is that name without its extension.
        /// </summary>
        string configVersion = "";
        string fileName = "";
        #endregion

        public mainForm()
        {
            InitializeComponent();
        }

        #region 开始烧写
        private void btn_start_Click(object sender, EventArgs e)
        {
            try
            {
                // Serial mode needs a COM port; CAN mode does not use cb_mcu.
                if (cb_mode.Text == "serial port" && cb_mcu.Text == string.Empty)
                {
                    throw new Exception("请选择MCU串口");
                }

                // The start address must be exactly 8 characters, which tb_begin_KeyPress limits
                // to 0-9 and a-f, so it forms the 4 address bytes of the download request.
                if (tb_begin.Text.Length != 8)
                {
                    throw new Exception("请输入正确的4字节烧写位置");
                }

                // btn_can's colour is the connection flag set by btn_can_Click; red means no CAN
                // device is open.
                if (cb_mode.Text == "CAN" && btn_can.ForeColor == Color.Red)
                {
                    throw new Exception("Please connect the CAN device.");
                }

                // Worker threads must not touch controls, so the values they need are copied here
                // first.
                McuCom = cb_mcu.Text;
                SendData = rtb_SendData.Text;
                begin = tb_begin.Text;
                elapsedSeconds = 0;
                result = false;
                ProgessBarShow(0);
                lb_result.Text = lb_time.Text = rtb_log.Text = string.Empty;
                // These controls stay disabled until bw_RunWorkerCompleted re-enables them, so the
                // inputs cannot change mid-run and a second run cannot start.
                btn_load.Enabled = btn_start.Enabled = tb_begin.Enabled = cb_mcu.Enabled  = false ;
                timer1.Start();
                BackgroundWorker bw = new BackgroundWorker();
                if (cb_mode.Text == "serial port")
                    bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                else
                {
                    // In CAN mode the connect button and baud-rate box are locked too, because
                    // changing the baud rate closes and reopens the device.
                    btn_can.Enabled = cb_canbaudrate.Enabled = false;
                    bw.DoWork += new DoWorkEventHandler(bw_DoWorkCAN);
                }
                // The worker is created here on the UI thread, so RunWorkerCompleted also runs on
                // the UI thread and may set controls directly.
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                btn_start.Enabled = true;
                InsertMsg(ex.Message, LogLevel.Error);
            }
        }
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Both workers catch their own exceptions, so result alone decides between PASS and
            // FAIL.
            timer1.Stop();
            btn_can.Enabled = cb_canbaudrate.Enabled = true;
            if (result)
            {
                lb_result.Text = "PASS";
                lb_result.ForeColor = Color.Green;
            }
            else
            {
                lb_result.Text = "FAIL";
                lb_result.ForeColor = Color.Red;
            }
            btn_load.Enabled = btn_start.Enabled = tb_begin.Enabled = cb_mcu.Enabled = true;
        }
        /// <summary>
        /// Serial flashing run. Every step goes through SendAndRead or CountSize, which throw after
        /// three unanswered attempts, so the first failed step jumps to the catch and the later
        /// steps are skipped.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // 打开串口
                sp = new SerialPort(McuCom, 115200, Parity.None, 8, StopBits.One);
                sp.RtsEnable = true;
                sp.Open();
                // From here on, sp_DataReceived appends incoming bytes to StrReceiveData on the
                // port's event thread.
                sp.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);

                // 开始刷写流程
                InsertMsg("开始测试", LogLevel.Info);
                // The expected reply is empty and every string contains the empty string, so with
                // dim set this step succeeds after its first write and 300 ms wait, whatever the
                // device answers.
                SendAndRead("2E000B" + configVersion, "", "配置文件版本号发送",true);
                InsertMsg("准备切换编程会话模式", LogLevel.Info);
                // Substring match: any received text containing 5002 counts as success. Each
                // expected reply code is the request code plus 0x40, as with 74, 76 and 77 below.
                SendAndRead("1002", "5002", "切换编程会话模式", true);
                Thread.Sleep(500);
                InsertMsg("准备请求下载", LogLevel.Info);
                // The request payload is 34 00 44, then the 4-byte start address and the 4-byte
                // image length; for example, a 300-byte image gives the length 0000012c. The
                // returned value is the largest block size in bytes.
                int size = CountSize("340044" + begin + (SendData.Length / 2).ToString("x8"), "7420");
                InsertMsg("刷机包大小 : " + (SendData.Length / 2).ToString(), LogLevel.Warn);
                InsertMsg("单包可支持发送的最大长度(不含包头包尾) : " + size.ToString(), LogLevel.Warn);
                // size bytes are size*2 hex characters. For example, size 258 splits a 600-byte
                // image into pieces of 516, 516 and 168 characters, three blocks.
                string[] strs = SplitByLen(SendData, size * 2);
                InsertMsg("共需发送下载的次数 : " + strs.Length.ToString(), LogLevel.Warn);
                InsertMsg("请求下载成功", LogLevel.Info);
                Thread.Sleep(500);
                #region 发送数据

                // The counter starts at 1 and is sent modulo 0x100, so block 256 carries 00 and
                // block 257 carries 01.
                int seq = 1;
                for (int i = 0; i < strs.Length; i++)
                {
                    InsertMsg("准备第"+(i+1).ToString()+"段下载", LogLevel.Info);
                    // Each block is 36, the counter and the data. The expected reply frame is 76,
                    // the counter and the XOR of the block's bytes; for example, block 0102 with
                    // counter 1 expects 76 01 03.
                    SendAndRead("36" + (seq % 0x100).ToString("x2") + strs[i], "76" + (seq % 0x100).ToString("x2") +GetXorChecksum(HexStringToByteArray(strs[i]), strs[i].Length / 2).ToString("x2"), "第" + (i + 1).ToString() + "段下载");
                    // The fraction is rounded to two places before scaling: block 1 of 3 gives
                    // 0.33 and 33%, and the last block always gives 100%.
                    double value = Math.Round(((i + 1) * 1d / strs.Length), 2);
                    ProgessBarShow((int)(value * 100));
                    seq++;
                    Thread.Sleep(100);
                }
                #endregion
                Thread.Sleep(500);
                InsertMsg("准备下发校验", LogLevel.Info);
                // The final step sends 37 and the XOR of the whole image, and the reply must echo
                // the same checksum after 77.
                SendAndRead("37" + GetXorChecksum(HexStringToByteArray(SendData), SendData.Length / 2).ToString("x2"), "77" + GetXorChecksum(HexStringToByteArray(SendData), SendData.Length / 2).ToString("x2"), "下发校验");
                result = true;
            }
            catch (Exception ex)
            {
                InsertMsg(ex.Message, LogLevel.Error);
                // On any failure the same 37 request with the image checksum is still written
                // once, with no reply awaited, before the port closes.
                string st =  "37" + GetXorChecksum(HexStringToByteArray(SendData), SendData.Length / 2).ToString("x2");
                byte[] FrameData = CreateHostFrame(0x20,0xF0,(UInt16)(st.Length / 2),HexStringToByteArray(st));
                InsertMsg("发送数据 : " + BitConverter.ToString(FrameData), LogLevel.Warn);
                sp.Write(FrameData, 0, FrameData.Length);
                Thread.Sleep(300);
            }
            finally
            {
                // The port is closed whether the run passed or failed, so the next run can reopen
                // it.
                if (sp.IsOpen)
                {
                    sp.Close();
                }
            }
        }

        /// <summary>
        /// CAN flashing run, following the serial sequence through CanTpWork. The version goes out
        /// as four writes with no reply checked, each reply wait lasts 3000 ms (10000 ms for the
        /// checksum), and each block is retried up to three times.
        /// </summary>
        private void bw_DoWorkCAN(object sender, DoWorkEventArgs e)
        {
            try
            {
                int size = 0;
                // 开始刷写流程
                InsertMsg("Start testing", LogLevel.Info);
                Thread.Sleep(500);

                InsertMsg("Ready to send configuration table version number.", LogLevel.Info);
                // configVersion is normally 32 hex characters (16 bytes), sent as four 4-byte
                // writes tagged 0101 to 0104. A shorter configVersion makes Substring throw and
                // ends the run in the catch.
                canTpWork.SendHexLinkStr(0, 0x709, "2E0101" + configVersion.Substring(0, 8), 0x789, ref error, false);
                canTpWork.SendHexLinkStr(0, 0x709, "2E0102" + configVersion.Substring(8, 8), 0x789, ref error, false);
                canTpWork.SendHexLinkStr(0, 0x709, "2E0103" + configVersion.Substring(16, 8), 0x789, ref error, false);
                canTpWork.SendHexLinkStr(0, 0x709, "2E0104" + configVersion.Substring(24, 8), 0x789, ref error, false);

                InsertMsg("Prepare to request download", LogLevel.Info);
                // Pending received messages are dropped first, so only a reply that arrives after
                // this request can satisfy the wait below.
                canTpWork.ClrRecMsg();
                canTpWork.SendHexLinkStr(0, 0x709, "340044" + begin + (SendData.Length / 2).ToString("X8"), 0x789, ref error, false);
                if (error != "")
                {
                    InsertMsg(error, LogLevel.Warn);
                }
                // Waits up to 3000 ms for a reply matching 7420; null means none arrived.
                // Characters 4-7 of the reply give the block size, so 74200102 gives 258 bytes.
                receivedata = canTpWork.ReceiveHexLinkStr(0, 0x789, 3000, 0x709, "7420", ref error, false);
                if (receivedata != null)
                {
                    size = Convert.ToInt32(receivedata.Substring(4, 4), 16);
                }
                else
                {
                    throw new Exception("Request download failed. No corresponding data received: " + receivedata);
                }
                InsertMsg("Size of flashing package : " + (SendData.Length / 2).ToString(), LogLevel.Warn);
                InsertMsg("Maximum length that a single packet can support for transmission (excluding packet header and packet tail): " + size.ToString(), LogLevel.Warn);
                string[] strs = SplitByLen(SendData, size * 2);
                InsertMsg("The total number of times downloads need to be sent: " + strs.Length.ToString(), LogLevel.Warn);
                InsertMsg("Request for download is successful.", LogLevel.Info);

                Thread.Sleep(500);
                #region 发送数据

                int seq = 1;
                for (int i = 0; i < strs.Length; i++)
                {
                    InsertMsg("Preparation No." + (i + 1).ToString() + " Segment download", LogLevel.Info);
                    // Uppercase, to match the case of the reply filter built from it.
                    string seqstring = (seq % 0x100).ToString("X2");
                    // Up to three send-and-wait attempts per block; the third miss throws and ends
                    // the run.
                    for (int j = 0; j < 3; j++)
                    {
                        canTpWork.ClrRecMsg();
                        canTpWork.SendHexLinkStr(0, 0x709, "36" + seqstring + strs[i], 0x789, ref error, false);
                        if (error != "")
                        {
                            InsertMsg(error, LogLevel.Error);
                        }
                        receivedata = canTpWork.ReceiveHexLinkStr(0, 0x789, 3000, 0x709, "76" + seqstring, ref error, false);
                        if (receivedata != null)
                            break;
                        else
                            if (j == 2)
                                throw new Exception("No. " + (i + 1).ToString() + "Segment download failed.");
                    }
                    seq++;
                    double value = Math.Round(((i + 1) * 1d / strs.Length), 2);
                    ProgessBarShow((int)(value * 100));
                    InsertMsg("No. " + (i + 1).ToString() + " Segment downloaded successfully.", LogLevel.Info);
                }

                #endregion
                Thread.Sleep(500);
                InsertMsg("Preparation for issuing and verification",LogLevel.Info);
                canTpWork.ClrRecMsg();
                // Lowercase in the request and upper-cased in the reply filter, matching the other
                // filters, which are built with X2.
                string checksum = GetXorChecksum(HexStringToByteArray(SendData), SendData.Length / 2).ToString("x2");
                canTpWork.SendHexLinkStr(0, 0x709, "37" + checksum, 0x789, ref error, false);
                // The final check allows 10000 ms, longer than the 3000 ms allowed per block.
                receivedata = canTpWork.ReceiveHexLinkStr(0, 0x789, 10000, 0x709, "77" + checksum.ToUpper(), ref error, false);
                if (receivedata == null)
                {
                    throw new Exception("Verification failed.");
                }
                InsertMsg("Verification succeeded.", LogLevel.Info);
                result = true;
            }
            catch (Exception ex)
            {
                InsertMsg(ex.Message, LogLevel.Error);
                // On failure a bare 37 with no checksum is sent once, and no reply is awaited.
                canTpWork.SendHexLinkStr(0, 0x709, "37", 0x789, ref error, false);
                Thread.Sleep(300);
            }
        }

        // 串口DataReceived处理函数
        void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Runs on the serial port's event thread. It reads whatever is buffered,
                // hex-encodes it in lowercase without dashes (bytes 0D 05 become 0d05) and appends
                // it. Exceptions are discarded, so a failed read only loses that chunk.
                int ReceiveLenth = sp.BytesToRead;
                if (ReceiveLenth == 0)
                {
                    return;
                }
                byte[] RecBuff = new byte[ReceiveLenth];
                sp.Read(RecBuff, 0, ReceiveLenth);
                string ReceiveStr = BitConverter.ToString(RecBuff).Replace("-", "").ToLower();
                lock (ReceiveLock)
                    StrReceiveData += ReceiveStr;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// CRC校验 
        /// </summary>
        /// <param name="ptr">要校验的数组首指针</param>
        /// <param name="len">校验长度</param>
        /// <returns>返回ushort</returns>
        public static ushort GetXorChecksum(byte[] ptr, int len)
        {
            // XOR of the first len bytes, for example 01 02 04 gives 07. The result always fits in
            // one byte, so x2 formatting gives exactly two hex digits. len must not exceed the
            // array length.
            byte crc = 0x00;
            for (int k = 0; k < len; k++)
            {
                crc ^= ptr[k];     //each unsigned char
            }
            return crc;
        }

        /// <summary>
        /// 根据指定的长度切割字符串
        /// </summary>
        /// <param name="str">要切割的字符串</param>
        /// <param name="separatorCharNum">单次发送的长度</param>
        /// <returns>返回需要发送的次数</returns>
        public string[] SplitByLen(string str, int separatorCharNum)
        {
            // Null, empty or short input comes back unsplit as a single piece.
            if (string.IsNullOrEmpty(str) || str.Length <= separatorCharNum)
            {
                return new string[] { str };
            }
            string StringInQuestion = str;
            List<string> stringCollection = new List<string>();
            // The piece count rounds up: 10 characters with width 4 give three pieces of 4, 4 and
            // 2. With a width of 0 and non-empty input the count is infinite, and the conversion
            // throws.
            int TotalPackage = Convert.ToInt32(Math.Ceiling(str.Length / (separatorCharNum * 1.0)));
            for (int i = 1; i <= TotalPackage; i++)
            {
                string str2 = StringInQuestion.Substring(0, StringInQuestion.Length > separatorCharNum ? separatorCharNum : StringInQuestion.Length);
                stringCollection.Add(str2);
                if (StringInQuestion.Length > separatorCharNum)
                {
                    // Only the unsent remainder is kept, so the final pass takes whatever is left.
                    StringInQuestion = StringInQuestion.Substring(separatorCharNum, StringInQuestion.Length - separatorCharNum);
                }
            }
            return stringCollection.ToArray();
        }

        // 在请求下载时获取size大小
        private int CountSize(string senddata, string readjudge)
        {
            // Clearing both the driver buffer and the text under the lock stops replies to earlier
            // requests from matching this one.
            sp.DiscardInBuffer(); //清除串口接收缓冲区数据
            lock (ReceiveLock)
                StrReceiveData = string.Empty;
            // Builds the same frame as CreateHostFrame(0x20, 0xF0, 11, ...): header 0d05, type 20,
            // command f0, length 000b, the 11 payload bytes, the XOR checksum and 0d0a. The
            // checksum covers f0, 00, 0b and the payload, 14 bytes, because the payload is always
            // 340044 plus 8 + 8 characters.
            byte[] FrameData = HexStringToByteArray("0d0520f0000b" + senddata + GetXorChecksum(HexStringToByteArray("f0000b" + senddata), 14).ToString("x2") + "0d0a");
            InsertMsg("Transmission length (including header and trailer): " + FrameData.Length.ToString(), LogLevel.Warn);
            // The received text is not cleared between attempts, so a late reply to an earlier
            // write still counts on a later pass.
            for (int i = 0; i < 3; i++)
            {
                sp.Write(FrameData, 0, FrameData.Length);
                Thread.Sleep(300);
                if (StrReceiveData.Contains(readjudge))
                {
                    // At least 10 hex characters from the match are required, that is 7420, the
                    // 4-digit size and one more byte, before the size is parsed from characters
                    // 4-7.
                    int index = StrReceiveData.IndexOf(readjudge);
                    // 判断是一帧数据
                    if (StrReceiveData.Length >= index + 10)
                        return Convert.ToInt32(StrReceiveData.Substring(index + 4, 4), 16);
                }
                if (i == 2)
                {
                    // After the third miss, the first 7f in the text is taken as a negative reply.
                    // For example, 7f3431 logs NRC_REQUEST_OUT_OF_RANGE from its third byte, and
                    // then the exception ends the step.
                    if (StrReceiveData.Contains("7f"))
                    {
                        int index = StrReceiveData.IndexOf("7f");
                        // 判断是一帧数据
                        if (StrReceiveData.Length >= index + 6)
                            InsertMsg("error code: " + Enum.GetName(typeof(ErrorCode), Convert.ToInt32(StrReceiveData.Substring(index + 4, 2), 16)), LogLevel.Error);
                    }
                    throw new Exception("Request download failed. No corresponding data received:" + StrReceiveData);
                }
            }
            return 0;
        }

        // 发送数据并等待回复
        private void SendAndRead(string senddata, string readdata, string sucess, bool dim = false)
        {
            // Clears old replies the same way as CountSize, so only answers to this request can
            // match.
            sp.DiscardInBuffer();//清除串口接收缓冲区数据
            lock (ReceiveLock)
                StrReceiveData = string.Empty;
            // 创建一个自定义的主机帧
            byte[] FrameData = CreateHostFrame(0x20,0xF0, (UInt16)(senddata.Length / 2), HexStringToByteArray(senddata));
            InsertMsg("Transmission length (including header and trailer) : " + FrameData.Length.ToString(), LogLevel.Warn);
            // Three writes, each followed by a 300 ms wait; the received text keeps growing across
            // them.
            for (int i = 0; i < 3; i++)
            {
                // 发送字节数组
                sp.Write(FrameData, 0, FrameData.Length);
                Thread.Sleep(300);
                // With dim set, the expected text only has to appear somewhere in the received
                // hex. Without it, the whole reply frame, with type 0x10, command 0xF1 and its own
                // checksum, must appear.
                if (dim)
                {
                    if (StrReceiveData.Contains(readdata))
                    {
                        InsertMsg(sucess + "success", LogLevel.Info);
                        return;
                    }
                }
                else
                {
                    // The expected frame is built like the request and lowercased to match the
                    // format of StrReceiveData.
                    byte[] retpack = CreateHostFrame(0x10, 0xF1, (UInt16)(readdata.Length / 2), HexStringToByteArray(readdata));
                    if (StrReceiveData.Contains(BitConverter.ToString(retpack).Replace("-", "").ToLower()))
                    {
                        InsertMsg(sucess + "success", LogLevel.Info);
                        return;
                    }
                }

                if (i == 2)
                {
                    // Same negative-reply decoding as in CountSize; an unknown code logs the
                    // prefix with no name.
                    if (StrReceiveData.Contains("7f"))
                    {
                        int index = StrReceiveData.IndexOf("7f");
                        // 判断是一帧数据
                        if (StrReceiveData.Length >= index + 6)
                            InsertMsg("error code : " + Enum.GetName(typeof(ErrorCode), Convert.ToInt32(StrReceiveData.Substring(index + 4, 2), 16)), LogLevel.Error);
                    }
                    throw new Exception(sucess + "Failure. Data received at serial port: " + StrReceiveData);
                }    
            }
        }

        /// <summary>
        /// 转换特殊字符串转换为字节数组
        /// </summary>
        /// <param name="s">需转换的字符</param>
        /// <returns>返回字节数组</returns>
        public byte[] HexStringToByteArray(string s)
        {
            // Expects even-length hex with no separators, and each pair becomes one byte, so 0d0a
            // gives 0D 0A. An odd length throws on the last pair, and an empty string gives an
            // empty array.
            s = s.Replace("   ", " ");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        /// <summary>
        /// 创建自定义的主机指令
        /// </summary>
        /// <param name="DOM">数据类型（0x10：字符串类型，0x20：16进制类型）</param>
        /// <param name="command">帧命令</param>
        /// <param name="dataLen">数据长度</param>
        /// <param name="paramBuf">数据</param>
        /// <returns>返回指令</returns>
        public static byte[] CreateHostFrame(byte DOM, byte command, UInt16 dataLen, byte[] paramBuf)
        {
            // Frame layout: 0D 05, type, command, two length bytes (high byte first), the data,
            // the checksum, 0D 0A. That is 9 fixed bytes plus the data.
            byte[] HostFrame = new byte[9 + dataLen];//自定义主机指令长度为：数据长度+包尾
            try
            {
                int offset = 0;
                HostFrame[offset++] = 0x0D;  //填充包头

                HostFrame[offset++] = 0x05;  //填充包头

                HostFrame[offset++] = DOM;   //填充数据类型

                HostFrame[offset++] = command;  //填充命令

                // On a little-endian machine GetBytes puts the low byte first, so index 1 is the
                // high byte.
                byte[] dataDescription = BitConverter.GetBytes(dataLen); //数据长度转换成2字节数组

                HostFrame[offset++] = dataDescription[1];  //填充数据长度高字节

                HostFrame[offset++] = dataDescription[0];  //填充数据长度低字节

                if (dataLen != 0)         // 填充数据
                {
                    Array.Copy(paramBuf, 0, HostFrame, offset, dataLen);
                    offset += dataLen;
                }
                byte checksome = 0x00;
                // The XOR starts at index 3 and covers the command, both length bytes and the
                // data, dataLen + 3 bytes. For example, command F0 with data 10 02 gives
                // F0^00^02^10^02 = E0, so the frame is 0D 05 20 F0 00 02 10 02 E0 0D 0A.
                for (int i = 0; i < dataLen + 3; i++)   //计算校验和
                {
                    checksome ^= HostFrame[3 + i];
                }
                HostFrame[offset++] = checksome;    //填充校验和
                HostFrame[offset++] = 0x0D;  //填充包尾
                HostFrame[offset++] = 0x0A;  //填充包尾
            }

            catch
            {
                // Any exception, such as paramBuf being shorter than dataLen, returns null instead
                // of throwing.
                return null;
            }
            return HostFrame;
        }

        private void ProgessBarShow(int va)
        {
            // Called from the worker: Invoke runs the update on the UI thread and blocks the
            // worker until it finishes. va must lie within the progress bar's 0-100 range.
            if (progressBar1.InvokeRequired)
                this.Invoke(new Action<int>(ProgessBarShow), new object[] { va });
            else
            {
                progressBar1.Value = va;
                lb_progress.Text = va.ToString() + "%";
            }
        }

        private void InsertMsg(string strMsg, LogLevel level)
        {
            // Marshalled the same way as ProgessBarShow, so the worker waits until the line has
            // been written.
            if (rtb_log.InvokeRequired)
                this.Invoke(new Action<string, LogLevel>(InsertMsg), new object[] { strMsg, level });

            else
            {
                // Warn and any other level that is not matched are shown in black.
                switch (level.ToString())
                {
                    case "Error":rtb_log.SelectionColor = Color.Red;break;
                    case "Info": rtb_log.SelectionColor = Color.Green; break;
                    case "Debug": rtb_log.SelectionColor = Color.Blue; break;
                    default: rtb_log.SelectionColor = Color.Black; break;
                }
                rtb_log.AppendText(DateTime.Now.ToString() + "  " + strMsg + "\r\n");
                rtb_log.ScrollToCaret();

                // Every message is also passed to Logger with its level, using a new Logger for
                // each line.
                Logger writelog = new Logger();
                writelog.WriteLog(level, strMsg);
            }
        }
        #endregion

        #region 加载excel表格数据
        private void btn_load_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(tb_ver.Text))
                    throw new Exception("The protocol version cannot be empty!");

                // Accepts only 1 to 254 and stores the value as two uppercase hex digits, so 10
                // becomes 0A. Other values reset the box to 1 and abort the load. Text that is not
                // an integer makes int.Parse throw, which the outer catch logs.
                if (int.Parse(tb_ver.Text) < 0xff && int.Parse(tb_ver.Text) > 0)
                {
                    protocolVersion = int.Parse(tb_ver.Text).ToString("X2");
                }
                else
                {
                    tb_ver.Text = "1";
                    throw new Exception("Protocol version input error: not within the range of 0-255!");
                }

                OpenFileDialog file = new OpenFileDialog();
                file.Filter = "Excel file (*.xls,*.xlsx)|*.xls;*.xlsx";
                file.Dispose();
                if (file.ShowDialog() == DialogResult.OK)
                {
                    fileName = Path.GetFileNameWithoutExtension(file.FileName);
                    try
                    {
                        // The first 16 characters of the name become configVersion. A name shorter
                        // than 16 characters makes Substring throw, and the fixed fallback text is
                        // used instead.
                        configVersion = StringToHexString(fileName.Substring(0, 16), Encoding.Default);
                    }
                    catch
                    {
                        configVersion = StringToHexString("UNKNOW VERSION  ", Encoding.Default);
                    }
                    //这里是将excel另存到当前目录输出刷机包，防止占有重名路径
                    DestFile(file);
                    // Checks up to three times for the working-directory copy, running DestFile
                    // again after each miss. If the table was picked from another folder, the copy
                    // is moved back over the chosen path, so later reads use it there; the final
                    // Delete finds nothing left after the Move.
                    for (int i = 0; i < 3; i++)
                    {
                        if (File.Exists(file.SafeFileName))
                        {
                            if (!InWorkingDirectory(file))
                            {
                                File.Delete(file.FileName);
                                File.Move(file.SafeFileName, file.FileName);
                                File.Delete(file.SafeFileName);
                            }
                            break;
                        }
                        DestFile(file);
                    }
                    string hexString = string.Empty;     //定义新字符串:包装新获取的字符

                    CanModbus canModbus = new CanModbus();

                    // Both sheets are read from the chosen path with the same fixed argument. If
                    // either table has no rows, nothing is loaded and no error is shown.
                    DataTable dt = canModbus.ExcelToDataTable1(file.FileName, "336699");
                    DataTable dt1 = canModbus.ExcelToDataTable2(file.FileName, "336699");

                    if (dt.Rows.Count > 0 && dt1.Rows.Count > 0)
                    {
                        DataTable RxDT = canModbus.GetRxDataTable(dt);
                        DataTable TxDT = canModbus.GetTxDataTable(dt1);
                        // The image is shown only when CheckLen accepts the pair; lb_length shows
                        // its size in bytes, half the hex length.
                        if (canModbus.CheckLen(RxDT, TxDT)){
                            hexString = canModbus.OutPutHexString(RxDT, TxDT);
                            tb_path.Text = file.FileName;
                            rtb_SendData.Text = hexString;
                            lb_length.Text = (hexString.Length / 2).ToString();
                        }
                        else throw new Exception("The length of the loaded Excel data is incorrect.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure clears the path, the image and the length, so no partly loaded table
                // remains.
                tb_path.Text = rtb_SendData.Text = string.Empty;
                lb_length.Text = "0";
                InsertMsg(ex.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// 字符串转HEX型
        /// </summary>
        /// <param name="s">需转换的字符串</param>
        /// <param name="encode">编码格式：Encoding.Default</param>
        /// <returns>返回HEX型字符串</returns>
        private string StringToHexString(string s, Encoding encode)
        {
            // Each byte is appended with Convert.ToString in base 16, which adds no leading zero,
            // so only bytes of 0x10 and above give two digits. Input shorter than 16 characters
            // gets 00 for each missing character; 14 characters get 0000.
            byte[] bytes = encode.GetBytes(s); 
            string result = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                result += Convert.ToString(bytes[i], 16);
            }
            if (s.Length < 16)
            {
                for (int i = 0; i < 16-s.Length; i++)
                {
                    result += "00";
                }
            }
            return result;
        }
        #endregion

        #region 自定义控件
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Ticks every 1000 ms while a run is active and shows the count as, for example, 12S.
            elapsedSeconds++;
            lb_time.Text = elapsedSeconds.ToString()+"S";
        }
        
        /// <summary>
        /// Stores each control's load-time width, height, left, top and font size in its Tag as
        /// colon-separated text, recursing into containers. setControls then always scales from
        /// this original layout instead of compounding earlier resizes.
        /// </summary>
        private void setTag(Control cons)
        {
            foreach (Control con in cons.Controls)
            {
                con.Tag = con.Width + ":" + con.Height + ":" + con.Left + ":" + con.Top + ":" + con.Font.Size;
                if (con.Controls.Count > 0)
                    setTag(con);
            }
        }

        /// <summary>
        /// Scales each control from its Tag: width and left by newx; height, top and font size by
        /// newy. For example, newx 1.5 turns a 100-pixel-wide control into 150. A control whose Tag
        /// cannot be parsed is skipped by the empty catch.
        /// </summary>
        private void setControls(float newx, float newy, Control cons)
        {
            foreach (Control con in cons.Controls)
            {
                try
                {
                    string[] mytag = con.Tag.ToString().Split(new char[] { ':' });
                    float scaled = Convert.ToSingle(mytag[0]) * newx;
                    con.Width = (int)scaled;
                    scaled = Convert.ToSingle(mytag[1]) * newy;
                    con.Height = (int)(scaled);
                    scaled = Convert.ToSingle(mytag[2]) * newx;
                    con.Left = (int)scaled;
                    scaled = Convert.ToSingle(mytag[3]) * newy;
                    con.Top = (int)(scaled);
                    float currentSize = Convert.ToSingle(mytag[4]) * newy;
                    con.Font = new Font(con.Font.Name, currentSize, con.Font.Style, con.Font.Unit);
                    if (con.Controls.Count > 0)
                        setControls(newx, newy, con);
                }
                catch { }
            }
        }

        private void mainForm_Load(object sender, EventArgs e)
        {
            // The size is taken before setTag, so the scale factors start at 1.
            X = this.Width;
            Y = this.Height;
            setTag(this);
            // Lists only the ports present at load; a port attached later does not appear.
            string[] ArryPort = SerialPort.GetPortNames();
            for (int i = 0; i < ArryPort.Length; i++)
            {
                cb_mcu.Items.Add(ArryPort[i]);
            }
            // Defaults to CAN and 500k. Selecting the baud rate raises SelectedIndexChanged, which
            // calls btn_can_Click, so the form tries to open the CAN device during load.
            cb_mode.Text = cb_mode.Items[0].ToString();
            cb_canbaudrate.Text = cb_canbaudrate.Items[1].ToString();
        }

        private void mainForm_SizeChanged(object sender, EventArgs e)
        {
            float newx = (this.Width) / X;
            float newy = this.Height / Y;
            setControls(newx, newy, this);
        }

        private void tb_begin_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Allows digits, backspace (8) and lowercase a-f (97-102); uppercase hex letters are
            // refused.
            if (char.IsNumber(e.KeyChar) || e.KeyChar == 8 || e.KeyChar >= 97 && e.KeyChar <= 102)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void tb_ver_TextChanged(object sender, EventArgs e)
        {
            // Stores the raw text, such as 10; btn_load_Click later replaces it with its hex form
            // 0A.
            protocolVersion = tb_ver.Text;
        }

        private void btn_can_Click(object sender, EventArgs e)
        {
            // Red means disconnected, so a click opens device 0; green means connected, so a click
            // closes it. Only baud text containing 500 or 250 selects a rate.
            if (btn_can.ForeColor == Color.Red)
            {
                canTpWork = new CanTpWork();
                if (canTpWork.OpenDev(0))
                {
                    if (cb_canbaudrate.Text.Contains("500"))
                        canTpWork.InitCan(0, UcanBaudrate.Baud500k);
                    else if (cb_canbaudrate.Text.Contains("250"))
                        canTpWork.InitCan(0, UcanBaudrate.Baud250k);
                    // Colour and text change only after OpenDev succeeds, so they stay a reliable
                    // state flag for btn_start_Click.
                    btn_can.ForeColor = btn_can1.ForeColor = Color.Green;
                    btn_can.Text = btn_can1.Text = "CAN:connected";
                }
                else
                    InsertMsg("Connection to CAN failed.", LogLevel.Error);
            }
            else
            {
                // If CloseDev fails the button stays green, so the state remains connected.
                if (canTpWork.CloseDev())
                {
                    btn_can.ForeColor = btn_can1.ForeColor = Color.Red;
                    btn_can.Text = btn_can1.Text = "CAN:Not connected";
                }
                else
                    InsertMsg("Failed to disconnect CAN.", LogLevel.Error);
            }
        }

        private void mainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closes the device only if it was created and is still open.
            if (canTpWork != null)
                if (canTpWork.IsOpen())
                {
                    canTpWork.CloseDev();
                }
        }
        private void cb_canbaudrate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When connected, closes the device and marks it disconnected; btn_can_Click then sees
            // red and reopens at the new rate. When not connected, the change alone triggers a
            // connection attempt.
            if (btn_can.Text == "CAN:connected")
            {
                if (canTpWork.CloseDev())
                {
                    btn_can.ForeColor = btn_can1.ForeColor=Color.Red;
                    btn_can.Text = btn_can1.Text = "CAN:Not connected.";
                    btn_can_Click(sender, e);
                }
                else
                    InsertMsg("Failed to disconnect CAN.", LogLevel.Error);
            }
            else
            {
                btn_can_Click(sender, e);
            }
        }
        #endregion

        #region 调用bat文件生成excel文件
        /// <summary>
        /// Copies the picked table into the working directory under its bare file name, overwriting
        /// any copy there. It then runs ex.bat for names containing xlsx, or exl.bat for other
        /// names containing xls, hidden, and waits for it to exit. The xlsx test comes first
        /// because every xlsx name also contains xls; a name with neither leaves the path empty,
        /// and FileInfo throws.
        /// </summary>
        public static void DestFile(OpenFileDialog file)
        {
            string newFileName = file.SafeFileName;
            // A table that already lies in the working directory is its own copy.
            if (!InWorkingDirectory(file))
                File.Copy(file.FileName, newFileName, true);
            string path = "";
            if (file.SafeFileName.Contains("xlsx"))
            {
                path = "ex.bat";
            }
            else if (file.SafeFileName.Contains("xls"))
            {
                path = "exl.bat";
            }
            Process process = new Process();
            FileInfo info = new FileInfo(path);
            // The batch file runs in the folder that holds it, which is the current directory for
            // these relative names.
            process.StartInfo.WorkingDirectory = info.Directory.FullName;
            process.StartInfo.FileName = path;                                    //指定路径
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        private static bool InWorkingDirectory(OpenFileDialog file)
        {
            // Compares full paths case-insensitively. SafeFileName resolves against the current
            // directory, so equality means the table already sits there.
            return string.Equals(Path.GetFullPath(file.SafeFileName), Path.GetFullPath(file.FileName), StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        private void tb_ver_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Drops spaces and a leading minus. Any other printable key is dropped if the text
            // with it appended fails to parse as a double, while control keys such as backspace
            // pass. Text such as 1.5 can still be typed and later fails int.Parse in
            // btn_load_Click.
            if (e.KeyChar == ' ')
                e.KeyChar = '\0';
            if (e.KeyChar == '-' && (sender as TextBox).Text.Length == 0)
                e.KeyChar = '\0';
            if (e.KeyChar > ' ')
            {
                try
                {
                    double.Parse((sender as TextBox).Text + e.KeyChar);
                }
                catch
                {
                    e.KeyChar = '\0';
                }
            }  
        }

        /// <summary>
        /// Sends the read request 22F304 and waits up to 3000 ms for the reply, then strips 62F304
        /// and shows the rest as characters. A null reply makes Replace throw, and the exception is
        /// only logged.
        /// </summary>
        private void bt_ReadConfigVersion_Click(object sender, EventArgs e)
        {
            try
            {
                InsertMsg("Read the version number", LogLevel.Info);
                canTpWork.ClrRecMsg();
                canTpWork.SendHexLinkStr(0, 0x7C1, "22F304", 0x7CF, ref error, false);
                string receivedata = canTpWork.ReceiveHexLinkStr(0, 0x7CF, 3000, 0x7C1, ref error, false);
                string version = receivedata.Replace("62F304", "");
                version = HexStringToASCII(version);
                InsertMsg("version number:" + version, LogLevel.Warn);
                lb_ConfigVersion.Text = version;
            }
            catch (Exception ex)
            {
                InsertMsg(ex.Message, LogLevel.Error);
            }
        }
        /// <summary>
        /// Each byte becomes the character with the same code, so 4142 gives AB; the bytes pass
        /// through a space-separated decimal string and back. Empty input leaves one empty piece,
        /// and Convert.ToInt32 throws on it.
        /// </summary>
        public static string HexStringToASCII(string hexstring)
        {
            byte[] bt = HexStringToBinary(hexstring);
            string lin = "";
            for (int i = 0; i < bt.Length; i++)
            {
                lin = lin + bt[i] + " ";
            }

            string[] ss = lin.Trim().Split(new char[] { ' ' });
            char[] C = new char[ss.Length];
            int code;
            for (int i = 0; i < C.Length; i++)
            {
                code = Convert.ToInt32(ss[i]);
                C[i] = Convert.ToChar(code);
            }

            string text = new string(C);
            return text;
        }
        public static byte[] HexStringToBinary(string hexstring)
        {
            // The length rounds down, so a trailing odd hex digit is ignored instead of throwing:
            // 414 gives the single byte 0x41.
            byte[] bt = new byte[hexstring.Length / 2];
            for (int i = 0; i < bt.Length; i++)
            {
                bt[i] = Convert.ToByte(hexstring.Substring(i * 2, 2), 16);
            }
            return bt;
        }
    }
}
