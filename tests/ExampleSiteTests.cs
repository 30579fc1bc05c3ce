using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

// Drives the example site (example/run) over HTTP as a browser does, its session kept in a cookie.
public class ExampleSiteTests
{
    private const string Page = "http://127.0.0.1:8080/Default.aspx";

    private readonly HttpClient browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });

    [Fact]
    public async Task SignOutRedirectsToThePage()
    {
        HttpResponseMessage response = await browser.GetAsync(Page + "?signout=1");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal(Page, response.Headers.Location.ToString());
    }

    [Fact]
    public async Task SignInRedirectsToTheSignInPageWithEveryScope()
    {
        HttpResponseMessage response = await browser.GetAsync(Page + "?signin=1");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal("http://127.0.0.1:8081/o/oauth2/auth?scope=profile+email&redirect_uri=" + Page + "&response_type=code&client_id=example-client", response.Headers.Location.ToString());
    }
}
