/*
 * Runs a copied site inside the test process. Start creates an ASP.NET application domain for the
 * folder and returns a SiteHost living in it, so every call on the returned object runs on that
 * domain's side. License writes the licence into that domain's ApplicationHelper, which is the one
 * the site's pages read. Request feeds a Worker through HttpRuntime and blocks until EndOfRequest,
 * then hands back a Reply that is serialised across to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Jalsano;
using Jalsano.WebLicense;

/// <summary>
/// A copy of the built site hosted in this process; requests go through the ASP.NET runtime as the server sends them.
/// </summary>
public class SiteHost : MarshalByRefObject
{
    public static SiteHost Start(string siteDir)
    {
        // The object is made in the new application domain, and what comes back is a remoting
        // proxy to it.
        return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", siteDir);
    }

    public override object InitializeLifetimeService()
    {
        // A null lease never expires, so the proxy stays usable for as long as the tests keep the
        // host.
        return null;
    }

    /// <summary>
    /// Puts a licence in force that grants these features for the year, and nothing else.
    /// </summary>
    public void License(int financialYear, params Access[] granted)
    {
        // Replaces the whole licence, so features granted by an earlier call are dropped.
        ApplicationHelper.Current.License = new License();
        foreach (Access access in granted)
        {
            ApplicationHelper.Current.License.Features[financialYear].AccessControls[access] = true;
        }
    }

    /// <summary>
    /// A GET of the page, or with a form body a POST.
    /// </summary>
    public Reply Request(string page, string body)
    {
        Worker worker = new Worker(page, body);
        HttpRuntime.ProcessRequest(worker);
        // ProcessRequest may return before the response is complete; Done is set by EndOfRequest.
        worker.Done.WaitOne();
        return worker.Reply;
    }

    private class Worker : SimpleWorkerRequest
    {
        private string _page;
        private byte[] _body;
        private MemoryStream _output = new MemoryStream();
        public Reply Reply = new Reply();
        public ManualResetEvent Done = new ManualResetEvent(false);

        /// <summary>
        /// The query is empty, and TextWriter.Null is passed because all output goes through the
        /// overridden Send methods into Reply.
        /// </summary>
        public Worker(string page, string body) : base(page, "", TextWriter.Null)
        {
            _page = page;
            // ASCII is enough because the posted bodies are already URL-encoded.
            _body = body == null ? null : Encoding.ASCII.GetBytes(body);
        }

        public override string GetHttpVerbName()
        {
            return _body == null ? "GET" : "POST";
        }

        public override string GetUriPath()
        {
            return "/" + _page;
        }

        public override string GetFilePath()
        {
            return "/" + _page;
        }

        public override string GetPathInfo()
        {
            return "";
        }

        public override string GetKnownRequestHeader(int index)
        {
            // For a POST, the content type and length let ASP.NET parse the body as form fields.
            if (_body != null && index == HeaderContentType)
            {
                return "application/x-www-form-urlencoded";
            }
            if (_body != null && index == HeaderContentLength)
            {
                return _body.Length.ToString();
            }
            return base.GetKnownRequestHeader(index);
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return _body;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            // GetPreloadedEntityBody hands over the whole body, so the runtime reads nothing more.
            return true;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Reply.Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Headers gather as "Name: value" lines, which tests search with Contains, for example
            // for a Location or a filename.
            Reply.Headers += GetKnownResponseHeaderName(index) + ": " + value + "\n";
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Reply.Headers += name + ": " + value + "\n";
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            _output.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            byte[] data = File.ReadAllBytes(filename);
            // A negative length means up to the end of the file: offset 0 with length -1 on a
            // 500-byte file writes all 500 bytes.
            _output.Write(data, (int)offset, length < 0 ? data.Length - (int)offset : (int)length);
        }

        public override void EndOfRequest()
        {
            // Body is filled before Done is set, so the waiting Request never sees it empty.
            Reply.Body = _output.ToArray();
            Done.Set();
        }
    }
}

/// <summary>
/// Serializable so that the Reply is copied by value out of the site's application domain.
/// </summary>
[Serializable]
public class Reply
{
    public int Status;
    /// <summary>
    /// Starts empty so that += and Contains work when no header was sent.
    /// </summary>
    public string Headers = "";
    public byte[] Body;

    public string Text
    {
        // Decodes the body as UTF-8; for binary bodies such as a zip, only Body is meaningful.
        get { return Encoding.UTF8.GetString(Body); }
    }
}
