using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.DependencyInjection;
using Most.Common.Enums.States;
using Most.Common.Services;
using Most.Common.Services.AuthenticationService;
using Most.Common.Services.AuthenticationService.Challenge;
using Most.Common.Services.SystemInfo;
using Talritra.Application;
using Talritra.Tests;
using Xunit;
using Auth = Most.Common.Services.AuthenticationService.AuthenticationService;

namespace Most.Common.Tests
{
    /// <summary>
    /// The sign-in client against a plain stand-in of the sign-in server on 127.0.0.1.
    /// </summary>
    [Collection("sign-in")]
    public class AuthenticationServiceTests : IDisposable
    {
        private const string TokenPath = "/id/api/v2/account/credentials/create/oauth/token/";
        private const string ChallengePath = "/id/api/v2/account/credentials/create/oauth/token/challenge/create/";
        /// <summary>
        /// The server sends the challenge key in this header with each challenge, and the handlers
        /// accept an answer only when the token request echoes the same key.
        /// </summary>
        private const string KeyHeader = "X-WG-Challenge-Key";

        private readonly LocalServer _server;
        /// <summary>
        /// Each test assigns this before it calls the client, because Answer reads it on every
        /// request.
        /// </summary>
        private Func<HttpListenerRequest, Dictionary<string, string>, (int Status, string Json, string Key)> _respond;

        public AuthenticationServiceTests()
        {
            Talritra.ServiceLocator.ConfigureServices(s => s.AddSingleton<CurrentApplication>());
            _server = new LocalServer(Answer);
            // The token and challenge paths begin with /id, so BaseUrl ends at that segment.
            // BaseUrl is static and shared, which is why the class sits in the "sign-in"
            // collection, whose tests xUnit runs one at a time.
            Auth.BaseUrl = _server.Url + "id";
        }

        private void Answer(HttpListenerContext context)
        {
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            var form = new Dictionary<string, string>();
            // Parses a form-urlencoded body by splitting it into pairs on '&' and URL-decoding
            // each name and value. A repeated name keeps its last value. For example,
            // "grant_type=refresh_token&x" gives grant_type = refresh_token and x = "".
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                form[HttpUtility.UrlDecode(parts[0])] = parts.Length > 1 ? HttpUtility.UrlDecode(parts[1]) : string.Empty;
            }
            var (status, json, key) = _respond(context.Request, form);
            // A null key sends no challenge-key header.
            if (key != null)
            {
                context.Response.Headers[KeyHeader] = key;
            }
            context.Response.ContentType = "application/json";
            // A null JSON is written as an empty body.
            LocalServer.Write(context, status, json ?? string.Empty);
        }

        public void Dispose() => _server.Dispose();

        private static string TokenJson(int expiresIn = 3600)
        {
            // Base64url without padding, the encoding of JWT segments.
            static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // An ID token with an "alg" of none whose payload is read back by the client: the
            // tests expect Username "tester", AccountID 42 and OAuthClientID "client" from it.
            var idToken = B64("{\"alg\":\"none\"}") + "." + B64("{\"nickname\":\"tester\",\"aud\":\"client\",\"sub\":42}") + ".sig";
            return "{\"access_token\":\"at\",\"refresh_token\":\"rt\",\"id_token\":\"" + idToken + "\",\"expires_in\":" + expiresIn + "}";
        }

        /// <summary>
        /// The first test checks that the complexity of 3 reaches the solver unchanged.
        /// </summary>
        private const string PowJson = "{\"pow\":{\"timestamp\":1700000000,\"complexity\":3,\"random_string\":\"abc\",\"algorithm\":{\"version\":1,\"resourse\":\"wgni\",\"extension\":\"\"}}}";

        private class Storage : ISessionStorage
        {
            public string LogFormat { private get; set; }
            public Task SaveSessionAsync(UserSession session) => Task.CompletedTask;
            /// <summary>
            /// A null session means nothing is remembered, so each sign-in goes to the server.
            /// </summary>
            public Task<UserSession> LoadSessionAsync() => Task.FromResult<UserSession>(null);
            public Task ClearSessionAsync() => Task.CompletedTask;
        }

        private class Solver : IPowSolver
        {
            /// <summary>
            /// Keeps the challenges the client handed over, keyed by the challenge key the server
            /// sent.
            /// </summary>
            public Dictionary<string, PowChallenge> Given;
            public Task<PowSolveResult> SolveAsync(Dictionary<string, PowChallenge> challenges)
            {
                Given = challenges;
                var result = new PowSolveResult();
                foreach (var key in challenges.Keys)
                {
                    // Every key gets 777, the only pow answer the handlers accept.
                    result.Results[key] = 777;
                }
                return Task.FromResult(result);
            }
        }

        private class SystemInfo : IWindowsSystemInfoService
        {
            public bool IsUnsupported => false;
        }

        [Fact]
        public async Task ChallengeRequired_SolvesPowUnderTheServersKey_AndSignsIn()
        {
            var solver = new Solver();
            // Flow: the first token request carries no pow, so it gets challenge_required. The
            // client then fetches a pow challenge, which arrives under "pow-key". It retries with
            // pow=777 and that key, and this handler then returns tokens.
            _respond = (request, form) =>
            {
                if (request.Url.AbsolutePath == ChallengePath && request.QueryString["type"] == "pow")
                    return (200, PowJson, "pow-key");
                if (request.Url.AbsolutePath == TokenPath && form.ContainsKey("pow"))
                    return request.Headers[KeyHeader] == "pow-key" && form["pow"] == "777"
                        ? (200, TokenJson(), null)
                        : (400, "{\"error\":\"challenge_invalid\"}", null);
                return (400, "{\"error\":\"challenge_required\"}", null);
            };
            var auth = new Auth(new Storage(), solver, new SystemInfo());

            Assert.True(await auth.AuthenticateAsync("user", "pass", false, null, null, ChallengeType.NONE, true));

            Assert.Equal(AuthenticationState.Success, auth.AuthState);
            Assert.Equal("tester", auth.UserSession.Username);
            // The solver received the challenge under the key from the response header, with its
            // complexity of 3.
            Assert.Equal(3, solver.Given["pow-key"].Complexity);
        }

        [Fact]
        public async Task RejectedPow_TurnsToCaptcha_WhichTheUserAnswers()
        {
            string captchaUrl = null;
            // Flow: challenge_required, then a pow challenge whose answer is rejected as
            // challenge_invalid. Any other challenge request returns a captcha under
            // "captcha-key", and its relative URL is passed to OnCaptchaReceived.
            _respond = (request, form) =>
            {
                if (request.Url.AbsolutePath == ChallengePath)
                    return request.QueryString["type"] == "pow"
                        ? (200, PowJson, "pow-key")
                        : (200, "{\"captcha\":{\"url\":\"/captcha/1.png\"}}", "captcha-key");
                // The captcha answer is accepted only under the key from the earlier call, so the
                // client must keep that key between the two AuthenticateAsync calls.
                if (form.ContainsKey("captcha"))
                    return request.Headers[KeyHeader] == "captcha-key" && form["captcha"] == "ABCDEFG"
                        ? (200, TokenJson(), null)
                        : (400, "{\"error\":\"challenge_invalid\"}", null);
                return form.ContainsKey("pow")
                    ? (400, "{\"error\":\"challenge_invalid\"}", null)
                    : (400, "{\"error\":\"challenge_required\"}", null);
            };
            var auth = new Auth(new Storage(), new Solver(), new SystemInfo());
            auth.OnCaptchaReceived += (s, url) => captchaUrl = url;

            Assert.False(await auth.AuthenticateAsync("user", "pass", false, null, null, ChallengeType.NONE, true));
            Assert.Equal(AuthenticationState.CaptchaNeeded, auth.AuthState);
            // EndsWith is used because the handler returns only a relative path.
            Assert.EndsWith("/captcha/1.png", captchaUrl);

            // The second call supplies the user's captcha text "ABCDEFG".
            Assert.True(await auth.AuthenticateAsync("user", "pass", false, "ABCDEFG", null, ChallengeType.MODULE));
            Assert.Equal(AuthenticationState.Success, auth.AuthState);
        }

        [Fact]
        public async Task RememberedSessionUnderAMinuteFromExpiry_IsRefreshedAtOnce_AndKeepsItsIdentity()
        {
            // The first sign-in's token expires in 30 s. The refresh reply has a new access token
            // and no refresh token.
            _respond = (request, form) => form.GetValueOrDefault("grant_type") == "refresh_token"
                ? (200, "{\"access_token\":\"at2\",\"expires_in\":3600}", null)
                : (200, TokenJson(30), null);
            var auth = new Auth(new Storage(), new Solver(), new SystemInfo());
            var refreshed = new TaskCompletionSource<UserSession>();
            // TrySetResult keeps only the first refresh, even if more follow.
            auth.OnSessionRefreshed += (s, session) => refreshed.TrySetResult(session);

            Assert.True(await auth.AuthenticateAsync("user", "pass", true, null, null, ChallengeType.NONE, true));

            // The refresh is expected to happen on its own after sign-in, so the test waits on the
            // event, bounded at 10 s.
            var session = await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The response leaves the refresh token out, so the old one is kept for the next refresh.
            Assert.Equal(("at2", "rt", "tester", 42, "client"), (session.AccessToken, session.RefreshToken, session.Username, session.AccountID, session.OAuthClientID));
            // Closes the client so nothing keeps running after the server is disposed.
            auth.Close();
        }

        [Theory]
        [InlineData("invalid_grant", "account_banned", AuthenticationState.ProfileBanned)]
        [InlineData("invalid_grant", "Invalid password parameter value.", AuthenticationState.IncorrectLoginPassword)]
        [InlineData("invalid_grant", "twofactor_required", AuthenticationState.TwoFactorCodeNeeded)]
        [InlineData("server_error", "", AuthenticationState.AuthenticationFailed)]
        public async Task ServerErrors_BecomeTheStatesTheDialogShows(string error, string description, AuthenticationState expected)
        {
            // Every request fails with 400 and the given error and description. Each reply also
            // carries a twofactor_token, so only the error fields decide the resulting state.
            _respond = (request, form) => (400, $"{{\"error\":\"{error}\",\"error_description\":\"{description}\",\"twofactor_token\":\"tf\"}}", null);
            var auth = new Auth(new Storage(), new Solver(), new SystemInfo());

            Assert.False(await auth.AuthenticateAsync("user", "pass", false, null, null, ChallengeType.NONE, true));
            Assert.Equal(expected, auth.AuthState);
        }

        [Fact]
        public async Task BrowserSignIn_PointsThePageAtTheListenersPort()
        {
            string opened = null;
            // Only the ticket request succeeds, with 201 and ticket "t1". Every other request gets
            // 403, so the sign-in returns false after the page URL has been built.
            _respond = (request, form) => request.Url.AbsolutePath.EndsWith("/ticket/issue/")
                ? (201, "{\"game_ticket\":\"t1\",\"expires_in\":5}", null)
                : (403, "{}", null);
            var auth = new Auth(new Storage(), new Solver(), new SystemInfo());
            auth.OnInternalWebViewOpenUrl += (s, url) => opened = url;

            Assert.False(await auth.AuthenticateExternalAsync(ExternalServiceType.PHONE));

            // The URL passed to OnInternalWebViewOpenUrl carries the issued ticket and port 60000
            // as query parameters.
            var query = HttpUtility.ParseQueryString(new Uri(opened).Query);
            Assert.Equal("60000", query["game_port"]);
            Assert.Equal("t1", query["game_ticket"]);
            auth.Close();
        }
    }
}
