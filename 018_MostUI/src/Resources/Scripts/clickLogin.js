// Clicks the page's sign-in button; true when one was found and clicked.
(function () {
    var buttons = document.querySelectorAll('a, button');
    for (var i = 0; i < buttons.length; i++) {
        var text = (buttons[i].textContent || '').trim().toLowerCase();
        if (text === 'войти' || text === 'login' || text === 'log in' || text === 'sign in') {
            buttons[i].click();
            return true;
        }
    }
    return false;
})();
