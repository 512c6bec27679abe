/*
 * A lazily created singleton exchanges UTF-8 text with a local process over UDP. start binds the
 * client to the loopback receive port, sets the send endpoint and launches a background thread
 * running readData. readData splits each packet on semicolons and acts only on commands containing
 * "REPO". The indx field remembers the last index handled, which decides between a version reply
 * and passing the packet to API.ProcessInput. SendData and OnDestroy rely on start having created
 * client.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.Text;
using ChatsRevenge.Patches;
using System;
using Newtonsoft.Json;

namespace ChatsRevenge.Utils
{
    public class pythonSocket
    {
        private static pythonSocket _instance;
        public static pythonSocket Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new pythonSocket();
                }
                return _instance;
            }
        }

        public static Plugin plugin { get; set; }

        UdpClient client;

        [SerializeField] string IP = "127.0.0.1"; // local
        [SerializeField] int rxPort = 7885; // port we receive on
        [SerializeField] int txPort = 7886; // port we send on

        IPEndPoint pythonHost;

        // create thread for reading UDP messages
        Thread readDataThread;
        /// <summary>
        /// -1 means nothing handled yet, so the first REPO packet always gets the version reply.
        /// </summary>
        int indx = -1;

        public static string currentCMD { get; set; } = "";

        // initialization
        private pythonSocket()
        {
        }

        //sends string to python through unity
        public void SendData(string message)
        {
            //encodes message into bytes
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(message);
                client.Send(data, data.Length, pythonHost);
            }
            catch (Exception err)
            {
                Plugin.Instance.log(err.ToString());
            }
        }

        public void start()
        {
            pythonHost = new IPEndPoint(IPAddress.Parse(IP), txPort);
            client = new UdpClient(new IPEndPoint(IPAddress.Loopback, rxPort));
            // IsBackground lets the process exit while this endless loop is still blocked in
            // Receive.
            readDataThread = new Thread(new ThreadStart(readData))
            {
                IsBackground = true
            };
            readDataThread.Start();
        }

        // this happens when the program ends
        public void OnDestroy()
        {
            client.Close();
        }

        // reads in data
        private void readData()
        {
            while (true)
            {
                try
                {
                    // parse UDP packet
                    IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = client.Receive(ref anyIP);

                    string text = Encoding.UTF8.GetString(data);
                    //index;command;streamer; input    
                    string[] parsedUDP = text.Split(';');
                    // A packet with fewer than four fields or a non-numeric index throws, and is
                    // logged and skipped.
                    int indx = int.Parse(parsedUDP[0]);
                    string command = parsedUDP[1];
                    string usr = parsedUDP[2];
                    string input = parsedUDP[3];

                    if (command.Contains("REPO"))
                    {
                        // && binds tighter than ||. With stored 5, index 0 gets a version reply
                        // and index 6 is processed; a repeated 6 is then ignored.
                        if (this.indx == -1 || this.indx != indx && indx == 0)
                        {
                            this.indx = indx;
                            SendData("REPO " + Plugin.Instance.version);
                        }
                        else if (indx != this.indx)
                        {
                            Plugin.Instance.log("received");
                            this.indx = indx;
                            // The whole raw packet, not just the input field, is stored and
                            // forwarded.
                            currentCMD = text;
                            API.ProcessInput(text);
                        }
                    }
                }
                catch (Exception err)
                {
                    Plugin.Instance.log(err.ToString());
                }
            }
        }

    }
}
