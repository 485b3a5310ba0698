// Stand-in for Windows PowerShell (assembly System.Management.Automation), which does not run under
// Mono, with the modules the desktop app drives: MSOnline, AzureAD, ExchangeOnlineManagement,
// ActiveDirectory, the Exchange server's remote session and the SharePoint snap-in. Own code
// written from its callers: PowerShell runs the commands added to it (AddCommand/AddParameter or a
// one-line-per-statement AddScript with pipes) in its runspace, against one organisation kept in
// memory for the process (StandInDirectory: users, mailboxes, groups, licences and servers, read
// from the JSON file named by appSettings "PowerShellStandInData", else PowerShellStandIn.json beside
// the program). Commands read and change that organisation; sign-ins check the account's password
// (an account not seen before joins with the password it signs in with).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private bool ownsRunspace;

        private PowerShell(Runspace runspace, bool ownsRunspace)
        {
            Runspace = runspace;
            this.ownsRunspace = ownsRunspace;
        }

        /// <summary>A pipeline in a new local runspace of its own.</summary>
        public static PowerShell Create()
        {
            Runspace runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
            return new PowerShell(runspace, true);
        }

        public Runspace Runspace { get; set; }
        public PSCommand Commands { get; } = new PSCommand();
        public PSDataStreams Streams { get; } = new PSDataStreams();
        public bool HadErrors => Streams.Error.Count > 0;

        public PowerShell AddCommand(string command)
        {
            Commands.AddCommand(command);
            return this;
        }

        public PowerShell AddParameter(string name, object value)
        {
            Commands.AddParameter(name, value);
            return this;
        }

        /// <summary>A positional argument.</summary>
        public PowerShell AddArgument(object value)
        {
            Commands.AddParameter(null, value);
            return this;
        }

        /// <summary>A switch parameter.</summary>
        public PowerShell AddParameter(string name)
        {
            return AddParameter(name, true);
        }

        public PowerShell AddScript(string script)
        {
            Commands.AddScript(script);
            return this;
        }

        /// <summary>
        /// Runs the statements; the output of the last one is returned. A terminating error (an
        /// unknown command, a failed sign-in, no session) throws; others go to Streams.Error.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            if (Runspace == null || Runspace.RunspaceStateInfo.State != RunspaceState.Opened)
                throw new InvalidRunspaceStateException("The runspace is not open.");
            Streams.Error.Clear();
            var output = new Collection<PSObject>();
            foreach (List<Command> statement in Commands.Statements)
            {
                output.Clear();
                foreach (object item in Shell.Run(Runspace, statement, Streams.Error))
                    output.Add(item as PSObject ?? new PSObject(item));
            }
            return output;
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
            if (ownsRunspace)
                Runspace?.Dispose();
            ownsRunspace = false;
        }
    }

    /// <summary>The statements of a pipeline, each a list of commands joined by pipes.</summary>
    public sealed class PSCommand
    {
        internal List<List<Command>> Statements { get; } = new List<List<Command>> { new List<Command>() };

        private List<Command> Current => Statements[Statements.Count - 1];

        public PSCommand AddCommand(string command)
        {
            Current.Add(new Command(command));
            return this;
        }

        public PSCommand AddParameter(string name, object value)
        {
            if (Current.Count == 0)
                throw new InvalidOperationException("A parameter needs a command.");
            Current[Current.Count - 1].Parameters.Add(new CommandParameter(name, value));
            return this;
        }

        public PSCommand AddScript(string script)
        {
            foreach (List<Command> statement in Shell.Parse(script))
            {
                AddStatement();
                Current.AddRange(statement);
            }
            return this;
        }

        public PSCommand AddStatement()
        {
            if (Current.Count > 0)
                Statements.Add(new List<Command>());
            return this;
        }

        public void Clear()
        {
            Statements.Clear();
            Statements.Add(new List<Command>());
        }
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
    }

    public class PSDataCollection<T> : Collection<T>
    {
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, object targetObject)
        {
            Exception = exception;
            TargetObject = targetObject;
        }

        public Exception Exception { get; }
        public object TargetObject { get; }

        public override string ToString() => Exception.Message;
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class CommandNotFoundException : RuntimeException
    {
        public CommandNotFoundException(string message) : base(message)
        {
        }
    }

    public class ParameterBindingException : RuntimeException
    {
        public ParameterBindingException(string message) : base(message)
        {
        }
    }

    /// <summary>An output object: its properties by name (a plain value has none).</summary>
    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
            Properties = new PSPropertyCollection(obj as IDictionary<string, object>);
        }

        public object BaseObject { get; }
        public PSPropertyCollection Properties { get; }

        /// <summary>A value's text, or the properties as PowerShell writes them: @{Name=value; ...}.</summary>
        public override string ToString()
        {
            return BaseObject is IDictionary<string, object> ? "@{" + string.Join("; ", Properties.Select(p => p.Name + "=" + Shell.Text(p.Value))) + "}" : Shell.Text(BaseObject);
        }
    }

    public class PSPropertyInfo
    {
        public PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
    }

    public class PSPropertyCollection : IEnumerable<PSPropertyInfo>
    {
        private readonly List<PSPropertyInfo> properties;

        internal PSPropertyCollection(IDictionary<string, object> values)
        {
            properties = values == null ? new List<PSPropertyInfo>() : values.Select(v => new PSPropertyInfo(v.Key, v.Value)).ToList();
        }

        /// <summary>The property of this name (any case), or null.</summary>
        public PSPropertyInfo this[string name] => properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<PSPropertyInfo> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public SecureString Password { get; }

        public NetworkCredential GetNetworkCredential() => new NetworkCredential(UserName, Password);
    }
}
