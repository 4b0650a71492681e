/*
 * Plain holder that pairs a database name with its server name. The view model fills both from an
 * ini file, and they are typed as object.
 */
namespace pu_PrijsUpdater
{
    public class Database
    {
        private object _Name;
        public object Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
            }
        }

        private object _Server;
        public object Server
        {
            get
            {
                return _Server;
            }

            set
            {
                _Server = value;
            }
        }
    }
}
