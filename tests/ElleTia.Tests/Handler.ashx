<%@ WebHandler Language="C#" Class="Handler" %>
using System.Web;
using ElleTia.Javascript;

// Saves a JSON into the application's folder on ?save, then answers with what Load reads back from there.
public class Handler : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        if(context.Request.QueryString["save"] != null) {
            new JSON("{\"saved\":[" + context.Request.QueryString["save"] + "]}").Save("data.json");
        }
        JSON.Load("data.json").DoResponse();
    }
}
