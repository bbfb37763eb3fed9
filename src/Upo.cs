/*
 * Refreshes a stored submission status for the file name it is given. SprawdzStatus maps the name
 * to a .status XML file in the configured Upo folder, reads its refId, checks connectivity, and
 * then queries the status service over HTTPS with a client certificate from the personal store. A
 * 200 reply carries a receipt: it is saved as .upo, turned into .html by the configured XSLT, and
 * opened. For any reply, the Status and StatusOpis elements are overwritten with the returned code
 * and description, and the file is saved back. Failures come back as message strings rather than
 * exceptions, and null means success.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Diagnostics;
using System.Xml.Linq;
using XadesNetLib.Utils.Certificates;
using System.Xml.Xsl;
using Newtonsoft.Json;
using RestSharp;
using System.Security.Cryptography.X509Certificates;

namespace landalor
{
    class Upo
    {
        public static string SprawdzStatus(string file)
        {
            // Only the file name part of the argument is kept, so a path such as C:\x\abc becomes
            // abc.status inside the Upo folder.
            file = Path.GetFileName(file);
            file = Path.Combine(Taltavio_JPK.Properties.Settings.Default.Upo, file + ".status");

            if (!File.Exists(file))
                return $"Plik {file} nie istnieje";

            XDocument status = XDocument.Load(file);
            // Null covers both a missing refId and more than one, because PobierzRefId swallows
            // the exception that SingleOrDefault throws on duplicates.
            string refId = PobierzRefId(status);
            if (refId == null)
                return $"Brak jednoznacznego elementu refId w pliku {file}";

            if (SprawdzPolaczenieInternetowe())
            {
                try
                {
                    // Exceptions from the request, the file writes, the transform or the process
                    // start all reach the catch below and are returned as their message.
                    StatusRequest statusRequest = PobierzStatus(refId);

                    if (statusRequest.Code == 200)
                    {
                        // The sibling files share the base name, so abc.status yields abc.upo and
                        // abc.html.
                        File.WriteAllText(file.Replace(".status", ".upo"), statusRequest.Upo);
                        string wynik = TransformXMLToHTML(statusRequest.Upo, File.ReadAllText(Taltavio_JPK.Properties.Settings.Default.Xslt));
                        File.WriteAllText(file.Replace(".status", ".html"), wynik);
                        // The HTML is written before it is opened, and the status record is saved
                        // only after the receipt steps succeed.
                        // On Unix the file is handed to xdg-open.
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                            Process.Start("xdg-open", "\"" + file.Replace(".status", ".html") + "\"");
                        else
                            Process.Start(file.Replace(".status", ".html"));

                        status = OdswiezStatusDanychXml(statusRequest, status);
                        status.Save(file);
                    }
                    else
                    {
                        // Non-200 codes still update the record, so it holds the latest code and
                        // description from the service.
                        status = OdswiezStatusDanychXml(statusRequest, status);
                        status.Save(file);
                    }

                    // Null tells Main that nothing needs to be shown.
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            return "Brak połączenia z internetem";
        }

        private static string PobierzRefId(XDocument documentXml)
        {
            try
            {
                // Matching on LocalName ignores any namespace the element has.
                var refId = (from p in documentXml.Descendants()
                             where p.Name.LocalName == "refId"
                             select p.Value).SingleOrDefault();

                return refId;
            }
            catch
            {
                return null;
            }
        }

        private static StatusRequest PobierzStatus(string referenceNumber)
        {
            X509Certificate2Collection certList = CertificatesHelper.GetCertificatesFrom(CertificateStore.Personal);
            // When several subjects match, the last one in the collection is kept; when none
            // match, this empty instance is the one attached.
            X509Certificate2 cert = new X509Certificate2();

            foreach (X509Certificate2 x in certList)
            {
                if (x.Subject.Contains(Taltavio_JPK.Properties.Settings.Default.Certyfikat))
                {
                    cert = x;
                }
            }

            // The reference number is appended directly to the configured Status base URL.
            var client = new RestClient(Taltavio_JPK.Properties.Settings.Default.Status + referenceNumber);

            client.ClientCertificates = new X509CertificateCollection();
            client.ClientCertificates.Add(cert);
            var restRequest = new RestRequest(Method.GET);
            var response = client.Execute(restRequest);

            // Only 503 becomes an exception here; any other status code goes on to deserialization
            // of the response body.
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                throw new Exception("Serwis e-dokumenty.mf.gov.pl jest obecnie niedostępny. Spróbuj ponownie później");

            return JsonConvert.DeserializeObject<StatusRequest>(response.Content);
        }

        private static XDocument OdswiezStatusDanychXml(StatusRequest req, XDocument documentXml)
        {
            try
            {
                // SingleOrDefault throws on duplicates, and a missing element fails on assignment;
                // either way the record is not saved.
                XElement status = (from p in documentXml.Descendants()
                                   where p.Name.LocalName == "Status"
                                   select p).SingleOrDefault();

                // The code is stored as decimal text, so 200 becomes "200".
                status.Value = req.Code.ToString();

                XElement statusOpis = (from p in documentXml.Descendants()
                                       where p.Name.LocalName == "StatusOpis"
                                       select p).SingleOrDefault();

                statusOpis.Value = req.Description;

                return documentXml;
            }
            catch
            {
                // This message replaces the underlying exception, and SprawdzStatus returns it to
                // the caller.
                throw new Exception("Brak jednoznacznego elementu Status lub StatusOpis");
            }
        }

        /// <summary>
        /// Reachability is judged by fetching the page that the Internet setting names; any exception
        /// counts as offline.
        /// </summary>
        private static bool SprawdzPolaczenieInternetowe()
        {
            try
            {
                using (var client = new WebClient())
                using (var stream = client.OpenRead(Taltavio_JPK.Properties.Settings.Default.Internet))
                {
                    // Opening the stream is enough; nothing is read from it.
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private static string TransformXMLToHTML(string inputXml, string xsltString)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            using (XmlReader reader = XmlReader.Create(new StringReader(xsltString)))
            {
                transform.Load(reader);
            }

            StringWriter results = new StringWriter();
            using (XmlReader reader = XmlReader.Create(new StringReader(inputXml)))
            {
                // The null argument list means no XSLT parameters are passed, and the output
                // collects in memory and is returned as one string.
                transform.Transform(reader, null, results);
            }

            return results.ToString();
        }
    }
}
