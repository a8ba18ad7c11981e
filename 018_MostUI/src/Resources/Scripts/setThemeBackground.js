// Paints the page background in the application's theme (window.__calendarTheme: 'light' or 'dark').
(function () {
    var background = window.__calendarTheme === 'light' ? '#ffffff' : '#1e1e1e';
    document.documentElement.style.backgroundColor = background;
    if (document.body) {
        document.body.style.backgroundColor = background;
    }
    return window.__calendarTheme;
})();
