// Stand-in for the vendor's update server, which can't be had here. It answers every GET with the
// text of a version file that the user writes (read again for each request), or 404 while the file
// is missing. Point a program at it through the http_proxy setting: the request line then holds the
// vendor's address, and any address is answered the same way.
// Usage: UpdateServer.exe port version-file
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UpdateServer
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: UpdateServer.exe port version-file");
                return -1;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("serving " + args[1] + " on port " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body = new byte[0];
                if (File.Exists(args[1]))
                {
                    body = Encoding.UTF8.GetBytes(File.ReadAllText(args[1]).Trim());
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url + " -> " + context.Response.StatusCode);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
