/*
 * Runs Upo.SprawdzStatus against a local EDokumenty listener in a fresh temporary folder, then
 * checks its returned message and the files left in Upo. Each test gets its own instance: the
 * constructor makes the folder current, starts the listener on Dokumenty/ and points the settings
 * at it, and Dispose closes the listener and deletes the folder. A document file yields code 200,
 * its absence 404, a missing Dokumenty folder 503.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Linq;
using Taltavio_JPK.Properties;
using Xunit;

namespace landalor
{
    /// <summary>
    /// Upo.SprawdzStatus as Program.Main calls it, from a temporary folder holding Upo/ and the
    /// stand-in service's Dokumenty/, with the service on 127.0.0.1.
    /// </summary>
    public class UpoTests : IDisposable
    {
        const string Service = "http://127.0.0.1:5081/", RecordFile = "Upo/JPK.xml.status";
        /// <summary>
        /// Creates &lt;temp&gt;/&lt;random&gt;/Upo and keeps the parent, so Upo exists before any
        /// test writes its record there.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Upo")).Parent.FullName;
        readonly HttpListener service;

        public UpoTests()
        {
            // The relative paths in the tests, such as Upo/JPK.xml.status, resolve against this
            // current directory.
            Directory.SetCurrentDirectory(folder);
            service = EDokumenty.Program.Start(Service, Directory.CreateDirectory("Dokumenty").FullName);
            // Settings.Default is shared and static, so rewriting every value here undoes changes
            // such as the one in NoConnection.
            Settings.Default["Upo"] = "Upo";
            Settings.Default["Xslt"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "upo.xsl");
            Settings.Default["Certyfikat"] = "";
            Settings.Default["Status"] = Service + "api/Storage/Status/";
            Settings.Default["Internet"] = Service;
        }

        public void Dispose()
        {
            service.Close();
            Directory.Delete(folder, true);
        }

        static string Record(string refId) =>
            $"<Dane><refId>{refId}</refId><Status>300</Status><StatusOpis>Wysłano</StatusOpis></Dane>";

        [Fact]
        public void SavesAndRendersTheReceiptAndUpdatesTheRecord()
        {
            File.WriteAllText("Dokumenty/R1.xml", "<JPK />");
            File.WriteAllText(RecordFile, Record("R1"));
            // Hashes the same bytes the service hashes for SkrotSHA256.
            string digest = Convert.ToBase64String(SHA256.Create().ComputeHash(File.ReadAllBytes("Dokumenty/R1.xml")));

            Assert.Null(Upo.SprawdzStatus("JPK.xml"));

            var receipt = XElement.Load("Upo/JPK.xml.upo");
            Assert.Equal("R1", receipt.Element("NumerReferencyjny").Value);
            Assert.Equal(digest, receipt.Element("SkrotSHA256").Value);
            Assert.Contains($"<td>{digest}</td>", File.ReadAllText("Upo/JPK.xml.html"));
            var record = XElement.Load(RecordFile);
            Assert.Equal("200", record.Element("Status").Value);
            Assert.Equal("Dokument przyjęty", record.Element("StatusOpis").Value);
        }

        [Fact]
        public void AnotherCodeUpdatesTheRecordOnly()
        {
            // No Dokumenty/R2.xml exists, so the service answers 404 and no receipt may appear.
            File.WriteAllText(RecordFile, Record("R2"));

            Assert.Null(Upo.SprawdzStatus("JPK.xml"));

            var record = XElement.Load(RecordFile);
            Assert.Equal("404", record.Element("Status").Value);
            Assert.Equal("Brak dokumentu o numerze referencyjnym R2", record.Element("StatusOpis").Value);
            Assert.False(File.Exists("Upo/JPK.xml.upo"));
        }

        [Fact]
        public void ServiceDownLeavesTheRecord()
        {
            File.WriteAllText(RecordFile, Record("R1"));
            // With the folder gone, status requests get 503, and the record must stay unchanged.
            Directory.Delete("Dokumenty");

            Assert.StartsWith("Serwis e-dokumenty.mf.gov.pl jest obecnie niedostępny", Upo.SprawdzStatus("JPK.xml"));
            Assert.Equal(Record("R1"), File.ReadAllText(RecordFile));
        }

        [Fact]
        public void MissingRecord()
        {
            // Path.Combine makes the expected separator match the platform.
            Assert.Equal($"Plik {Path.Combine("Upo", "JPK.xml.status")} nie istnieje", Upo.SprawdzStatus("JPK.xml"));
        }

        [Fact]
        public void NoConnection()
        {
            File.WriteAllText(RecordFile, Record("R1"));
            // Only Internet moves off the listener, so the connection check fails while Status
            // still points at the running service.
            Settings.Default["Internet"] = "http://127.0.0.1:1/";

            Assert.Equal("Brak połączenia z internetem", Upo.SprawdzStatus("JPK.xml"));
        }
    }
}
