// calendar of eDatePicker: showCal(input) opens it under the text box, picking a day writes the date
var _cal = { input: null, withTime: true, year: 0, month: 0, hour: 0, minute: 0 };

function _pad(n) {
    return (n < 10 ? '0' : '') + n;
}

function showCal(input) {
    var now = new Date();
    var m = /^(\d{4})-(\d{2})-(\d{2})( (\d{2}):(\d{2}))?/.exec(input.value);
    _cal.input = input;
    _cal.withTime = input.value == '' || (m != null && m[4] != null);
    _cal.year = m ? parseInt(m[1], 10) : now.getFullYear();
    _cal.month = m ? parseInt(m[2], 10) - 1 : now.getMonth();
    _cal.hour = m && m[4] ? parseInt(m[5], 10) : now.getHours();
    _cal.minute = m && m[4] ? parseInt(m[6], 10) : now.getMinutes();
    _drawCal();
}

function hideCalendar() {
    var div = document.getElementById('_calendar');
    if (div) {
        div.style.display = 'none';
    }
}

function _moveCal(months) {
    var date = new Date(_cal.year, _cal.month + months, 1);
    _cal.year = date.getFullYear();
    _cal.month = date.getMonth();
    _drawCal();
}

function _pickDay(day) {
    var text = _cal.year + '-' + _pad(_cal.month + 1) + '-' + _pad(day);
    if (_cal.withTime) {
        text += ' ' + _pad(_cal.hour) + ':' + _pad(_cal.minute);
    }
    _cal.input.value = text;
    hideCalendar();
}

function _timeSelect(part, count) {
    var html = '<select onchange="_cal.' + part + '=parseInt(this.value, 10)">';
    for (var i = 0; i < count; i++) {
        html += '<option value="' + i + '"' + (i == _cal[part] ? ' selected' : '') + '>' + _pad(i) + '</option>';
    }
    return html + '</select>';
}

function _drawCal() {
    var div = document.getElementById('_calendar');
    if (!div) {
        div = document.createElement('div');
        div.id = '_calendar';
        div.className = 'calendar';
        document.body.appendChild(div);
    }
    var box = _cal.input.getBoundingClientRect();
    div.style.left = (box.left + window.pageXOffset) + 'px';
    div.style.top = (box.bottom + window.pageYOffset) + 'px';
    div.style.display = 'block';

    var first = new Date(_cal.year, _cal.month, 1).getDay();
    var days = new Date(_cal.year, _cal.month + 1, 0).getDate();
    var html = '<table><tr><td class="calendar-nav" onclick="_moveCal(-1)">&lt;</td><td colspan="5" class="calendar-title">'
        + _cal.year + '-' + _pad(_cal.month + 1) + '</td><td class="calendar-nav" onclick="_moveCal(1)">&gt;</td></tr><tr>';
    for (var i = 0; i < 7; i++) {
        html += '<th>' + '日一二三四五六'.charAt(i) + '</th>';
    }
    html += '</tr><tr>';
    for (i = 0; i < first; i++) {
        html += '<td></td>';
    }
    for (var day = 1; day <= days; day++) {
        if (day > 1 && (first + day - 1) % 7 == 0) {
            html += '</tr><tr>';
        }
        html += '<td class="calendar-day" onclick="_pickDay(' + day + ')">' + day + '</td>';
    }
    html += '</tr></table>';
    if (_cal.withTime) {
        html += _timeSelect('hour', 24) + ':' + _timeSelect('minute', 60);
    }
    div.innerHTML = html + ' <span class="calendar-nav" onclick="hideCalendar()">&times;</span>';
}
