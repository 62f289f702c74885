/*
 * Stands in for the web server by handing one request straight to the handler that HandlerFactory
 * picks for the page path. Every request is a POST whose whole body is preloaded, with its content
 * type and length given from the stored body. Any response bytes are collected in memory and
 * returned from Run once the response is flushed. Post wraps Run for UTF-8 text. NewDatabase seeds
 * the SQLite file that the tests point controls at.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using altaTec.Data;

namespace altaTec.Web.HtmlControls.Tests
{
    /// <summary>
    /// Hands a request to the handler that HandlerFactory picks for its -Name.ashx path, as the host does
    /// </summary>
    class Host : SimpleWorkerRequest
    {
        /// <summary>
        /// Preloaded as the entire entity body, and also the source of the Content-Length header.
        /// </summary>
        private readonly byte[] _body;
        private readonly string _contentType;
        /// <summary>
        /// Collects response bytes that the runtime sends through SendResponseFromMemory.
        /// </summary>
        private readonly MemoryStream _output = new MemoryStream();

        /// <summary>
        /// The application root is "/" in the test's base directory. The text writer is discarded
        /// because output is captured by the override below.
        /// </summary>
        private Host(string page, string query, byte[] body, string contentType)
            : base("/", AppDomain.CurrentDomain.BaseDirectory, page, query, TextWriter.Null)
        {
            _body = body;
            _contentType = contentType;
        }

        public override string GetHttpVerbName() { return "POST"; }
        public override byte[] GetPreloadedEntityBody() { return _body; }
        /// <summary>
        /// Tells the runtime that the whole body is already present, so it reads nothing more.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// Form or multipart parsing needs these two headers. Other headers fall back to the base
        /// class.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentType) return _contentType;
            if (index == HeaderContentLength) return _body.Length.ToString();
            return base.GetKnownRequestHeader(index);
        }
        public override void SendResponseFromMemory(byte[] data, int length) { _output.Write(data, 0, length); }

        public static byte[] Run(string page, string query, byte[] body, string contentType, HttpSessionStateContainer session = null)
        {
            Host request = new Host(page, query, body, contentType);
            HttpContext context = new HttpContext(request);
            if (session != null)
            {
                // Makes context.Session return the given container, which session-backed grids
                // read from.
                SessionStateUtility.AddHttpSessionStateToContext(context, session);
            }
            // The factory chooses the handler from the page path alone. The translated path is
            // passed as null.
            IHttpHandler handler = new HandlerFactory().GetHandler(context, "POST", page, null);
            handler.ProcessRequest(context);
            // Without the flush, buffered output would not reach SendResponseFromMemory and the
            // returned bytes would be empty.
            context.Response.Flush();
            return request._output.ToArray();
        }

        public static string Post(string page, string query, string body, string contentType = "text/plain", HttpSessionStateContainer session = null)
        {
            // The default text/plain content type keeps the body from being parsed as form fields.
            return Encoding.UTF8.GetString(Run(page, query, Encoding.UTF8.GetBytes(body), contentType, session));
        }

        /// <summary>
        /// A SQLite file of the test's own: a grid table of 25 rows, a tree, a form table and a file row
        /// </summary>
        public static string NewDatabase()
        {
            // A new GUID file name per call gives each test its own database.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            string cstr = "Data Source=" + file;
            eDbOperator db = new eDbManager(cstr).CreateDbOperator();
            db.ExecuteNonQuery("create table grid (id integer primary key, name text, amount real)");
            for (int i = 1; i <= 25; i++)
            {
                // Row i has amount i * 1.5, so rows 21 to 25 are the only ones above 30.
                db.ExecuteNonQuery("insert into grid values (?, ?, ?)", i, "row" + i, i * 1.5);
            }
            // pid is text, so the root key 'root' and a numeric parent '1' can share the column.
            db.ExecuteNonQuery("create table tree (id integer primary key, pid text, text text, sort integer, isleaf integer)");
            // B sorts before A. Only A has isleaf 0, and A1 is A's child.
            db.ExecuteNonQuery("insert into tree values (1, 'root', 'A', 2, 0), (2, 'root', 'B', 1, 1), (3, '1', 'A1', 1, 1)");
            db.ExecuteNonQuery("create table person (id integer primary key, name text not null, age integer, born datetime)");
            // Seeded row 7 lets the form tests check both an update and a new key one higher.
            db.ExecuteNonQuery("insert into person values (7, 'old', 30, null)");
            db.ExecuteNonQuery("create table doc (id integer primary key, xml text, data blob)");
            // Row 1, with both columns null, is the row the upload tests write to.
            db.ExecuteNonQuery("insert into doc values (1, null, null)");
            return cstr;
        }
    }
}
