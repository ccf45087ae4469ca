/*
 * Frames commands for a serial BLE adapter and decodes the packets it sends back. Each BLECommand
 * method builds a byte array with a four-byte header (11-bit payload length, class id, command id)
 * and a little-endian payload, and SendCommand writes that array to a SerialPort. Replies come
 * back through Parse, which is fed one received byte at a time. Parse collects bytes in rx until
 * the header's length is satisfied, then raises the public event that matches the packet's type,
 * class and command. Because rx carries state between calls, bytes must reach Parse in arrival
 * order from a single stream.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Bluegiga
{
    public class BGLib
    {
        public event BLE.Events.GAP.ScanResponseEventHandler BLEEventGAPScanResponse;
        public event BLE.Events.Connection.StatusEventHandler BLEEventConnectionStatus;
        public event BLE.Events.Connection.DisconnectedEventHandler BLEEventConnectionDisconnected;
        public event BLE.Events.ATTClient.GroupFoundEventHandler BLEEventATTClientGroupFound;
        public event BLE.Events.ATTClient.FindInformationFoundEventHandler BLEEventATTClientFindInformationFound;
        public event BLE.Events.ATTClient.ProcedureCompletedEventHandler BLEEventATTClientProcedureCompleted;
        public event BLE.Events.ATTClient.AttributeValueEventHandler BLEEventATTClientAttributeValue;
        public event BLE.Responses.Connection.GetRssiEventHandler BLEResponseConnectionGetRssi;
        public event BLE.Responses.System.GetConnectionsEventHandler BLEResponseSystemGetConnections;

        /// <summary>
        /// Bytes of the packet being assembled. It is emptied each time a complete packet is taken,
        /// so it holds at most one packet.
        /// </summary>
        private readonly List<byte> rx = new List<byte>();

        public void Parse(byte ch)
        {
            rx.Add(ch);
            // The Count < 4 test runs first so rx[0] and rx[1] are only read once the header is
            // complete. The payload length is the low 3 bits of byte 0 as the high part plus byte
            // 1. For example, 0x80 0x05 gives 5, so the method returns until 9 bytes are buffered.
            if (rx.Count < 4 || rx.Count < 4 + ((rx[0] & 0x07) << 8 | rx[1])) return;
            // The packet is copied out and rx is cleared so the next byte is treated as the start
            // of a new header.
            byte[] b = rx.ToArray();
            rx.Clear();
            // Reads a little-endian 16-bit value, low byte first. For example, bytes 0x20 0x01
            // give 0x0120, which is 288.
            ushort U16(int i) => (ushort)(b[i] | b[i + 1] << 8);
            // Reads a length-prefixed array: b[i] gives the count and the bytes follow it. Take
            // stops at the end of the packet if the count runs past it.
            byte[] Array8(int i) => b.Skip(i + 1).Take(b[i]).ToArray();
            // The dispatch key puts bit 7 of byte 0 (set for events, clear for responses) at bit
            // 15, the class id in the high byte and the command id in the low byte. For example,
            // an event of class 3, command 4 gives 0x8304, and a response of class 0, command 6
            // gives 0x0006. Keys not listed are dropped without any event.
            switch ((b[0] & 0x80) << 8 | b[2] << 8 | b[3])
            {
                case 0x0006: BLEResponseSystemGetConnections?.Invoke(this, new BLE.Responses.System.GetConnectionsEventArgs(b[4])); break;
                case 0x0301: BLEResponseConnectionGetRssi?.Invoke(this, new BLE.Responses.Connection.GetRssiEventArgs(b[4], (sbyte)b[5])); break;
                // Layout: connection, flags, 6-byte address at offsets 6 to 11, address type at
                // 12, then three little-endian words at 13, 15 and 17, and bonding at 19.
                case 0x8300: BLEEventConnectionStatus?.Invoke(this, new BLE.Events.Connection.StatusEventArgs(b[4], b[5], b.Skip(6).Take(6).ToArray(), b[12], U16(13), U16(15), U16(17), b[19])); break;
                case 0x8304: BLEEventConnectionDisconnected?.Invoke(this, new BLE.Events.Connection.DisconnectedEventArgs(b[4])); break;
                // Bytes 5 and 6 are skipped; the handle passed on comes from bytes 7 and 8.
                case 0x8401: BLEEventATTClientProcedureCompleted?.Invoke(this, new BLE.Events.ATTClient.ProcedureCompletedEventArgs(b[4], U16(7))); break;
                // Start handle at 5 and 6, end handle at 7 and 8, and the UUID length byte at 9.
                case 0x8402: BLEEventATTClientGroupFound?.Invoke(this, new BLE.Events.ATTClient.GroupFoundEventArgs(b[4], U16(5), U16(7), Array8(9))); break;
                case 0x8404: BLEEventATTClientFindInformationFound?.Invoke(this, new BLE.Events.ATTClient.FindInformationFoundEventArgs(b[4], U16(5), Array8(7))); break;
                // Handle at 5 and 6; byte 7 is skipped, and the value's length prefix is at 8.
                case 0x8405: BLEEventATTClientAttributeValue?.Invoke(this, new BLE.Events.ATTClient.AttributeValueEventArgs(b[4], U16(5), Array8(8))); break;
                // RSSI is reinterpreted as signed, so 0xC4 becomes -60. The address is at 6 to 11,
                // byte 13 is skipped, and the data length prefix is at 14.
                case 0x8600: BLEEventGAPScanResponse?.Invoke(this, new BLE.Events.GAP.ScanResponseEventArgs((sbyte)b[4], b[5], b.Skip(6).Take(6).ToArray(), b[12], Array8(14))); break;
            }
        }

        /// <summary>
        /// Writes the whole frame synchronously and always returns 0. Any reply arrives later
        /// through Parse and the events, not through this return value.
        /// </summary>
        public ushort SendCommand(SerialPort port, byte[] cmd)
        {
            port.Write(cmd, 0, cmd.Length);
            return 0;
        }

        /// <summary>
        /// Bit 7 of byte 0 stays clear, which marks the frame as a command. The length field holds
        /// 11 bits, so payloads must stay under 2048 bytes. For example, Command(3, 1, 5) gives 00
        /// 01 03 01 05.
        /// </summary>
        private static byte[] Command(byte classId, byte commandId, params byte[] payload)
        {
            return new byte[] { (byte)(payload.Length >> 8 & 0x07), (byte)payload.Length, classId, commandId }.Concat(payload).ToArray();
        }

        /// <summary>
        /// Low byte first. For example, 0x1234 gives 34 12.
        /// </summary>
        private static byte[] LE(ushort value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8) };
        }

        public byte[] BLECommandSystemReset(byte boot_in_dfu) { return Command(0, 0, boot_in_dfu); }
        public byte[] BLECommandSystemGetConnections() { return Command(0, 6); }
        public byte[] BLECommandConnectionDisconnect(byte connection) { return Command(3, 0, connection); }
        public byte[] BLECommandConnectionGetRssi(byte connection) { return Command(3, 1, connection); }

        /// <summary>
        /// Payload: connection, start, end, UUID length, then the UUID. With a 2-byte UUID that is
        /// 8 payload bytes and a 12-byte frame.
        /// </summary>
        public byte[] BLECommandATTClientReadByGroupType(byte connection, ushort start, ushort end, byte[] uuid)
        {
            return Command(4, 1, new[] { connection }.Concat(LE(start)).Concat(LE(end)).Concat(new[] { (byte)uuid.Length }).Concat(uuid).ToArray());
        }

        public byte[] BLECommandATTClientFindInformation(byte connection, ushort start, ushort end)
        {
            return Command(4, 3, new[] { connection }.Concat(LE(start)).Concat(LE(end)).ToArray());
        }

        public byte[] BLECommandATTClientReadByHandle(byte connection, ushort chrhandle)
        {
            return Command(4, 4, new[] { connection }.Concat(LE(chrhandle)).ToArray());
        }

        public byte[] BLECommandATTClientAttributeWrite(byte connection, ushort atthandle, byte[] data)
        {
            // The length byte is the low 8 bits of data.Length, so data should stay under 256
            // bytes.
            return Command(4, 5, new[] { connection }.Concat(LE(atthandle)).Concat(new[] { (byte)data.Length }).Concat(data).ToArray());
        }

        /// <summary>
        /// Same payload layout as BLECommandATTClientAttributeWrite; only the command id differs (6
        /// instead of 5).
        /// </summary>
        public byte[] BLECommandATTClientWriteCommand(byte connection, ushort atthandle, byte[] data)
        {
            return Command(4, 6, new[] { connection }.Concat(LE(atthandle)).Concat(new[] { (byte)data.Length }).Concat(data).ToArray());
        }

        public byte[] BLECommandGAPDiscover(byte mode) { return Command(6, 2, mode); }

        public byte[] BLECommandGAPConnectDirect(byte[] address, byte addr_type, ushort conn_interval_min, ushort conn_interval_max, ushort timeout, ushort latency)
        {
            // The address bytes are copied as given, followed by the type and four little-endian
            // words. A 6-byte address gives a 15-byte payload.
            return Command(6, 3, address.Concat(new[] { addr_type }).Concat(LE(conn_interval_min)).Concat(LE(conn_interval_max)).Concat(LE(timeout)).Concat(LE(latency)).ToArray());
        }

        public byte[] BLECommandGAPEndProcedure() { return Command(6, 4); }

        public byte[] BLECommandGAPSetScanParameters(ushort scan_interval, ushort scan_window, byte active)
        {
            // Two little-endian words and one byte make a fixed 5-byte payload.
            return Command(6, 7, LE(scan_interval).Concat(LE(scan_window)).Concat(new[] { active }).ToArray());
        }
    }
}

namespace Bluegiga.BLE.Events.GAP
{
    public delegate void ScanResponseEventHandler(object sender, ScanResponseEventArgs e);

    /// <summary>
    /// Filled by Parse for key 0x8600. The sender and data arrays are new arrays built by ToArray,
    /// not views of the receive buffer.
    /// </summary>
    public class ScanResponseEventArgs : EventArgs
    {
        public readonly sbyte rssi;
        public readonly byte packet_type;
        public readonly byte[] sender;
        public readonly byte address_type;
        public readonly byte[] data;

        public ScanResponseEventArgs(sbyte rssi, byte packet_type, byte[] sender, byte address_type, byte[] data)
        {
            this.rssi = rssi;
            this.packet_type = packet_type;
            this.sender = sender;
            this.address_type = address_type;
            this.data = data;
        }
    }
}

namespace Bluegiga.BLE.Events.Connection
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
    public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);

    /// <summary>
    /// Filled by Parse for key 0x8300 from a payload of at least 16 bytes.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly byte flags;
        public readonly byte[] address;
        public readonly byte address_type;
        public readonly ushort conn_interval;
        public readonly ushort timeout;
        public readonly ushort latency;
        public readonly byte bonding;

        public StatusEventArgs(byte connection, byte flags, byte[] address, byte address_type, ushort conn_interval, ushort timeout, ushort latency, byte bonding)
        {
            this.connection = connection;
            this.flags = flags;
            this.address = address;
            this.address_type = address_type;
            this.conn_interval = conn_interval;
            this.timeout = timeout;
            this.latency = latency;
            this.bonding = bonding;
        }
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public readonly byte connection;

        public DisconnectedEventArgs(byte connection)
        {
            this.connection = connection;
        }
    }
}

namespace Bluegiga.BLE.Events.ATTClient
{
    public delegate void ProcedureCompletedEventHandler(object sender, ProcedureCompletedEventArgs e);
    public delegate void GroupFoundEventHandler(object sender, GroupFoundEventArgs e);
    public delegate void FindInformationFoundEventHandler(object sender, FindInformationFoundEventArgs e);
    public delegate void AttributeValueEventHandler(object sender, AttributeValueEventArgs e);

    public class ProcedureCompletedEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort chrhandle;

        public ProcedureCompletedEventArgs(byte connection, ushort chrhandle)
        {
            this.connection = connection;
            this.chrhandle = chrhandle;
        }
    }

    public class GroupFoundEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort start;
        public readonly ushort end;
        public readonly byte[] uuid;

        public GroupFoundEventArgs(byte connection, ushort start, ushort end, byte[] uuid)
        {
            this.connection = connection;
            this.start = start;
            this.end = end;
            this.uuid = uuid;
        }
    }

    public class FindInformationFoundEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort chrhandle;
        public readonly byte[] uuid;

        public FindInformationFoundEventArgs(byte connection, ushort chrhandle, byte[] uuid)
        {
            this.connection = connection;
            this.chrhandle = chrhandle;
            this.uuid = uuid;
        }
    }

    public class AttributeValueEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort atthandle;
        public readonly byte[] value;

        public AttributeValueEventArgs(byte connection, ushort atthandle, byte[] value)
        {
            this.connection = connection;
            this.atthandle = atthandle;
            this.value = value;
        }
    }
}

namespace Bluegiga.BLE.Responses.Connection
{
    public delegate void GetRssiEventHandler(object sender, GetRssiEventArgs e);

    /// <summary>
    /// Filled by Parse for response key 0x0301, with the RSSI byte read as signed.
    /// </summary>
    public class GetRssiEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly sbyte rssi;

        public GetRssiEventArgs(byte connection, sbyte rssi)
        {
            this.connection = connection;
            this.rssi = rssi;
        }
    }
}

namespace Bluegiga.BLE.Responses.System
{
    public delegate void GetConnectionsEventHandler(object sender, GetConnectionsEventArgs e);

    public class GetConnectionsEventArgs : EventArgs
    {
        public readonly byte maxconn;

        public GetConnectionsEventArgs(byte maxconn)
        {
            this.maxconn = maxconn;
        }
    }
}
