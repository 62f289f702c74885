/*
 * Renders a tree view whose first level is a single root node; the rest of the tree is left to a
 * client eTreeView object that the generated script creates and, by default, loads. The whole
 * configuration is serialized, encrypted and embedded in that script through ToString. It includes
 * the predefined node list, the image settings and the eTreeDataSource query description. Each
 * node becomes a label row plus a hidden child container, and eTreeDataSource names the query
 * columns that map to node properties.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web;
using System.Web.SessionState;
using System.Runtime.Serialization;

namespace altaTec.Web.HtmlControls
{
    /// <summary>
    /// Marked Serializable, with ordered DataMember members numbered 1 to 16 across the properties
    /// and the private data source field.
    /// </summary>
    [Serializable]
    public class eTreeView : eHtmlControl
    {
        #region ============变量及属性定义============

        /// <summary>
        /// 默认根节点key
        /// </summary>
        public const string c_defaultRootNodeKey = "root";

        /// <summary>
        /// 折叠图片地址
        /// </summary>
        private string c_collapseImageUrl = "-eImageHandler.ashx?name=img_plus";

        /// <summary>
        /// 展开图片地址
        /// </summary>
        private string c_expandImageUrl = "-eImageHandler.ashx?name=img_minus";

        /// <summary>
        /// 树型结构的图标
        /// </summary>
        private string c_nodeImageUrl = "-eImageHandler.ashx?name=folder";

        /// <summary>
        /// 折叠图片地址
        /// </summary>
        private string _collapseImageUrl = string.Empty;

        /// <summary>
        /// 展开图片地址
        /// </summary>
        private string _expandImageUrl = string.Empty;

        /// <summary>
        /// 非叶子节点的图片地址
        /// </summary>
        private string _noExpandImageUrl = string.Empty;

        /// <summary>
        /// 树型结构的图标
        /// </summary>
        private string _nodeImageUrl = string.Empty;



        /// <summary>
        /// 树型结构的图标
        /// </summary>
        [DataMember(Order = 1)]
        public string NodeImageUrl
        {
            // An empty setting falls back to the folder image default, so assigning "" restores
            // it.
            get { return _nodeImageUrl.Length == 0 ? c_nodeImageUrl : _nodeImageUrl; }
            set { _nodeImageUrl = value; }
        }


        /// <summary>
        /// 根节点key
        /// </summary>
        [DataMember(Order = 2)]
        public string RootNodeKey
        {
            // The root key and text live on _rootNode itself, so these properties read and write
            // that node instead of separate fields.
            get { return _rootNode.ID; }
            set { _rootNode.ID = value; }
        }

        /// <summary>
        /// 根节点text
        /// </summary>
        [DataMember(Order = 3)]
        public string RootNodeText
        {
            get { return _rootNode.Text; }
            set { _rootNode.Text = value; }
        }

        /// <summary>
        /// Created with c_defaultRootNodeKey, so the root key is 'root' until RootNodeKey is set;
        /// Render always draws this node first.
        /// </summary>
        private eTreeNode _rootNode = new eTreeNode("", c_defaultRootNodeKey , c_defaultRootNodeKey);
        /// <summary>
        /// 根节点，若新增了节点，则根据此节点的RootNode生成统一化树型结构
        /// </summary>
        [DataMember(Order = 4)]
        public eTreeNode RootNode { get { return _rootNode; } }


        /// <summary>
        /// 根据数据源绑定之前已经定义的节点
        /// </summary>
        [DataMember(Order = 5)]
        public IList<eTreeNode> DefaultNodeList { get { return _defaultNodeList; } }
        /// <summary>
        /// AddNode fills this list without any duplicate check, and it is serialized with the
        /// control; Render itself draws only the root node.
        /// </summary>
        private IList<eTreeNode> _defaultNodeList = new List<eTreeNode>();


        private string _DbConfigString;
        /// <summary>
        /// 序列化绑定的字段
        /// </summary>
        [DataMember(Order = 6)]
        public string DbConfigString
        {
            get { return _DbConfigString; }
            set { _DbConfigString = value; }
        }
        private int _DbConfigIndex=-1;
        /// <summary>
        /// 序列化绑定的字段
        /// </summary>
        [DataMember(Order = 15)]
        public int DbConfigIndex
        {
            get { return _DbConfigIndex; }
            set { _DbConfigIndex = value; }
        }

        /// <summary>
        /// 节点缩进
        /// </summary>
        private string _nodeIndent;
        [DataMember(Order = 7)]
        public string NodeIndent
        {
            get { return _nodeIndent; }
            set { _nodeIndent = value; }
        }

        private IDictionary<string, string> _imageList = new Dictionary<string, string>();
        /// <summary>
        /// 图标集合
        /// </summary>
        [DataMember(Order = 8)]
        public IDictionary<string, string> ImageList
        {
            get { return _imageList; }
        }

        /// <summary>
        /// 折叠图片地址
        /// </summary>
        [DataMember(Order = 9)]
        public string CollapseImageUrl
        {
            // With nothing set, this returns '-eImageHandler.ashx?name=img_plus'. It is the first
            // image of every expandable node and the client's treeViewImageList[0].
            get { return _collapseImageUrl.Length == 0 ? c_collapseImageUrl : _collapseImageUrl; }
            set { _collapseImageUrl = value; }
        }

        /// <summary>
        /// 展开图片地址
        /// </summary>
        [DataMember(Order = 10)]
        public string ExpandImageUrl
        {
            // Falls back to the minus image when unset, and becomes the client's
            // treeViewImageList[1].
            get { return _expandImageUrl.Length == 0 ? c_expandImageUrl : _expandImageUrl; }
            set { _expandImageUrl = value; }
        }

        /// <summary>
        /// 非叶子节点的图片地址
        /// </summary>
        [DataMember(Order = 11)]
        public string NoExpandImageUrl
        {
            // Unlike the other image URLs, this one has no fallback and stays empty unless set.
            get { return _noExpandImageUrl; }
            set { _noExpandImageUrl = value; }
        }


        /// <summary>
        /// 是否显示展开折叠按钮
        /// </summary>
        private bool _showExpandCollapse;
        [DataMember(Order = 12)]
        public bool ShowExpandCollapse
        {
            get { return _showExpandCollapse; }
            set { _showExpandCollapse = value; }
        }

        /// <summary>
        /// 是否显示根目录节点
        /// </summary>
        private bool _showRoot;
        [DataMember(Order = 13)]
        public bool ShowRoot
        {
            get { return _showRoot; }
            set { _showRoot = value; }
        }


        /// <summary>
        /// 字体
        /// </summary>
        private string _fontSize;
        [DataMember(Order = 14)]
        public string FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        #endregion

        #region ============构造器定义============
        /// <summary>
        /// Defaults are: root row shown, 20px indent per level, a 12px font setting and -1 for the
        /// database index.
        /// </summary>
        public eTreeView(string id)
        {
            _id = id;
            this.ShowRoot = true;
            this.NodeIndent = "20px";
            this.FontSize = "12px";
            this.DbConfigIndex = -1;
        }
        #endregion

        #region ============方法定义============

        public override void Render(HtmlGenericControl div1)
        {
            div1.InnerHtml = Render();
        }

        public void Render(HtmlGenericControl div1, bool autoLoad)
        {
            div1.InnerHtml = Render(autoLoad);
        }

        /// <summary>
        /// 生成html代码
        /// </summary>
        public override string Render()
        {
            return this.Render(true);
        }
        /// <summary>
        /// 生成html代码
        /// </summary>
        public string Render(bool autoLoad)
        {
            StringBuilder strHTML = new StringBuilder();
            strHTML.Append("<table border='0' cellpadding='0' cellspacing='0' style='font-size:12px;'>");
            // A one-pixel spacer row with two cells lines up with the indent and content columns
            // used by every node row.
            strHTML.Append("<tr style='height:1px;'><td style='font-size:1px;'>&nbsp;</td><td></td></tr>");
            // With ShowRoot false, the root row is still written but hidden, and its child
            // container row stays in the page.
            strHTML.Append(GetTreeNodeHTML(_rootNode, this.ShowRoot));
            strHTML.AppendLine("</table>");

            // The script declares a client variable named after the control ID. object receives
            // the encrypted state from ToString, and the two image slots receive the collapse and
            // expand URLs.
            strHTML.AppendLine("<script type='text/javascript'>")
                .AppendLine("//<![CDATA[")
                .AppendFormat("var {0}=new eTreeView('{0}');", _id).AppendLine()
                .AppendFormat("{0}.rootKey = '{1}';", _id, _rootNode.ID).AppendLine()
                .AppendFormat("{0}.object = \"{1}\";", _id, ToString()).AppendLine()
                .AppendFormat("{0}.treeViewImageList[0].src='{1}';", _id, CollapseImageUrl).AppendLine()
                .AppendFormat("{0}.treeViewImageList[1].src='{1}';", _id, ExpandImageUrl).AppendLine();
            // With autoLoad false, the client object is created but load is left for the page to
            // call.
            if (autoLoad)
            {
                strHTML.AppendFormat("{0}.load();", _id).AppendLine();
            }
            strHTML.AppendLine("//]]>")
                .AppendLine("</script>");
            return strHTML.ToString();
        }

        /// <summary>
        /// 返回节点集合的HTML
        /// </summary>
        public string GetTreeNodeHTML(IList<eTreeNode> nodes)
        {
            // An empty list yields no markup at all, not an empty table.
            if (nodes.Count == 0)
                return string.Empty;
            StringBuilder strHTML = new StringBuilder();
            strHTML.Append("<div style='vertical-align:top;'>");
            strHTML.Append("<table border='0' cellpadding='0' cellspacing='0'>");
            // Each node is rendered visible, with its own label row and hidden child container.
            foreach (eTreeNode node in nodes)
            {
                strHTML.Append(GetTreeNodeHTML(node));
            }
            strHTML.Append("</table>");
            strHTML.Append("</div>");
            return strHTML.ToString();
        }
        private string GetTreeNodeHTML(eTreeNode node)
        {
            return GetTreeNodeHTML(node, true);
        }
        /// <summary>
        /// 生成节点html
        /// </summary>
        /// <param name="node">eTreeNode</param>
        private string GetTreeNodeHTML(eTreeNode node, bool display)
        {
            StringBuilder strHTML = new StringBuilder();
            string nodeClientId;
            string nodeImgUrl = "";
            // Client IDs join the control ID and the node ID: control 'tv1' and node '42' give
            // 'tv1_42', from which the '_img_', '_img' and '_subdiv' element IDs are built.
            nodeClientId = HttpUtility.HtmlEncode(_id + "_" + node.ID);
            #region ============构造节点图片============
            // A node whose ImageKey is in ImageList gets that URL; any other node gets
            // NodeImageUrl.
            nodeImgUrl = _imageList.ContainsKey(node.ImageKey) ? _imageList[node.ImageKey] : NodeImageUrl;
            #endregion

            #region ============构造节点HTML============

            // display false only adds display:none to this label row; the child row below is
            // written unchanged.
            strHTML.AppendFormat("<tr {0}>", display ? string.Empty : "style='display:none'");
            // Leaves get an empty indent cell. Other nodes get a clickable expander that starts
            // with the collapse image and isExpand='-1', and the client expandCollapseTreeViewNode
            // handles its clicks.
            if (node.IsLeaf)
            {
                strHTML.AppendFormat("<td style='width:{0};min-width:{0}'></td>", this.NodeIndent);

            }
            else
            {
                //非叶子节点，可展开折叠
                strHTML.AppendFormat(
                    "<td style='width:{3};'><span id='{0}_img_' nodeId='{0}' nodekey='{5}' isExpand='-1' onclick=\"{4}.expandCollapseTreeViewNode(this)\" style='cursor:pointer;'><img src='{1}'/></span></td>",
                    nodeClientId, CollapseImageUrl, ExpandImageUrl, NodeIndent, this._id, HttpUtility.HtmlEncode(node.ID));
            }
            // The label carries the node key, parent key, client event, tag and database index as
            // attributes for the client click handler; the text and string attributes are
            // HTML-encoded.
            strHTML.AppendFormat("<td style='white-space:nowrap;'><img id='{0}_img' src='{1}'/>&nbsp;<span id='{0}' nodekey='{4}' parnodekey='{6}' evt=\"{5}\" onclick=\"{3}.clickTreeViewNode(this)\" style='cursor:pointer;white-space:nowrap;' tag=\"{7}\" db=\"{8}\">{2}</span></td>", nodeClientId, nodeImgUrl, HttpUtility.HtmlEncode(node.Text), this._id, HttpUtility.HtmlEncode(node.ID), HttpUtility.HtmlEncode(node.ClientEventHandler),HttpUtility.HtmlEncode(node.ParentId),HttpUtility.HtmlEncode(node.Tag),node.LinealDbIndex);
            strHTML.Append("</tr>");
            // The second row is the child container: an indent cell and a hidden div whose ID ends
            // in '_subdiv', empty here.
            strHTML.AppendFormat("<tr><td style='width:{1};'></td><td><div id='{0}_subdiv' style='display:none;'></div></td></tr>", nodeClientId, this.NodeIndent);

            #endregion
            return strHTML.ToString();
        }

        /// <summary>
        /// 添加节点
        /// </summary>
        public void AddNode(string parId, string nodeId, string text, int sort)
        {
            // Sets only the basic fields; everything else keeps what the parameterless eTreeNode
            // constructor gives.
            eTreeNode node = new eTreeNode();
            node.Text = text;
            node.ID = nodeId;
            node.ParentId = parId;
            node.Sort = sort;
            _defaultNodeList.Add(node);
        }

        /// <summary>
        /// 添加节点
        /// </summary>
        public void AddNode(eTreeNode node)
        {
            _defaultNodeList.Add(node);
        }


        public string DataSourceSql
        {
            get
            {
                // Doubled braces leave a {0} placeholder for a later format call.
                // SelectCommandText 'select * from dept', ParentIdField 'pid' and SortField 'sort'
                // give "select * from (select * from dept) t where pid='{0}' order by sort".
                return string.Format("select * from ({0}) t where {1}='{{0}}' order by {2}"
                    , DataSource.SelectCommandText
                    ,DataSource.ParentIdField
                    ,DataSource.SortField );
            }
        }

        /// <summary>
        /// The data source sits in a private field marked DataMember, so it is part of the
        /// serialized state that ToString embeds.
        /// </summary>
        [DataMember(Order = 16)]
        private eTreeDataSource _dataSource = new eTreeDataSource();
        public eTreeDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }
        #endregion

        public override void RegisterClientScript(Page page)
        {
        }

        /// <summary>
        /// Returns the encrypted serialization of the whole control, not a readable description;
        /// Render places it in the client object's object property.
        /// </summary>
        public override string ToString()
        {
            altaTec.Security.eDESCryptography es = new altaTec.Security.eDESCryptography();
            return es.Encrypt(altaTec.Json.Serialization.Serialize(this));
        }
    }

    /// <summary>
    /// Names the query whose rows feed the tree and the column that supplies each node property.
    /// </summary>
    [Serializable]
    public class eTreeDataSource
    {
        public string SelectCommandText { get; set; }
        public string ParentIdField { get; set; }
        public string IdField { get; set; }
        public string TextField { get; set; }
        public string ImageKeyField { get; set; }
        public string SortField { get; set; }
        public string EventField { get; set; }
        public string IsLeafField { get; set; }
        public string TagField { get; set; }
        public string DbIndexField { get; set; }


        /// <summary>
        /// These flags report whether the optional image, event and leaf columns were named, that
        /// is, set to a non-empty value.
        /// </summary>
        public bool DefinedImage { get { return !string.IsNullOrEmpty(this.ImageKeyField); } }
        public bool DefinedEvent { get { return !string.IsNullOrEmpty(this.EventField); } }
        public bool DefinedIsLeaf { get { return !string.IsNullOrEmpty(this.IsLeafField); } }
    }
}
