// Stand-in for the ad server that MelteRa calls at the host in ConstantStr. It listens on 127.0.0.1 only;
// the library reaches it through the standard proxy setting (http_proxy=http://127.0.0.1:PORT), so every
// request comes here whatever its host. It answers from a small ads file (ads.json beside it, or --ads FILE)
// and prints each request it answers:
//   getad.php?unit_id=U      the unit's G-* headers and HTML body (unknown unit: G-AdType -1, G-RetryTime)
//   preload.php?get=head     the unit's preload list: {"adid":"…","updatetime":"…"},{…}
//   preload.php?get=body     one preload ad with its adid, updatetime and html
//   userinfo.php?type=au_start / au_end   a new session id / logged
//   anything else            a tracking URL or a page: answered with a small page
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace AdServer
{
    public class Unit
    {
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
        public string Html { get; set; } = string.Empty;
        public List<PreloadAd> Preload { get; set; } = new List<PreloadAd>();
    }

    public class PreloadAd
    {
        public string Adid { get; set; }
        public string Updatetime { get; set; }
        public string Html { get; set; }
    }

    public static class Program
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: AdServer PORT [--ads FILE]");
                return 2;
            }
            int ads = Array.IndexOf(args, "--ads");
            string file = ads >= 0 ? args[ads + 1] : Path.Combine(AppContext.BaseDirectory, "ads.json");
            Dictionary<string, Unit> units = JsonSerializer.Deserialize<Dictionary<string, Unit>>(File.ReadAllText(file), Json);

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Run(context => Answer(context, units));
            app.Urls.Add("http://127.0.0.1:" + port);
            app.Start();
            Console.WriteLine("AdServer: listening on 127.0.0.1:" + port + " with " + file);
            app.WaitForShutdown();
            return 0;
        }

        private static System.Threading.Tasks.Task Answer(HttpContext context, Dictionary<string, Unit> units)
        {
            HttpRequest request = context.Request;
            IQueryCollection query = request.Query;
            string url = "http://" + request.Host + request.Path + request.QueryString;
            string body;
            Unit unit;
            switch (request.Path.Value)
            {
                case "/getad.php":
                    if (units.TryGetValue(query["unit_id"].ToString(), out unit))
                    {
                        foreach (KeyValuePair<string, string> header in unit.Headers)
                        {
                            context.Response.Headers[header.Key] = header.Value;
                        }
                        body = unit.Html;
                    }
                    else
                    {
                        context.Response.Headers["G-AdType"] = "-1";
                        context.Response.Headers["G-RetryTime"] = "30";
                        body = string.Empty;
                    }
                    Console.WriteLine("AdServer: getad unit_id=" + query["unit_id"] + " G-AdType=" + context.Response.Headers["G-AdType"]);
                    break;
                case "/preload.php":
                    if (query["get"] == "head")
                    {
                        List<PreloadAd> list = units.TryGetValue(query["adunit"].ToString(), out unit) ? unit.Preload : new List<PreloadAd>();
                        body = string.Join(",", list.Select(ad => JsonSerializer.Serialize(new { adid = ad.Adid, updatetime = ad.Updatetime }, Json)));
                        Console.WriteLine("AdServer: preload head adunit=" + query["adunit"] + " token=" + query["token"] + ": " + list.Count + " ads");
                    }
                    else
                    {
                        PreloadAd ad = units.Values.SelectMany(u => u.Preload).FirstOrDefault(p => p.Adid == query["adid"]);
                        body = ad == null ? string.Empty : JsonSerializer.Serialize(new { adid = ad.Adid, updatetime = ad.Updatetime, html = ad.Html }, Json);
                        Console.WriteLine("AdServer: preload body adid=" + query["adid"] + " token=" + query["token"]);
                    }
                    break;
                case "/userinfo.php":
                    if (query["type"] == "au_start")
                    {
                        body = Guid.NewGuid().ToString("N");
                        Console.WriteLine("AdServer: au_start unit_id=" + query["unit_id"] + " sid=" + body);
                    }
                    else
                    {
                        body = "ok";
                        Console.WriteLine("AdServer: " + query["type"] + " unit_id=" + query["unit_id"] + " sid=" + query["sid"] + " imps=" + query["imps"] + " clicks=" + query["clicks"]);
                    }
                    break;
                default:
                    body = "<html><body>" + System.Net.WebUtility.HtmlEncode(url) + "</body></html>";
                    Console.WriteLine("AdServer: " + url);
                    break;
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            return context.Response.WriteAsync(body);
        }
    }
}
