<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Web.Configuration" %>
<%@ Import Namespace="System.Web.UI.WebControls" %>
<%@ Import Namespace="altaTec.Web.HtmlControls" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string cstr = WebConfigurationManager.AppSettings["emisdb0"];

        eGridView products = new eGridView("grid1");
        products.DbConfigString = cstr;
        products.TableName = "product";
        products.PrimaryKey = "id";
        products.SelectCommandText = "product";
        products.PageSize = 10;
        products.AddColumn("ID", "id", 40);
        products.AddColumn("Name", "name", 120);
        products.AddColumn("Price", "price", 60, DbType.Double, "0.00");
        products.AddLinkColumn("Open", "id", "alert", "open", 50);
        products.Render(gridDiv);

        DataTable colors = new DataTable();
        colors.Columns.Add("code", typeof(string));
        colors.Columns.Add("name", typeof(string));
        colors.Rows.Add("R", "Red");
        colors.Rows.Add("G", "Green");
        colors.Rows.Add("B", "Blue");
        colors.Rows.Add("K", "Black");
        Session["colors"] = colors;
        eGridView colorGrid = new eGridView("grid2");
        colorGrid.DataSourceId = "colors";
        colorGrid.PrimaryKey = "code";
        colorGrid.PageSize = 3;
        colorGrid.AddColumn("Code", "code", 40);
        colorGrid.AddColumn("Color", "name", 80);
        colorGrid.Render(sessionGridDiv);

        eTreeView tree = new eTreeView("tree1");
        tree.RootNodeText = "Company";
        tree.AddNode(new eTreeNode("Board"));
        tree.DbConfigString = cstr;
        tree.DataSource.SelectCommandText = "select * from dept";
        tree.DataSource.IdField = "id";
        tree.DataSource.ParentIdField = "pid";
        tree.DataSource.TextField = "name";
        tree.DataSource.SortField = "sort";
        tree.DataSource.IsLeafField = "isleaf";
        tree.Render(treeDiv);

        eSelect gender = new eSelect("gender");
        gender.Items.Add(new ListItem("Female", "F"));
        gender.Items.Add(new ListItem("Male", "M"));
        gender.Value = "F";
        gender.Render(selectDiv);

        eDatePicker birthday = new eDatePicker("birthday");
        birthday.DateFormat = "yyyy-MM-dd";
        birthday.Render(dateDiv);

        eFormStorer storer = new eFormStorer("person", "id");
        storer.AddColumn("id", typeof(int), "personId", "ID");
        storer.AddColumn("name", typeof(string), "personName", "Name", false);
        storer.AddColumn("gender", typeof(string), "gender", "Gender");
        storer.AddColumn("birthday", typeof(DateTime), "birthday", "Birthday");
        storer.Apply(form1);

        eFileUpload docUpload = new eFileUpload("upload1");
        docUpload.DbConfigString = cstr;
        docUpload.SaveTo("attachment", "doc", "id = 1");
        docUpload.Render(uploadDiv1);

        eFileUpload dataUpload = new eFileUpload("upload2");
        dataUpload.DbConfigString = cstr;
        dataUpload.SaveTo("attachment", "data", "id = 1");
        dataUpload.Render(uploadDiv2);
    }
</script>
<html>
<head>
    <title>altaTec.Web.HtmlControls example</title>
    <link rel="stylesheet" type="text/css" href="-eStyle.ashx" />
    <script type="text/javascript" src="-eJs.ashx"></script>
</head>
<body>
    <h3>eGridView over the product table</h3>
    <div id="gridDiv" runat="server"></div>
    <button type="button" onclick="grid1.deleteRows()">Delete selected</button>

    <h3>eGridView over a DataTable in the session</h3>
    <div id="sessionGridDiv" runat="server"></div>

    <h3>eTreeView</h3>
    <div id="treeDiv" runat="server"></div>

    <h3>eFormStorer: a person</h3>
    <form id="form1" runat="server">
        ID (empty for a new one) <input type="text" name="personId" /><br />
        Name <input type="text" name="personName" /><br />
        Gender <div id="selectDiv" runat="server"></div>
        Birthday <div id="dateDiv" runat="server"></div>
        <input type="submit" value="Save" />
    </form>

    <h3>eFileUpload into a text column</h3>
    <div id="uploadDiv1" runat="server"></div>
    <h3>eFileUpload into a binary column</h3>
    <div id="uploadDiv2" runat="server"></div>
</body>
</html>
