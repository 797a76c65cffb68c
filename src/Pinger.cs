/*
 * Holds region host names and a Ping helper that resolves a host name and returns the round-trip
 * time in milliseconds.
 */
using System.Net;
using System.Net.NetworkInformation;
using UnityEngine;

public class Pinger : MonoBehaviour
{
    public string host;

    public string euHost = "eu1-mm.unet.unity3d.com";
    public string usHost = "us1-mm.unet.unity3d.com";
    public string apHost = "ap1-mm.unet.unity3d.com";

    [ContextMenu("asd")]
    void Start()
    {
    }

    [ContextMenu("socket")]
    public void PingSocket()
    {
    }

    public int Ping(string ipAddress)
    {
        var pingSender = new System.Net.NetworkInformation.Ping();
        IPAddress[] Addresses = Dns.GetHostAddresses(ipAddress);
        PingReply reply = null;
        // Every resolved address is pinged in turn, but only the last reply is kept and returned.
        foreach (IPAddress Address in Addresses)
        {
            reply = pingSender.Send(Address);
        }
        return (int)reply.RoundtripTime;
    }
}
