/*
 * Turns the WSDL at a given URL into a callable SOAP client at run time and calls one operation on
 * it. Each call runs the same steps: read the WSDL, generate client code into a CodeDom namespace,
 * compile that code in memory, and find the service class by name. It then invokes the named
 * operation without arguments. Failures at each stage become GardabexException with the stage
 * named. The one exception is an error thrown by the operation itself, which reaches the caller
 * unwrapped.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data;
using System.Net;
using System.Reflection;
using System.Web.Services.Description;
using Microsoft.CSharp;
using Gardabex.Exceptions;

namespace Gardabex.WebServicesAccess
{
    /// <summary>Calls the SOAP lookup web service that a WebService enumeration names.</summary>
    public interface IWebServicesAccess
    {
        DataTable InvokeLookupWebService(string wsdl, string op, string soapable);
    }

    /// <summary>
    /// Reads the WSDL at <c>wsdl</c>, builds the SOAP client class from it (ServiceDescriptionImporter
    /// and CodeDom), creates the class named <c>soapable</c>, calls <c>op</c> without arguments and
    /// returns its DataTable (a DataSet's first table).
    /// </summary>
    public class WebServicesAccessImpl : IWebServicesAccess
    {
        public DataTable InvokeLookupWebService(string wsdl, string op, string soapable)
        {
            ServiceDescription description;
            // The WSDL is downloaded and compiled again on every call. Each call loads a new
            // in-memory assembly, and that assembly stays loaded in the process.
            using (WebClient client = new WebClient())
            using (System.IO.Stream stream = client.OpenRead(wsdl))
                description = ServiceDescription.Read(stream);

            ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
            importer.ProtocolName = "Soap";
            importer.Style = ServiceDescriptionImportStyle.Client;
            importer.AddServiceDescription(description, null, null);
            CodeNamespace ns = new CodeNamespace("Gardabex.WebServicesAccess.Proxies");
            CodeCompileUnit unit = new CodeCompileUnit();
            unit.Namespaces.Add(ns);
            ServiceDescriptionImportWarnings warnings = importer.Import(ns, unit);
            // Only these two warnings stop the call; any other import warnings are ignored.
            if ((warnings & (ServiceDescriptionImportWarnings.NoCodeGenerated | ServiceDescriptionImportWarnings.NoMethodsGenerated)) != 0)
                throw new GardabexException("No SOAP client could be built from " + wsdl + ": " + warnings);

            CompilerParameters parameters = new CompilerParameters(new string[] {
                "System.dll", "System.Web.Services.dll", "System.Xml.dll", "System.Data.dll" });
            parameters.GenerateInMemory = true;
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromDom(parameters, unit);
            if (results.Errors.HasErrors)
                throw new GardabexException("The SOAP client for " + wsdl + " does not compile: " + results.Errors[0]);

            // soapable is the generated class name without a namespace. For a service "Streets"
            // the type looked up is "Gardabex.WebServicesAccess.Proxies.Streets".
            Type type = results.CompiledAssembly.GetType(ns.Name + "." + soapable);
            if (type == null)
                throw new GardabexException("The WSDL at " + wsdl + " has no service named " + soapable);
            object proxy = Activator.CreateInstance(type);
            // Type.EmptyTypes matches only an overload of op that takes no parameters.
            MethodInfo method = type.GetMethod(op, Type.EmptyTypes);
            if (method == null)
                throw new GardabexException("The service " + soapable + " has no operation " + op + " without arguments");
            object result;
            try { result = method.Invoke(proxy, null); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }

            DataSet set = result as DataSet;
            // A DataSet with no tables gives null. A null result also gives null, and any other
            // result that is not a DataTable throws InvalidCastException.
            if (set != null) return set.Tables.Count > 0 ? set.Tables[0] : null;
            return (DataTable)result;
        }
    }
}
