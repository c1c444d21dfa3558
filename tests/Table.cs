/*
 * Builds a two-sheet spreadsheet from fixed Rx and Tx rows in a temporary file, and then reads
 * that file back through CanModbus to get the hex output string. Save must run first, because
 * Package only reads the path that Save returns. Rx and Tx are instance lists that a test can edit
 * before saving, while the header arrays are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace CANEthernet_Flash_Tool.Tests
{
    /// <summary>
    /// A configuration table made with NPOI: header row in sheet row 2, data from row 4.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Some names repeat (Start_Bit, Offset, Minimum, Maximum), so columns go by position; each
        /// Rx row holds 19 values to match these 19 headers, and each Tx row holds 17.
        /// </summary>
        public static readonly string[] RxHead = { "RegisterStartAddress", "RegisterAmount", "Start_Bit", "Length（bit）", "Ratiofactor", "Offset", "Minimum", "Maximum", "CAN_Channel", "Rx_CANID", "MUX", "Flag", "Data_Init", "Start_Bit", "Length（bits）", "Factor", "Offset", "Minimum", "Maximum" };
        public static readonly string[] TxHead = { "RegisterStartAddress", "RegisterAmount", "Ratiofactor", "Offset", "Minimum", "Maximum", "CAN_Channel", "Tx_CANID", "Data_Init", "Start_Bit", "Length（bit）", "Factor", "Offset", "TxMethod", "CycleTime", "Minimum", "Maximum" };

        /// <summary>
        /// Every value is a string, so each cell, numbers included, is written as text.
        /// </summary>
        public List<string[]> Rx = new List<string[]>
        {
            new[] { "0x0010", "1", "0", "16", "1", "0", "0", "100", "0", "0x18FF0001", "0", "0", "0x00", "0", "16", "0.5", "-1.25", "0", "50" },
            new[] { "0x0011", "2", "4", "8", "0.1", "10", "-20", "20", "1", "0x18FF0002", "9", "1", "FF", "8", "8", "1", "0", "-40", "215" },
        };
        public List<string[]> Tx = new List<string[]>
        {
            new[] { "0x0100", "1", "1", "0", "0", "100", "0", "0x18FE0001", "0x00", "0", "16", "1", "0", "1", "100", "0", "65535" },
            new[] { "0x0101", "2", "0.5", "-1", "-10", "10", "1", "0x18FE0002", "FF", "8", "8", "0.25", "2", "0", "1000", "-5", "5" },
        };

        /// <summary>
        /// Writes the table to a new file; .xls or plain .xlsx by the extension. A null value leaves its cell out.
        /// </summary>
        public string Save(string extension)
        {
            // The check is exact and case-sensitive, so ".XLS" or any other extension gets an XSSF
            // workbook.
            IWorkbook workbook = extension == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            Sheet(workbook, "Modbus_CAN_Rx", RxHead, Rx);
            Sheet(workbook, "Modbus_CAN_Tx", TxHead, Tx);
            // The "N" format gives a GUID with no dashes, so each call makes a fresh file; nothing
            // here deletes it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            using (FileStream fs = File.Create(path))
                workbook.Write(fs);
            return path;
        }

        private static void Sheet(IWorkbook workbook, string name, string[] head, List<string[]> rows)
        {
            ISheet sheet = workbook.CreateSheet(name);
            // Indices are zero-based: the title goes at index 0, the header at 1, and index 2 is
            // left empty.
            sheet.CreateRow(0).CreateCell(0).SetCellValue(name);
            IRow header = sheet.CreateRow(1);
            for (int j = 0; j < head.Length; j++)
                header.CreateCell(j).SetCellValue(head[j]);
            for (int i = 0; i < rows.Count; i++)
            {
                // Data starts at index 3, so the second row (i = 1) lands at index 4.
                IRow row = sheet.CreateRow(3 + i);
                for (int j = 0; j < rows[i].Length; j++)
                    if (rows[i][j] != null)
                        row.CreateCell(j).SetCellValue(rows[i][j]);
            }
        }

        /// <summary>
        /// The package, the way btn_load_Click builds it from a table file.
        /// </summary>
        public static string Package(string path)
        {
            CanModbus canModbus = new CanModbus();
            // Both readers get the same path and argument; dt feeds the Rx table and dt1 the Tx
            // table.
            System.Data.DataTable dt = canModbus.ExcelToDataTable1(path, "336699");
            System.Data.DataTable dt1 = canModbus.ExcelToDataTable2(path, "336699");
            System.Data.DataTable RxDT = canModbus.GetRxDataTable(dt);
            System.Data.DataTable TxDT = canModbus.GetTxDataTable(dt1);
            // A failed length check throws instead of producing output.
            if (!canModbus.CheckLen(RxDT, TxDT))
                throw new Exception("The length of the loaded Excel data is incorrect.");
            return canModbus.OutPutHexString(RxDT, TxDT);
        }
    }
}
