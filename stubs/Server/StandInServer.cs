// Stands in for the game's web servers: the cross-promotion banner service (frequency settings,
// banner list, pictures, statistics) and the receipt validation service. Plain HTTP on the address
// the host passes (the game reads the same address from Resources/Config/Server.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

public static class StandInServer
{
    /// <summary>Receipt validation answers valid only while a test sets this.</summary>
    public static bool AcceptReceipts;

    /// <summary>Banner statistics received, as "id action" (e.g. "101 click").</summary>
    public static readonly List<string> Statistics = new List<string>();

    /// <summary>Bodies that a test puts in place of a data file, by path (e.g. "banners/frequency").</summary>
    public static readonly Dictionary<string, string> Answers = new Dictionary<string, string>();

    private static HttpListener _listener;
    private static string _baseUrl;

    private static string DataFolder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "Server", "Data"); }
    }

    /// <summary>Starts serving on baseUrl (e.g. "http://127.0.0.1:5189/"); does nothing while running.</summary>
    public static void Start(string baseUrl)
    {
        if (_listener != null)
        {
            return;
        }
        _baseUrl = baseUrl;
        _listener = new HttpListener();
        _listener.Prefixes.Add(baseUrl);
        _listener.Start();
        var listener = _listener;
        new Thread(() => Serve(listener)) { IsBackground = true }.Start();
    }

    /// <summary>Stops serving and forgets the statistics, answers and AcceptReceipts.</summary>
    public static void Stop()
    {
        if (_listener != null)
        {
            _listener.Close();
            _listener = null;
        }
        lock (Statistics)
        {
            Statistics.Clear();
        }
        Answers.Clear();
        AcceptReceipts = false;
    }

    private static void Serve(HttpListener listener)
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            Answer(context);
        }
    }

    private static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath.Trim('/');
        var segments = path.Split('/');
        var status = 200;
        var body = new byte[0];

        try
        {
            body = Body(request, path, segments);
        }
        catch (FileNotFoundException)
        {
            status = 404;
        }
        catch (Exception)
        {
            status = 400;
        }

        context.Response.StatusCode = status;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private static byte[] Body(HttpListenerRequest request, string path, string[] segments)
    {
        var method = request.HttpMethod;
        if (method == "PUT" && segments.Length == 3 && segments[0] == "banners")
        {
            lock (Statistics)
            {
                Statistics.Add(segments[1] + " " + segments[2]);
            }
            return new byte[0];
        }
        if (method == "POST" && path == "validation/validate")
        {
            var receipt = (string)JObject.Parse(ReadBody(request))["receipt"];
            var valid = AcceptReceipts && !string.IsNullOrEmpty(receipt);
            return Encoding.UTF8.GetBytes("{\"valid\":" + (valid ? "true" : "false") + "}");
        }
        if (method == "GET" && path == "validation/ping")
        {
            return new byte[0];
        }
        if (method == "GET" && Answers.ContainsKey(path))
        {
            return Encoding.UTF8.GetBytes(Answers[path]);
        }
        var file = Path.Combine(DataFolder, path);
        if (method == "GET" && File.Exists(file + ".json"))
        {
            return Encoding.UTF8.GetBytes(File.ReadAllText(file + ".json").Replace("{BaseUrl}", _baseUrl));
        }
        if (method == "GET" && File.Exists(file))
        {
            return File.ReadAllBytes(file);
        }
        throw new FileNotFoundException(path);
    }

    private static string ReadBody(HttpListenerRequest request)
    {
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
