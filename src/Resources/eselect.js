// eSelect: fills its <select> with options and selects value
function eSelect(id) {
    this.id = id;
    this.options = [];
    this.value = '';
}

eSelect.prototype.load = function () {
    var select = document.getElementById(this.id);
    select.options.length = 0;
    for (var i = 0; i < this.options.length; i++) {
        var option = this.options[i];
        select.options.add(new Option(option.text, option.value, false, option.value == this.value));
    }
};
