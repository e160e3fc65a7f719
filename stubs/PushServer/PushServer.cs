// Stand-in for the vendor's push server (pc.vendor.example), which the service reaches through
// http_proxy=http://127.0.0.1:PORT. Usage: mono PushServer.exe PORT MESSAGES_FILE
// It answers /api/getpushmessage.php?action=getpushid&os=N&version=V with the AppNum and TimeNum
// of the newest message for that os and version: the last line "os version AppNum TimeNum" of
// MESSAGES_FILE that fits, read anew for each request; 0 and 0 when none fits.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace PushServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            while (true)
            {
                Answer(listener.GetContext(), args[1]);
            }
        }

        static void Answer(HttpListenerContext context, string messagesFile)
        {
            HttpListenerRequest request = context.Request;
            string[] message = { "0", "0" };
            if (request.Url.AbsolutePath == "/api/getpushmessage.php" && request.QueryString["action"] == "getpushid")
            {
                foreach (string line in File.ReadAllLines(messagesFile))
                {
                    string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 4 && fields[0] == request.QueryString["os"] && fields[1] == request.QueryString["version"])
                    {
                        message = fields.Skip(2).ToArray();
                    }
                }
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            Console.WriteLine(request.Url + " -> AppNum " + message[0] + ", TimeNum " + message[1]);
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><PushMessage><AppNum>"
                + message[0] + "</AppNum><TimeNum>" + message[1] + "</TimeNum></PushMessage>");
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
