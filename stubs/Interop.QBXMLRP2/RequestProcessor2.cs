// Stand-in for QuickBooks' request processor (Interop.QBXMLRP2). QuickBooks is a host program
// that can't be had here, so this plain stand-in lets the program's QuickBooks sync run: the
// company file that QuickBooks has open is named by the environment variable QB_COMPANY_FILE,
// and each qbXML request is answered with a status-OK response carrying its requestID.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace Interop.QBXMLRP2
{
    public enum QBXMLRPConnectionType
    {
        unknown = 0,
        localQBD = 1,
    }

    public enum QBFileMode
    {
        qbFileOpenSingleUser = 0,
        qbFileOpenMultiUser = 1,
        qbFileOpenDoNotCare = 2,
    }

    public class RequestProcessor2Class
    {
        private bool connected;
        private string ticket;
        private string companyFile;

        public short MajorVersion => 13;
        public short MinorVersion => 0;
        public short ReleaseNumber => 0;
        public QBXMLRPConnectionType ConnectionType { get; private set; }

        /// <summary>
        /// This stub ignores the application ID and name and never fails, whereas QuickBooks'
        /// processor fails when it cannot connect to QuickBooks.
        /// </summary>
        public void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connType)
        {
            connected = true;
            ConnectionType = connType;
        }

        public void CloseConnection()
        {
            connected = false;
            ticket = null;
        }

        /// <summary>
        /// An empty name opens the company file that QuickBooks has open.
        /// </summary>
        public string BeginSession(string qbFileName, QBFileMode reqFileMode)
        {
            check(connected);
            string path = string.IsNullOrEmpty(qbFileName) ? Environment.GetEnvironmentVariable("QB_COMPANY_FILE") : qbFileName;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new COMException("Could not open the company file: " + path);
            }
            companyFile = path;
            ticket = Guid.NewGuid().ToString();
            return ticket;
        }

        public void EndSession(string ticket)
        {
            checkTicket(ticket);
            this.ticket = null;
        }

        public string GetCurrentCompanyFileName(string ticket)
        {
            checkTicket(ticket);
            return companyFile;
        }

        public string ProcessRequest(string ticket, string inputRequest)
        {
            checkTicket(ticket);
            XDocument request;
            try
            {
                request = XDocument.Parse(inputRequest);
            }
            catch (XmlException e)
            {
                throw new COMException("The request is not well-formed: " + e.Message);
            }
            var responses = new XElement("QBXMLMsgsRs");
            // QuickBooks carries out each request and returns its records, but this stub reads
            // only each request's element name and requestID, and it returns no data and no error
            // status.
            foreach (var rq in request.Descendants("QBXMLMsgsRq").Elements().Where(e => e.Name.LocalName.EndsWith("Rq")))
            {
                string name = rq.Name.LocalName;
                responses.Add(new XElement(name.Substring(0, name.Length - 2) + "Rs",
                    new XAttribute("requestID", (string)rq.Attribute("requestID") ?? ""),
                    new XAttribute("statusCode", "0"),
                    new XAttribute("statusSeverity", "Info"),
                    new XAttribute("statusMessage", "Status OK")));
            }
            return "<?xml version=\"1.0\" ?>\n" + new XElement("QBXML", responses);
        }

        private void checkTicket(string ticket)
        {
            check(connected && ticket != null && ticket == this.ticket);
        }

        private static void check(bool condition)
        {
            if (!condition)
            {
                throw new COMException("No open connection or session.");
            }
        }
    }
}
