// altaTec.Web.HtmlControls: shared helpers of the controls
function _post(url, body, callback) {
    var xhr = new XMLHttpRequest();
    xhr.open('POST', url, true);
    xhr.setRequestHeader('Content-Type', 'text/plain; charset=utf-8');
    xhr.onreadystatechange = function () {
        if (xhr.readyState == 4) {
            callback(xhr.responseText);
        }
    };
    xhr.send(body);
}

function _selectAll(grid, checkbox) {
    var boxes = document.getElementsByName(grid.id + '_ckbrow');
    for (var i = 0; i < boxes.length; i++) {
        boxes[i].checked = checkbox.checked;
    }
}

function _onrowclick(grid, rowIndex) {
    document.getElementById(grid.id + '_ckb' + rowIndex).checked = true;
}

function _showFile(path) {
    window.open(path);
}
