/*
 * Holds one datastore's host name, name, free space and capacity, copied from its summary.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using VMWareClient.Vim25Api; 

namespace VMWareClient
{
    public class VMwareDatastore
    {
        public string m_host;
        public string m_name;
        public long m_freeSpace;
        public long m_capacity;    
    }
}
