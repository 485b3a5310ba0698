// Stand-in for PowerShell's runspaces (see PowerShell.cs): a local runspace, or a remote one to a
// server of the organisation (an Exchange or SharePoint server, or Exchange Online's address),
// holding what its commands connected to and imported.
using System.Collections.Generic;
using System.Management.Automation.Remoting;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// Only four states, and Open moves straight from BeforeOpen to Opened. The real enum also has
    /// Opening, Closing, Disconnected and other states.
    /// </summary>
    public enum RunspaceState { BeforeOpen, Opened, Closed, Broken }

    /// <summary>
    /// This enum has fewer members than the real one, and Kerberos is 3 here where the real value
    /// is 6. The real enum also has NegotiateWithImplicitCredential, Credssp and Digest.
    /// </summary>
    public enum AuthenticationMechanism { Default, Basic, Negotiate, Kerberos }

    public sealed class RunspaceStateInfo
    {
        internal RunspaceStateInfo(RunspaceState state)
        {
            State = state;
        }

        public RunspaceState State { get; }
    }

    public sealed class WSManConnectionInfo
    {
        public WSManConnectionInfo(Uri connectionUri, string shellUri, PSCredential credential)
        {
            ConnectionUri = connectionUri;
            ShellUri = shellUri;
            Credential = credential;
        }

        public Uri ConnectionUri { get; }
        public string ShellUri { get; }
        public PSCredential Credential { get; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace(null);

        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo) => new Runspace(connectionInfo);
    }

    public sealed class Runspace : IDisposable
    {
        internal Runspace(WSManConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
        }

        public WSManConnectionInfo ConnectionInfo { get; }
        public RunspaceStateInfo RunspaceStateInfo { get; private set; } = new RunspaceStateInfo(RunspaceState.BeforeOpen);

        /// <summary>The server a remote runspace runs on (null for a local one).</summary>
        internal StandInDirectory.Server Server { get; private set; }
        /// <summary>The connected services (MSOnline, AzureAD, ExchangeOnline ...) and the account each is connected with.</summary>
        internal Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal HashSet<string> Modules { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal string ExecutionPolicy { get; set; } = "Undefined";
        /// <summary>The session's variables (Set-Variable), such as $PSDefaultParameterValues.</summary>
        internal Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Opens the runspace. A remote one needs a server of the organisation with the session's
        /// role (Exchange for the Exchange shell; Exchange Online at outlook.office365.com) and an
        /// account of its domain with the right password.
        /// </summary>
        public void Open()
        {
            // No connection is made: a remote runspace only checks the host and the account
            // against the in-memory organisation, and it never reads the connection's
            // AuthenticationMechanism. The real Open connects to the host over WinRM.
            if (ConnectionInfo != null)
            {
                string host = ConnectionInfo.ConnectionUri.Host;
                bool exchangeShell = (ConnectionInfo.ShellUri ?? string.Empty).EndsWith("Microsoft.Exchange", StringComparison.OrdinalIgnoreCase);
                string user = ConnectionInfo.Credential?.UserName;
                string password = ConnectionInfo.Credential?.GetNetworkCredential().Password;
                if (exchangeShell && host.Equals("outlook.office365.com", StringComparison.OrdinalIgnoreCase))
                {
                    if (!StandInDirectory.Current.SignIn(user, password, null))
                        throw new PSRemotingTransportException("Connecting to remote server " + host + " failed with the following error message : Access is denied.");
                    Sessions["ExchangeOnline"] = user;
                }
                else
                {
                    Server = StandInDirectory.Current.FindServer(host);
                    if (Server == null || (exchangeShell && !Server.HasRole("Exchange")))
                        throw new PSRemotingTransportException("Connecting to remote server " + host + " failed with the following error message : WinRM cannot complete the operation. Verify that the specified computer name is valid, that the computer is accessible over the network.");
                    if (!StandInDirectory.Current.SignIn(user, password, Server.Domain))
                        throw new PSRemotingTransportException("Connecting to remote server " + host + " failed with the following error message : Access is denied.");
                    if (exchangeShell)
                        Sessions["Exchange"] = user ?? Environment.UserName;
                }
            }
            RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Opened);
        }

        public void Close()
        {
            RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Closed);
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class Command
    {
        public Command(string commandText)
        {
            CommandText = commandText;
        }

        public string CommandText { get; }
        public List<CommandParameter> Parameters { get; } = new List<CommandParameter>();
    }

    public sealed class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class InvalidRunspaceStateException : Exception
    {
        public InvalidRunspaceStateException(string message) : base(message)
        {
        }
    }
}

namespace System.Management.Automation.Remoting
{
    public class PSRemotingTransportException : RuntimeException
    {
        public PSRemotingTransportException(string message) : base(message)
        {
        }
    }
}
