// Stand-in for the lookup web service that a WebService enumeration names: an HttpListener
// that answers ?WSDL with ServiceDescriptionReflector's WSDL of LookupService and a SOAP 1.1
// call with the method's result, serialized as ASMX does. Usage: mono LookupService.exe PORT DATAFILE
// (DATAFILE: one "value,label" a line; blank lines and lines starting with # are skipped).
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Services;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Any GET is answered with the WSDL, where ASMX shows a help page unless ?WSDL is asked. A POST
/// runs the method named after the last slash of SOAPAction, and the request body is never read.
/// </summary>
[WebService(Namespace = LookupService.Ns)]
public class LookupService
{
    public const string Ns = "http://gardabex.org/lookup/";
    public static string DataFile;

    [WebMethod]
    public DataTable GetLookupValues()
    {
        DataTable t = new DataTable("LookupValues");
        t.Columns.Add("Value"); t.Columns.Add("Label");
        foreach (string line in File.ReadAllLines(DataFile))
        {
            int i = line.IndexOf(',');
            if (i > 0 && !line.StartsWith("#")) t.Rows.Add(line.Substring(0, i).Trim(), line.Substring(i + 1).Trim());
        }
        return t;
    }

    static void Main(string[] args)
    {
        DataFile = args[1];
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("LookupService listening on http://127.0.0.1:{0}/LookupService.asmx", args[0]);
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try { Answer(ctx); }
            catch (Exception ex) { Console.Error.WriteLine(ex); ctx.Response.StatusCode = 500; }
            ctx.Response.Close();
        }
    }

    static void Answer(HttpListenerContext ctx)
    {
        ctx.Response.ContentType = "text/xml; charset=utf-8";
        XmlWriter w = XmlWriter.Create(ctx.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
        if (ctx.Request.HttpMethod == "GET")
        {
            ServiceDescriptionReflector reflector = new ServiceDescriptionReflector();
            reflector.Reflect(typeof(LookupService), ctx.Request.Url.GetLeftPart(UriPartial.Path));
            reflector.ServiceDescriptions[0].Write(w);
        }
        else
        {
            string action = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"');
            MethodInfo method = typeof(LookupService).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
            XmlReflectionMember result = new XmlReflectionMember { MemberName = method.Name + "Result", MemberType = method.ReturnType };
            XmlMembersMapping mapping = new XmlReflectionImporter().ImportMembersMapping(method.Name + "Response", Ns, new[] { result }, true);
            w.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            w.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlSerializer.FromMappings(new XmlMapping[] { mapping })[0].Serialize(w, new object[] { method.Invoke(new LookupService(), null) });
            w.WriteEndElement(); w.WriteEndElement();
        }
        w.Flush();
    }
}
