/*
 * Describes the columns of a grid as data-contract classes, so a whole grid definition can be
 * serialized with its columns. The base class holds what every column has: header, data and
 * display fields, width, type, format and texts. The subclasses add a click handler for link
 * columns, or an upload path and file-name options for attachment columns. The base class names
 * the attachment column as a known type, so a data-contract serializer expecting eGridViewField
 * can also read that subtype.
 */
using System.Data;
using System.Runtime.Serialization;

namespace altaTec.Web.HtmlControls
{
    /// <summary>
    /// 表格列
    /// </summary>
    [KnownType(typeof(eGridViewFileUpload2Field))]
    [DataContract]
    public class eGridViewField
    {
        /// <summary>
        /// Null or empty means the column displays its DataField.
        /// </summary>
        private string _displayField;

        public eGridViewField(string headerText, string dataField)
        {
            this.HeaderText = headerText;
            this.DataField = dataField;
            // DataFormat and Text start as empty strings, while NullOrEmptyText and ClassName stay
            // null until set.
            this.DataFormat = string.Empty;
            this.Text = string.Empty;
        }

        [DataMember(Order = 1)]
        public string HeaderText { get; set; }
        [DataMember(Order = 2)]
        public string DataField { get; set; }
        /// <summary>
        /// 显示字段，未设置时为数据字段
        /// </summary>
        [DataMember(Order = 3)]
        public string DisplayField
        {
            // For example, with DataField "id": unset gives "id", "name" gives "name", and setting
            // "" falls back to "id" again. The serializer reads this getter, so the fallback value
            // is what gets written.
            get { return string.IsNullOrEmpty(_displayField) ? DataField : _displayField; }
            set { _displayField = value; }
        }
        [DataMember(Order = 4)]
        public int Width { get; set; }
        [DataMember(Order = 5)]
        public DbType DataType { get; set; }
        [DataMember(Order = 6)]
        public string DataFormat { get; set; }
        [DataMember(Order = 7)]
        public string Text { get; set; }
        [DataMember(Order = 8)]
        public string NullOrEmptyText { get; set; }
        [DataMember(Order = 9)]
        public string ClassName { get; set; }
    }

    /// <summary>
    /// 链接列
    /// </summary>
    [DataContract]
    public class eGridViewLinkField : eGridViewField
    {
        public eGridViewLinkField(string headerText, string dataField)
            : base(headerText, dataField)
        {
        }

        /// <summary>
        /// The base constructor first sets Text to empty, and this overload then replaces it.
        /// </summary>
        public eGridViewLinkField(string headerText, string dataField, string text)
            : base(headerText, dataField)
        {
            this.Text = text;
        }

        /// <summary>
        /// A data contract writes base members before derived ones, so Order 1 here comes after the
        /// base's nine members and does not clash with them.
        /// </summary>
        [DataMember(Order = 1)]
        public string ClickHandler { get; set; }
    }

    /// <summary>
    /// 附件列
    /// </summary>
    [DataContract]
    public class eGridViewFileUpload2Field : eGridViewField
    {
        public eGridViewFileUpload2Field(string headerText, string dataField)
            : base(headerText, dataField)
        {
        }

        /// <summary>
        /// The attachment members are likewise ordered after all base members.
        /// </summary>
        [DataMember(Order = 1)]
        public string UploadPath { get; set; }
        [DataMember(Order = 2)]
        public bool HideFileName { get; set; }
        [DataMember(Order = 3)]
        public string FileNameDisplayWidth { get; set; }
    }
}
