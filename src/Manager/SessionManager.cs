/*
 * Reads and writes the logged-in user's session values under one PersistentStorage key each.
 * SessionDetail and Email can be read back here, while CompanyID and CompanyName are only written.
 */
namespace belvaLio.Manager
{
    /// <summary>
    /// The logged-in session, kept in PersistentStorage so that App.ClearMemory wipes it.
    /// </summary>
    public static class SessionManager
    {
        public static string getSessionDetail()
        {
            return PersistentStorage.Load("SessionDetail");
        }

        /// <summary>
        /// The session string is stored exactly as given; nothing here parses or checks it.
        /// </summary>
        public static void setSessionDetail(string session)
        {
            PersistentStorage.Save("SessionDetail", session);
        }

        public static string getEmail()
        {
            return PersistentStorage.Load("Email");
        }

        public static void setEmail(string email)
        {
            PersistentStorage.Save("Email", email);
        }

        public static void setCompanyID(string companyID)
        {
            PersistentStorage.Save("CompanyID", companyID);
        }

        public static void setCompanyName(string companyName)
        {
            PersistentStorage.Save("CompanyName", companyName);
        }
    }
}
