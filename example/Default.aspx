<%@ Page Language="C#" %>
<%@ Import Namespace="ASPSnippets.GoogleAPI" %>
<script runat="server">
    protected string UserInfo;

    protected void Page_Load(object sender, EventArgs e)
    {
        GoogleConnect.ClientId = "example-client";
        GoogleConnect.ClientSecret = "example-secret";
        GoogleConnect.RedirectUri = Request.Url.GetLeftPart(UriPartial.Path);
        GoogleConnect.AccountsUri = "http://127.0.0.1:8081";
        if (Request.QueryString["signin"] == "1")
        {
            GoogleConnect.Authorize("profile", "email");
        }
        if (Request.QueryString["signout"] == "1")
        {
            GoogleConnect.Clear();
        }
        if (Request.QueryString["code"] != null)
        {
            UserInfo = GoogleConnect.Fetch("http://127.0.0.1:8081/oauth2/v1/userinfo", Request.QueryString["code"]);
        }
    }
</script>
<html>
<body>
    <a href="?signin=1">Sign in</a> <a href="?signout=1">Sign out</a>
    <pre><%= HttpUtility.HtmlEncode(UserInfo) %></pre>
</body>
</html>
