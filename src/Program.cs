/*
 * Gets an HTML page, either downloaded or read from a local cached file, and parses it with
 * AngleSharp with CSS support and a render device configured. It then finds one table by selector
 * and turns it into a case-insensitive dictionary: each row is keyed by one column and maps header
 * text to cell text. Every cell-text extraction advances a shared static progress bar.
 * TimeOperation times the extraction and prints the elapsed time when it is disposed.
 */
using System;
using System.IO;
using AngleSharp;
using AngleSharp.Css;
using AngleSharp.Css.Parser;
using AngleSharp.Dom;
using AngleSharp.Io;
using AngleSharp.Text;
using GarsaNo;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

class AngleSharpCssSpeedFault
{
    static void Main(string[] args)
    {
        // The cache file name is fixed, so once that file exists it is read, even if a different
        // URL is passed in args.
        string html = Download(args.Length > 0 ? args[0] : "https://www.worldometers.info/coronavirus/", "coronavirus.html");
        using (new TimeOperation("InnerText"))
        {
            // Key column 0 makes the first td of each data row the row key.
            var dict = ExtractTable(html, "#main_table_countries_today", 0);

            Console.WriteLine();
        }

        Console.ReadKey();
    }
    static int NumExtractText = 0;

    /// <summary>
    /// The Value setter ignores values above the maximum, so the bar stops moving after 3003
    /// InnerText calls.
    /// </summary>
    static int MaxExtractText = 3003;

    static ConsoleProgressBar bar = new ConsoleProgressBar(MaxExtractText);

    public static void CheckResponseOk(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
            return;

        // On failure the body is read synchronously and put into the exception message.
        string responseContent = response.Content.ReadAsStringAsync().Result;
        throw new Exception(
            $"HTTP {(int)response.StatusCode} {response.StatusCode} {response.ReasonPhrase}:\n{responseContent}");
    }

    public static Dictionary<string, Dictionary<string, string>> ExtractTable(string html, string tableSelector, int keyColumn)
    {
        var config = Configuration.Default.WithCss(new CssParserOptions()).WithRenderDevice(new DefaultRenderDevice
        {
            DeviceWidth = 1024,
            DeviceHeight = 768,
        });

        var context = BrowsingContext.New(config);

        // The HTML string is served as a virtual response, so opening the document makes no
        // network request; .Result blocks until parsing finishes.
        var document = context.OpenAsync((VirtualResponse req) => req.Content(html)).Result;

        // Single throws if the selector matches no element or more than one.
        var table = document.QuerySelectorAll(tableSelector).Single();
        var headers = new List<string>();
        Dictionary<string, Dictionary<string, string>> tableDict = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

        foreach (IElement tr in table.QuerySelectorAll("tr"))
        {
            // Rows are treated as the header row until one yields a th; a first row with no th
            // leaves headers empty, so the next row is tried as headers too.
            if (headers.Count == 0)
            {
                foreach (var th in tr.QuerySelectorAll("th"))
                {
                    headers.Add(InnerText(th));
                }
            }
            else
            {
                var dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                string key = "";

                // Starts at -1 so the first td gets index 0. Column headers are looked up by that
                // same position; cells past the last header have no column and are left out.
                int index = -1;
                foreach (var item in tr.QuerySelectorAll("td"))
                {
                    index++;
                    if (index == keyColumn)
                    {
                        key = InnerText(item);
                    }
                    else if (index < headers.Count)
                        dict[headers[index]] = InnerText(item);
                }
                // A later row with the same key, compared case-insensitively, replaces the earlier
                // one; a row with no td at keyColumn gets the key "".
                tableDict[key] = dict;
            }
        }
        return tableDict;
    }

    internal static string Download(string url, string filename, bool forceDownload = false)
    {
        if (File.Exists(filename) && !forceDownload)
        {
            return File.ReadAllText(filename);
        }
        else
        {
            Console.WriteLine("Downloading " + url);
            using var client = new HttpClient();
            using var response = client.GetAsync(url).Result;
            CheckResponseOk(response);
            var body = response.Content.ReadAsStringAsync().Result;

            File.WriteAllText(filename, body);

            return body;
        }
    }

    static string InnerText(IElement elem)
    {
        // Header cells count too, because both th and td go through here.
        NumExtractText++;
        bar.Value = NumExtractText;
        string sresult = elem.InnerHtml;
        // Source whitespace becomes spaces first, so only <br> yields line breaks: "a\n<br>b"
        // becomes "a <br>b", then "a \nb", then "a\nb".
        sresult = Regex.Replace(sresult, "\\s", " ");
        sresult = sresult.Replace("&nbsp;", " ");
        sresult = sresult.Replace("<br>", "\n");
        sresult = Regex.Replace(sresult, "<[^>]+>", "");
        sresult = Regex.Replace(sresult, " +", " ");
        sresult = Regex.Replace(sresult, " *\n *", "\n");
        sresult = sresult.Replace("&gt;", ">");
        sresult = sresult.Replace("&lt;", "<");
        sresult = sresult.Replace("&quot;", "\"");
        sresult = sresult.Replace("&apos;", "'");
        // &amp; is decoded last so that text like "&amp;lt;" ends up as "&lt;" and is not decoded
        // twice.
        sresult = sresult.Replace("&amp;", "&");
        // Trims only spaces, so leading or trailing newlines are kept.
        sresult = sresult.Trim(' ');
        return sresult;
    }
}
