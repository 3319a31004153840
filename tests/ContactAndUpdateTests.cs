/*
 * Exercises the support and update buttons through the ribbon. The contact test expects no dialog
 * and exactly one open inspector holding a prefilled request. Each update test points the
 * UpdateURL setting at a loopback port, answers one request with a small XML reply from a
 * background task, and compares the dialog text captured by Click with the formatted resource
 * string. The unreachable case points the setting at a free port on which nothing listens, so the
 * request fails.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using ReportSpamPlugin.Properties;
using Xunit;

namespace ReportSpamPlugin.Tests
{
    public class ContactAndUpdateTests : AddInTest
    {
        [Fact]
        public void Contact_OpensSupportRequest()
        {
            Assert.Empty(Click("Contact support"));

            Inspector inspector = Assert.Single(Outlook.Inspectors);
            Assert.Equal("support@vendor.example", inspector.CurrentItem.To);
            Assert.Equal("OP Support Request", inspector.CurrentItem.Subject);
        }

        /// <summary>
        /// Binding to port 0 makes the system choose an unused port. Stopping the probe releases
        /// that port, so the listener can take it or, in the unreachable test, nobody answers on
        /// it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Serves version.xml naming that version once, while Check for updates is clicked.
        private System.Collections.Generic.List<string> CheckForUpdates(string version, DialogResult answer)
        {
            int port = FreePort();
            // The setting is written before the click, so the update check goes to this listener.
            Set("UpdateURL", "http://127.0.0.1:" + port + "/version.xml");
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Click runs synchronously on this thread, so the reply is served from another
                // one. GetContext blocks until the first request arrives, and only that single
                // request gets an answer.
                Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] xml = Encoding.UTF8.GetBytes("<Updates><Version>" + version + "</Version><URL>https://www.vendor.example/download</URL></Updates>");
                    context.Response.OutputStream.Write(xml, 0, xml.Length);
                    context.Response.Close();
                });
                // The listener is disposed only after Click returns, so it stays open while the
                // check runs.
                return Click("Check for updates", answer);
            }
        }

        [Fact]
        public void NewerVersion_AsksToUpdate()
        {
            // Answering No declines the offered update, so no further dialog or download follows.
            Assert.Equal(new[] { string.Format(Resources.W008_Update_Version_Confirmation, "1.1.0.0", Settings.Default.Branding) },
                CheckForUpdates("1.1.0.0", DialogResult.No));
        }

        [Fact]
        public void SameVersion_ShowsLatestVersion()
        {
            Assert.Equal(new[] { string.Format(Resources.I008_LastestVersion, "1.0.0.0") }, CheckForUpdates("1.0.0.0", DialogResult.OK));
        }

        [Fact]
        public void UnreachableServer_ShowsUnableToCheck()
        {
            Set("UpdateURL", "http://127.0.0.1:" + FreePort() + "/version.xml");

            Assert.Equal(new[] { Resources.E002_Unable_Check_Update }, Click("Check for updates", DialogResult.No));
        }
    }
}
