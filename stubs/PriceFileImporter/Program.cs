// STAND-IN: replacement for ZenlaRelPriceFileImporter.exe, the price-file importer program that
// 001_BRILEVIO's RunImportController starts as
//   ~/ZenlaRelPriceFileImporter/ZenlaRelPriceFileImporter.exe "{fileId} {templateId} {jobId}"
// and that is not part of this code base. It reads the price file (Prisfiler.Filen) and the
// template's columns (MallarPrisfilerRader) from FENNENOR, counts the file's articles (rows with
// an item number in the template's ItemNumber column) and reports through the web API as the real
// one does: PriceFileJobs/UpdateProgress?id=&articlesComplete= after each article, then
// PriceFileJobs/CompleteJob?id=. It changes no items. Settings: App.config (WebDir, FENNENOR);
// log: PriceFileImporterLog.txt beside the exe, as the web app's own log lines.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ZenlaRelPriceFileImporter
{
    public static class Program
    {
        private const int ItemNumberColumnType = 1; // BRILEVIO.Enums.TemplateColumnType.ItemNumber

        public static int Main(string[] args)
        {
            // The web app passes the three ids as one argument string; split them either way.
            string[] ids = string.Join(" ", args).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (ids.Length != 3)
            {
                Log("Usage: ZenlaRelPriceFileImporter.exe fileId templateId jobId");
                return 2;
            }
            try
            {
                int fileId = int.Parse(ids[0]), templateId = int.Parse(ids[1]), jobId = int.Parse(ids[2]);
                Log(string.Format("Import of file {0} with template {1} for job {2} started.", fileId, templateId, jobId));

                byte[] file;
                var columns = new List<KeyValuePair<int, int>>(); // column type, column position
                using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["FENNENOR"].ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("SELECT Filen FROM Prisfiler WHERE id = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", fileId);
                        file = command.ExecuteScalar() as byte[];
                    }
                    using (var command = new SqlCommand("SELECT KolumnTyp, Kolumn FROM MallarPrisfilerRader WHERE mallid = @id AND Kolumn IS NOT NULL", connection))
                    {
                        command.Parameters.AddWithValue("@id", templateId);
                        using (var reader = command.ExecuteReader())
                            while (reader.Read())
                                columns.Add(new KeyValuePair<int, int>(Convert.ToInt32(reader[0]), Convert.ToInt32(reader[1])));
                    }
                }
                if (file == null)
                    throw new InvalidOperationException("Price file " + fileId + " has no content.");

                string[] lines = ReadLines(file);
                char separator = lines.Length == 0 ? ';' : lines[0].Contains(';') ? ';' : lines[0].Contains('\t') ? '\t' : ',';
                int itemNumberColumn = columns.Where(c => c.Key == ItemNumberColumnType).Select(c => c.Value).DefaultIfEmpty(-1).First();

                int articles = 0;
                foreach (string line in lines)
                {
                    string[] fields = line.Split(separator);
                    bool isArticle = itemNumberColumn < 0
                        ? fields.Any(f => f.Trim().Length > 0)
                        : itemNumberColumn < fields.Length && fields[itemNumberColumn].Trim().Length > 0;
                    if (!isArticle)
                        continue;
                    articles++;
                    Post(string.Format("PriceFileJobs/UpdateProgress?id={0}&articlesComplete={1}", jobId, articles));
                }
                Post(string.Format("PriceFileJobs/CompleteJob?id={0}", jobId));
                Log(string.Format("Job {0} complete: {1} articles of {2} rows.", jobId, articles, lines.Length));
                return 0;
            }
            catch (Exception e)
            {
                Log("Error: " + e);
                return 1;
            }
        }

        /// <summary>The file's non-empty lines; UTF-8 (or the encoding its byte order mark names), else Latin-1.</summary>
        private static string[] ReadLines(byte[] file)
        {
            string text;
            try
            {
                using (var reader = new StreamReader(new MemoryStream(file), new UTF8Encoding(false, true), true))
                    text = reader.ReadToEnd();
            }
            catch (DecoderFallbackException)
            {
                text = Encoding.GetEncoding("ISO-8859-1").GetString(file);
            }
            return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.Trim().Length > 0).ToArray();
        }

        private static void Post(string resource)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(ConfigurationManager.AppSettings["WebDir"]), resource));
            request.Method = "POST";
            request.ContentLength = 0;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // UpdateProgress and CompleteJob answer 204; a missing job answers 404, which
                // GetResponse throws as a WebException.
            }
        }

        private static void Log(string message)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PriceFileImporterLog.txt");
                using (var fileStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(fileStream))
                    writer.WriteLine("{0}: Importer:{1}", DateTime.Now, message);
            }
            catch (Exception)
            {
                // A log that cannot be written does not stop the import.
            }
        }
    }
}
