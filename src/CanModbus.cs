/*
 * Reads the Modbus_CAN_Rx and Modbus_CAN_Tx sheets of an Excel workbook through NPOI, in .xlsx or
 * .xls form and with an optional password, and checks every row against per-column rules.
 * ExcelToDataTable1 and ExcelToDataTable2 return those rows as all-text tables. GetRxDataTable and
 * GetTxDataTable turn them into typed tables holding fixed-point values scaled by 10000.
 * OutPutHexString reads those typed columns by name and writes one hex text image: a header with
 * counts, record sizes, a CRC-16 of the body and an XOR check byte, then every Rx record and every
 * Tx record. The readers also fill the public fields modeCounts, txCount and TxList, and each call
 * resets the ones it uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NPOI.HSSF.Record.Crypto;
using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.XSSF.UserModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Text;
using System.IO;
using NPOI.HSSF.UserModel;

namespace CANEthernet_Flash_Tool
{
    public class CanModbus
    {
        /// <summary>
        /// Bytes per Rx record in OutPutHexString's body. The Modbus fields take 2+2+1+1+4+4+8+8 =
        /// 30 and the CAN fields take 1+4+1+2+8+1+1+4+4+8+8 = 42, which gives 72. The header writes
        /// this value and multiplies it by the row count, so any field added to the Rx record must
        /// change this constant as well.
        /// </summary>
        const Int16 Rx_Length = 18 * 4;
        /// <summary>
        /// Bytes per Tx record. The Modbus fields take 2+2+4+4+8+8 = 28 and the CAN fields take
        /// 1+4+8+1+1+4+4+1+2+8+8 = 42, which gives 70, the width OutPutHexString writes for each Tx
        /// row.
        /// </summary>
        const Int16 Tx_Length = 35 * 2;
        /// <summary>
        /// Maps each MUX value seen by ExcelToDataTable1 to the number of rows that use it. It is
        /// rebuilt empty at the start of every call, so it only describes the last Rx sheet that
        /// was read.
        /// </summary>
        public Dictionary<int, int> modeCounts;//模式
        /// <summary>
        /// Number of Tx rows whose Tx_CANID has passed validation. ExcelToDataTable2 sets it to
        /// zero at the start and stops with an error once it passes 1000.
        /// </summary>
        public int txCount = 0;
        /// <summary>
        /// Distinct Tx_CANID strings seen by the last ExcelToDataTable2 call, kept in order of
        /// first appearance and limited to 400 entries.
        /// </summary>
        public List<string> TxList;

        #region Excel文件转DataTable
        /// <summary>
        /// 将Excel文件中的数据读出到DataTable中
        /// </summary>
        /// <param name="filePath">Excel文件路径，绝对路径</param>  
        /// <returns>返回一个DataTable</returns>  
        public DataTable ExcelToDataTable1(string filePath,string password)
        {
            // Columns kept in the returned table. A header must match one of these names exactly
            // after the renaming step, including the full-width parentheses in "Length（bit）" and
            // "Length（bits）". Any other column is read and then dropped before the method returns.
            // Rx_Offset, Rx_Minimum, Rx_Maximum and Rx_Start_Bit exist only through renaming,
            // because the sheet repeats the plain header names.
            String[] TitleList1 = { "RegisterStartAddress", "RegisterAmount", "Start_Bit", "Length（bit）",
            "Ratiofactor","Offset","Minimum","Maximum","CAN_Channel",
            "Rx_CANID","MUX","Flag","Data_Init","Rx_Start_Bit","Length（bits）","Factor",
            "Rx_Offset","Rx_Minimum","Rx_Maximum"};
            // Reset here so MUX counts from an earlier sheet do not add to this one.
            modeCounts=new Dictionary<int, int>();
            DataTable dt = new DataTable();
            IWorkbook workbook;//EXCEL的工作簿
            // The whole file is read into a byte array first, so every NPOI parser below works on
            // an in-memory copy and no file handle stays open while they run. A missing file makes
            // File.ReadAllBytes throw before any workbook logic starts.
            MemoryStream fs = new MemoryStream(File.ReadAllBytes(filePath));//文件流
            ISheet sheet = null;//EXCEL的工作表
            IRow SheetRow1 = null;//EXCEL工作表中的项目行
            string[] Title;//存储项目行项目
            int rowCount;//工作表的总行数
            #region 检查工作簿

            //判断Excel的版本  
            if (Path.GetExtension(filePath) == ".xlsx")//2007版本  
            {
                // With no password the package is opened as a plain .xlsx. Every exception from
                // that constructor, whatever its cause, is reported as the single "password
                // needed" message.
                if (string.IsNullOrEmpty(password))
                {
                    try
                    {
                        workbook = new XSSFWorkbook(fs);
                    }
                    catch
                    {
                        throw new Exception("需要输入密码");
                    }
                }

                else
                {
                    try
                    {
                        // An encrypted .xlsx is stored inside an OLE2 compound file. The code
                        // reads the encryption info from that container, builds the matching
                        // decryptor for the password and parses the decrypted stream as a normal
                        // .xlsx workbook.
                        POIFSFileSystem pfs = new POIFSFileSystem(fs);
                        EncryptionInfo encInfo = new EncryptionInfo(pfs);
                        Decryptor dec = Decryptor.GetInstance(encInfo);
                        dec.VerifyPassword(password);
                        NPOI.Util.InputStream nis = dec.GetDataStream(pfs);
                        workbook = new XSSFWorkbook(nis);
                    }
                    catch
                    {
                        // Every failure in the block above gives this one message. That includes a
                        // wrong password and an unencrypted .xlsx, which cannot be opened as an
                        // OLE2 container.
                        throw new Exception("密码错误 或 不需要输入密码");
                    }
                }
            }
            else if (Path.GetExtension(filePath) == ".xls")//2003版本
            {
                // The .xls path has no separate branch for a password. The value, empty or not, is
                // placed in NPOI's static key property before HSSFWorkbook decodes the records, so
                // the parser can use it if the file is encrypted.
                Biff8EncryptionKey.CurrentUserPassword = password;
                workbook = new HSSFWorkbook(fs);
            }
            else//都不匹配则返回
            {
                // The extension must be exactly ".xlsx" or ".xls". The comparison is
                // case-sensitive, so ".XLSX" also ends here, and callers receive null instead of
                // an exception.
                return null;
            }
            #endregion
            // The sheet is found by its exact name. Row index 1, the second sheet row, holds the
            // headers, and data starts at index 3 further down.
            sheet = workbook.GetSheet("Modbus_CAN_Rx");
            SheetRow1 = sheet.GetRow(1);//获得项目行

            // LastCellNum is one past the last used cell index, so there is one slot per header
            // cell. The array starts with every slot null, so the Contains checks below only see
            // names already given to columns on the left.
            Title = new string[SheetRow1.LastCellNum];
            #region 获得项目行，存到 Title中
            // The first time a header appears it keeps its name. The second "Offset", "Minimum",
            // "Maximum" or "Start_Bit" is renamed with an Rx_ prefix. Any other repeated header
            // becomes its own column index as text. For example, if "Offset" is at index 5 and
            // again at 16, index 16 becomes "Rx_Offset", and a second "Flag" at index 20 becomes
            // "20". This keeps the column names unique for the DataTable.
            for (int j = 0; j < SheetRow1.LastCellNum; j++)
            {
                if (Title.Contains("Offset") && SheetRow1.GetCell(j).ToString() == "Offset")
                    Title[j] = "Rx_Offset";
                else if (Title.Contains("Minimum") && SheetRow1.GetCell(j).ToString() == "Minimum")
                    Title[j] = "Rx_Minimum";
                else if (Title.Contains("Maximum") && SheetRow1.GetCell(j).ToString() == "Maximum")
                    Title[j] = "Rx_Maximum";
                else if (Title.Contains("Start_Bit") && SheetRow1.GetCell(j).ToString() == "Start_Bit")
                    Title[j] = "Rx_Start_Bit";
                else if (Title.Contains(SheetRow1.GetCell(j).ToString()))
                    Title[j] = j + "";
                else
                    Title[j] = SheetRow1.GetCell(j).ToString();
            }
            #endregion
            #region 项目赋给datatable
            // Every header becomes a string column, including the ones that are dropped later.
            // Column j of the table therefore lines up with cell j of every sheet row.
            foreach (string str in Title)
            {
                dt.Columns.Add(str, typeof(string));
            }
            #endregion
            // LastRowNum is the zero-based index of the last row, which is why the loop below uses
            // <=.
            rowCount = sheet.LastRowNum;
            List<string> RegisterStartAddresses = new List<string>();
            List<string> RxCanIds = new List<string>();
            #region 取出表的所有内容赋给dt
            // Data rows start at sheet index 3. The loop ends at the first row that is missing or
            // has an empty or whitespace cell in column 1, so any rows after that gap are never
            // read.
            for (int i = 3; i <= rowCount; ++i)
            {
                #region 遍历第二列，若出现 空 则 终止循环
                IRow row = sheet.GetRow(i);
                if (row == null || row.GetCell(1) == null || string.IsNullOrWhiteSpace(row.GetCell(1) + ""))
                    break;
                #endregion

                #region 写入DataRow
                // The row is only added to dt after every column has passed. Any failure leaves
                // the method with an exception before the Add call.
                DataRow dataRow = dt.NewRow();
                for (int j = 0; j < Title.Length; j++)
                {
                    #region 项目列表1
                    try
                    {
                        // Listed columns get the trimmed cell text. Other columns only take column
                        // 3's text as a placeholder, because they are removed after the loop. A
                        // missing cell raises an exception, which the catch turns into an "empty
                        // data" message naming the sheet row as i+1.
                        if (TitleList1.Contains(Title[j]))//TitleList中不包含空值
                            dataRow[Title[j]] = row.GetCell(j).ToString().Trim();//写正常数据
                        else
                            dataRow[Title[j]] = row.GetCell(3).ToString();
                    }
                    catch
                    {
                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据不能为空");
                    }
                    #endregion

                    try
                    {
                        #region 有重复报错
                        // The duplicate check runs when the loop reaches "Length（bits）" and reads
                        // Rx_CANID, RegisterStartAddress, Rx_Start_Bit, Start_Bit and
                        // "Length（bit）" from the same row. Those columns must therefore sit to the
                        // left of "Length（bits）" in the sheet, or their values would still be
                        // empty when the check reads them.
                        if (Title[j] == "Length（bits）")
                        {
                            if(RxCanIds.Contains(dataRow["Rx_CANID"].ToString()))
                            {
                                // RegisterStartAddresses, RxCanIds and dt.Rows grow
                                // together, one entry per accepted row, so index k refers to the
                                // same earlier row in all three. The message adds 4 to k to turn
                                // it into a sheet row number, so k = 0 is row 4.
                                for (int k = 0; k < RxCanIds.Count; k++)
                                {
                                    // A row only counts as a duplicate when its CAN ID, register
                                    // start address and both bit ranges all equal those of one
                                    // earlier row. The same ID and address with a different
                                    // Start_Bit is accepted.
                                    if (dataRow["Rx_CANID"].ToString() == RxCanIds[k] && dataRow["RegisterStartAddress"].ToString() == RegisterStartAddresses[k])
                                        if (dataRow["Rx_Start_Bit"].ToString() == dt.Rows[k]["Rx_Start_Bit"].ToString()
                                            && dataRow["Length（bits）"].ToString() == dt.Rows[k]["Length（bits）"].ToString()
                                            && dataRow["Start_Bit"].ToString() == dt.Rows[k]["Start_Bit"].ToString()
                                            && dataRow["Length（bit）"].ToString() == dt.Rows[k]["Length（bit）"].ToString())
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的RegisterStartAddress数据与第" + (k + 1 + 3) + "行的重复");
                                }
                            }
                            // The current row is recorded only after the comparison, and only
                            // once, so it never matches itself.
                            RegisterStartAddresses.Add(dataRow["RegisterStartAddress"].ToString());
                            RxCanIds.Add(dataRow["Rx_CANID"].ToString());
                        }
                        #endregion

                        // Each case checks the value already stored in dataRow, and some write
                        // back a normalised form. Checks that read Title[j - 1] need the partner
                        // column directly to the left: Start_Bit before "Length（bit）",
                        // Rx_Start_Bit before "Length（bits）", and each minimum before its maximum.
                        switch (Title[j])
                        {
                            #region RegisterStartAddress
                            case ("RegisterStartAddress"):
                                // Removes the "0x" prefix and spaces. Both replacements are
                                // case-sensitive, so "0X" stays in place. Exactly four hex digits
                                // must remain: "0x 1F40" becomes "1F40", while "1F4" and "0X1F40"
                                // fail the length test.
                                dataRow[Title[j]] = dataRow[Title[j]].ToString().Replace("0x", "").Replace(" ", "");

                                Boolean bIsHexR = Regex.IsMatch(dataRow[Title[j]].ToString(), "^[A-Fa-f0-9]+$");
                                if (dataRow[Title[j]].ToString().Length == 4)
                                {
                                    if (!bIsHexR)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为16进制");
                                }
                                else
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据错误");
                                }
                                break;
                            #endregion

                            #region RegisterAmount   Flag
                            case ("RegisterAmount"):
                            case ("Flag"):
                                // The pattern accepts only unsigned digit strings, so a value that
                                // passes is 0 or more. The range test then limits it to at most
                                // 65535, the largest value that later fits in four hex digits.
                                Boolean bIsNumR3 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR3)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number > 65535 || number < -65535)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在-65535~65535");
                                }
                                break;
                            #endregion

                            #region Start_Bit  Length（bit）
                            case ("Start_Bit"):
                            case ("Length（bit）"):
                                // Both bit fields must be unsigned integers. This is the
                                // register-side bit range inside one 16-bit Modbus register.
                                Boolean bIsNumR4 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR4)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字或大于等于0");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number < 0)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须大于或等于0");

                                    #region 验证Start_Bit加Length（bit）需要在16以内
                                    // "Length（bit）" is checked together with the column to its
                                    // left, expected to be Start_Bit. Start 8 with length 8 gives
                                    // 16 and passes. Start 10 with length 8 gives 18 and fails.
                                    // Start 0 with length 0 fails as an empty range.
                                    if (Title[j].Contains("Length（bit）"))
                                    {
                                        if (number + double.Parse(dataRow[Title[j - 1]].ToString()) > 16)
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "," + Title[j] + "之和必须在16以内");
                                        if (number + double.Parse(dataRow[Title[j - 1]].ToString()) == 0)
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "," + Title[j] + "之和不能为0");
                                    }
                                    #endregion
                                }
                                break;
                            #endregion

                            #region MUX
                            case ("MUX"):
                                // MUX must be an unsigned integer no larger than 255, which is why
                                // GetRxDataTable can store it with Convert.ToByte.
                                Boolean bIsNumR5 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR5)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number > 255 || number < -255)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在-255~255");


                                    // After the checks above this is 0 to 255, so int.Parse cannot
                                    // fail here.
                                    int mode = int.Parse(dataRow[Title[j]].ToString());


                                    // The count for each MUX value grows by one for each row that
                                    // uses it.
                                    if (modeCounts.ContainsKey(mode))
                                        modeCounts[mode]++;
                                    else
                                        modeCounts.Add(mode, 1);
                                    // Rows with MUX 9 may reach 600, and rows with any other value
                                    // may reach 280. The 601st row with 9, or the 281st row with
                                    // another value, stops the read even though the messages say
                                    // "less than".
                                    if (mode == 9 && modeCounts[mode] > 600)//模式9条数
                                        throw new Exception(sheet.SheetName + ":模式9的条数必须小于600");
                                    if (mode != 9 && modeCounts[mode] > 280)
                                        throw new Exception(sheet.SheetName + ":模式" + mode + "的条数必须小于280");

                                }
                                break;
                            #endregion

                            #region Ratiofactor Offset
                            case ("Ratiofactor"):
                            case ("Offset"):
                            case ("Factor"):
                            case ("Rx_Offset"):
                                // Accepts an optional minus sign, digits and an optional fraction,
                                // such as "-1.5" or "3". It rejects ".5", "+1" and exponent forms.
                                Boolean bIsNumR2 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^(-?\d+)(\.\d+)?$");
                                if (!bIsNumR2)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为整数或小数");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    // This only bounds the typed text. GetRxDataTable later
                                    // multiplies by 10000 into an int, which holds a much smaller
                                    // range.
                                    if (number > 4294967295 || number < -4294967295)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在-4294967295~4294967295");
                                }
                                break;
                            #endregion

                            #region Maximum Minimum
                            case ("Minimum"):
                            case ("Maximum"):
                            case ("Rx_Minimum"):
                            case ("Rx_Maximum"):
                                Boolean bIsNumR7 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^(-?\d+)(\.\d+)?$");
                                if (!bIsNumR7)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为整数或小数");
                                }
                                else
                                {
                                    #region 必须小于或等于Maximum
                                    // Only titles containing "Maximum" run this check, against the
                                    // column directly to the left. A minimum of 10 with a maximum
                                    // of 5 throws. Equal values pass.
                                    if (Title[j].Contains("Maximum"))
                                    {
                                        if (double.Parse(dataRow[Title[j - 1]].ToString()) > double.Parse(dataRow[Title[j]].ToString()))
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "数据必须小于或等于" + Title[j]);
                                    }
                                    #endregion
                                }
                                break;
                            #endregion

                            #region CAN_Channel
                            case ("CAN_Channel"):
                                // The channel must be 0 or 1, so it fits the byte column later.
                                Boolean bIsNumR = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number < 0 || number > 1)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在0~1");

                                }
                                break;
                            #endregion

                            #region Rx_CANID
                            case ("Rx_CANID"):
                                // After removing "0x" and spaces the ID must be exactly eight hex
                                // digits, four bytes. For example, "0x18FF 1234" becomes
                                // "18FF1234". The normalised text is written back, so the
                                // duplicate check and the output use this form.
                                dataRow[Title[j]] = dataRow[Title[j]].ToString().Replace("0x", "").Replace(" ", "");

                                if (dataRow[Title[j]].ToString().Length == 8)
                                {
                                    Boolean bIsHex = Regex.IsMatch(dataRow[Title[j]].ToString(), "^[A-Fa-f0-9]+$");
                                    if (!bIsHex)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为16进制");
                                }
                                else
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据错误");
                                }
                                break;
                            #endregion

                            #region Data_Init
                            case ("Data_Init"):
                                // Any non-empty run of hex digits passes here. An empty value
                                // fails because the pattern needs at least one digit. More than 16
                                // digits passes here but overflows later in Convert.ToInt64.
                                dataRow[Title[j]] = dataRow[Title[j]].ToString().Replace("0x", "").Replace(" ", "");
                                Boolean bIsHex12 = Regex.IsMatch(dataRow[Title[j]].ToString(), "^[A-Fa-f0-9]+$");
                                if (!bIsHex12)
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为16进制");
                                break;
                            #endregion

                            #region Rx_Start_Bit
                            case ("Rx_Start_Bit"):
                            case ("Length（bits）"):
                                // Both fields are limited to 0–64, the bit positions of an 8-byte
                                // CAN payload.
                                Boolean bIsNumR1 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR1)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字或大于等于0");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number < 0 || number > 64)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在0~64");

                                    #region 验证Start_Bit加Length需要在64以内
                                    // Same pairing as the 16-bit check, but with a limit of 64.
                                    // Start 56 with length 8 passes. Start 60 with length 8 fails.
                                    if (Title[j].Contains("Length（bits）"))
                                    {
                                        if (number + double.Parse(dataRow[Title[j - 1]].ToString()) > 64)
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "," + Title[j] + "之和必须在64以内");
                                        if (number + double.Parse(dataRow[Title[j - 1]].ToString()) == 0)
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "," + Title[j] + "之和不能为0");
                                    }
                                    #endregion
                                }
                                break;
                                #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the checks, including parse errors, reaches the
                        // caller as a plain Exception carrying only the original message.
                        throw new Exception(ex.Message);
                    }
                }
                // A row reaches the table only after all its columns pass. dt.Rows therefore stays
                // in step with RegisterStartAddresses and RxCanIds.
                dt.Rows.Add(dataRow);
                #endregion
            }
            #endregion
            // Drops the placeholder columns and any header not in TitleList1, so callers only see
            // known column names.
            foreach (string str in Title)
            {
                if (!TitleList1.Contains(str))
                    dt.Columns.Remove(str);
            }
            return dt;
        }
        #endregion



        #region Excel文件转DataTable
        /// <summary>
        /// 将Excel文件中的数据读出到DataTable中
        /// </summary>
        /// <param name="filePath">Excel文件路径，绝对路径</param>  
        /// <returns>返回一个DataTable</returns>  
        public DataTable ExcelToDataTable2(string filePath, string password)
        {
            // Names kept for the Tx sheet. Unlike the Rx list, the bit range uses "Length（bit）".
            // Tx_Offset, Tx_Minimum and Tx_Maximum come from renaming repeated headers.
            String[] TitleList1 = { "RegisterStartAddress", "RegisterAmount",
            "Ratiofactor","Offset","Minimum","Maximum","CAN_Channel",
            "Tx_CANID","Data_Init","Start_Bit","Length（bit）","Factor",
            "Tx_Offset","TxMethod","CycleTime","Tx_Minimum","Tx_Maximum"};
            DataTable dt = new DataTable();
            // txCount and TxList are reset so that the limits below apply to this sheet alone.
            txCount = 0;
            TxList = new List<string>();
            IWorkbook workbook;//EXCEL的工作簿
            MemoryStream fs = new MemoryStream(File.ReadAllBytes(filePath));//文件流
            ISheet sheet = null;//EXCEL的工作表
            IRow SheetRow1 = null;//EXCEL工作表中的项目行
            string[] Title;//存储项目行项目
            int rowCount;//工作表的总行数
            #region 检查工作簿

            //判断Excel的版本  
            if (Path.GetExtension(filePath) == ".xlsx")//2007版本  
            {
                if (string.IsNullOrEmpty(password))
                {
                    try
                    {
                        workbook = new XSSFWorkbook(fs);
                    }
                    catch
                    {
                        throw new Exception("需要输入密码");
                    }
                }

                else
                {
                    try
                    {
                        POIFSFileSystem pfs = new POIFSFileSystem(fs);
                        EncryptionInfo encInfo = new EncryptionInfo(pfs);
                        Decryptor dec = Decryptor.GetInstance(encInfo);
                        dec.VerifyPassword(password);
                        NPOI.Util.InputStream nis = dec.GetDataStream(pfs);
                        workbook = new XSSFWorkbook(nis);
                    }
                    catch
                    {
                        throw new Exception("密码错误 或 不需要输入密码");
                    }
                }
            }
            else if (Path.GetExtension(filePath) == ".xls")//2003版本
            {
                Biff8EncryptionKey.CurrentUserPassword = password;
                workbook = new HSSFWorkbook(fs);
            }
            else//都不匹配则返回
            {
                return null;
            }
            #endregion
            // Same layout as the Rx sheet: headers at index 1 and data from index 3.
            sheet = workbook.GetSheet("Modbus_CAN_Tx");
            SheetRow1 = sheet.GetRow(1);//获得项目行

            Title = new string[SheetRow1.LastCellNum];
            #region 获得项目行，存到 Title中
            // Only repeated Offset, Minimum and Maximum headers get a Tx_ prefix. A second
            // Start_Bit is handled by the generic rule and named by its index.
            for (int j = 0; j < SheetRow1.LastCellNum; j++)
            {
                if (Title.Contains("Offset") && SheetRow1.GetCell(j).ToString() == "Offset")
                    Title[j] = "Tx_Offset";
                else if (Title.Contains("Minimum") && SheetRow1.GetCell(j).ToString() == "Minimum")
                    Title[j] = "Tx_Minimum";
                else if (Title.Contains("Maximum") && SheetRow1.GetCell(j).ToString() == "Maximum")
                    Title[j] = "Tx_Maximum";
                else if (Title.Contains(SheetRow1.GetCell(j).ToString()))
                    Title[j] = j + "";
                else
                    Title[j] = SheetRow1.GetCell(j).ToString();
            }
            #endregion
            #region 项目赋给datatable
            foreach (string str in Title)
            {
                dt.Columns.Add(str, typeof(string));
            }
            #endregion
            rowCount = sheet.LastRowNum;
            List<string> TxCanIds = new List<string>();
            List<string> RegisterAmounts = new List<string>();
            #region 取出表的所有内容赋给dt
            for (int i = 3; i <= rowCount; ++i)
            {
                #region 遍历第二列，若出现 空 则 终止循环
                IRow row = sheet.GetRow(i);
                if (row == null || row.GetCell(1) == null || string.IsNullOrWhiteSpace(row.GetCell(1) + ""))
                    break;
                #endregion

                #region 写入DataRow
                DataRow dataRow = dt.NewRow();
                for (int j = 0; j < Title.Length; j++)
                {
                    #region 项目列表1
                    try
                    {
                        // Listed columns get the trimmed cell text, and a missing cell throws the
                        // "empty data" message. Other columns take the text of the next cell to
                        // the right. The + "" turns a missing cell into an empty string, so these
                        // placeholder columns cannot fail.
                        if (TitleList1.Contains(Title[j]))//TitleList中不包含空值
                            dataRow[Title[j]] = row.GetCell(j).ToString().Trim();//写正常数据
                        else
                            dataRow[Title[j]] = row.GetCell(j+1) + "";
                    }
                    catch
                    {
                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据不能为空");
                    }
                    #endregion

                    try
                    {
                        #region 有重复报错
                        // Runs when the loop reaches "Length（bit）". Tx_CANID, RegisterAmount and
                        // Start_Bit must come before it in the sheet for their values to be
                        // present.
                        if (Title[j] == "Length（bit）")
                        {
                            if (TxCanIds.Contains(dataRow["Tx_CANID"].ToString()))
                            {
                                for (int k = 0; k < TxCanIds.Count; k++)
                                {
                                    // A Tx row is a duplicate when its CAN ID, RegisterAmount,
                                    // Start_Bit and length all match an earlier row. The message
                                    // turns index k into sheet row k+4.
                                    if (dataRow["Tx_CANID"].ToString() == TxCanIds[k] && dataRow["RegisterAmount"].ToString() == RegisterAmounts[k])
                                        if (dataRow["Start_Bit"].ToString() == dt.Rows[k]["Start_Bit"].ToString()
                                            && dataRow["Length（bit）"].ToString() == dt.Rows[k]["Length（bit）"].ToString())
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的RegisterAmount数据与第" + (k + 1 + 3) + "行的重复");
                                }
                            }
                            // These two lists and dt.Rows gain one entry per accepted row, so
                            // index k refers to the same earlier row in all three.
                            TxCanIds.Add(dataRow["Tx_CANID"].ToString());
                            RegisterAmounts.Add(dataRow["RegisterAmount"].ToString());
                        }
                        #endregion

                        switch (Title[j])
                        {
                            #region RegisterStartAddress
                            case ("RegisterStartAddress"):
                                dataRow[Title[j]] = dataRow[Title[j]].ToString().Replace("0x", "").Replace(" ", "");

                                Boolean bIsHexT = Regex.IsMatch(dataRow[Title[j]].ToString(), "^[A-Fa-f0-9]+$");
                                if (dataRow[Title[j]].ToString().Length == 4)
                                {
                                    if (!bIsHexT)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为16进制");
                                }
                                else
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据错误");
                                }
                                break;
                            #endregion

                            #region RegisterAmount
                            case ("RegisterAmount"):
                                Boolean bIsNumR3 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR3)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number > 65535 || number < -65535)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在-65535~65535");
                                }
                                break;
                            #endregion

                            #region Ratiofactor Offset
                            case ("Ratiofactor"):
                            case ("Offset"):
                            case ("Factor"):
                            case ("Tx_Offset"):
                                Boolean bIsNumR2 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^(-?\d+)(\.\d+)?$");
                                if (!bIsNumR2)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为整数或小数");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number > 4294967295 || number < -4294967295)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在-4294967295~4294967295");
                                }
                                break;
                            #endregion

                            #region Maximum Minimum
                            case ("Minimum"):
                            case ("Maximum"):
                            case ("Tx_Minimum"):
                            case ("Tx_Maximum"):
                                Boolean bIsNumR7 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^(-?\d+)(\.\d+)?$");
                                if (!bIsNumR7)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为整数或小数");
                                }
                                else
                                {
                                    #region 必须小于或等于Maximum
                                    if (Title[j].Contains("Maximum"))
                                    {
                                        if (double.Parse(dataRow[Title[j - 1]].ToString()) > double.Parse(dataRow[Title[j]].ToString()))
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "数据必须小于或等于" + Title[j]);
                                    }
                                    #endregion
                                }
                                break;
                            #endregion

                            #region CAN_Channel
                            case ("CAN_Channel"):
                                Boolean bIsNumR = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number < 0 || number > 1)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在0~1");

                                }
                                break;
                            #endregion

                            #region Tx_CANID
                            case ("Tx_CANID"):
                                dataRow[Title[j]] = dataRow[Title[j]].ToString().Replace("0x", "").Replace(" ", "");

                                if (dataRow[Title[j]].ToString().Length == 8)
                                {
                                    Boolean bIsHex = Regex.IsMatch(dataRow[Title[j]].ToString(), "^[A-Fa-f0-9]+$");
                                    if (!bIsHex)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为16进制");
                                }
                                else
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据错误");
                                }
                                // TxList keeps each normalised ID once. The 401st distinct ID
                                // throws.
                                if (!TxList.Contains(dataRow[Title[j]].ToString()))
                                    TxList.Add(dataRow[Title[j]].ToString());
                                if (TxList.Count() > 400)
                                    throw new Exception(sheet.SheetName + ":Tx_CANID的CANID不同数量必须小于400");
                                // Every Tx row with a valid ID is counted, including repeated IDs.
                                // The 1001st row throws, which keeps the header's four-digit Tx
                                // count large enough.
                                txCount++;
                                if (txCount > 1000)
                                    throw new Exception(sheet.SheetName + ":Tx_CANID的条数必须小于1000");
                                break;
                            #endregion

                            #region Data_Init
                            case ("Data_Init"):
                                dataRow[Title[j]] = dataRow[Title[j]].ToString().Replace("0x", "").Replace(" ", "");
                                Boolean bIsHex12 = Regex.IsMatch(dataRow[Title[j]].ToString(), "^[A-Fa-f0-9]+$");
                                if (!bIsHex12)
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为16进制");
                                break;
                            #endregion

                            #region Start_Bit
                            case ("Start_Bit"):
                            case ("Length（bit）"):
                                Boolean bIsNumR1 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR1)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字或大于等于0");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number < 0 || number > 64)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在0~64");

                                    #region 验证Start_Bit加Length需要在64以内
                                    if (Title[j].Contains("Length（bit）"))
                                    {
                                        if (number + double.Parse(dataRow[Title[j - 1]].ToString()) > 64)
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "," + Title[j] + "之和必须在64以内");
                                        if (number + double.Parse(dataRow[Title[j - 1]].ToString()) == 0)
                                            throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j - 1] + "," + Title[j] + "之和不能为0");
                                    }
                                    #endregion
                                }
                                break;
                            #endregion

                            #region TxMethod
                            // Only 0 or 1 is accepted. It is later written as a single byte.
                            case ("TxMethod"):
                                Boolean bIsNumRR = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumRR)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number != 0 && number != 1)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制为0或1");
                                }
                                break;
                            #endregion

                            #region CycleTime
                            // Unsigned digits up to 65535, matching the four-hex-digit unsigned
                            // field that OutPutHexString writes.
                            case ("CycleTime"):
                                Boolean bIsNumR6 = Regex.IsMatch(dataRow[Title[j]].ToString(), @"^\d+$");
                                if (!bIsNumR6)
                                {
                                    throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须为数字");
                                }
                                else
                                {
                                    double number = double.Parse(dataRow[Title[j]].ToString());
                                    if (number > 65535 || number < -65535)
                                        throw new Exception(sheet.SheetName + ":第" + (i + 1) + "行的" + Title[j] + "数据必须限制在-65535~65535");
                                }
                                break;
                                #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in the Rx reader, every failure leaves as a plain Exception with only
                        // the message text.
                        throw new Exception(ex.Message);
                    }
                }
                dt.Rows.Add(dataRow);
                #endregion
            }
            #endregion

            foreach (string str in Title)
            {
                if (!TitleList1.Contains(str))
                    dt.Columns.Remove(str);
            }
            return dt;
        }
        #endregion

        /// <summary>
        /// Takes the table returned by ExcelToDataTable1 and builds typed rows for output. Every
        /// source column it reads must be present, or the indexer throws. Decimal fields are stored
        /// as fixed-point integers scaled by 10000, so four decimal places survive.
        /// </summary>
        public DataTable GetRxDataTable(DataTable dt)
        {
            DataTable dt_Rx = new DataTable();

            dt_Rx.Columns.Add("Modbus_RegisterStartAddress", typeof(string));
            // A short holds the register count, and values above 32767 are stored wrapped. For
            // example, 40000 is stored as -25536, and OutPutHexString prints it as "9C40", the
            // original 16-bit pattern.
            dt_Rx.Columns.Add("Modbus_RegisterAmount", typeof(short));
            dt_Rx.Columns.Add("Modbus_MStartBit", typeof(byte));
            dt_Rx.Columns.Add("Modbus_Mlength", typeof(byte));
            dt_Rx.Columns.Add("Modbus_Ratiofactor", typeof(int));
            dt_Rx.Columns.Add("Modbus_Offset", typeof(int));
            dt_Rx.Columns.Add("Modbus_Minimum", typeof(long));
            dt_Rx.Columns.Add("Modbus_Maximum", typeof(long));
            dt_Rx.Columns.Add("Rx_CAN_Channel", typeof(byte));
            dt_Rx.Columns.Add("Rx_CANID", typeof(string));
            dt_Rx.Columns.Add("Rx_MUX", typeof(byte));
            dt_Rx.Columns.Add("Rx_FLAG", typeof(short));
            dt_Rx.Columns.Add("Rx_DATA0-7", typeof(long));
            dt_Rx.Columns.Add("Rx_Start_Bit", typeof(byte));
            dt_Rx.Columns.Add("Rx_Length", typeof(byte));
            dt_Rx.Columns.Add("Rx_Factor", typeof(int));
            dt_Rx.Columns.Add("Rx_Offset", typeof(int));
            dt_Rx.Columns.Add("Rx_Minimum", typeof(long));
            dt_Rx.Columns.Add("Rx_Maximum", typeof(long));

            foreach (DataRow dr in dt.Rows)
            {
                DataRow dr_Rx = dt_Rx.NewRow();
                dr_Rx["Modbus_RegisterStartAddress"] = dr["RegisterStartAddress"].ToString().Replace("0x", "").Replace(" ", "");
                // Convert.ToUInt16 accepts 0–65535, the range the reader already checks. The cast
                // to short keeps the same 16 bits.
                dr_Rx["Modbus_RegisterAmount"] = (short)Convert.ToUInt16(dr["RegisterAmount"].ToString().Replace("0x", "").Replace(" ", ""));
                dr_Rx["Modbus_MStartBit"] = Convert.ToByte(dr["Start_Bit"].ToString().Replace("0x", "").Replace(" ", ""));
                dr_Rx["Modbus_Mlength"] = Convert.ToByte(dr["Length（bit）"].ToString().Replace("0x", "").Replace(" ", ""));
                float ff = Convert.ToSingle(dr["Factor"].ToString().Replace("0x", "").Replace(" ", ""));
                float f0 = Convert.ToSingle(dr["Rx_Offset"].ToString().Replace("0x", "").Replace(" ", ""));
                // Decimal fields go through float and are multiplied by 10000. A ratio factor of
                // 0.5 becomes 5000 and -1.5 becomes -15000. Because float keeps about seven
                // significant digits, large values with many decimals can lose their last places.
                float f1 = Convert.ToSingle(dr["Ratiofactor"].ToString().Replace("0x", "").Replace(" ", ""))*10000;
                float f2 = Convert.ToSingle(dr["Offset"].ToString().Replace("0x", "").Replace(" ", ""))*10000;
                // The int columns hold the scaled value, so only inputs of about ±214748.3647 or
                // less fit here; a larger one, which the reader's ±4294967295 check lets through,
                // throws OverflowException instead of storing a wrong value.
                dr_Rx["Modbus_Ratiofactor"] = checked((int)f1);
                dr_Rx["Modbus_Offset"] = checked((int)f2);
                // The cast to long drops the fraction, toward zero. A minimum of -1.23456 becomes
                // about -12345.6 and is stored as -12345. No checked context is used on these two
                // fields.
                dr_Rx["Modbus_Minimum"] = (long)(Convert.ToSingle(dr["Minimum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dr_Rx["Modbus_Maximum"] = (long)(Convert.ToSingle(dr["Maximum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dr_Rx["Rx_CAN_Channel"] = Convert.ToByte(dr["CAN_Channel"].ToString().Replace("0x", "").Replace(" ", ""));
                dr_Rx["Rx_CANID"] = dr["Rx_CANID"].ToString().Replace("0x", "").Replace(" ", "");
                dr_Rx["Rx_MUX"] = Convert.ToByte(dr["MUX"].ToString().Replace("0x", "").Replace(" ", ""));
                dr_Rx["Rx_FLAG"] = (short)Convert.ToUInt16(dr["Flag"].ToString().Replace("0x", "").Replace(" ", ""));
                // Data_Init is parsed as base 16 into 64 bits. Sixteen digits with the top bit set
                // give a negative long, and X16 later prints the same 16 digits back.
                dr_Rx["Rx_DATA0-7"] = Convert.ToInt64(dr["Data_Init"].ToString().Replace("0x", "").Replace(" ", ""), 16);
                dr_Rx["Rx_Start_Bit"] = Convert.ToByte(dr["Rx_Start_Bit"].ToString().Replace("0x", "").Replace(" ", ""));
                dr_Rx["Rx_Length"] = Convert.ToByte(dr["Length（bits）"].ToString().Replace("0x", "").Replace(" ", ""));
                // The CAN-side factor and offset use the same ×10000 scaling and overflow rule as
                // the Modbus ratio factor and offset above.
                float rFF = ff * 10000;
                dr_Rx["Rx_Factor"] = checked((int)rFF);
                float rF0 = f0 * 10000;
                dr_Rx["Rx_Offset"] = checked((int)(rF0));
                dr_Rx["Rx_Minimum"] = (long)(Convert.ToSingle(dr["Rx_Minimum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dr_Rx["Rx_Maximum"] = (long)(Convert.ToSingle(dr["Rx_Maximum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dt_Rx.Rows.Add(dr_Rx);
            }
            return dt_Rx;
        }

        /// <summary>
        /// The Tx version of GetRxDataTable, built from ExcelToDataTable2's table. It applies the
        /// same ×10000 fixed-point rules and adds TxMethod and CycleTime without scaling.
        /// </summary>
        public DataTable GetTxDataTable(DataTable dt)
        {
            DataTable dt_Tx = new DataTable();

            dt_Tx.Columns.Add("Modbus_RegisterStartAddress", typeof(string));
            dt_Tx.Columns.Add("Modbus_RegisterAmount", typeof(short));
            dt_Tx.Columns.Add("Modbus_Ratiofactor", typeof(int));
            dt_Tx.Columns.Add("Modbus_Offset", typeof(int));
            dt_Tx.Columns.Add("Modbus_Minimum", typeof(long));
            dt_Tx.Columns.Add("Modbus_Maximum", typeof(long));
            dt_Tx.Columns.Add("Tx_CAN_Channel", typeof(byte));
            dt_Tx.Columns.Add("Tx_CANID", typeof(string));
            dt_Tx.Columns.Add("Tx_DATA0-7", typeof(long));
            dt_Tx.Columns.Add("Tx_Start_Bit", typeof(byte));
            dt_Tx.Columns.Add("Tx_Length", typeof(byte));
            dt_Tx.Columns.Add("Tx_Factor", typeof(int));
            dt_Tx.Columns.Add("Tx_Offset", typeof(int));
            dt_Tx.Columns.Add("Tx_TxMethod", typeof(int));
            dt_Tx.Columns.Add("Tx_CycleTime", typeof(int));
            dt_Tx.Columns.Add("Tx_Minimum", typeof(long));
            dt_Tx.Columns.Add("Tx_Maximum", typeof(long));

            foreach (DataRow dr in dt.Rows)
            {
                DataRow dr_Tx = dt_Tx.NewRow();
                dr_Tx["Modbus_RegisterStartAddress"] = dr["RegisterStartAddress"].ToString().Replace("0x", "").Replace(" ", "");
                dr_Tx["Modbus_RegisterAmount"] = (short)Convert.ToUInt16(dr["RegisterAmount"].ToString().Replace("0x", "").Replace(" ", ""));

                float ff = Convert.ToSingle(dr["Factor"].ToString().Replace("0x", "").Replace(" ", ""));
                float f0 = Convert.ToSingle(dr["Tx_Offset"].ToString().Replace("0x", "").Replace(" ", ""));
                float f1 = Convert.ToSingle(dr["Ratiofactor"].ToString().Replace("0x", "").Replace(" ", ""))*10000;
                float f2 = Convert.ToSingle(dr["Offset"].ToString().Replace("0x", "").Replace(" ", ""))*10000;
                dr_Tx["Modbus_Ratiofactor"] = checked((int)f1);
                dr_Tx["Modbus_Offset"] = checked((int)f2);
                dr_Tx["Modbus_Minimum"] = (long)(Convert.ToSingle(dr["Minimum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dr_Tx["Modbus_Maximum"] = (long)(Convert.ToSingle(dr["Maximum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dr_Tx["Tx_CAN_Channel"] = Convert.ToByte(dr["CAN_Channel"].ToString().Replace("0x", "").Replace(" ", ""));
                dr_Tx["Tx_CANID"] = dr["Tx_CANID"].ToString().Replace("0x", "").Replace(" ", "");
                dr_Tx["Tx_DATA0-7"] = Convert.ToInt64(dr["Data_Init"].ToString().Replace("0x", "").Replace(" ", ""), 16);
                dr_Tx["Tx_Start_Bit"] = Convert.ToByte(dr["Start_Bit"].ToString().Replace("0x", "").Replace(" ", ""));
                dr_Tx["Tx_Length"] = Convert.ToByte(dr["Length（bit）"].ToString().Replace("0x", "").Replace(" ", ""));
                float rFF = ff * 10000;
                dr_Tx["Tx_Factor"] = checked((int)rFF);
                float rF0 = f0 * 10000;
                dr_Tx["Tx_Offset"] = checked((int)(rF0));
                // TxMethod and CycleTime are stored as text into int columns. The DataTable
                // converts them when they are assigned, and text that is not a number throws at
                // that point.
                dr_Tx["Tx_TxMethod"] = dr["TxMethod"].ToString().Replace("0x", "").Replace(" ", "");
                dr_Tx["Tx_CycleTime"] = dr["CycleTime"].ToString().Replace("0x", "").Replace(" ", "");
                dr_Tx["Tx_Minimum"] = (long)(Convert.ToSingle(dr["Tx_Minimum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dr_Tx["Tx_Maximum"] = (long)(Convert.ToSingle(dr["Tx_Maximum"].ToString().Replace("0x", "").Replace(" ", "")) * 10000);
                dt_Tx.Rows.Add(dr_Tx);
            }
            return dt_Tx;
        }

        /// <summary>
        /// Needs tables with the column names and types built by GetRxDataTable and GetTxDataTable.
        /// The body is every Rx record followed by every Tx record, each field as fixed-width
        /// uppercase hex in the order its record constant adds up.
        /// </summary>
        public string OutPutHexString(DataTable dt_RX, DataTable dt_TX)
        {
            StringBuilder sb_Body = new StringBuilder();

            // Each Rx row adds 144 hex characters, 72 bytes. That only holds when the address text
            // has four digits and the CAN ID text has eight, which the readers check and CheckLen
            // tests again.
            foreach (DataRow dr in dt_RX.Rows)
            {
                sb_Body.Append(dr["Modbus_RegisterStartAddress"].ToString());
                // Fixed hex widths print negative values as two's complement. A register amount
                // stored as -1 becomes "FFFF", and an offset of -15000 becomes "FFFFC568".
                sb_Body.Append(Convert.ToInt16(dr["Modbus_RegisterAmount"]).ToString("X4"));
                sb_Body.Append(Convert.ToByte(dr["Modbus_MStartBit"]).ToString("X2"));
                sb_Body.Append(Convert.ToByte(dr["Modbus_Mlength"]).ToString("X2"));
                sb_Body.Append(Convert.ToInt32(dr["Modbus_Ratiofactor"]).ToString("X8"));
                sb_Body.Append(Convert.ToInt32(dr["Modbus_Offset"]).ToString("X8"));
                sb_Body.Append(Convert.ToInt64(dr["Modbus_Minimum"]).ToString("X16"));
                sb_Body.Append(Convert.ToInt64(dr["Modbus_Maximum"]).ToString("X16"));
                sb_Body.Append(Convert.ToByte(dr["Rx_CAN_Channel"]).ToString("X2"));
                // The address and CAN ID are copied as text, not formatted, so their lengths
                // decide the record width directly.
                sb_Body.Append(dr["Rx_CANID"].ToString());
                sb_Body.Append(Convert.ToByte(dr["Rx_MUX"]).ToString("X2"));
                sb_Body.Append(Convert.ToInt16(dr["Rx_FLAG"]).ToString("X4"));
                sb_Body.Append(Convert.ToInt64(dr["Rx_DATA0-7"]).ToString("X16").PadLeft(16,'0'));
                sb_Body.Append(Convert.ToByte(dr["Rx_Start_Bit"]).ToString("X2"));
                sb_Body.Append(Convert.ToByte(dr["Rx_Length"]).ToString("X2"));
                sb_Body.Append(Convert.ToInt32(dr["Rx_Factor"]).ToString("X8"));
                sb_Body.Append(Convert.ToInt32(dr["Rx_Offset"]).ToString("X8"));
                sb_Body.Append(Convert.ToInt64(dr["Rx_Minimum"]).ToString("X16"));
                sb_Body.Append(Convert.ToInt64(dr["Rx_Maximum"]).ToString("X16"));
            }

            // Tx records follow straight after the last Rx record, with no separator. A reader of
            // the image finds the boundary from the Rx count and record size in the header.
            foreach (DataRow dr in dt_TX.Rows)
            {
                sb_Body.Append(dr["Modbus_RegisterStartAddress"].ToString());
                sb_Body.Append(Convert.ToInt16(dr["Modbus_RegisterAmount"]).ToString("X4"));
                sb_Body.Append(Convert.ToInt32(dr["Modbus_Ratiofactor"]).ToString("X8"));
                sb_Body.Append(Convert.ToInt32(dr["Modbus_Offset"]).ToString("X8"));
                sb_Body.Append(Convert.ToInt64(dr["Modbus_Minimum"]).ToString("X16"));
                sb_Body.Append(Convert.ToInt64(dr["Modbus_Maximum"]).ToString("X16"));
                sb_Body.Append(Convert.ToByte(dr["Tx_CAN_Channel"]).ToString("X2"));
                sb_Body.Append(dr["Tx_CANID"].ToString());
                sb_Body.Append(Convert.ToInt64(dr["Tx_DATA0-7"]).ToString("X16").PadLeft(16, '0'));
                sb_Body.Append(Convert.ToByte(dr["Tx_Start_Bit"]).ToString("X2"));
                sb_Body.Append(Convert.ToByte(dr["Tx_Length"]).ToString("X2"));
                sb_Body.Append(Convert.ToInt32(dr["Tx_Factor"]).ToString("X8"));
                sb_Body.Append(Convert.ToInt32(dr["Tx_Offset"]).ToString("X8"));
                sb_Body.Append(Convert.ToByte(dr["Tx_TxMethod"]).ToString("X2"));
                // CycleTime is printed as unsigned. Values from 0 to 65535 give exactly four
                // digits.
                sb_Body.Append(Convert.ToUInt16(dr["Tx_CycleTime"]).ToString("X4"));
                sb_Body.Append(Convert.ToInt64(dr["Tx_Minimum"]).ToString("X16"));
                sb_Body.Append(Convert.ToInt64(dr["Tx_Maximum"]).ToString("X16"));
            }

            // Header layout in hex text: "5A", the prefix mainForm.protocolVersion, "0000", the Rx
            // row count (8 digits), the Rx record size (4), the Rx total bytes (8), the Tx row
            // count (4), the Tx record size (4), the body CRC-16 (4), "00" and twelve zeros, then
            // the XOR check byte over everything before it. The prefix must have an even number of
            // hex digits, because XorChecksumCalc reads the header in pairs.
            StringBuilder sb = new StringBuilder("5A" + mainForm.protocolVersion + "0000");


            // The Rx count is written with eight digits, the record size with four and the total
            // Rx size with eight. For 10 Rx rows that gives "0000000A", "0048" and 10 × 72 = 720,
            // written as "000002D0".
            int rxcount = dt_RX.Rows.Count;
            sb.Append((rxcount).ToString("X8"));
            sb.Append((Rx_Length).ToString("X4"));
            sb.Append((rxcount * Rx_Length).ToString("X8"));
            int txcount = dt_TX.Rows.Count;
            // The Tx count and the Tx record size take four digits each.
            sb.Append((txcount).ToString("X4"));
            sb.Append((Tx_Length).ToString("X4"));
            // The CRC-16 covers only the body text and is computed before the header bytes that
            // come after it are added.
            sb.Append(CRC16Calc(sb_Body.ToString()));
            sb.Append("00");
            sb.Append("000000000000");
            // The XOR check byte is taken over the header built so far, including the CRC-16 and
            // the padding, and is appended last. Anything added to the header must go before this
            // line, or the check byte no longer matches.
            sb.Append(XorChecksumCalc(sb.ToString()));

            // The header and the body are returned as one continuous hex string.
            return sb.ToString() + sb_Body.ToString();
        }

        #region 将十六进制的字符串转化为十六进制的字节byte类型（文件内容为十六进制文本，用该方法转化）

        /// <summary>

        /// 将十六进制的字符串转化为十六进制的字节byte类型（文件内容为十六进制文本，用该方法转化）

        /// </summary>

        /// <param name="hs">用来传入十六进制原字符串数据</param>

        /// <returns></returns>

        private byte[] HexStringToByte(string hs)
        {

            // Reads the text two characters at a time, so "5A01" gives the bytes 5A and 01. With
            // an odd length the last single digit is not read. A pair that is not hex makes
            // Convert.ToByte throw FormatException.
            byte[] b = new byte[hs.Length / 2];

            for (int i = 0; i < hs.Length / 2; i++)
            {

                b[i] = Convert.ToByte(hs.Substring(i * 2, 2), 16);

            }
            return b;

        }
        #endregion
        #region crc16

        /// <summary>
        /// Converts hex text to bytes and returns the CRC as four uppercase hex digits. Empty text
        /// leaves the start value, so the result is "FFFF".
        /// </summary>
        public string CRC16Calc(string data)
        {
            byte[] source = HexStringToByte(data);
            return GetTranCRC16(source, source.Length).ToString("X4");
        }

        /// <summary>
        /// Converts hex text to bytes and returns the XOR of all of them as two hex digits. The
        /// bytes 5A and 01 give "5B".
        /// </summary>
        private string XorChecksumCalc(string data)
        {
            byte[] source = HexStringToByte(data);
            return GetXorChecksum(source, source.Length).ToString("X2");
        }

        /// <summary>
        /// Bit-by-bit CRC-16 with start value 0xFFFF and the reflected polynomial 0xA001, the
        /// algorithm used by Modbus. Each byte is XORed into the low end and then shifted out one
        /// bit at a time over eight rounds.
        /// </summary>
        private UInt16 GetTranCRC16(byte[] ptr,int len)
        {
            UInt16 crc = 0xFFFF;    // CRC计算结果
            byte ptemp;
            UInt32 i = 0;
            UInt32 j = 0;
            while (i < len)     // len = 数据大小
            {
                // 临时8位与
                ptemp = (byte)(ptr[i] & 0xFF);
                // Only the low eight bits of crc change here. The shifts below move the data out
                // to the right.
                crc = (UInt16)(crc ^ ptemp);
                j = 0;
                while (j < 8)
                {
                    // When the bit about to be shifted out is 1, the register is shifted and the
                    // polynomial is XORed in. When it is 0, the register is only shifted.
                    if ((crc & 0x01) != 0)
                    {
                        crc >>= 1;
                        crc ^= 0xA001;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                    j++;
                }
                i++;
            }
            // The two bytes are swapped, so the hex text lists the low CRC byte first. A CRC of
            // 0x1234 is returned as 0x3412 and printed as "3412".
            byte a = (byte)(crc & 0xFF);
            byte b = (byte)(crc >> 8);
            return (UInt16)(a << 8 | b);
        }

        /// <summary>
        /// XOR of every byte, starting from 0. An empty array gives 0, and any byte that appears
        /// twice cancels out.
        /// </summary>
        private byte GetXorChecksum(byte[] ptr, int len)
        {
            byte temp = 0;
            for (int i = 0; i < len; i++)
            {
                temp = (byte)(ptr[i] ^ temp);
            }

            return temp;
        }
        #endregion

        #region 校验len
        /// <summary>
        /// 校验len
        /// </summary>
        /// <returns></returns>
        public bool CheckLen(DataTable dt_RX, DataTable dt_TX)
        {
            // Checks every key of dic_CheckLen against both tables. Keys without a matching
            // column, such as Rx_DLC, are skipped, and an empty table passes. It returns false at
            // the first failing value.
            foreach (string s in dic_CheckLen.Keys)
            {
                if (dt_RX.Columns.Contains(s))
                {
                    Type tp = dt_RX.Columns[s].DataType;
                    // Only text columns are measured. In the tables built above those are
                    // Modbus_RegisterStartAddress, Rx_CANID and Tx_CANID, so the typed numeric
                    // columns never fail here.
                    if (tp.Name == "String")
                    {
                        foreach (DataRow dr in dt_RX.Rows)
                        {
                            int len = dic_CheckLen[s];
                            string value = dr[s].ToString();
                            // The stored length is in bytes and each byte takes two hex
                            // characters. An address must be 4 characters long and a CAN ID 8.
                            if (!(value.Length == len * 2))
                                return false;
                        }
                    }
                }

                if (dt_TX.Columns.Contains(s))
                {
                    Type tp = dt_TX.Columns[s].DataType;
                    if (tp.Name == "String")
                    {
                        foreach (DataRow dr in dt_TX.Rows)
                        {
                            int len = dic_CheckLen[s];
                            string value = dr[s].ToString();
                            if (!(value.Length == len * 2))
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps column names to their byte width in the output record. Only CheckLen uses this
        /// table, and only for the text columns.
        /// </summary>
        Dictionary<string, int> dic_CheckLen = new Dictionary<string, int>()
        {
            {"Rx_CAN_Channel",   1 },
            {"Rx_CANID", 4},
            {"Rx_DLC", 1},
            {"Rx_DATA0-7", 8},
            {"Rx_Start_Bit", 1},
            {"Rx_Length", 1},
            {"Rx_Minimum", 8},
            {"Rx_Maximum", 8},
            {"Rx_MUX", 1},
            {"Rx_FLAG", 2},
            {"Tx_CAN_Channel", 1},
            {"Tx_CANID", 4},
            {"Tx_DLC", 1},
            {"Tx_DATA0-7", 8},
            {"Tx_Start_Bit", 1},
            {"Tx_Length", 1},
            {"Tx_Minimum", 8},
            {"Tx_Maximum", 8},
            {"Tx_TxMethod", 1},
            {"Tx_CycleTime", 2},


            {"Modbus_RegisterStartAddress", 2},
            {"Modbus_RegisterAmount", 2},
            {"Modbus_Ratiofactor", 4},
            {"Modbus_Offset", 4},
            {"Modbus_Minimum", 8},
            {"Modbus_Maximum", 8},
            {"Modbus_MStartBit", 1},
            {"Modbus_Mlength", 1},
        };
        #endregion

    }
}
