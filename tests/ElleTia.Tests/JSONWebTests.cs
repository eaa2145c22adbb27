/*
 * Starts a local HttpListener on a free loopback port, with a background thread answering each
 * request, then checks JSON.Load over HTTP. The checks cover the timeout, header and callback
 * forms of Load, the error node for a 404, and the YQL-based readers. The serving thread records
 * each request's headers in a shared field, and the tests read that field after Load returns.
 * Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ElleTia.Javascript;
using Xunit;

namespace ElleTia.Tests
{
    public class JSONWebTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly String url;
        /// <summary>
        /// Written by the serving thread and read by the tests once a Load call has returned.
        /// </summary>
        NameValueCollection lastHeaders;

        public JSONWebTests()
        {
            // WebRequest keeps the proxy it reads first: under xunit on Mono, once System.Web has read its configuration
            // (HttpUtility does), the test assembly's config file, with the proxy to the YQL stand-in, is no longer read.
            Assert.NotNull(WebRequest.DefaultWebProxy);
            // Binding port 0 makes the system pick a free port. The listener is stopped again so
            // HttpListener can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread does not keep the process alive once the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try {
                while(true) {
                    // GetContext blocks until a request arrives. After Dispose closes the listener
                    // it throws, and the empty catch ends the loop and the thread.
                    HttpListenerContext context = listener.GetContext();
                    String path = context.Request.Url.AbsolutePath, body = "";
                    lastHeaders = context.Request.Headers;
                    if(path == "/data") {
                        // The cookie set here lets a later Load be checked for sending it back.
                        context.Response.AppendHeader("Set-Cookie", "visit=1; Path=/");
                        body = "{\"a\":[1,2]}";
                    }
                    else if(path == "/page") {
                        body = "<html><body><ul><li><a href=\"/x\">X</a></li><li><a href=\"/y\">Y</a></li></ul></body></html>";
                    }
                    else {
                        // Any other path gets a 404 with an empty body, which LoadErrors relies
                        // on.
                        context.Response.StatusCode = 404;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch(Exception) {
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void LoadWithHeadersAndCookies()
        {
            // The second argument is a timeout in milliseconds.
            Assert.Equal("2", JSON.Load(url + "data", 5000)["a"][1].String);
            // Headers can be given as "Name: value" lines in an array. The cookie from the first
            // load arrives with this request, so Load carries cookies across calls.
            JSON.Load(url + "data", new JSON("[\"X-One: 1\"]"));
            Assert.Equal("1", lastHeaders["X-One"]);
            Assert.Contains("visit=1", lastHeaders["Cookie"]);
            // Headers can also be given as an object of names and values.
            JSON.Load(url + "data", new JSON("{\"X-Two\":\"2\"}"));
            Assert.Equal("2", lastHeaders["X-Two"]);
        }

        [Fact]
        public void LoadAsync()
        {
            JSON response = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // With a callback, Load first returns a node with success and request. The callback
            // later receives a node whose response member holds the parsed body.
            JSON sent = JSON.Load(url + "data", delegate(JSON j) { response = j; done.Set(); });
            Assert.Equal("true", sent["success"].String);
            Assert.Equal(url + "data", sent["request"].String);
            Assert.True(done.WaitOne(10000));
            Assert.Equal("1", response["response"]["a"][0].String);
        }

        [Fact]
        public void LoadErrors()
        {
            // A 404 does not throw. The node's Exception names the URL, and its inner message
            // mentions the status.
            JSON missing = JSON.Load(url + "missing?a=1");
            Assert.True(missing.HasErrors());
            Assert.Equal("Couldn't load JSON from: " + url + "missing?a=1", missing.Exception.Message);
            Assert.Contains("404", missing.Exception.InnerException.Message);
        }

        [Fact]
        public void PagesThroughYQL()
        {
            // The XPath picks the links; each match lands under its tag name, with attributes as
            // keys and the text under content.
            JSON links = JSON.CreateFromURL(url + "page", "//li/a");
            Assert.Equal("/y", links["a"][1]["href"].String);
            Assert.Equal("X", links["a"][0]["content"].String);

            // Passing true includes the diagnostics block, which echoes the fetched URL.
            JSON all = JSON.CreateFromYQL("select * from html where url=\"" + url + "page\"", true);
            Assert.Equal(url + "page", all["query"]["diagnostics"]["url"]["content"].String);
            Assert.Equal("Y", all["query"]["results"]["body"]["ul"]["li"][1]["a"]["content"].String);

            // A query that fails to parse throws a JSONException whose message starts with "YQL
            // parse failed: ".
            JSONException e = Assert.Throws<JSONException>(() => JSON.CreateFromYQL("select * from weather.forecast"));
            Assert.StartsWith("YQL parse failed: ", e.Message);
        }
    }
}
