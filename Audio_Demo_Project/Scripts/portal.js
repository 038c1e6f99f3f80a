// Plain helpers of the portal's pages: call a page method (POST Page.aspx/Method with a JSON body,
// answered as {"d": ...}) and draw the DataSet JSON the methods return as tables.
function $(id) { return document.getElementById(id); }
function esc(s) { return String(s == null ? '' : s).replace(/[&<>"']/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); }
function query(name) { return new URLSearchParams(location.search).get(name) || ''; }
function callPage(page, method, args, done) {
    var x = new XMLHttpRequest();
    x.open('POST', page + '/' + method);
    x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
    x.onload = function () {
        var r = {};
        try { r = JSON.parse(x.responseText); } catch (e) { }
        if (x.status != 200) { showMessage(r.Message || x.statusText); return; }
        done(r.d);
    };
    x.send(JSON.stringify(args || {}));
}
function showMessage(text) { var m = $('message'); if (m) m.textContent = text; }
// The i-th table of a DataSet serialized by Json.NET ({"Table": [...], "Table1": [...]}).
function tableOf(json, i) {
    var ds = typeof json == 'string' ? JSON.parse(json) : json;
    return ds[Object.keys(ds)[i || 0]] || [];
}
// rows: array of objects; cell(row, column) may return HTML for a column, else the text is shown.
function drawTable(target, rows, cell, extra) {
    var cols = rows.length ? Object.keys(rows[0]) : [];
    var h = '<table border="1"><tr>' + cols.map(function (c) { return '<th>' + esc(c) + '</th>'; }).join('') + (extra ? '<th></th>' : '') + '</tr>';
    rows.forEach(function (r) {
        h += '<tr>' + cols.map(function (c) { var v = cell && cell(r, c); return '<td>' + (v != null ? v : esc(r[c])) + '</td>'; }).join('');
        h += (extra ? '<td>' + extra(r) + '</td>' : '') + '</tr>';
    });
    $(target).innerHTML = h + '</table>';
}
// Fields of a plain form as an object: checkboxes as booleans, the rest as text.
function formValues(form) {
    var o = {};
    Array.prototype.forEach.call(form.elements, function (e) {
        if (e.name) o[e.name] = e.type == 'checkbox' ? e.checked : e.value;
    });
    return o;
}
function fillForm(form, row) {
    Array.prototype.forEach.call(form.elements, function (e) {
        if (e.name && e.name in row) { if (e.type == 'checkbox') e.checked = row[e.name] === true || row[e.name] == 'true' || row[e.name] == 1; else e.value = row[e.name]; }
    });
}
