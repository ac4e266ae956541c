/*
 * Exports a device's events to an Excel workbook. Export first asks for a file path through a save
 * dialog; on cancel it returns false without building anything. Otherwise it fills one sheet with
 * a styled header row and one row per event, saves the file and opens it with its associated
 * program. The workbook and sheet are created in the constructor, so calling Export again rewrites
 * the same sheet.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Infragistics.Documents.Excel;
using Logger;
using Microsoft.Win32;
using AccesstoolLite.Database.Generic;
using AccesstoolLite.Database.Model;
using System;

namespace AccesstoolLite.Documents.Excel
{
    public class EventosExcelExporter
    {
        private readonly Device _device;
        private readonly Workbook _excelWorkbook;
        private readonly Worksheet _excelWorksheet;
        private string _fileName;

        public EventosExcelExporter(Device device)
        {
            _device = device;
            _excelWorkbook = new Workbook();
            _excelWorksheet = _excelWorkbook.Worksheets.Add(string.Format("Eventos de {0}", device.NumeroSerie));
        }

        public bool Export()
        {
            SetNewDocumentLocationRequest();
            if (String.IsNullOrEmpty(_fileName))
            {
                return false;
            }

            GenerateNewWorksheet();
            return SaveWorkbook();
        }

        private void SetNewDocumentLocationRequest()
        {
            // This is only the suggested name, shaped like
            // Eventos-<serial>_<day-month-year-hour-minute-second>_; the dialog result replaces
            // it.
            _fileName = string.Format("Eventos-{0}_{1}_", _device.NumeroSerie, DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss"));

            var saveFileDialog = new SaveFileDialog
            {
                DefaultExt = "xls",
                FileName = _fileName,
                Filter = string.Format("{0} (*.xls)|*.xls|{1} (*.*)|*.*", "Hojas de cálculo", "Todos los archivos"),
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Title = "Seleccione el lugar donde desea guardar el documento ..."
            };
            bool? result = saveFileDialog.ShowDialog();
            // Cancelling leaves an empty name, which Export reads as a cancelled export.
            _fileName = result.Value ? saveFileDialog.FileName : String.Empty;
        }

        private void GenerateNewWorksheet()
        {
            // Row height is in twentieths of a point (400 = 20 pt) and widths in 256ths of a
            // character: 22, 16, 10 and 18 characters.
            _excelWorksheet.DefaultRowHeight = 400;
            _excelWorksheet.Columns[0].Width = 5632;
            _excelWorksheet.Columns[1].Width = 4096;
            _excelWorksheet.Columns[2].Width = 2560;
            _excelWorksheet.Columns[3].Width = 4608;

            _excelWorksheet.GetCell("A1").Value = "Fecha y Hora";
            _excelWorksheet.GetCell("B1").Value = "Tipo";
            _excelWorksheet.GetCell("C1").Value = "Canal";
            _excelWorksheet.GetCell("D1").Value = "Código";

            // Headers
            var headersCellRegion = _excelWorksheet.GetRegion("A1:D1");
            // Header cells get a purple fill, bold white centred text and thin borders in the fill
            // colour.
            foreach (var headerCell in headersCellRegion)
            {
                headerCell.CellFormat.Alignment = HorizontalCellAlignment.Center;
                headerCell.CellFormat.VerticalAlignment = VerticalCellAlignment.Center;
                headerCell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                headerCell.CellFormat.Font.Color = Color.White;
                headerCell.CellFormat.FillPatternForegroundColor = Color.FromArgb(94, 66, 156);

                // Borders
                headerCell.CellFormat.LeftBorderStyle = headerCell.CellFormat.TopBorderStyle = headerCell.CellFormat.RightBorderStyle = headerCell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
                headerCell.CellFormat.LeftBorderColor = headerCell.CellFormat.TopBorderColor = headerCell.CellFormat.RightBorderColor = headerCell.CellFormat.BottomBorderColor = Color.FromArgb(94, 66, 156);
            }

            // Data
            for (int i = 0; i < _device.Eventos.Count; i++)
            {
                // Row i + 2 is used because row 1 holds the headers. Eventos must be loaded, since
                // null throws here.
                var evento = _device.Eventos.ElementAt(i);

                var eventCellRegion = _excelWorksheet.GetRegion(string.Format("A{0}:D{0}", i + 2));
                var timeCell = _excelWorksheet.GetCell(string.Format("A{0}", i + 2));
                var typeCell = _excelWorksheet.GetCell(string.Format("B{0}", i + 2));
                var channelCell = _excelWorksheet.GetCell(string.Format("C{0}", i + 2));
                var codeCell = _excelWorksheet.GetCell(string.Format("D{0}", i + 2));

                // Borders
                timeCell.CellFormat.LeftBorderStyle = codeCell.CellFormat.RightBorderStyle = CellBorderLineStyle.Thin;
                timeCell.CellFormat.LeftBorderColor = codeCell.CellFormat.RightBorderColor = Color.FromArgb(205, 205, 205);
                // Only column A gets a left border and only D a right one, while every cell gets a
                // bottom border, so each row reads as one boxed line.
                foreach (var cell in eventCellRegion)
                {
                    cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
                    cell.CellFormat.BottomBorderColor = Color.FromArgb(205, 205, 205);
                }

                // Alignment
                timeCell.CellFormat.Alignment = HorizontalCellAlignment.Left;
                typeCell.CellFormat.Alignment = HorizontalCellAlignment.Left;
                channelCell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                codeCell.CellFormat.Alignment = HorizontalCellAlignment.Right;

                // Values
                timeCell.Value = evento.Fecha.ToString("dd/MM/yyyy HH:mm:ss");
                // The time cell above holds formatted text rather than an Excel date value, and
                // the type code is turned into text as well.
                typeCell.Value = TipoCodigo.GetTextFromTipo(evento.TipoCodigo);
                channelCell.Value = evento.Canal;
                codeCell.Value = evento.Codigo;
            }
        }

        private bool SaveWorkbook()
        {
            try
            {
                // If saving works but opening fails, the file remains on disk, yet the error is
                // logged and false is returned.
                _excelWorkbook.Save(_fileName);
                Process.Start(_fileName);
            }
            catch (Exception ex)
            {
                ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error,
                                                                              "Excepción al guardar el archivo Excel en EventosExcelExporter",
                                                                              ex));
                return false;
            }

            return true;
        }
    }
}
