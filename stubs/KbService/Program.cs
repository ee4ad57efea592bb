// Stand-in for the knowledge-base service: accepts POST api/Article/PostKB on 127.0.0.1 and keeps each posted article.
// Each posted JSON body is appended as one line to the store file (default kb-articles.jsonl).
// Usage: mono KbService.exe [port] [store]   (or env KB_PORT, KB_STORE; port default 55480)
using System;
using System.IO;
using System.Net;
using System.Text;

namespace KbService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("KB_PORT") ?? "55480";
            var store = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("KB_STORE") ?? "kb-articles.jsonl";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("KB stand-in on http://127.0.0.1:" + port + "/, articles in " + Path.GetFullPath(store));

            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    var request = context.Request;
                    if (request.HttpMethod == "POST" && request.Url.AbsolutePath.TrimEnd('/').Equals("/api/Article/PostKB", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                        {
                            // One article per line: line breaks inside the JSON are only whitespace.
                            File.AppendAllText(store, reader.ReadToEnd().Replace("\r", " ").Replace("\n", " ") + "\n");
                        }
                        context.Response.StatusCode = 200;
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    // e.g. a POST without a length, which HttpListener has already answered with 411.
                    Console.Error.WriteLine(e.Message);
                }
            }
        }
    }
}
