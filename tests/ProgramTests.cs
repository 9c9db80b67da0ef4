/*
 * Runs Program through its entry point and its two async methods, then checks the XML it writes
 * and the request names it lists. The entry-point test swaps the process-wide Console.Out for a
 * StringWriter and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace crm_sdk_message_generator.Tests
{
    using Xunit;

    public class ProgramTests
    {
        [Fact]
        public void CommandPrintsXmlForNamedRequest()
        {
            var output = new StringWriter();
            var standardOut = Console.Out;
            // The finally block puts the real writer back even if Main throws, so later output
            // isn't captured here.
            Console.SetOut(output);
            try
            {
                // Main is static, so it is invoked with a null target and one argument: the
                // request name.
                typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "AssignRequest" } });
            }
            finally
            {
                Console.SetOut(standardOut);
            }

            var xml = output.ToString();
            Assert.StartsWith("<AssignRequest ", xml);
            Assert.Contains("xmlns:a=\"http://schemas.microsoft.com/xrm/2011/Contracts\"", xml);
            // The \s* allows any whitespace between the key and value elements, so indentation
            // doesn't matter.
            Assert.Matches(@"<b:key>Target</b:key>\s*<b:value i:type=""a:EntityReference"">", xml);
            Assert.Matches(@"<b:key>Assignee</b:key>\s*<b:value i:type=""a:EntityReference"">", xml);
        }

        [Fact]
        public async Task GetSdkMessagesAsyncListsRequestNamesInOrder()
        {
            var names = ((IEnumerable<string>)await new Program().GetSdkMessagesAsync(null)).ToList();

            Assert.Contains("AssignRequest", names);
            Assert.Contains("WhoAmIRequest", names);
            Assert.All(names, name => Assert.Contains("Request", name));
            // Comparing with an OrderBy copy checks that the names already come back in ascending
            // order.
            Assert.Equal(names.OrderBy(name => name), names);
        }

        [Fact]
        public async Task GetXmlForRequestAsyncFillsNonStringMembersOnly()
        {
            var program = new Program();

            var sendFromTemplate = (string)await program.GetXmlForRequestAsync("SendEmailFromTemplateRequest");
            Assert.Matches(@"<b:key>Target</b:key>\s*<b:value i:type=""a:Entity"">", sendFromTemplate);
            // i:nil="true" is how a member left null appears.
            Assert.Matches(@"<b:key>RegardingType</b:key>\s*<b:value i:nil=""true"" />", sendFromTemplate);

            // Activator cannot build an array, so MemberIds stays null and the XML is still written.
            var addMembers = (string)await program.GetXmlForRequestAsync("AddMembersTeamRequest");
            Assert.Matches(@"<b:key>MemberIds</b:key>\s*<b:value i:nil=""true"" />", addMembers);
        }

        [Fact]
        public async Task GetXmlForRequestAsyncThrowsForUnknownName()
        {
            // An unknown name raises TypeLoadException instead of returning empty XML.
            await Assert.ThrowsAsync<TypeLoadException>(() => new Program().GetXmlForRequestAsync("NoSuchRequest"));
        }
    }
}
