// On the sign-in page, hides everything around the sign-in form (header, footer, links away).
(function () {
    var form = document.querySelector('form');
    ['header', 'footer', 'nav', 'aside'].forEach(function (selector) {
        document.querySelectorAll(selector).forEach(function (element) {
            if (!form || !element.contains(form)) {
                element.style.display = 'none';
            }
        });
    });
    return form !== null;
})();
