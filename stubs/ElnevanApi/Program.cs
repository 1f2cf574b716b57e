// Stand-in for the Elnevan partner status API, which can't be reached from here (used by the tests of
// src/Common/WebApi_Elnevan.cs). An HTTP receiver on 127.0.0.1: a POST is checked against the headers accessKey,
// requestDate and token (upper-case MD5 of accessKey + requestDate + securityKey) and answered {"code":200,...},
// or {"code":401,...} when the token is wrong; every status posted is kept with the code it got, and a GET on
// any path returns them as a JSON array.
// Usage: dotnet ElnevanApi.dll <port> <securityKey>
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

int port = int.Parse(args[0]);
string securityKey = args[1];
JsonArray received = new JsonArray();
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);
while (true)
{
    HttpListenerContext context = listener.GetContext();
    HttpListenerRequest request = context.Request;
    string answer;
    if (request.HttpMethod == "GET")
    {
        answer = received.ToJsonString();
    }
    else
    {
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        string accessKey = request.Headers["accessKey"];
        string requestDate = request.Headers["requestDate"];
        string token = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(accessKey + requestDate + securityKey)));
        int code = accessKey != null && requestDate != null && token == request.Headers["token"] ? 200 : 401;
        JsonObject status = JsonNode.Parse(body).AsObject();
        status["code"] = code;
        received.Add(status);
        answer = "{\"code\":" + code + ",\"msg\":\"" + (code == 200 ? "ok" : "token error") + "\",\"data\":null}";
    }
    byte[] bytes = Encoding.UTF8.GetBytes(answer);
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}
