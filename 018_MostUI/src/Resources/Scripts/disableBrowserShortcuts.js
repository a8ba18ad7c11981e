// Blocks the browser's own key combinations (print, find, zoom, history, save, source).
// Refresh keys ask the application to reload the calendar instead ('restoreCalendar' message).
(function () {
    window.addEventListener('keydown', function (e) {
        var key = (e.key || '').toLowerCase();
        if (key === 'f5' || (e.ctrlKey && key === 'r')) {
            e.preventDefault();
            if (window.chrome && window.chrome.webview) {
                window.chrome.webview.postMessage('restoreCalendar');
            }
            return;
        }
        if ((e.ctrlKey && ['p', 'f', 's', 'u', 'g', 'h', 'j', 'n', 't', 'w', '+', '-', '=', '0'].indexOf(key) >= 0)
            || (e.altKey && (key === 'arrowleft' || key === 'arrowright'))
            || key === 'f3' || key === 'f7' || key === 'f12' || key === 'browserback' || key === 'browserforward') {
            e.preventDefault();
        }
    }, true);
    window.addEventListener('wheel', function (e) {
        if (e.ctrlKey) {
            e.preventDefault();
        }
    }, { passive: false });
    return true;
})();
