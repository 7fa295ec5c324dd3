/*
 * Binds a UDP client to the given port and blocks on Receive for each datagram, keeping the last
 * payload for the caller to fetch.
 */
using System.Net;
using System.Net.Sockets;

namespace UDPRaceResultScraper;

internal class UdpDataGrammFromLocalReceiver
{
    private readonly UdpClient udpClient;
    private IPEndPoint senderIpAndPortToReceiveFrom = new(IPAddress.Loopback, 0);
    private byte[] lastDataGrammData;

    internal UdpDataGrammFromLocalReceiver(int port)
    {
        udpClient = new UdpClient(port);
    }

    internal bool WaitForNextDataGrammAndCheckThatNotNull()
    {
        // Receive replaces the endpoint with the sender's address, and its buffer is stored before
        // the null check.
        return (lastDataGrammData = udpClient.Receive(ref senderIpAndPortToReceiveFrom)) != null;
    }

    internal byte[] GetLastUdpDataGrammDataBytes()
    {
        return lastDataGrammData;
    }

    public void Close()
    {
        udpClient.Close();
    }
}
