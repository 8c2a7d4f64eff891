/*
 * Loads the nlog section from the service's App.config and applies it for two log calls. A message
 * formatted with a mailbox account must land in that mailbox's own file without the address. A
 * message with no mailbox must appear in no .txt file of the log folder. The previous global
 * configuration is restored afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CalteRo;
using NLog;
using NLog.Config;
using Tallerel;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    [Collection("Process-wide state")]
    public class NLogUserFileTargetTests
    {
        [Fact]
        public void Mailbox_line_goes_to_the_mailbox_file_without_the_address_and_a_line_without_mailbox_goes_to_no_user_file()
        {
            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs five folders up from the test output folder to reach the service project's
            // App.config.
            var appConfig = Path.Combine(baseFolder, "..", "..", "..", "..", "..", "ExchangeBookingSyncService", "App.config");
            var nlog = XDocument.Load(appConfig).Root.Elements().Single(e => e.Name.LocalName == "nlog");
            var logFolder = Path.Combine(baseFolder, "logs");
            var mailboxFile = Path.Combine(logFolder, "anna@example.com-log.txt");
            // Deleting the file first means its content afterwards comes only from this run.
            File.Delete(mailboxFile);
            var noMailbox = "No mailbox here " + Guid.NewGuid();
            var previous = LogManager.Configuration;
            LogManager.Configuration = new XmlLoggingConfiguration(XmlReader.Create(new StringReader(nlog.ToString())), appConfig);
            try
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_185, ExchangeAccount.AssumeResolved("anna@example.com").FormatLogMessage("Refreshing auto discover information..."));
                // The Guid makes this line findable in any file, whatever else the folder already
                // holds.
                Log.Info(UncategorizedLogEvents.Uncategorized_185, noMailbox);
            }
            finally
            {
                LogManager.Configuration = previous;
            }

            var text = File.ReadAllText(mailboxFile);
            Assert.Contains(" INFO Refreshing auto discover information...", text);
            Assert.DoesNotContain("anna@example.com", text);
            Assert.DoesNotContain(Directory.GetFiles(logFolder, "*.txt"), file => File.ReadAllText(file).Contains(noMailbox));
        }
    }
}
