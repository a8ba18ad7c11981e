// Leaves only the calendar on the page: the site's header, footer and navigation are hidden.
(function () {
    var selectors = ['header', 'footer', 'nav', '[class*="header"]', '[class*="footer"]', '[class*="cookie"]'];
    selectors.forEach(function (selector) {
        document.querySelectorAll(selector).forEach(function (element) {
            var calendar = '.style_base__uDjdD, .calendar-grid';
            if (!element.querySelector(calendar) && !element.closest(calendar)) {
                element.style.display = 'none';
            }
        });
    });
    document.body.style.overflowX = 'hidden';
    return true;
})();
