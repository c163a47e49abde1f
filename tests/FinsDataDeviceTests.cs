using FinsPlc;
using Torrozo.Core.RT.PLC;
using Torrozo.Triton160.RT.PLC;
using Xunit;

namespace Triton160.Tests
{
    public class FinsDataDeviceTests
    {
        [Fact]
        public void WritesOutputsAndReadsInputsOverFinsAndARejectedReadOrAShortWriteFails()
        {
            // FinsDataDevice's port is fixed at 9600.
            var plc = new FinsPlcServer(9600);
            plc.Start();
            try
            {
                // DO and DI name the same WR bits, AO and AI the same DM words.
                var dev = new FinsDataDevice("127.0.0.1", 20, 160, BlockType.WR, 20, 160, BlockType.WR,
                    1000, 150, BlockType.D, 1000, 150, BlockType.D);
                Assert.True(dev.Open());
                var output = new PLC_OUTPUT_DATA { DO = new byte[200], AO = new float[200] };
                output.DO[3] = 1;
                output.DO[159] = 1;
                output.AO[1] = 12.5f;
                output.AO[149] = -0.1f;
                Assert.True(dev.Write(output));

                // Omron layout: W20 bit 3, W29 bit 15; a REAL keeps its low word at the lower address.
                Assert.Equal(0x0008, plc[0x31, 20]);
                Assert.Equal(0x8000, plc[0x31, 29]);
                Assert.Equal(0x4148, plc[0x82, 1003]);
                Assert.Equal(0, plc[0x82, 1002]);

                var input = (PLC_INPUT_DATA)dev.Read<PLC_INPUT_DATA>();
                Assert.Equal(new byte[] { 0, 0, 0, 1, 0 }, new[] { input.DI[0], input.DI[1], input.DI[2], input.DI[3], input.DI[4] });
                Assert.Equal(1, input.DI[159]);
                Assert.Equal(12.5f, input.AI[1]);
                Assert.Equal(-0.1f, input.AI[149]);
                Assert.True(dev.IsOpen("local"));

                // Fewer AO values than the AO length: nothing is written.
                Assert.False(dev.Write(new PLC_OUTPUT_DATA { DO = new byte[200], AO = new float[10] }));

                // The PLC answers an unknown area with end code 1101: the read gives nothing, the device reports closed.
                var bad = new FinsDataDevice("127.0.0.1", 20, 160, (BlockType)0x01, 0, 0, BlockType.WR,
                    1000, 150, BlockType.D, 1000, 0, BlockType.D);
                Assert.True(bad.Open());
                Assert.Null(bad.Read<PLC_INPUT_DATA>());
                Assert.False(bad.IsOpen("local"));
                dev.Close();
            }
            finally
            {
                plc.Stop();
            }
        }
    }
}
