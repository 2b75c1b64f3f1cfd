/*
 * Queries a STUN server given as host and port arguments over a fresh UDP socket and prints the
 * detected NAT type with the public and local endpoints. The same three values are also copied to
 * the clipboard, joined by "----".
 */
using System;
using System.Linq;
using LumiSoft.Net.STUN.Client;
using System.Net;
using System.Net.Sockets;

namespace STUN_Client_console
{
    class Program
    {
        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                if (args.Length < 2)
                {
                    Console.Write("args count is less than 2!");
                    return;
                }

                string stunServer = args[0];

                if (string.IsNullOrEmpty(stunServer))
                {
                    Console.Write("Please specify STUN server !");
                    return;
                }

                // int.Parse throws on non-numeric text, which the catch below reports. The range
                // check admits only 1 to 65535.
                int port = int.Parse(args[1]);
                if (port <= 0 || port >= 65536){
                    Console.Write("invalid port!");
                    return;
                }
               

                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Port 0 lets the OS choose a free local port, and the query runs on this socket,
                // so LocalEndPoint below is the address it used.
                s.Bind(new IPEndPoint(IPAddress.Any, 0));

                STUN_Result result = STUN_Client.Query(stunServer, port, s);
                string natType = result.NetType.ToString();
                string localEndPoint = s.LocalEndPoint.ToString();
                string publicEndPoint = "";

                // When UDP is blocked, the public endpoint is not read and stays empty.
                if (result.NetType != STUN_NetType.UdpBlocked)
                {
                    publicEndPoint = result.PublicEndPoint.ToString();
                }

                Console.Write("NAT type: " + natType + " public address: " + (publicEndPoint) + " local address: " + (localEndPoint));

                // to clipboard 
                string delim = "----";
                // Clipboard access needs the STA apartment set on Main.
                System.Windows.Forms.Clipboard.SetText(natType + delim + publicEndPoint + delim + localEndPoint);
            }
            catch(Exception ex)
            {
                Console.Write("Error: " + ex.ToString());
            }
            


        }
    }
}
