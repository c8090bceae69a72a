// Sorts the rows of every table with class "sortable" by a column when its header is clicked;
// a second click on the same header reverses the order.
(function () {
	function cellText(row, index) {
		var cell = row.cells[index];
		return cell ? (cell.textContent || cell.innerText || "").replace(/^\s+|\s+$/g, "") : "";
	}

	function compare(a, b) {
		a = a.toLowerCase();
		b = b.toLowerCase();
		return a < b ? -1 : a > b ? 1 : 0;
	}

	function sortBy(table, header, index) {
		var body = table.tBodies[0];
		var rows = [];
		for (var i = 0; i < body.rows.length; i++)
			if (body.rows[i] != header)
				rows.push(body.rows[i]);

		var descending = table.getAttribute("data-sortcol") == String(index) && table.getAttribute("data-sortdir") != "desc";
		rows.sort(function (r1, r2) {
			var c = compare(cellText(r1, index), cellText(r2, index));
			return descending ? -c : c;
		});
		for (var j = 0; j < rows.length; j++)
			body.appendChild(rows[j]);

		table.setAttribute("data-sortcol", String(index));
		table.setAttribute("data-sortdir", descending ? "desc" : "asc");
	}

	function makeSortable(table) {
		var header = table.rows[0];
		for (var i = 0; i < header.cells.length; i++) {
			(function (index) {
				header.cells[index].onclick = function () { sortBy(table, header, index); };
			})(i);
		}
	}

	function init() {
		var tables = document.getElementsByTagName("table");
		for (var i = 0; i < tables.length; i++)
			if ((" " + tables[i].className + " ").indexOf(" sortable ") > -1)
				makeSortable(tables[i]);
	}

	if (document.readyState == "loading")
		document.addEventListener("DOMContentLoaded", init);
	else
		init();
})();
