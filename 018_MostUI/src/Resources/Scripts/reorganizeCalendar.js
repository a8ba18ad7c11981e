// Lays the calendar's days out in rows of ${$itemsPerRow} (each .calendar-row ${$rowHeight}px high),
// icon above text. Returns {"success":true} or {"success":false,"error":...} as JSON.
(function () {
    try {
        var container = document.querySelector('.style_base__uDjdD');
        if (!container) {
            return JSON.stringify({ success: false, error: 'container not found' });
        }
        var params = window.__calendarParams || {};
        var itemsPerRow = params.itemsPerRow || ${$itemsPerRow};
        var rowHeight = params.rowHeight || ${$rowHeight};
        var items = Array.prototype.slice.call(container.children);
        var row = null;
        items.forEach(function (item, index) {
            if (index % itemsPerRow === 0) {
                row = document.createElement('div');
                row.className = 'calendar-row';
                row.style.display = 'flex';
                row.style.height = rowHeight + 'px';
                container.appendChild(row);
            }
            item.style.display = 'flex';
            item.style.flexDirection = 'column';
            item.style.alignItems = 'center';
            item.style.flex = '1 1 0';
            var icon = item.querySelector('img, svg');
            if (icon) {
                icon.style.margin = (params.iconOffsetY || ${$iconOffsetY}) + 'px ' + (params.iconOffsetX || ${$iconOffsetX}) + 'px 0';
            }
            var text = item.querySelector('span, p');
            if (text) {
                text.style.margin = (params.textOffsetY || ${$textOffsetY}) + 'px ' + (params.textOffsetX || ${$textOffsetX}) + 'px 0';
            }
            row.appendChild(item);
        });
        container.style.display = 'flex';
        container.style.flexDirection = 'column';
        return JSON.stringify({ success: true, rows: container.querySelectorAll('.calendar-row').length });
    } catch (e) {
        return JSON.stringify({ success: false, error: String(e) });
    }
})();
