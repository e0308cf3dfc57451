/*
 * Reads and rewrites the owner name stored on a serial-connected device, using fixed 64-byte
 * frames. Byte 0 holds the source, byte 1 the destination, byte 2 the command, bytes 3–14 the
 * 12-byte chip ID, bytes 15–34 the 20-byte name, byte 37 the power state and byte 63 the checksum
 * position. The constructor enforces a single running instance and lists serial ports. Choosing a
 * port enables opening it, and opening enables Read. A successful Read stores the chip ID and name
 * and then enables Write. Write encodes the edited name, checks it against the display width and
 * sends it with the stored chip ID. Each exchange runs synchronously inside a button handler and
 * blocks with sleeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Diagnostics;
using PenMicrophone.Properties;
using System.Text;
using System.Text.RegularExpressions;
using CRC8;

namespace PenMicrophone
{
    public partial class PenMicrophone : Form
    {        
        // define the address mapping in both command and response frame
        
        // Address of source 
        private const byte USB_SRC_ADDRESS = 0;
        // Address of destination 
        private const byte USB_DES_ADDRESS = 1;
        // Address of controller command 
        private const byte USB_COMMAND_ADDRESS = 2;
        // Address of device id(chip id)
        private const byte USB_DEVICE_SN_ADDRESS = 3;
        // Address of device owner
        private const byte USB_OWNER_ADDRESS = 15;
        // Address of device colour
        private const byte USB_COLOUR_ADDRESS = 35;
        // Address of power switch state
        private const byte USB_POWER_ADDRESS = 37;
        //Address of crc8 verity
        private const byte USB_VERITY_ADDRESS = 63;

        //Address with command read&write
        private const byte USB_READ_COMMAND = 0;
        /// <summary>
        /// These codes go into byte 2 of an outgoing frame. A reply is accepted only when its byte
        /// 2 holds the read code 0, whichever command was sent.
        /// </summary>
        private const byte USB_WRITE_COMMAND = 1;

        // Address of host
        private const byte USB_HOST_ID = 0;
        // Address of device
        private const byte USB_DEVICE_ID = 1;

        // Quantity of bytes communicated with MCU every time
        private const   UInt16      USBDATA_BYTE_QUANTITY       = 64;

        // List of serial port names
        private List<string> SerialPortNameList;
        // Create the serial port with basic settings
        private SerialPort User_SerialPort = new SerialPort();

        // Send data addtional variable
        // Length of new data to send
        private UInt16 senddata_length;
        // Buffers for data we received
        private byte[] receive_data = new byte[300];
        // List of received data
        private List<byte[]> received_data_List = new List<byte[]>();
        // Buffers for data we need to send
        private byte[] send_data = new byte[300];


        // Device Operating Variables
        // Device SN ByteArry
        private byte[] MCU_ChipID_ByteArry = new byte[12];
        // Name ByteArry
        private byte[] NameArry = new byte[20];
        private byte NameCharQuantity;                  // String Quantity

        // Now device operationing valid or not
        private bool DeviceValidFlag;

        private CRC8.CRC8_class CRC8 = new CRC8.CRC8_class();

        /// <summary>
        /// Kept in a field so the named mutex stays referenced for as long as the form exists.
        /// </summary>
        private System.Threading.Mutex UserMutex;       // 互斥锁

        public PenMicrophone()
        {
            InitializeComponent();
            // When another process already holds the mutex, the error box is shown and the process
            // is killed on OK, so the return below is reached only if the dialog gives another
            // result.
            if (Mutex_Creat() == false)
            {
                var ReturnValue = MessageBox.Show(@"已经有一个软件在运行！", @"运行错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (ReturnValue == DialogResult.OK)
                {
                    this.Close();
                    // Close the process
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                return;
            }
            
            // Controls start disabled and are unlocked in stages: ComInit enables the port list
            // when it finds a port, choosing an entry enables the open button, and opening the
            // port enables the device group.
            Device_groupBox.Enabled = false;
            CommSel_comboBox.Enabled = false;
            UartOnOff_button.Enabled = false;
                    
            // Init the User Com
            ComInit();
            Device_SN_Clear();
        }

        /// <summary>
        /// Check whether a progress is running (ensure only a instance running).
        /// </summary>      
        /// <returns>
        /// bool:true, no other instance is running; false, another instance is already running
        /// </returns>
        private bool Mutex_Creat()
        {
            bool res;
            // Asks for initial ownership of the system-wide mutex named "UserSystem". res is true
            // only when this call created the mutex, so a second copy of the program gets false.
            this.UserMutex = new System.Threading.Mutex(true, "UserSystem", out res);
            if (res == false)
            {
                return false;
            }
            return true;
        }
        private void Device_SN_Clear()
        {
            // Zeroes all 12 chip ID bytes, so a read request built after this carries no ID left
            // over from an earlier read.
            for (int SN_Index = 0; SN_Index < 12; SN_Index++)
            {
                this.MCU_ChipID_ByteArry[SN_Index] = 0;
            }
        }

        /// <summary>
        /// Initial COM (SerialPort) Setting
        /// </summary>
        private void ComInit()
        {
            SerialPortNameList = new List<string>();  //create serial name list

            SerialPortNameList.Clear();
            this.CommSel_comboBox.Items.Clear();

            bool QueryResultFlag = false;
            bool query_failure = false;

            try
            {
                // Queries WMI for every Plug and Play device and keeps each display name
                // containing "COM", for example "USB Serial Port (COM3)". The full name is stored,
                // and the port name is cut out of it only when the port is opened.
                using (ManagementObjectSearcher my_searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity"))
                {
                    foreach (ManagementObject manageObj in my_searcher.Get())
                    {
                        if (manageObj.Properties["NAME"].Value != null)
                        {
                            if (manageObj.Properties["Name"].Value.ToString().Contains("COM"))
                            {
                                //如果找到设备则建立设备列表
                                SerialPortNameList.Add(manageObj.Properties["NAME"].Value.ToString());
                                //表示找到了存在的串口
                                QueryResultFlag = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // A failed query is swallowed. Names gathered before the failure are kept, and an
                // empty list leads to the error below.
                query_failure = true;

            }

            // Returning here leaves the port list disabled. ComInit is called only from the
            // constructor, so the port controls stay off until restart.
            if (SerialPortNameList.Count() == 0)
            {
                MessageBox.Show("未发现串口设备,请关闭应用检查串口", "串口查找错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            String StringToDisplay = @"发现" + SerialPortNameList.Count().ToString() + @"个串口" + "\r\n";

            // The combo box items and SerialPortNameList are filled in the same order, so the
            // box's SelectedIndex can index the list when the port is opened.
            for (byte Com_Index = 0; Com_Index < SerialPortNameList.Count(); Com_Index++)
            {
                CommSel_comboBox.Items.Add(SerialPortNameList[Com_Index]);
                StringToDisplay += (Com_Index + 1).ToString() + @":" + SerialPortNameList[Com_Index] + "\r\n";
            }

            CommSel_comboBox.Enabled = true;
        }
        
        private void UartSel_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox UartSel_comboBox_This = sender as ComboBox;
            // SelectedIndex is -1 when no entry is chosen. The open button is only ever enabled
            // here, never disabled.
            if (UartSel_comboBox_This.SelectedIndex != -1)
            {
                this.UartOnOff_button.Enabled = true;
            }
        }
        /// <summary>
        /// Also attached to the baud text box's Click event; there the sender is not a Button, so
        /// the null check returns at once.
        /// </summary>
        private void UartOnOff_button_Click(object sender, EventArgs e)
        {
            Button Button_This = sender as Button;
            if (Button_This == null)
            {
                return;
            }

            //If the port is closed, open it; otherwise close it.
            if (Button_This.Text.Equals("串口开启") == true && this.CommSel_comboBox.SelectedIndex != -1)
            {
                // The port name is the text after the "(" of the last "(COM", with the trailing
                // ")" trimmed. "USB Serial Port (COM3)" gives "COM3)" and then "COM3". Without
                // "(COM", LastIndexOf returns -1, so the whole name is used.
                bool OpenSuccessFlag = true;
                //获取选中项的字符串
                string Temp = SerialPortNameList[CommSel_comboBox.SelectedIndex];
                //获取串口号(截取最后一个"(COM"之后、")"之前的字符)
                User_SerialPort.PortName = Temp.Substring(Temp.LastIndexOf("(COM") + 1).TrimEnd(')');
                // The settings are fixed at 115200 baud, 8 data bits, no parity and 1 stop bit.
                // The read-only baud text box only displays the rate and is never read.
                User_SerialPort.BaudRate = 115200;
                User_SerialPort.Parity = Parity.None;
                User_SerialPort.DataBits = 8;
                User_SerialPort.StopBits = StopBits.One;
                // The threshold only drives the DataReceived event, which this form does not use, so a
                // runtime whose setter is not implemented (Mono) goes on to Open().
                try
                {
                    User_SerialPort.ReceivedBytesThreshold = 16;
                }
                catch (NotImplementedException) { }
                try
                {
                    // Any exception from Open, for example a port in use by another program or a
                    // removed device, only clears the flag and leads to the error box below.
                    User_SerialPort.Open();
                }
                catch
                {
                    OpenSuccessFlag = false;
                }

                if (OpenSuccessFlag == true)
                {
                    // The button text doubles as the open/closed state that the check above
                    // compares against, so these strings must match that comparison exactly.
                    Button_This.Text = "串口关闭";
                    this.CommSel_comboBox.Enabled = false;
                    this.Device_groupBox.Enabled = true; 

                    this.Name_textBox.ReadOnly = true;
                    this.Read_button.Enabled = true;                   
                    // Write stays disabled until a read succeeds, because a write frame needs the
                    // chip ID that read stores.
                    this.Write_button.Enabled = false;
                }
                else
                {
                    MessageBox.Show("串口打开失败，请检查是否被占用", "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // Closing disables the whole device group. The name box and the Read and Write
                // buttons keep their own states until the next successful open resets them.
                User_SerialPort.Close();
                Button_This.Text = "串口开启";
                this.CommSel_comboBox.Enabled = true;
                this.Device_groupBox.Enabled = false;
                               
            }
        }

        
        /// <summary>
        /// A reply is accepted only if it is exactly 64 bytes long, the CRC check returns exactly
        /// "CRC8 VerRight", the source is the device (1), the destination is the host (0) and byte
        /// 2 is the read code 0. The command argument is not compared.
        /// </summary>
        private bool DeviceReceiveDataAnalysis(byte[] user_recived_data, byte this_frame_controller_command)
        {
            bool    Device_Msg_ValidFlag = false;  //Device code
            int     Analysis_Index;
            if (user_recived_data.Length == USBDATA_BYTE_QUANTITY)
            {
                // To check the CRC verity value is right
                if (CRC8.crc8_ver(user_recived_data, USBDATA_BYTE_QUANTITY) == @"CRC8 VerRight")
                {
                    // Check the message belongs to 
                    if (user_recived_data[USB_SRC_ADDRESS] == USB_DEVICE_ID &&
                        user_recived_data[USB_DES_ADDRESS] == USB_HOST_ID &&
                        user_recived_data[USB_COMMAND_ADDRESS] == USB_READ_COMMAND)
                    {
                        // A zero power byte (offset 37) shows an error and returns false, leaving
                        // the stored chip ID and name unchanged from before.
                        if (user_recived_data[USB_POWER_ADDRESS] == 0)
                        {
                            MessageBox.Show("请打开设备电源", "设备操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            //Analysis Device SN
                            for (Analysis_Index = 0; Analysis_Index < 12; Analysis_Index++)
                            {
                                // Copies bytes 3–14 into the chip ID and bytes 15–34 into
                                // NameArry. Read decodes NameArry, and a later write frame resends
                                // the chip ID.
                                this.MCU_ChipID_ByteArry[Analysis_Index] = user_recived_data[USB_DEVICE_SN_ADDRESS + Analysis_Index];
                            }
                            //Analysis Person name
                            for (Analysis_Index = 0; Analysis_Index < 20; Analysis_Index++)
                            {
                                this.NameArry[Analysis_Index] = user_recived_data[USB_OWNER_ADDRESS + Analysis_Index];
                            }
                            Device_Msg_ValidFlag = true;
                        }
                    }
                }
            }
            return Device_Msg_ValidFlag;
        }

        /// <summary>
        ///  Combine send data,waiting to send to the device.
        /// </summary>      
        private void DeviceSendDataCombine(byte this_frame_controller_command)
        {
            int SendData_Index;
            // Clears the first 256 of the 300 bytes, which covers the 64-byte frame, so every
            // field not set below is sent as zero.
            Array.Clear(send_data, 0, 256);

            send_data[USB_SRC_ADDRESS] = USB_HOST_ID;
            send_data[USB_DES_ADDRESS] = USB_DEVICE_ID;
            send_data[USB_COMMAND_ADDRESS] = this_frame_controller_command;

            // This controller command is read....
            if (this_frame_controller_command == USB_READ_COMMAND)
            {
                // Clear the Device SN ByteArry
                Device_SN_Clear();

                // Device_SN_Clear has just run, so this copies the cleared ID. A read request
                // never repeats the ID of an earlier read.
                for (SendData_Index = 0; SendData_Index < 12; SendData_Index++)
                {
                    send_data[USB_DEVICE_SN_ADDRESS + SendData_Index] = this.MCU_ChipID_ByteArry[SendData_Index];
                }
                // The checksum routine runs after every other field is set and covers 64 bytes.
                // Any field changed later would need it called again.
                CRC8.crc8_gen(send_data, USBDATA_BYTE_QUANTITY);
            }
            else // Write Name Command
            {
                // A write frame carries the chip ID stored by the last accepted read, plus all 20
                // name bytes, including their zero padding.
                for (SendData_Index = 0; SendData_Index < 12; SendData_Index++)
                {
                    send_data[USB_DEVICE_SN_ADDRESS + SendData_Index] = this.MCU_ChipID_ByteArry[SendData_Index];
                }
                //Pen Name
                for (SendData_Index = 0; SendData_Index < 20; SendData_Index++)
                {
                    send_data[USB_OWNER_ADDRESS + SendData_Index] = this.NameArry[SendData_Index];
                }
                CRC8.crc8_gen(send_data, USBDATA_BYTE_QUANTITY);
            }
                        
           // Both branches set this to 64. DeviceCommunicationProcess treats 0 as a failed build
           // and sends nothing.
           senddata_length = USBDATA_BYTE_QUANTITY;
        }

        /// <summary>
        /// Uart Communication Process once....
        /// </summary>
        /// <returns>
        /// Successfull...true  UnSuccessfully...false
        /// </returns>
        private bool SingleDeviceUartCommunicate_Process()
        {

            bool Successfull_Flag = true;

            try
            {
                received_data_List.Clear();
                // Sends exactly senddata_length bytes of send_data. The 20 ms sleep gives the
                // device time to start replying before polling begins. Any exception, such as a
                // closed or removed port, makes the method return false.
                User_SerialPort.Write(send_data, 0, senddata_length);
                System.Threading.Thread.Sleep(20);
            }
            catch (Exception)
            {
                Successfull_Flag = false;
            }

            return Successfull_Flag;
        }

        /// <summary>
        /// Device communicate process
        /// </summary>
        /// <param name="this_frame_controller_command">
        /// This frame controller command:read or write
        /// </param>
        private void DeviceCommunicationProcess(byte this_frame_controller_command)
        {
            bool Successfull_Flag = false;
            
            // Cleared first so that a build failure, send failure or silent device leaves false
            // for the calling handler to check.
            DeviceValidFlag = false;
                       
            // Combine the data according to the command and user data
            DeviceSendDataCombine(this_frame_controller_command);

            if (senddata_length == 0)
            {
                MessageBox.Show("生成字节数为0", "命令数据生成失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            received_data_List.Clear();
            bool ExceptionFlag = false;
            try
            {
                // Drops stale input so that only bytes arriving after this frame is sent are read.
                // If discarding throws, nothing is sent and the flag stays false.
                User_SerialPort.DiscardInBuffer();
            }
            catch
            {
                ExceptionFlag = true;
            }

            if (ExceptionFlag == false)
            {
                Successfull_Flag = SingleDeviceUartCommunicate_Process();
                if (Successfull_Flag == true)
                {
                    int BytesToReadOld = User_SerialPort.BytesToRead;                                  
                    // Polls every 10 ms and exits after 25 polls in a row with no change in the
                    // buffered count, which is about 250 ms of quiet; any new byte resets the
                    // counter. If nothing arrives, the loop ends after about 250 ms with 0 bytes.
                    for (int wait_timeout = 0; wait_timeout < 25; )
                    {
                        System.Threading.Thread.Sleep(10);
                        int BytesToReadNow = User_SerialPort.BytesToRead;                   
                        if (BytesToReadOld == BytesToReadNow)
                        {
                            wait_timeout++;
                        }
                        else
                        {
                            BytesToReadOld = BytesToReadNow;
                            wait_timeout = 0;
                        }
                    }

                    BytesToReadOld = User_SerialPort.BytesToRead;

                    if (BytesToReadOld != 0)
                    {
                        // Everything buffered is read as one array. Since the analysis requires
                        // exactly 64 bytes, a reply with extra bytes, or one split by a pause of
                        // 250 ms or more, is rejected.
                        byte[] received_data = new byte[User_SerialPort.BytesToRead];
                        User_SerialPort.Read(received_data, 0, received_data.Length);
                        received_data_List.Add(received_data);
                        DeviceValidFlag = DeviceReceiveDataAnalysis(received_data_List[0], this_frame_controller_command);

                    }
                }
            }

        }
         /// <summary>
        /// Read message from the device and display the message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Read_button_Click(object sender, EventArgs e)
        {
            // The outcome is read from DeviceValidFlag. On success, NameArry holds the 20 raw name
            // bytes from the device.
            DeviceCommunicationProcess(USB_READ_COMMAND);
            bool ErrorFlag = false;
            String str = null;

            if (DeviceValidFlag == true)
            {
                //Name  
                try
                {
                    // Decodes all 20 bytes as GB2312 and strips NUL characters, so the name bytes
                    // for "Li" followed by 18 zeros become "Li". Any decoding exception takes the
                    // error branch below.
                    str = Regex.Replace(Encoding.GetEncoding("GB2312").GetString(NameArry), @"\0", "");

                }
                catch
                {
                    ErrorFlag = true;
                }

                if (ErrorFlag == false)
                {
                    this.Name_textBox.Text = str;

                    // Unlocks editing and writing. The chip ID stored by this read is the one a
                    // following write will send.
                    this.Name_textBox.ReadOnly = false;
                    this.Write_button.Enabled = true;
                }
                else
                {
                    this.Name_textBox.ReadOnly = true;
                    this.Write_button.Enabled = false;
                    MessageBox.Show(@"有些字符不在GB2312编码范围内", @"GB2312出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // A failed or rejected read locks and clears the name and disables Write, so no
                // stale name can be written.
                this.Name_textBox.ReadOnly = true;
                this.Name_textBox.Clear();
                this.Write_button.Enabled = false;
            }

        }

        /// <summary>
        /// Write User Information to the device after pressing the Write Button......
        /// </summary>
        private void Write_button_Click(object sender, EventArgs e)
        {
            int i,len,DisplayCharQuantity;
            String TempStr;
            byte[] codeByte = new byte[64];

            bool ValidFlag;

            //Check Name length to avoid overranging
            len = Name_textBox.Text.Count();
            // This exact text shows a notice and returns without building or sending a frame.
            if (Name_textBox.Text == "000000000000000000")
            {
                MessageBox.Show(@"本产品为Fabrikam开发，" + "\r\n" + @"保留一切权力！", @"版权提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            else if (len == 0)
            {
                MessageBox.Show(@"名称不能为空", @"名称出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            else
            {
                // Stores the character count, not the encoded byte count. The limit checked below
                // applies to GB2312 bytes.
                this.NameCharQuantity = Convert.ToByte(len);
                for (i = 0; i < 20; i++)
                {
                    // All 20 bytes are zeroed so that a shorter name leaves zero padding, which
                    // Read strips as NULs.
                    this.NameArry[i] = 0;
                }
                              
                try
                {
                    // In GB2312, ASCII characters take 1 byte and Chinese characters 2, so the
                    // 20-byte limit allows up to 20 ASCII or 10 Chinese characters.
                    codeByte = Encoding.GetEncoding("GB2312").GetBytes(Name_textBox.Text);
                    if (codeByte.Length <= 20)
                    {
                        int StrDisplayWidth = 0;
                        DisplayCharQuantity = 0;
                        for (i = 0; i < codeByte.Length; i++ )
                        {
                            // A byte with the high bit clear is a 14-unit character; a lead byte
                            // and trail byte both with the high bit set form a 26-unit character.
                            // The display holds 128 units: 9 ASCII characters are 126 and fit, a
                            // 10th makes 140; 4 Chinese characters are 104 and fit, a 5th makes
                            // 130.
                            if ((codeByte[i] & 0x80) == 0)
                            {
                                StrDisplayWidth += 14;
                                DisplayCharQuantity += 1;
                                // Each character past the limit is added and then taken back, so
                                // DisplayCharQuantity ends as the number of leading characters that
                                // fit.
                                if(StrDisplayWidth > 128)
                                {
                                    DisplayCharQuantity -= 1;
                                }
                            }
                            else
                            {
                                // Steps onto the trail byte. If its high bit is clear, the loop
                                // stops and the remaining bytes are not measured.
                                i++;
                                if ((codeByte[i] & 0x80) == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    StrDisplayWidth += 26;
                                    DisplayCharQuantity += 1;
                                    if (StrDisplayWidth > 128)
                                    {
                                        DisplayCharQuantity -= 1; 
                                    }
                                }

                            }                           
                        }
                        ValidFlag = true;
                        // If the name is too wide, it previews the characters that fit. Yes
                        // continues with the full name, and No cancels the write.
                        if (StrDisplayWidth > 128)
                        {
                            // DisplayCharQuantity counts characters rather than bytes, so it is
                            // used directly as a Substring length on the text.
                            TempStr = Name_textBox.Text.Substring(0, DisplayCharQuantity);
                            if (MessageBox.Show(@"姓名长度超出显示屏显示范围,只能显示如下内容：" + "\r\n" + TempStr + "\r\n" + @"还需要写入吗？"   , @"姓名长度警告", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                ValidFlag = true;
                            }
                            else
                            {
                                ValidFlag = false;
                            }
                        }
                        if (ValidFlag == true)
                        {
                            // Copies codeByte.Length bytes, at most 20, into NameArry; any
                            // remaining bytes keep the zeros written above.
                            for (i = 0; i < codeByte.Length; i++)
                            {
                                this.NameArry[i] = codeByte[i];
                            } 
                            // The frame carries the chip ID from the last successful read, which
                            // is why writing is enabled only after one.
                            DeviceCommunicationProcess(USB_WRITE_COMMAND);
                        }
                    }
                    else
                    {
                        MessageBox.Show("名称字符太长", @"名称出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch { }
            }
        }
    }
}
