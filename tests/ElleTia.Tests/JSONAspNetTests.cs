/*
 * Checks that JSON writes its HTTP responses correctly in two settings: inside an ASP.NET
 * application domain, and on the console outside ASP.NET. For the first, the test builds a fresh
 * temporary application folder holding every DLL from the test directory and the Handler.ashx
 * page. ApplicationHost then creates AspNetHost inside that domain. AspNetHost derives from
 * MarshalByRefObject so the test can call Get across the domain boundary and receive each
 * response's body and content type.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using ElleTia.Javascript;
using Xunit;

namespace ElleTia.Tests
{
    /// <summary>Runs requests through Mono's System.Web inside the application domain that ApplicationHost makes.</summary>
    public class AspNetHost : MarshalByRefObject
    {
        class Request : SimpleWorkerRequest
        {
            public String ContentType;
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);
            public Request(String page, String query, TextWriter output) : base(page, query, output) { }
            public override void SendKnownResponseHeader(int index, String value)
            {
                if(index == HeaderContentType) {
                    ContentType = value;
                }
            }
            public override void EndOfRequest() { Ended.Set(); }
        }

        public String[] Get(String page, String query)
        {
            StringWriter output = new StringWriter();
            Request request = new Request(page, query, output);
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest can return before the response has finished, so Get waits for
            // EndOfRequest. If the 60 seconds run out, it returns whatever output has been written
            // so far.
            request.Ended.WaitOne(60000);
            return new String[] { output.ToString(), request.ContentType };
        }
    }

    public class JSONAspNetTests
    {
        [Fact]
        public void ServeSaveAndLoad()
        {
            String app = Path.Combine(Path.GetTempPath(), "elletia-web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            // The new application domain loads assemblies from the application's bin folder, and
            // AspNetHost and ElleTia must load there.
            foreach(String dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")) {
                File.Copy(dll, Path.Combine(app, "bin", Path.GetFileName(dll)));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Handler.ashx"), Path.Combine(app, "Handler.ashx"));
            AspNetHost host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", app);

            String[] saved = host.Get("Handler.ashx", "save=1,2");
            Assert.Equal(new JSON("{\"saved\":[1,2]}").ToJSON(), saved[0]);
            Assert.Equal("{\"saved\":[1,2]}", JSON.Load(Path.Combine(app, "data.json")).ToString());

            String[] jsonp = host.Get("Handler.ashx", "callback=cb");
            Assert.Equal("cb(" + new JSON("{\"saved\":[1,2]}").ToJSON() + ");", jsonp[0]);
            Assert.StartsWith("application/json", jsonp[1]);

            // A callback that is not a plain name, such as alert(1)//, must give the same
            // unwrapped JSON as the save request did, with nothing of the callback in the body.
            Assert.Equal(saved[0], host.Get("Handler.ashx", "callback=alert(1)//")[0]);
            Directory.Delete(app, true);
        }

        [Fact]
        public void ResponseToConsoleOutsideAspNet()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try {
                new JSON("{\"a\":1}").DoResponse();
                new JSON("[2]").DoResponse("cb", true);
            }
            finally {
                Console.SetOut(console);
            }
            // Without a callback, DoResponse writes the bare JSON with no newline after it. The
            // second call wraps its JSON as cb(...);, so the two outputs run together.
            Assert.Equal(new JSON("{\"a\":1}").ToJSON() + "cb([2]);", output.ToString());
        }
    }
}
