// Stand-in for Xamarin.Auth's accounts: the store is one file, accounts.json, in the stand-in
// device's data folder (see Phone.cs), kept in plain text where the real store encrypts it.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using AndroidStandIn;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        private static readonly object s_lock = new object();

        public static AccountStore Create()
        {
            return new AccountStore();
        }

        private static string StoreFile
        {
            get { return Path.Combine(Phone.DataDir, "accounts.json"); }
        }

        private static Dictionary<string, List<Account>> Read()
        {
            return File.Exists(StoreFile) ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(StoreFile)) : new Dictionary<string, List<Account>>();
        }

        private static List<Account> Change(string serviceId, Account account, bool keep)
        {
            lock (s_lock)
            {
                var services = Read();
                List<Account> accounts;
                if (!services.TryGetValue(serviceId, out accounts))
                {
                    services[serviceId] = accounts = new List<Account>();
                }
                if (account != null)
                {
                    accounts.RemoveAll(a => a.Username == account.Username);
                    if (keep)
                    {
                        accounts.Add(account);
                    }
                    File.WriteAllText(StoreFile, JsonSerializer.Serialize(services));
                }
                return accounts;
            }
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            return Change(serviceId, null, false);
        }

        public void Save(Account account, string serviceId)
        {
            Change(serviceId, account, true);
        }

        public void Delete(Account account, string serviceId)
        {
            Change(serviceId, account, false);
        }
    }
}
