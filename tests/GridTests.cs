/*
 * Runs the grid handlers end to end through Host. Each request posts a grid's ToString(), which
 * RenderTests shows is the encrypted serialized grid, as the request body, with paging, filter,
 * sort or selected keys in the query string. The tests then check the rows and page links in the
 * returned HTML, or the database after a delete. NewGrid builds a ten-row-per-page grid over the
 * 25-row table of a fresh database. PagesSessionTable builds its grid over a DataTable kept in
 * session instead.
 */
using System.Data;
using System.Web;
using System.Web.SessionState;
using altaTec.Data;
using Xunit;

namespace altaTec.Web.HtmlControls.Tests
{
    public class GridTests
    {
        /// <summary>
        /// DbConfigString takes the SQLite connection string that Host.NewDatabase returns.
        /// </summary>
        private static eGridView NewGrid(string cstr)
        {
            eGridView grid = new eGridView("grid2");
            grid.DbConfigString = cstr;
            grid.TableName = "grid";
            grid.PrimaryKey = "id";
            // A bare table name. The eDataAdapter stub wraps it as "select * from (grid) t".
            grid.SelectCommandText = "grid";
            // 25 rows at 10 per page gives three pages, so page 2 has both a previous and a next
            // page.
            grid.PageSize = 10;
            grid.AddColumn("Name", "name");
            grid.AddLinkColumn("Open", "id", "openRow");
            return grid;
        }

        [Fact]
        public void PagesFromTable()
        {
            // Page 2 holds rows 11 to 20, so row 21 must fall on page 3.
            string html = Host.Post("/-eGridViewHandler.ashx", "pageindex=2", NewGrid(Host.NewDatabase()).ToString());
            Assert.Contains(">row11<", html);
            Assert.Contains(">row20<", html);
            Assert.DoesNotContain(">row21<", html);
            // The current page is shown in bold, and the next page is a call to grid2.page(3).
            Assert.Contains("<b>[2]</b>", html);
            Assert.Contains("grid2.page(3)", html);
        }

        [Fact]
        public void FiltersAndSortsTable()
        {
            // f is the filter and s the sort. "row1%" matches row1 and row10 to row19, which is 11
            // rows and therefore two pages.
            string query = "pageindex=1&f=" + HttpUtility.UrlEncode("name like 'row1%'") + "&s=" + HttpUtility.UrlEncode("id desc");
            string html = Host.Post("/-eGridViewHandler.ashx", query, NewGrid(Host.NewDatabase()).ToString());
            // With id descending, page 1 runs from row19 down to row10, leaving row1 for page 2.
            Assert.True(html.IndexOf(">row19<") < html.IndexOf(">row10<"));
            Assert.DoesNotContain(">row2<", html);
            Assert.Contains("grid2.page(2)", html);
            Assert.DoesNotContain("grid2.page(3)", html);

            // the filter is an expression over the grid's rows, not SQL run on the database
            query = "pageindex=1&f=" + HttpUtility.UrlEncode("id in (select id from grid where amount > 30)");
            // Run as SQL, the subquery would keep rows 21 to 25 (amounts 31.5 to 37.5) and show
            // row25 on page 1. The test expects row25 not to appear.
            Assert.DoesNotContain(">row25<", Host.Post("/-eGridViewHandler.ashx", query, NewGrid(Host.NewDatabase()).ToString()));
        }

        [Fact]
        public void PagesSessionTable()
        {
            // Twelve rows at five per page make three pages. Sorted by id descending, they run
            // items 12 to 8, 7 to 3, and then 2 and 1.
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            for (int i = 1; i <= 12; i++)
            {
                table.Rows.Add(i, "item" + i);
            }
            SessionStateItemCollection items = new SessionStateItemCollection();
            items["items"] = table;
            // The session holds the table under the key "items", which DataSourceId names below.
            HttpSessionStateContainer session = new HttpSessionStateContainer("s1", items, new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

            eGridView grid = new eGridView("grid3");
            grid.DataSourceId = "items";
            grid.PrimaryKey = "id";
            grid.PageSize = 5;
            grid.AddColumn("Name", "name");
            // Host.Run attaches this session to the request's context, so the handler can find the
            // table there.
            string html = Host.Post("/-eGridViewHandler.ashx", "pageindex=3&s=" + HttpUtility.UrlEncode("id desc"), grid.ToString(), session: session);
            Assert.Contains(">item2<", html);
            Assert.Contains(">item1<", html);
            Assert.DoesNotContain(">item3<", html);
            Assert.Contains("grid3.page(2)", html);

            // A session key that holds nothing is expected to give a response starting with
            // "err:".
            grid.DataSourceId = "lost";
            Assert.StartsWith("err:", Host.Post("/-eGridViewHandler.ashx", "pageindex=1", grid.ToString(), session: session));
        }

        [Fact]
        public void DeletesSelectedRows()
        {
            string cstr = Host.NewDatabase();
            string grid = NewGrid(cstr).ToString();
            // sid lists the primary keys of the rows to delete, separated by commas.
            Assert.Equal("ok", Host.Post("/-eGridViewDeleteHandler.ashx", "sid=3,4", grid));
            eDbOperator db = new eDbManager(cstr).CreateDbOperator();
            // SQLite's count comes back as a long: 25 rows less the two deleted gives 23L.
            Assert.Equal(23L, db.ExecuteScalar("select count(*) from grid"));
            Assert.Equal(0L, db.ExecuteScalar("select count(*) from grid where id in (3, 4)"));

            // With no sid, the handler answers with a message asking for a record to be selected,
            // and deletes nothing.
            Assert.Equal("请选择记录！", Host.Post("/-eGridViewDeleteHandler.ashx", "", grid));
        }
    }
}
