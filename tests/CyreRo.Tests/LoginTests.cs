/*
 * Covers signing in against the server started by ConnectToServer and the validation texts for
 * empty fields. A failed attempt empties both fields unless RememberMe is ticked. With the network
 * off, or while the server answers invalidly, only the last user who signed in online gets in, and
 * only with the right password. The last test replaces the server with a TCP listener on the same
 * port that accepts connections and never answers; Hold re-arms itself after each accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CyreRo.Tests
{
    using Phone;

    /// <summary>
    /// Job 3: signing in online, the error texts, offline sign-in of the last user, remember-me
    /// and cancelling a sign-in that is under way.
    /// </summary>
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void KnownUserSignsInToTheQuickLinks()
        {
            Start();
            ConnectToServer();
            Login();

            var screen = Screen;
            Assert.StartsWith("QuickLinksView", screen);
            Assert.Contains("QuickLinkLbl Label \"Boiler house\"", screen);
        }

        [Fact]
        public void EmptyFieldsGiveTheirErrorTexts()
        {
            Start();
            Phone.Tap("ButtonLogin");
            Assert.Contains("ErrorMessage Label \"Please enter your username and password.\"", Screen);

            // With only the username filled in, the text asks for the password alone.
            Phone.Type("EntryLogin", "anna");
            Phone.Tap("ButtonLogin");
            Assert.Contains("ErrorMessage Label \"Please enter your password.\"", Screen);

            // The expected text shows that the attempt above emptied EntryLogin, so now only the
            // username is missing.
            Phone.Type("EntryPassword", "anna123");
            Phone.Tap("ButtonLogin");
            Assert.Contains("ErrorMessage Label \"Please enter your username.\"", Screen);
            Assert.StartsWith("LoginView", Screen);
        }

        [Fact]
        public void WrongPasswordGivesTheInvalidCredentialsTextAndClearsTheFields()
        {
            Start();
            ConnectToServer();
            Login("anna", "wrong");

            var screen = Screen;
            Assert.StartsWith("LoginView", screen);
            Assert.Contains("ErrorMessage Label \"Invalid username or password.\"", screen);
            // A wrong password leaves both fields empty.
            Assert.Contains("EntryLogin Entry \"\"", screen);
            Assert.Contains("EntryPassword Entry \"\"", screen);
        }

        [Fact]
        public void RememberMeKeepsTheFields()
        {
            Start();
            ConnectToServer();
            Phone.Tap("Login");
            // With RememberMe ticked the failed attempt keeps the fields; "wrong" has five
            // letters, so five bullets are shown.
            Phone.Tap("RememberMe");
            Login("anna", "wrong");

            var screen = Screen;
            Assert.Contains("RememberMe Image checkbox_checked", screen);
            Assert.Contains("ErrorMessage Label \"Invalid username or password.\"", screen);
            Assert.Contains("EntryLogin Entry \"anna\"", screen);
            Assert.Contains("EntryPassword Entry \"•••••\"", screen);
        }

        [Fact]
        public void WithTheNetworkOffOnlyTheLastUserSignsInOffline()
        {
            // ben signs in first and anna last, so anna is the one user who can sign in offline
            // afterwards.
            Start();
            ConnectToServer();
            Login("ben", "ben123");
            Phone.TapTab("Logout");
            Login("anna", "anna123");
            Phone.TapTab("Logout");
            Phone.Network(false);

            // ben is turned away offline even with his right password, and anna is turned away
            // with a wrong one.
            Login("ben", "ben123");
            Assert.Contains("ErrorMessage Label \"Invalid username or password.\"", Screen);
            Login("anna", "wrong");
            Assert.Contains("ErrorMessage Label \"Invalid username or password.\"", Screen);

            Login("anna", "anna123");
            var screen = Screen;
            Assert.StartsWith("QuickLinksView", screen);
            // Warehouse appears without the server, so the offline sign-in shows the links that
            // were stored earlier.
            Assert.Contains("QuickLinkLbl Label \"Warehouse\"", screen);
        }

        [Fact]
        public void ServerAnsweringInvalidlyLetsTheLastUserSignInOffline()
        {
            Start();
            ConnectToServer();
            Login();
            Phone.TapTab("Logout");
            // With the server reachable but Unavailable set, sign-in falls back to the same
            // offline check.
            Store.Unavailable = true;

            Login("anna", "anna123");
            var screen = Screen;
            Assert.StartsWith("QuickLinksView", screen);
            Assert.Contains("QuickLinkLbl Label \"Warehouse\"", screen);
        }

        [Fact]
        public void ButtonTurnsToCancelWhileSigningInAndCancelDropsTheAnswer()
        {
            Start();
            ConnectToServer();
            // The port is read before the server stops, because the app's Server settings still
            // point at it.
            var port = new Uri(Server.Urls.First()).Port;
            Server.StopAsync().GetAwaiter().GetResult();

            // A server that takes the request and does not answer; the phone stops waiting
            // after a second.
            var cap = Phone.Cap;
            var listener = new TcpListener(IPAddress.Loopback, port);
            // ReuseAddress lets the listener bind the port that the stopped server has just
            // released.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            var held = new List<Socket>();
            // The listener and the socket list travel to Hold as a tuple in the async state.
            listener.BeginAcceptSocket(Hold, (listener, held));
            try
            {
                Phone.Cap = TimeSpan.FromSeconds(1);
                Login();
                // While the request is waiting, the login button reads Cancel.
                Assert.Contains("ButtonLogin Button \"Cancel\"", Screen);

                // Tapping the same button again cancels the sign-in and gives back the Login
                // caption.
                Phone.Tap("ButtonLogin");
                Assert.Contains("ButtonLogin Button \"Login\"", Screen);
            }
            finally
            {
                // Cleanup restores the timeout, stops the listener and closes the held sockets. It
                // locks the same list that Hold fills, and the closed sockets make the pending
                // request fail.
                Phone.Cap = cap;
                listener.Stop();
                lock (held)
                {
                    held.ForEach(s => s.Close());
                }
            }

            // The request now fails; its answer comes after the cancel and is not shown.
            var screen = Screen;
            Assert.StartsWith("LoginView", screen);
            Assert.Contains("ButtonLogin Button \"Login\"", screen);
            // No error text appears, because the failure arrives after the cancel.
            Assert.DoesNotContain("ErrorMessage", screen);
        }

        /// <summary>
        /// Accept callback. It ends the accept, keeps the socket open in the shared list under its
        /// lock, and starts the next accept with the same state so every new connection is held
        /// too. Once listener.Stop has run, the accept throws ObjectDisposedException or
        /// SocketException, which is swallowed to end the chain.
        /// </summary>
        private static void Hold(IAsyncResult result)
        {
            var (listener, held) = ((TcpListener, List<Socket>))result.AsyncState;
            try
            {
                var socket = listener.EndAcceptSocket(result);
                lock (held)
                {
                    held.Add(socket);
                }
                listener.BeginAcceptSocket(Hold, result.AsyncState);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
            {
            }
        }
    }
}
