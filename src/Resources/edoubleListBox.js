// edoubleListBox.js: no control of this library uses it yet
