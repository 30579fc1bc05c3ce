/*
 * Runs a session-based authorization-code sign-in for an ASP.NET app: Authorize sends the browser
 * to an accounts endpoint with the requested scopes, and Fetch later swaps the returned code for a
 * token by form POST, keeps that token in session state and uses it to GET a user-info URL.
 * ClientId, ClientSecret and RedirectUri are static, so one set of values serves every request and
 * must be set before either call. Clear empties the session values. Every literal goes through
 * StringDecryptor.Decrypt before use.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;
namespace ASPSnippets.GoogleAPI
{
    public class GoogleConnect
    {
        #region "Properties"
        /// <summary>
        /// Static field: a value set during one request applies to all users of the application.
        /// </summary>
        private static string _ClientId;
        public static string ClientId
        {
            get { return _ClientId; }
            set { _ClientId = value; }
        }
 
        private static string _ClientSecret;
        public static string ClientSecret
        {
            get { return _ClientSecret; }
            set { _ClientSecret = value; }
        }
 
        private static string _RedirectUri;
        public static string RedirectUri
        {
            get { return _RedirectUri; }
            set { _RedirectUri = value; }
        }
 
        /// <summary>
        /// Base address used both by the Authorize redirect and by the token POST in Fetch.
        /// </summary>
        private static string _AccountsUri = StringDecryptor.Decrypt("sŮɭͨѤԬغܻࡲॱੲ୿౺ൠ๹ཿဥᅭቦ፧ᑠᕪᙠᜪᡠᥭᩬ");
        public static string AccountsUri
        {
            get { return _AccountsUri; }
            set { _AccountsUri = value; }
        }
 
        /// <summary>
        /// Per-session code; reading returns an empty string, not null, when the session holds
        /// nothing.
        /// </summary>
        private static string Code
        {
            get
            {
                return HttpContext.Current.Session[StringDecryptor.Decrypt("GŬɦͤ")] != null ? HttpContext.Current.Session[StringDecryptor.Decrypt("GŬɦͤ")].ToString() : string.Empty;
            }
            set
            {
                HttpContext.Current.Session[StringDecryptor.Decrypt("GŬɦͤ")] = value;
            }
        }
        #endregion
 
        #region "Authorization"
        /// <summary>
        /// Scopes are joined with "+", and only RedirectUri is URL-encoded. Response.Redirect with
        /// one argument ends the current response, so code after a call to Authorize does not run.
        /// </summary>
        public static void Authorize(params string[] scopes)
        {
            string url = string.Format(StringDecryptor.Decrypt("`Īɤ̷ѸԹٺݵࡦ०੹ଢఠ൯๸ླྀၣᄵቺ፫ᑨᕶᙠ᜹ᡸᤳ᩼"), AccountsUri, string.Join("+", scopes));
            url += string.Format(StringDecryptor.Decrypt("\u0014Ńɕ͋ч՟ى݈࡞ॶ੝୕౏ഘ๟༓ၟᄇቒ፺ᑭᕭᙳ᝵ᡩ᥼ᩇ᭣ᱯᵥṱἮⁱⅾ≴⍪␨╮♠❢⡯⥧⩼⭘Ɐⵡ⸹⽸〳ㅼ"), HttpUtility.UrlEncode(RedirectUri), ClientId);
            HttpContext.Current.Response.Redirect(url);
        }
 
        /// <summary>
        /// A session token is reused until it expires, and only then is code exchanged. A stale or
        /// reused code makes the POST fail with a WebException.
        /// </summary>
        public static string Fetch(string userInfoUrl, string code)
        {
            //Get the Access Token.
            if (AccessToken == null || AccessToken.is_expired)
            {
                Dictionary<string, string> post = new Dictionary<string, string>();
                post.Add(StringDecryptor.Decrypt("gŬɦͤ"), code);
                post.Add(StringDecryptor.Decrypt("jŤɮͣѫհٜݫࡥ"), ClientId);
                post.Add(StringDecryptor.Decrypt("nŠɢͯѧռ٘ݵࡠ१ੱ୧౵"), ClientSecret);
                post.Add(StringDecryptor.Decrypt("~Ůɮ͠Ѻբ٥ݱ࡛ॶੰ୨"), RedirectUri);
                post.Add(StringDecryptor.Decrypt("mŻɩͩѲ՚ٰݺࡲ।"), StringDecryptor.Decrypt("sŤɤͧѡտ٥ݱ࡫ॽ੡୨౨൚๧ཬၦᅤ"));
                string response = HttpPost(string.Format(StringDecryptor.Decrypt("iġɭ̠ѡԢ٣ݪࡿॽ੠ଵ఩൱๫ཨၧᅯ"), AccountsUri), post);
                AccessToken = new JavaScriptSerializer().Deserialize<TokenResponse>(response);
                // The local time is stamped here because is_expired measures the token's age from
                // it.
                AccessToken.create_date = DateTime.Now;
                Code = code;
            }
 
            //Fetch the User Info.
            string url = string.Format(StringDecryptor.Decrypt("oĢɯ̮ѱլ٭ݨࡿॸ੕୽౧൬๣ཫ္ᅸሲ፼"), AccessToken.access_token, userInfoUrl);
            return HttpGet(url);
        }
        #endregion
 
        #region "Token"
        internal class TokenResponse
        {
            private string _access_token;
            public string access_token
            {
                get { return _access_token; }
                set { _access_token = value; }
            }
            private string _token_type;
            public string token_type
            {
                get { return _token_type; }
                set { _token_type = value; }
            }
            private int _expires_in;
            public int expires_in
            {
                get { return _expires_in; }
                set { _expires_in = value; }
            }
            private string _id_token;
            public string id_token
            {
                get { return _id_token; }
                set { _id_token = value; }
            }
 
            private DateTime _create_date;
            public DateTime create_date
            {
                get { return _create_date; }
                set { _create_date = value; }
            }
 
            /// <summary>
            /// Strictly greater than: with expires_in 3600, a token is still valid 3600 seconds
            /// after create_date and expired at 3601.
            /// </summary>
            public bool is_expired
            {
                get
                {
                    return (DateTime.Now.Subtract(this.create_date).TotalSeconds > this.expires_in);
                }
            }
        }
 
        /// <summary>
        /// Returns null when the session lacks the value, which makes Fetch request a new token.
        /// </summary>
        private static TokenResponse AccessToken
        {
            get
            {
                return HttpContext.Current.Session[StringDecryptor.Decrypt("")] != null ? (TokenResponse)HttpContext.Current.Session[StringDecryptor.Decrypt("")] : null;
            }
            set
            {
                HttpContext.Current.Session[StringDecryptor.Decrypt("")] = value;
            }
        }
        #endregion
 
        #region "Clear"
        /// <summary>
        /// Both session values are cleared before the redirect, because the redirect ends the
        /// response.
        /// </summary>
        public static void Clear()
        {
            AccessToken = null;
            Code = null;
            HttpContext.Current.Response.Redirect(RedirectUri);
        }
        #endregion
 
        #region "HTTP Methods"
        /// <summary>
        /// Keys are sent as given and only values are URL-encoded.
        /// </summary>
        private static string HttpPost(string URI, Dictionary<string, string> Parameters)
        {
            // The second flag makes GetBytes throw on invalid surrogate characters instead of
            // replacing them.
            System.Text.Encoding encoding = new UTF8Encoding(true, true);
            string postData = string.Empty;
            foreach (var key in Parameters.Keys)
            {
                postData += (key + "=" + HttpUtility.UrlEncode(Parameters[key]) + "&");
            }
            // Drops the trailing "&". This needs at least one parameter: with none, the length is
            // -1 and Substring throws.
            postData = postData.Substring(0, postData.Length - 1);
 
            byte[] data = encoding.GetBytes(postData);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URI);
            request.Method = StringDecryptor.Decrypt("TŌɑ͕");
            request.ContentType = StringDecryptor.Decrypt("@ŐɯͲѴտٺݮࡰॷ੹ହ౭ഹ๤ཥၦᄽቩ፡ᑿᕡᘦ᝿᡻ᥤᩢ᭨ᱦᵫṧὧ⁥");
            // The length must match the bytes written below, or the request fails.
            request.ContentLength = data.Length;
 
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
 
            // GetResponse throws WebException for error statuses, so only a successful body is
            // returned.
            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
 
        private static string HttpGet(string URI)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URI);
            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
 
        #endregion
    }
}

public class StringDecryptor
{
    public StringDecryptor() {}

    /// <summary>
    /// Each character's low byte is XORed with its distance from the end, (n - i), and its high
    /// byte with its index i, both cut to 8 bits. For a 4-character input, character 0 has its low
    /// byte XORed with 4 and its high byte unchanged; character 3 has its low byte XORed with 1 and
    /// its high byte XORed with 3.
    /// </summary>
    public static string Decrypt(string p2)
    {
        int n = p2.Length;
        char[] z = new char[n];
        for (int i = 0; i < n; i += 1)
        {
            char y = p2[i];
            byte d = (byte)(y ^ (n - i));
            byte v = (byte)((y >> 8) ^ i);
            z[i] = (char)((v << 8) | d);
        }
        // Interning returns the pooled instance, so repeated calls with the same input share one
        // string.
        return string.Intern(new string(z));
    }
}
