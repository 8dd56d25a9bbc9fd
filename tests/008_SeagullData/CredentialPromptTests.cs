/*
 * Creates and fills a Firebird table using the real credentials. It then opens a record set whose
 * setup carries a wrong password and checks that it reports MissingOrIncorrectCredentials.
 * PromptForCredentialsIfNeeded is then called twice, with a Windows Forms timer answering the
 * login dialog each time. Cancelling returns the same refused record set, and entering the right
 * user and password gives a record set that reads the inserted row.
 */
using System.Linq;
using System.Windows.Forms;
using Seagull.Data;
using Seagull.Data.Core;
using Xunit;
using static Seagull.Tests.Data.RecordSetTests;

namespace Seagull.Tests.Data
{
    /// <summary>A record set whose database refuses the login (a wrong password; with none at all FirebirdClient tries
    /// Windows SSPI, which Mono lacks) asks for credentials (Windows Forms, under Xvfb) and opens again.</summary>
    public class CredentialPromptTests
    {
        /// <summary>Answers the login dialog when it shows: fills the fields and presses OK, or Cancel.</summary>
        private static Timer Answer(string user, string password, bool ok)
        {
            // Polls every 200 ms because the dialog opens inside the call under test, where the
            // test cannot reach it directly. A Windows Forms timer ticks through the message loop
            // that the open dialog keeps running.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms["LoginCredentialsDialog"];
                if (dialog == null)
                    return;
                // Stopped before the fields are filled in, so a later tick cannot press a button
                // on a second dialog.
                timer.Stop();
                dialog.Controls["userName"].Text = user;
                dialog.Controls["password"].Text = password;
                ((Button)dialog.Controls[ok ? "ok" : "cancel"]).PerformClick();
            };
            // The caller's using disposes the timer once the call returns, so a timer whose dialog
            // never appeared does not stay active into the next step.
            timer.Start();
            return timer;
        }

        [Fact]
        public void PromptsForFirebirdCredentialsAndRetries()
        {
            string host = Settings.Get("SEAGULL_FB_HOST", "127.0.0.1"), port = Settings.Get("SEAGULL_FB_PORT", "53050"),
                user = Settings.Get("SEAGULL_FB_USER", "SEAGULL"), password = Settings.Get("SEAGULL_FB_PASSWORD", "seagull"),
                database = Settings.Get("SEAGULL_FB_DATABASE", "/tmp/seagull-firebird/seagull.fdb");
            string connectionString = $"DataSource={host};Port={port};Database={database}";
            // RECREATE replaces the table, so every run starts with exactly the one row inserted
            // here.
            Execute(new FirebirdSql.Data.FirebirdClient.FbConnection(connectionString + $";User={user};Password={password}"),
                "RECREATE TABLE FB_PROMPT (PART varchar(20))", "INSERT INTO FB_PROMPT VALUES ('bolt')");
            // No Credentials attribute is written (null); the wrong password travels in the
            // connection string.
            string xml = Setup("Firebird", connectionString + $";User ID={user};Password=wrong", null, "SELECT \"PART\" FROM \"FB_PROMPT\"");
            var options = new RecordSetOptions();

            var refused = new RecordSet(xml, options);
            Assert.Equal(DatabaseErrorCode.MissingOrIncorrectCredentials, refused.ErrorCode);
            using (Answer("", "", false))
                Assert.Same(refused, RecordSetSupport.PromptForCredentialsIfNeeded(refused, xml, options));

            RecordSet opened;
            using (Answer(user, password, true))
                opened = RecordSetSupport.PromptForCredentialsIfNeeded(refused, xml, options);
            Assert.Equal(new[] { "bolt" }, Rows(opened));
        }
    }
}
