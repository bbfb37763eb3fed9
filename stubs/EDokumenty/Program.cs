// Stand-in for the e-dokumenty status service of the tax office, which can't be reached here:
// mono EDokumenty.exe <prefix> <folder>, where the folder holds the received documents, one
// <refId>.xml each; while the folder is missing, the service is down.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace EDokumenty
{
    public static class Program
    {
        static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers on a background thread until the listener is closed: a status request from the
        /// folder, any other GET (the connection check) with an empty 200.
        /// </summary>
        public static HttpListener Start(string prefix, string folder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            string status = new Uri(prefix).AbsolutePath + "api/Storage/Status/";
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        string path = context.Request.Url.AbsolutePath;
                        if (path.StartsWith(status))
                            Answer(context.Response, Uri.UnescapeDataString(path.Substring(status.Length)), folder);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerResponse response, string refId, string folder)
        {
            if (!Directory.Exists(folder))
            {
                response.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
                return;
            }
            string document = Path.Combine(folder, refId + ".xml");
            object answer = File.Exists(document)
                ? new { Code = 200, Description = "Dokument przyjęty", Upo = Receipt(refId, document) }
                : (object)new { Code = 404, Description = $"Brak dokumentu o numerze referencyjnym {refId}" };
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// The receipt: the document's reference number, file name, time of receipt and SHA-256 digest.
        /// </summary>
        static string Receipt(string refId, string document)
        {
            return new XElement("Potwierdzenie",
                new XElement("NumerReferencyjny", refId),
                new XElement("NazwaPliku", Path.GetFileName(document)),
                new XElement("DataPrzyjecia", File.GetLastWriteTimeUtc(document).ToString("s")),
                new XElement("SkrotSHA256", Convert.ToBase64String(SHA256.Create().ComputeHash(File.ReadAllBytes(document))))).ToString();
        }
    }
}
