// Stand-in for the game's lobby and room server, written for these scripts: plain UDP, one room.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Google.Protobuf;

namespace GameServer
{
    class Member
    {
        public uint Id;
        public IPEndPoint EndPoint;
        public PlayerInitInfo Last;
    }

    static class Program
    {
        static UdpClient udp;
        static string address;
        static int port;
        static Dictionary<IPEndPoint, Member> room = new Dictionary<IPEndPoint, Member>();
        static uint lastId;

        static void Main(string[] args)
        {
            address = args.Length > 0 ? args[0] : "127.0.0.1";
            port = args.Length > 1 ? int.Parse(args[1]) : 10086;
            int roundSeconds = args.Length > 2 ? int.Parse(args[2]) : 0;
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
            udp.Client.ReceiveTimeout = 100;
            Console.WriteLine("Listening on " + address + ":" + port + ", round " + roundSeconds + " s");
            DateTime closeAt = DateTime.MaxValue;
            while (true)
            {
                if (DateTime.UtcNow >= closeAt)
                {
                    Console.WriteLine("RoomClose to " + room.Count);
                    foreach (Member m in room.Values)
                    {
                        Send(m.EndPoint, MsgTag.RoomClose, null);
                    }
                    room.Clear();
                    lastId = 0;
                    closeAt = DateTime.MaxValue;
                }
                IPEndPoint from = null;
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                int i = 0;
                while (i + 3 <= data.Length)
                {
                    int len = data[i] << 8 | data[i + 1];
                    if (i + 3 + len > data.Length)
                    {
                        break;
                    }
                    try
                    {
                        Handle(from, data[i + 2], data, i + 3, len);
                    }
                    catch (InvalidProtocolBufferException e)
                    {
                        Console.WriteLine(from + " bad body for tag " + data[i + 2] + ": " + e.Message);
                    }
                    i += 3 + len;
                }
                if (roundSeconds > 0 && room.Count > 0 && closeAt == DateTime.MaxValue)
                {
                    closeAt = DateTime.UtcNow.AddSeconds(roundSeconds);
                }
            }
        }

        static void Handle(IPEndPoint from, int tag, byte[] data, int offset, int len)
        {
            Member member;
            room.TryGetValue(from, out member);
            switch (tag)
            {
                case MsgTag.Auth:
                    Auth auth = Auth.Parser.ParseFrom(data, offset, len);
                    string sign = Common.Md5Hex(auth.Udid + auth.GameId + auth.GameVersion + auth.Microtimestamp + Common.MD5_EX);
                    if (sign != auth.Signature)
                    {
                        Console.WriteLine(from + " Auth refused, bad signature: " + auth);
                        return;
                    }
                    Console.WriteLine(from + " Auth " + auth);
                    SendServers(from);
                    break;
                case MsgTag.ServersReq:
                    Console.WriteLine(from + " ServersReq");
                    SendServers(from);
                    break;
                case MsgTag.Timestamp:
                    Timestamp time = Timestamp.Parser.ParseFrom(data, offset, len);
                    Console.WriteLine(from + " Timestamp " + time);
                    time.ServerMs = Common.Timestamp;
                    Send(from, MsgTag.Timestamp, time);
                    break;
                case MsgTag.PlayerInitInfo:
                    PlayerInitInfo info = PlayerInitInfo.Parser.ParseFrom(data, offset, len);
                    if (member == null)
                    {
                        member = Join(from);
                    }
                    info.Player = member.Id;
                    member.Last = info;
                    Console.WriteLine(from + " PlayerInitInfo " + info);
                    Relay(member, tag, info);
                    break;
                case MsgTag.PlayerPos:
                    PlayerPos pos = PlayerPos.Parser.ParseFrom(data, offset, len);
                    if (member != null)
                    {
                        pos.Player = member.Id;
                        Relay(member, tag, pos);
                    }
                    Console.WriteLine(from + " PlayerPos " + pos);
                    break;
                default:
                    Console.WriteLine(from + " tag " + tag + ", " + len + " bytes, ignored");
                    break;
            }
        }

        static Member Join(IPEndPoint from)
        {
            Member member = new Member();
            member.Id = ++lastId;
            member.EndPoint = from;
            Role role = new Role();
            role.Id = member.Id;
            role.PlayerId = member.Id;
            JoinSuccess join = new JoinSuccess();
            join.Id = member.Id;
            join.Room = new Room();
            foreach (Member m in room.Values)
            {
                Role other = new Role();
                other.Id = m.Id;
                other.PlayerId = m.Id;
                join.Room.Roles.Add(other);
            }
            join.Room.Roles.Add(role);
            Send(from, MsgTag.JoinSuccess, join);
            Send(from, MsgTag.RoomStart, null);
            RoleChange change = new RoleChange();
            change.Role = role;
            foreach (Member m in room.Values)
            {
                if (m.Last != null)
                {
                    Send(from, MsgTag.PlayerInitInfo, m.Last);
                }
                Send(m.EndPoint, MsgTag.RoleChange, change);
            }
            room.Add(from, member);
            Console.WriteLine(from + " joined as " + member.Id);
            return member;
        }

        static void Relay(Member sender, int tag, IMessage message)
        {
            foreach (Member m in room.Values)
            {
                if (m != sender)
                {
                    Send(m.EndPoint, tag, message);
                }
            }
        }

        static void SendServers(IPEndPoint to)
        {
            Servers.Types.Server server = new Servers.Types.Server();
            server.Name = "room";
            server.Ip = address;
            server.Port = (uint)port;
            server.Type = Servers.Types.Server.Types.ServerType.Kcp;
            server.Visible = true;
            Servers servers = new Servers();
            servers.Servers_.Add(server);
            Send(to, MsgTag.Servers, servers);
        }

        static void Send(IPEndPoint to, int tag, IMessage message)
        {
            byte[] body = message == null ? new byte[0] : message.ToByteArray();
            byte[] frame = new byte[body.Length + 3];
            frame[0] = (byte)(body.Length >> 8);
            frame[1] = (byte)body.Length;
            frame[2] = (byte)tag;
            Buffer.BlockCopy(body, 0, frame, 3, body.Length);
            udp.Send(frame, frame.Length, to);
        }
    }
}
