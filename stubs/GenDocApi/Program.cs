// Stand-in for the document-generator web API that GenDocCli posts to; the real server is not part
// of this project. It listens on localhost only, checks the bearer token and writes one document
// per JSON object it receives.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace GenDocApi
{
    public static class Program
    {
        /// <summary>
        /// GenDocApi &lt;url&gt; &lt;token&gt; &lt;Ausgabeverzeichnis&gt;; answers until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            Serve(Listen(args[0]), args[1], args[2]);
        }

        /// <summary>
        /// Starts listening on the port and path of the URL, on localhost whatever host it names.
        /// </summary>
        public static HttpListener Listen(string url)
        {
            var uri = new Uri(url);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + uri.Port + uri.AbsolutePath.TrimEnd('/') + "/");
            listener.Start();
            Console.WriteLine("GenDocApi hört auf {0}", url);
            return listener;
        }

        /// <summary>
        /// 401 without the right bearer token, 400 for a body that is not a JSON object, else 200
        /// with the name of the document written to the output folder: one "name: value" line per
        /// top-level field.
        /// </summary>
        public static void Serve(HttpListener listener, string token, string outputDir)
        {
            Directory.CreateDirectory(outputDir);
            while (true)
            {
                var context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int status = 200;
                string answer;
                try
                {
                    if (context.Request.Headers["Authorization"] != "Bearer " + token)
                    {
                        status = 401;
                        answer = "Token ungültig";
                    }
                    else
                    {
                        using (var document = JsonDocument.Parse(body))
                        {
                            var lines = document.RootElement.EnumerateObject().Select(field => field.Name + ": " +
                                (field.Value.ValueKind == JsonValueKind.String ? field.Value.GetString() : field.Value.GetRawText()));
                            answer = "Dokument_" + Guid.NewGuid().ToString("N") + ".txt";
                            File.WriteAllLines(Path.Combine(outputDir, answer), lines);
                        }
                    }
                }
                catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException)
                {
                    status = 400;
                    answer = "Kein JSON-Objekt: " + ex.Message;
                }
                Console.WriteLine("{0} {1}", status, answer);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
