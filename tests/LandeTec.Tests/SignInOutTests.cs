/*
 * Drives the care app through a failed and a successful sign-in, a sign-out and a session the
 * server ended. It checks the screens, the single user row in the SQLite file and the session each
 * recorded SOAP call carried. Soap reads the stub server's SOAP record into method and session
 * pairs, in the order received.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Sign-in (wrong and right password), sign-out, and a session the server ended.</summary>
    public class SignInOutTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public SignInOutTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SignInSetsTheSession_SignOffClearsIt_AnEndedSessionReturnsToLogin()
        {
            using (var host = CareApp.Start(_server))
            {
                host.Do("tap Care#2", "(Page Login)");
                host.Send("type txtUser nurse");
                host.Send("type txtPass wrong");
                host.Do("tap Login", "alert \"Failed to signin\" \"user name or password is incorrect\"");
                host.Do("answer Ok", "(Page Login)");

                host.Send("type txtPass care1");
                host.Do("tap Login", "(Page Main)");
                // After the right password exactly one UserTable row exists, for nurse;
                // Assert.Single fails on zero or several rows.
                using (var db = new SQLiteConnection(Path.Combine(host.Documents, "landetecdb.db3"), SQLiteOpenFlags.ReadOnly))
                    Assert.Equal("nurse", Assert.Single(db.Table<UserTable>().ToList()).Name);

                // signOff carries the session; the next sign-in starts without one.
                host.Do("tap btnSignOff", "(Page Login)");
                host.Do("tap Login", "(Page Main)");
                var calls = Soap();
                var signOff = calls.Single(c => c.method == "signOff");
                Assert.StartsWith("S-", signOff.session);
                // calls.Last picks the signIn made after sign-out, which must have gone with an
                // empty session.
                Assert.Equal("", calls.Last(c => c.method == "signIn").session);

                // The server forgets the session: the next call's reply has another one.
                _server.Admin("endsessions");
                // After endsessions the next call's reply ends the session, so tapping Residents
                // lands on the login page.
                host.Do("tap btnResidents", "(Page Login)");
            }
        }

        private (string method, string session)[] Soap()
        {
            using (var doc = JsonDocument.Parse(_server.Received("soap")))
                return doc.RootElement.EnumerateArray()
                    .Select(e => (e.GetProperty("method").GetString(), e.GetProperty("session").GetString()))
                    .ToArray();
        }
    }
}
