// eFileUpload: shows, uploads and clears the file kept in one database field
function eFileUpload(id) {
    this.id = id;
}

eFileUpload.prototype.post = function (action, callback) {
    _post('-eFileUploadHandler2.ashx?_action=' + action, document.getElementById(this.id + '_object').value, callback);
};

eFileUpload.prototype.load = function () {
    var id = this.id;
    this.post('load', function (html) {
        document.getElementById(id + '_filename').innerHTML = html;
    });
};

// the handler's answer in the hidden iframe calls load()
eFileUpload.prototype.upload = function () {
    document.forms[this.id + '_form1'].submit();
};

eFileUpload.prototype.clear = function () {
    var upload = this;
    this.post('clear', function (text) {
        if (text == 'ok') {
            upload.load();
        }
    });
};
