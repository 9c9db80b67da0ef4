/*
 * Builds a sample XML body for an SDK message request named as a string. The request class is
 * created by name from the microsoft.crm.sdk.proxy assembly, its null non-string properties are
 * filled with default instances, and the object is written with DataContractSerializer. Main
 * prints the XML for the name in its first argument. The async pairs take and return plain
 * objects; one lists request type names, the other returns the XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace crm_sdk_message_generator
{
    using static System.Activator;
    using System.IO;
    using System.Runtime.Remoting;
    using System.Runtime.Serialization;
    using System.Xml;

    using Microsoft.Crm.Sdk.Messages;

    class Program
    {
        static void Main(string[] args)
        {
            var xml = GetXmlForRequest(args[0]);
            Console.WriteLine(xml);
        }

        public async Task<object> GetSdkMessagesAsync(object dummyparam)
        {
            object methodResult = await GetSdkMessagesAsyncInternal();
            return methodResult;
        }

        internal async Task<object> GetSdkMessagesAsyncInternal()
        {
            object methodResult;
            // Names come from the assembly holding AssignRequest: types in the
            // Microsoft.Crm.Sdk.Messages namespace whose name contains "Request", sorted by name.
            // The query is lazy and runs when it is enumerated.
            var requestNames = typeof(AssignRequest).
                Assembly.GetTypes().
                Where(t => t.Namespace.Equals("Microsoft.Crm.Sdk.Messages") && t.Name.Contains("Request")).
                Select(t => t.Name).
                OrderBy(t => t);

            methodResult = requestNames;
            return methodResult;
        }

        public async Task<object> GetXmlForRequestAsync(object request)
        {
            // The as cast turns any argument that is not a string into null.
            object methodResult = await GetXmlForRequestAsyncInternal(request as string);
            return methodResult;
        }

        internal async Task<object> GetXmlForRequestAsyncInternal(string requestName)
        {
            object methodResult;
            methodResult = GetXmlForRequest(requestName);
            return methodResult;
        }

        static string GetXmlForRequest(string requestName)
        {
            // requestName is the short class name, so "AssignRequest" is loaded as
            // Microsoft.Crm.Sdk.Messages.AssignRequest.
            var wrapper = CreateInstance("microsoft.crm.sdk.proxy", $"Microsoft.Crm.Sdk.Messages.{requestName}");
            if (wrapper is null)
            {
                return null;
            }

            var request = wrapper.Unwrap();
            var type = request.GetType();
            // DeclaredOnly keeps only properties declared on the request class itself, not
            // inherited ones.
            var properties = type.
                GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

            foreach (var property in properties)
            {
                if (property.PropertyType.FullName == "System.String")
                {
                    continue;
                }
                // Only null properties are filled, so value-type properties are never replaced.
                if (property.GetValue(request) is null)
                {
                    try
                    {
                        // A type without a public parameterless constructor throws
                        // MissingMethodException, and that property stays null.
                        var instance = CreateInstance(property.PropertyType);
                        property.SetValue(request, instance);
                    }
                    catch (MissingMethodException) { }
                }
            }

            var serializer = new DataContractSerializer(type);

            // Declaring these prefixes on the root lets nested elements use a prefix rather than
            // repeating xmlns declarations.
            var namespaces =
                new Dictionary<string, string>
                    {
                        { "a", "http://schemas.microsoft.com/xrm/2011/Contracts" },
                        { "b", "http://schemas.datacontract.org/2004/07/System.Collections.Generic" },
                        { "c", "http://schemas.microsoft.com/crm/2011/Contracts" },
                        { "d", "http://www.w3.org/2001/XMLSchema" }
                    };

            using var stringWriter = new StringWriter();
            using (var xmlWriter =
                XmlWriter.Create(
                    stringWriter,
                    new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                serializer.WriteStartObject(xmlWriter, request);
                // The attributes must come between WriteStartObject and WriteObjectContent, while
                // the root start tag is still open.
                foreach (var entry in namespaces)
                {
                    xmlWriter.WriteAttributeString("xmlns", entry.Key, null, entry.Value);
                }

                serializer.WriteObjectContent(xmlWriter, request);
                serializer.WriteEndObject(xmlWriter);
            }

            // This is read after the using block has disposed the XmlWriter, which flushes its
            // output into stringWriter.
            return stringWriter.ToString();
        }
    }
}
