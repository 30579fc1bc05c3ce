// Stands in for Google's OAuth 2.0 sign-in server so that the example and the tests run here:
// the authorization-code flow that GoogleConnect uses, its codes and tokens in memory.
// Run: mono GoogleStandIn.exe PREFIX CLIENT_ID CLIENT_SECRET
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

/// <summary>
/// Requests are served one at a time on a single loop and routed on method and path: the sign-in
/// form post maps a random code to the entered email, the token post trades that code once for a
/// random token, and userinfo maps the token back to the email.
/// </summary>
public class GoogleStandIn
{
    private class Grant
    {
        public string Email;
        public string RedirectUri;
    }

    public static void Main(string[] args)
    {
        Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        Dictionary<string, string> tokens = new Dictionary<string, string>();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
            NameValueCollection form = new NameValueCollection();
            if (request.ContentType != null && request.ContentType.StartsWith("application/x-www-form-urlencoded"))
            {
                form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            }
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            string body = null;
            Grant grant;
            string email;
            response.ContentType = "application/json";
            if (route == "GET /o/oauth2/auth")
            {
                response.ContentType = "text/html";
                body = "<form method=\"post\">Email <input name=\"email\"> <button>Sign in</button></form>";
            }
            else if (route == "POST /o/oauth2/auth")
            {
                if (query["client_id"] != args[1] || query["response_type"] != "code" || string.IsNullOrEmpty(form["email"]))
                {
                    response.StatusCode = 400;
                }
                else
                {
                    string code = Guid.NewGuid().ToString("N");
                    codes[code] = new Grant { Email = form["email"], RedirectUri = query["redirect_uri"] };
                    response.Redirect(query["redirect_uri"] + "?code=" + code);
                }
            }
            else if (route == "POST /o/oauth2/token")
            {
                if (form["client_id"] != args[1] || form["client_secret"] != args[2])
                {
                    response.StatusCode = 401;
                }
                else if (form["grant_type"] != "authorization_code" || !codes.TryGetValue(form["code"] ?? "", out grant) || grant.RedirectUri != form["redirect_uri"])
                {
                    response.StatusCode = 400;
                }
                else
                {
                    codes.Remove(form["code"]);
                    string token = Guid.NewGuid().ToString("N");
                    tokens[token] = grant.Email;
                    // Unlike Google, this token never expires here although it reports an hour; it
                    // stays valid until the process stops.
                    body = new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "access_token", token }, { "token_type", "Bearer" }, { "expires_in", 3600 } });
                }
            }
            else if (route == "GET /oauth2/v1/userinfo")
            {
                if (tokens.TryGetValue(query["access_token"] ?? "", out email))
                {
                    body = new JavaScriptSerializer().Serialize(new Dictionary<string, string> { { "email", email } });
                }
                else
                {
                    response.StatusCode = 401;
                }
            }
            else
            {
                response.StatusCode = 404;
            }
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                response.OutputStream.Write(data, 0, data.Length);
            }
            response.Close();
        }
    }
}
