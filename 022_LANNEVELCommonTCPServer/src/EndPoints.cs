/*
 * A typed list of EndPoint entries built on RemoteCollection; the indexer casts stored items back
 * to EndPoint.
 */
using LANNEVEL.Common.Collections;

namespace LANNEVEL.Common.TcpServer
{
    public class EndPoints : RemoteCollection
    {
        public EndPoints()
        {
        }

        new public EndPoint this[int index]
        {
            get { return (EndPoint) base[index]; }
            set { base[index] = value; }
        }

        public void Add(string address, int port, bool ssl)
        {
            // Appends a new entry built from its three parts without checking the address.
            EndPoint e = new EndPoint();
            e.IPAddress = address;
            e.Port = port;
            e.Ssl = ssl;
            base.Add(e);
        }

    }
}
