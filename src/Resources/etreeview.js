// eTreeView: loads the children of a node from -eTreeViewHandler.ashx
function eTreeView(id) {
    this.id = id;
    this.rootKey = 'root';
    this.object = '';
    this.treeViewImageList = [new Image(), new Image()];
    this.selectedNode = null;
}

eTreeView.prototype.loadNode = function (nodeId, nodeKey, db) {
    var tree = this;
    var url = '-eTreeViewHandler.ashx?cId=' + encodeURIComponent(this.id) + '&nodeKey=' + encodeURIComponent(nodeKey);
    if (db) {
        url += '&db=' + encodeURIComponent(db);
    }
    _post(url, this.object, function (html) {
        document.getElementById(nodeId + '_subdiv').innerHTML = html;
        tree.showNode(nodeId, true);
    });
};

eTreeView.prototype.showNode = function (nodeId, expand) {
    document.getElementById(nodeId + '_subdiv').style.display = expand ? '' : 'none';
    var toggle = document.getElementById(nodeId + '_img_');
    if (toggle) {
        toggle.setAttribute('isExpand', expand ? '1' : '0');
        toggle.getElementsByTagName('img')[0].src = this.treeViewImageList[expand ? 1 : 0].src;
    }
};

eTreeView.prototype.load = function () {
    this.loadNode(this.id + '_' + this.rootKey, this.rootKey, '');
};

eTreeView.prototype.expandCollapseTreeViewNode = function (span) {
    var nodeId = span.getAttribute('nodeId');
    var state = span.getAttribute('isExpand');
    if (state == '-1') {
        this.loadNode(nodeId, span.getAttribute('nodekey'), document.getElementById(nodeId).getAttribute('db'));
    } else {
        this.showNode(nodeId, state != '1');
    }
};

eTreeView.prototype.clickTreeViewNode = function (span) {
    if (this.selectedNode) {
        this.selectedNode.style.backgroundColor = '';
    }
    span.style.backgroundColor = '#c8d8f0';
    this.selectedNode = span;
    var evt = span.getAttribute('evt');
    if (evt) {
        eval(evt);
    }
};
