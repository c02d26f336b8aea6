// Plain stand-in for the Jet engine's DAO (Microsoft Access). The Jet engine does not run on this
// machine, so creating an Access database is refused; the library's Access code stays compiled
// and joined. Only the members the library calls are here.
using System;

namespace dao
{
    public class DBEngine
    {
        public Database CreateDatabase(string Name, string Locale)
        {
            throw new NotSupportedException("The Jet engine (DAO) is not available: cannot create '" + Name + "'.");
        }
    }

    public class Database
    {
        public void Close()
        {
        }
    }
}
