/*
 * Builds an .xls workbook in memory with NPOI and returns it as a downloadable attachment for an
 * authorized GET request. The workbook has one sheet: a header row of thirteen Swedish column
 * titles, followed by five generated rows. The action writes the workbook to a uniquely named file
 * on the C: drive, then reopens that file as the response stream, so the file is removed once the
 * response is finished. Any exception is logged through ErrorHelper and returned as a 500
 * response.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Models;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Script.Serialization;
using System.Xml.Linq;

using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Web;
using NPOI.SS.Util;

namespace BRILEVIO.Controllers
{
    public class SalesStatisticsAsXlsController : ApiController
    { 
        /// <summary>
        /// Hämta försäljningsstatistik som Excel-fil
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get()
        {
            try
            {
                //A. Create spreadsheet object
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();
                ISheet sheet1 = hssfworkbook.CreateSheet("Försäljning");

                //B. Header row
                int row_index = 0;
                // Row 0 holds the column titles, and data rows start at index 1; row_index tracks
                // the next free row.
                IRow sheetRow = sheet1.CreateRow(row_index);

                sheetRow.CreateCell(0).SetCellValue("Artikelnummer");
                sheetRow.CreateCell(1).SetCellValue("Benämning");
                sheetRow.CreateCell(2).SetCellValue("Butikstl.");
                sheetRow.CreateCell(3).SetCellValue("Progr.");
                sheetRow.CreateCell(4).SetCellValue("Inpris");
                sheetRow.CreateCell(5).SetCellValue("Utpris");
                sheetRow.CreateCell(6).SetCellValue("Akt.Pris");
                sheetRow.CreateCell(7).SetCellValue("Lev");
                sheetRow.CreateCell(8).SetCellValue("InLev");
                sheetRow.CreateCell(9).SetCellValue("Lager");
                sheetRow.CreateCell(10).SetCellValue("Antal Försäljning");
                sheetRow.CreateCell(11).SetCellValue("Akt pris X lager");
                sheetRow.CreateCell(12).SetCellValue("Akt pris X försäljning");


                row_index++;

                // Creates five data rows at indices 1 to 5. Column 0 is a numeric cell of 123
                // times i (i = 3 gives 369), columns 11 and 12 hold fixed numbers, and the other
                // columns repeat the header text.
                for (var i = 1; i <= 5; i++)
                {
                    sheetRow = sheet1.CreateRow(row_index);
                    sheetRow.CreateCell(0).SetCellValue(123 * i);
                    sheetRow.CreateCell(1).SetCellValue("Namn " + i.ToString(""));
                    sheetRow.CreateCell(2).SetCellValue("Butikstl.");
                    sheetRow.CreateCell(3).SetCellValue("Progr.");
                    sheetRow.CreateCell(4).SetCellValue("Inpris");
                    sheetRow.CreateCell(5).SetCellValue("Utpris");
                    sheetRow.CreateCell(6).SetCellValue("Akt.Pris");
                    sheetRow.CreateCell(7).SetCellValue("Lev");
                    sheetRow.CreateCell(8).SetCellValue("InLev");
                    sheetRow.CreateCell(9).SetCellValue("Lager");
                    sheetRow.CreateCell(10).SetCellValue("Antal Försäljning");
                    sheetRow.CreateCell(11).SetCellValue(5000);
                    sheetRow.CreateCell(12).SetCellValue(20000);


                    row_index++;
                }

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                // The "N" format yields 32 hex digits without hyphens, so concurrent requests get
                // distinct file names.
                string xlsPath = "c:\\Försäljning_" + Guid.NewGuid().ToString("N") + ".xls";
                FileStream fs = new FileStream(xlsPath, FileMode.Create);
                hssfworkbook.Write(fs);
                // Closing the stream flushes the written bytes and releases the write handle
                // before the file is reopened for reading.
                fs.Close();

                /* stream in file for result */
                var stream = new FileStream(xlsPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
                // That stream was opened with DeleteOnClose, so the temporary file is deleted when
                // the response content disposes the stream.
                result.Content = new StreamContent(stream);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
               
                // The attachment disposition makes clients save the download as Försäljning.xls
                // rather than under the GUID-based server name.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "Försäljning.xls"
                };
                return result;
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(ex, 0);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }
       
    }
}
