using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

// Drives the example site (example/run) over HTTP as a browser does, its session kept in a cookie.
public class ExampleSiteTests
{
    private const string Page = "http://127.0.0.1:8080/Default.aspx";

    /// <summary>
    /// Redirects are not followed, so tests can read each Location header. xUnit builds a new
    /// instance for each test, so every test starts with an empty cookie jar and no session.
    /// </summary>
    private readonly HttpClient browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });

    // Sign in on the stand-in and return the page that it sends the browser back to.
    private async Task<string> SignIn(string email)
    {
        Uri signInPage = (await browser.GetAsync(Page + "?signin=1")).Headers.Location;
        Uri back = (await browser.PostAsync(signInPage, new FormUrlEncodedContent(new Dictionary<string, string> { { "email", email } }))).Headers.Location;
        return await browser.GetStringAsync(back);
    }

    [Fact]
    public async Task SignOutRedirectsToThePageAndEndsTheSignIn()
    {
        await SignIn("alice@example.com");
        HttpResponseMessage response = await browser.GetAsync(Page + "?signout=1");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal(Page, response.Headers.Location.ToString());
        // Bob's address appearing shows that sign-out dropped Alice's token; compare the test
        // where no sign-out comes between.
        Assert.Contains("bob@example.com", await SignIn("bob@example.com"));
    }

    [Fact]
    public async Task SignInRedirectsToTheSignInPageWithEveryScope()
    {
        HttpResponseMessage response = await browser.GetAsync(Page + "?signin=1");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal("http://127.0.0.1:8081/o/oauth2/auth?scope=profile+email&redirect_uri=http%3a%2f%2f127.0.0.1%3a8080%2fDefault.aspx&response_type=code&client_id=example-client", response.Headers.Location.OriginalString);
    }

    [Fact]
    public async Task FetchShowsTheProfileOfWhoSignedIn()
    {
        Assert.Contains("alice@example.com", await SignIn("alice@example.com"));
    }

    [Fact]
    public async Task TheTokenIsKeptForTheSession()
    {
        await SignIn("alice@example.com");
        string page = await SignIn("bob@example.com");
        // The second sign-in's code reaches the site, but the page still shows the token kept from
        // the first.
        Assert.Contains("alice@example.com", page);
        Assert.DoesNotContain("bob@example.com", page);
    }

    [Fact]
    public async Task AnUnknownCodeFails()
    {
        HttpResponseMessage response = await browser.GetAsync(Page + "?code=nope");
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }
}
