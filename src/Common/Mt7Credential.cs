/*
 * Keeps a user name and password from the constructor and returns them unchanged, since nothing in
 * the class reassigns them.
 */
namespace TicketVerification.Common
{
    public class Mt7Credential
    {
        string m_userName;
        string m_userPassword;

        public Mt7Credential(string user, string password)
        {
            m_userName = user;
            m_userPassword = password;
        }

        public string getUser()
        {
            return m_userName;
        }

        /// <summary>
        /// Returns the constructor's password argument under the secret-key name.
        /// </summary>
        public string getSecretKey()
        {
            return m_userPassword;
        }
    }
}
