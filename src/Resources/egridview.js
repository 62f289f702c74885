// eGridView: loads its pages from -eGridViewHandler.ashx
function eGridView(id) {
    this.id = id;
    this.object = '';
    this.renderTo = '';
    this.pageIndex = 1;
    this.filter = '';
    this.sort = '';
}

eGridView.prototype.page = function (pageIndex) {
    var grid = this;
    var url = '-eGridViewHandler.ashx?pageindex=' + pageIndex;
    if (this.filter) {
        url += '&f=' + encodeURIComponent(this.filter);
    }
    if (this.sort) {
        url += '&s=' + encodeURIComponent(this.sort);
    }
    _post(url, this.object, function (html) {
        grid.pageIndex = pageIndex;
        document.getElementById(grid.renderTo).innerHTML = html;
    });
};

eGridView.prototype.load = function () {
    this.page(this.pageIndex);
};

// deletes the checked rows
eGridView.prototype.deleteRows = function () {
    var grid = this, values = [];
    var boxes = document.getElementsByName(this.id + '_ckbrow');
    for (var i = 0; i < boxes.length; i++) {
        if (boxes[i].checked) {
            values.push(boxes[i].value);
        }
    }
    _post('-eGridViewDeleteHandler.ashx?sid=' + encodeURIComponent(values.join(',')), this.object, function (text) {
        if (text == 'ok') {
            grid.load();
        } else {
            alert(text);
        }
    });
};
