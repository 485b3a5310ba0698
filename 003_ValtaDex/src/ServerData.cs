/*
 * Holds connection settings as settable strings: server, organization, scope type, user and Office
 * 365 account.
 */
#pragma warning disable
using System.Security.Authentication;

namespace ValtaDex
{
    public class ServerData
    {
        public string ExchangeServer { get; set; }
        public string OrganizationName { get; set; }
        public string ScopeType { get; set; }
        public string UserName { get; set; }
        public string Office365Account { get; set; }
    }
}
