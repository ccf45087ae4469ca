using System;
using System.Collections.Generic;
using System.Linq;
using Bluegiga;
using Xunit;

namespace Ixviro.Tests
{
    public class BGLibTests
    {
        private static byte[] Hex(string s) => s.Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();

        [Fact]
        public void CommandsHaveHeaderAndLittleEndianPayload()
        {
            var bg = new BGLib();
            var cases = new (byte[] actual, string expected)[]
            {
                (bg.BLECommandSystemReset(0), "00 01 00 00 00"),
                (bg.BLECommandSystemGetConnections(), "00 00 00 06"),
                (bg.BLECommandGAPSetScanParameters(200, 200, 1), "00 05 06 07 C8 00 C8 00 01"),
                (bg.BLECommandGAPDiscover(1), "00 01 06 02 01"),
                (bg.BLECommandGAPEndProcedure(), "00 00 06 04"),
                (bg.BLECommandGAPConnectDirect(Hex("01 02 03 04 05 06"), 1, 16, 64, 100, 0), "00 0F 06 03 01 02 03 04 05 06 01 10 00 40 00 64 00 00 00"),
                (bg.BLECommandConnectionDisconnect(2), "00 01 03 00 02"),
                (bg.BLECommandConnectionGetRssi(1), "00 01 03 01 01"),
                (bg.BLECommandATTClientReadByGroupType(0, 0x0001, 0xFFFF, Hex("00 28")), "00 08 04 01 00 01 00 FF FF 02 00 28"),
                (bg.BLECommandATTClientFindInformation(1, 0x0010, 0x011F), "00 05 04 03 01 10 00 1F 01"),
                (bg.BLECommandATTClientReadByHandle(1, 0x0123), "00 03 04 04 01 23 01"),
                (bg.BLECommandATTClientAttributeWrite(1, 0x0012, Hex("01 00")), "00 06 04 05 01 12 00 02 01 00"),
                (bg.BLECommandATTClientWriteCommand(0, 0x0025, Hex("4F 55 54 31 0D")), "00 09 04 06 00 25 00 05 4F 55 54 31 0D"),
            };
            foreach (var c in cases)
                Assert.Equal(c.expected, BitConverter.ToString(c.actual).Replace('-', ' '));
        }

        [Fact]
        public void ParseRaisesEventsAndResponsesWithFields()
        {
            var bg = new BGLib();
            var got = new List<string>();
            bg.BLEResponseSystemGetConnections += (s, e) => got.Add($"conns {e.maxconn}");
            bg.BLEResponseConnectionGetRssi += (s, e) => got.Add($"rssi {e.connection} {e.rssi}");
            bg.BLEEventConnectionStatus += (s, e) => got.Add($"status {e.connection} {e.flags} {BitConverter.ToString(e.address)} {e.address_type} {e.conn_interval} {e.timeout} {e.latency} {e.bonding}");
            bg.BLEEventConnectionDisconnected += (s, e) => got.Add($"disc {e.connection}");
            bg.BLEEventATTClientProcedureCompleted += (s, e) => got.Add($"done {e.connection} {e.chrhandle}");
            bg.BLEEventATTClientGroupFound += (s, e) => got.Add($"group {e.connection} {e.start} {e.end} {BitConverter.ToString(e.uuid)}");
            bg.BLEEventATTClientFindInformationFound += (s, e) => got.Add($"info {e.connection} {e.chrhandle} {BitConverter.ToString(e.uuid)}");
            bg.BLEEventATTClientAttributeValue += (s, e) => got.Add($"value {e.connection} {e.atthandle} {BitConverter.ToString(e.value)}");
            bg.BLEEventGAPScanResponse += (s, e) => got.Add($"scan {e.rssi} {e.packet_type} {BitConverter.ToString(e.sender)} {e.address_type} {BitConverter.ToString(e.data)}");

            var stream = Hex("00 01 00 06 08 " +
                             "00 02 03 01 01 C4 " +
                             "80 10 03 00 01 05 11 22 33 44 55 66 00 28 00 64 00 02 00 FF " +
                             "80 03 03 04 01 13 02 " +
                             "80 05 04 01 01 00 00 34 12 " +
                             "80 08 04 02 01 01 00 0B 00 02 0A 18 " +
                             "80 06 04 04 01 0C 00 02 19 2A " +
                             "80 07 04 05 01 10 00 01 02 AB CD " +
                             "80 0E 06 00 C0 04 11 22 33 44 55 66 00 FF 03 02 01 06");
            foreach (var b in stream.Take(stream.Length - 1)) bg.Parse(b);
            Assert.Equal(8, got.Count);
            bg.Parse(stream.Last());

            Assert.Equal(new[]
            {
                "conns 8",
                "rssi 1 -60",
                "status 1 5 11-22-33-44-55-66 0 40 100 2 255",
                "disc 1",
                "done 1 4660",
                "group 1 1 11 0A-18",
                "info 1 12 19-2A",
                "value 1 16 AB-CD",
                "scan -64 4 11-22-33-44-55-66 0 02-01-06",
            }, got);
        }
    }
}
