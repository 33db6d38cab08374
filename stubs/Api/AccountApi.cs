// Stand-in for the account and character web API (a sign-in service that can't be had here):
// answers POST /login and POST /characters over HTTP on a loopback address, accounts from accounts.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OddSpell.Api
{
    public class AccountApi : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        private readonly JArray accounts;

        private int nextCharacterId = 100;

        public string Url { get; }

        public AccountApi(string url, string accountsFile = null)
        {
            Url = url.TrimEnd('/');
            accounts = JArray.Parse(File.ReadAllText(accountsFile ?? Path.Combine(AppContext.BaseDirectory, "accounts.json")));
            listener.Prefixes.Add(Url + "/");
        }

        public static AccountApi StartOnFreePort()
        {
            for (int port = 5080; ; port++)
            {
                var api = new AccountApi($"http://127.0.0.1:{port}");
                try
                {
                    api.Start();
                    return api;
                }
                catch (HttpListenerException)
                {
                    api.listener.Close();
                }
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                (int status, object answer) = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public (int, object) Answer(string method, string path, string body)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonException)
            {
                return (400, new { Error = "Invalid request." });
            }
            lock (accounts)
            {
                if (method == "POST" && path == "/login")
                {
                    return Login((string)request["email"], (string)request["password"]);
                }
                if (method == "POST" && path == "/characters")
                {
                    return CreateCharacter((string)request["accountId"], (string)request["name"]);
                }
            }
            return (404, new { Error = "Not found." });
        }

        private (int, object) Login(string email, string password)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return (400, new { Error = "Email is required." });
            }
            var account = accounts.FirstOrDefault(a => string.Equals((string)a["email"], email, StringComparison.OrdinalIgnoreCase));
            if (account == null || (string)account["password"] != password)
            {
                return (401, new { Error = "Wrong email or password." });
            }
            return (200, new
            {
                account = new { id = (string)account["id"], email = (string)account["email"] },
                characters = account["characters"]
            });
        }

        private (int, object) CreateCharacter(string accountId, string name)
        {
            var account = accounts.FirstOrDefault(a => (string)a["id"] == accountId);
            if (account == null)
            {
                return (404, new { Error = "Account not found." });
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                return (400, new { Error = "Name is required." });
            }
            var character = new JObject { ["id"] = "char-" + nextCharacterId++, ["name"] = name };
            ((JArray)account["characters"]).Add(character);
            return (200, character);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
