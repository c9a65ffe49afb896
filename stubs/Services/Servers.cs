// Stand-in for the servers the app calls (Google's speech recognizer, Google Translate's mobile page and the TTS server), answered with Debian's flac, sox, pocketsphinx, apertium, espeak-ng and lame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Services
{
    public static class Servers
    {
        // The app's language codes that differ from apertium's mode names.
        static readonly Dictionary<string, string> ApertiumCodes = new Dictionary<string, string> { { "en", "eng" }, { "es", "spa" } };

        /// <summary>
        /// Starts the servers on http://127.0.0.1:port and returns once they listen; Dispose stops them.
        /// </summary>
        public static IDisposable Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, NoLifetime>();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            WebApplication app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next();
                string target = context.Request.Path + context.Request.QueryString;
                if (target.Length > 80)
                    target = target.Substring(0, 77) + "...";
                Console.WriteLine("{0} {1} -> {2} {3}", context.Request.Method, target, context.Response.StatusCode, context.Items["note"]);
            });
            app.MapPost("/speech-api/v1/recognize", Recognize);
            app.MapGet("/m", Translate);
            app.MapGet("/tts/translate.mp3", Speak);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        // Replaces the console lifetime, which would take Ctrl+C and SIGTERM away from the process.
        class NoLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }

        static async Task Recognize(HttpContext context)
        {
            string dir = Directory.CreateTempSubdirectory("services").FullName;
            try
            {
                using (FileStream file = File.Create(Path.Combine(dir, "in.flac")))
                    await context.Request.Body.CopyToAsync(file);
                if (Run("flac", dir, null, "-s", "-d", "in.flac", "-o", "in.wav") == null)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                // With -time yes pocketsphinx prints "word start end probability" for each word.
                string output = null;
                // Only English is recognized here, since any other lang skips pocketsphinx and
                // gets the status 5 reply with no hypotheses, unlike Google's recognizer, which
                // takes many languages.
                if (context.Request.Query["lang"] == "en" && Run("sox", dir, null, "in.wav", "-r", "16000", "in16.wav") != null)
                    output = Run("pocketsphinx_continuous", dir, null, "-infile", "in16.wav", "-time", "yes", "-logfn", "/dev/null");
                string utterance = "";
                double sum = 0;
                int count = 0;
                foreach (string line in (output ?? "").Split('\n'))
                {
                    string[] parts = line.Split(' ');
                    double probability;
                    if (parts.Length == 4 && char.IsLetter(parts[0][0]) && double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out probability))
                    {
                        utterance += (count == 0 ? "" : " ") + parts[0].Split('(')[0];
                        sum += probability;
                        count++;
                    }
                }
                context.Items["note"] = utterance;
                context.Response.ContentType = "application/json; charset=utf-8";
                if (count == 0)
                    await context.Response.WriteAsync("{\"status\":5,\"id\":\"\",\"hypotheses\":[]}");
                else
                    await context.Response.WriteAsync("{\"status\":0,\"id\":\"\",\"hypotheses\":[{\"utterance\":\"" + utterance + "\",\"confidence\":" + (sum / count).ToString("0.####", CultureInfo.InvariantCulture) + "}]}");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static Task Translate(HttpContext context)
        {
            string mode = ApertiumCode(context.Request.Query["sl"]) + "-" + ApertiumCode(context.Request.Query["tl"]);
            string translation = Run("apertium", Path.GetTempPath(), context.Request.Query["q"], "-u", mode);
            if (translation == null)
            {
                context.Response.StatusCode = 400;
                return Task.CompletedTask;
            }
            translation = translation.Trim().Replace("\n", " ");
            context.Items["note"] = translation;
            context.Response.ContentType = "text/html; charset=utf-8";
            string html = translation.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
            return context.Response.WriteAsync("<html><body><div dir=\"ltr\" class=\"t0\">" + html + "</div></body></html>");
        }

        static string ApertiumCode(string code)
        {
            string apertiumCode;
            return ApertiumCodes.TryGetValue(code ?? "", out apertiumCode) ? apertiumCode : code;
        }

        static async Task Speak(HttpContext context)
        {
            string dir = Directory.CreateTempSubdirectory("services").FullName;
            try
            {
                if (Run("espeak-ng", dir, context.Request.Query["q"], "-v", context.Request.Query["tl"], "-w", "speech.wav") == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                Run("lame", dir, null, "--quiet", "speech.wav", "speech.mp3");
                byte[] mp3 = File.ReadAllBytes(Path.Combine(dir, "speech.mp3"));
                context.Items["note"] = context.Request.Query["q"];
                context.Response.ContentType = "audio/mpeg";
                context.Response.ContentLength = mp3.Length;
                await context.Response.Body.WriteAsync(mp3);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Runs a tool in dir with input on its standard input; returns its standard output, or null if it fails.
        /// </summary>
        static string Run(string fileName, string dir, string input, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, args);
            info.WorkingDirectory = dir;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                process.BeginErrorReadLine();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 ? output : null;
            }
        }
    }
}
