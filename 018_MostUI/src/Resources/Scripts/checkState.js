// Calendar page state for CalendarPageService.CheckPageStateAsync:
// "AUTHENTICATED" when the calendar is shown, "LOGIN_FOUND" when a sign-in button is on the page,
// "LOADING" otherwise (the caller waits and asks again).
(function () {
    if (document.querySelector('.style_base__uDjdD') || document.querySelector('.calendar-grid')) {
        return 'AUTHENTICATED';
    }
    var buttons = document.querySelectorAll('a, button');
    for (var i = 0; i < buttons.length; i++) {
        var text = (buttons[i].textContent || '').trim().toLowerCase();
        if (text === 'войти' || text === 'login' || text === 'log in' || text === 'sign in') {
            return 'LOGIN_FOUND';
        }
    }
    return 'LOADING';
})();
