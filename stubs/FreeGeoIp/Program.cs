// Stand-in for the freegeoip.net XML service, reached as a proxy: answers every request with the
// caller's address as the connection shows it, and the location of the row of a CSV table (a network
// in CIDR form, country, region, city, latitude, longitude) whose network holds that address.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FreeGeoIp
{
    public static class Program
    {
        static readonly string[] Elements = { "CountryName", "RegionName", "City", "Latitude", "Longitude" };

        /// <summary>
        /// Arguments: the port (8085 unless given) and the table's path (geoip.csv beside the program).
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            Start(port, args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "geoip.csv"));
            Console.WriteLine("location service on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener Start(int port, string table)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = Serve(listener, table);
            return listener;
        }

        static async Task Serve(TcpListener listener, string table)
        {
            while (true)
            {
                using (TcpClient client = await listener.AcceptTcpClientAsync())
                using (NetworkStream stream = client.GetStream())
                {
                    var request = new StreamReader(stream);
                    while (!string.IsNullOrEmpty(await request.ReadLineAsync()))
                    {
                    }

                    IPAddress caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    string[] row = File.ReadLines(table).Skip(1).Select(l => l.Split(','))
                        .FirstOrDefault(r => IPNetwork.Parse(r[0]).Contains(caller)) ?? new string[6];
                    var response = new XElement("Response", new XElement("Ip", caller), Elements.Select((e, i) => new XElement(e, row[i + 1])));
                    byte[] body = Encoding.UTF8.GetBytes(response.ToString());
                    string head = "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(head).Concat(body).ToArray());
                }
            }
        }
    }
}
