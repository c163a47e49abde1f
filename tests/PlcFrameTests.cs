/*
 * Checks CPLCBuffer's copies between bool or float arrays and the byte and float PLC frames, and
 * Converter's struct serialization. Copies run only over the shorter array. Inputs read any
 * nonzero byte as true, and outputs are written as 1 or 0. The 1000-byte output frame reads back
 * as an input frame with the same values.
 */
using Torrozo.Core.RT.PLC;
using Torrozo.Triton160.RT.PLC;
using Xunit;

namespace Triton160.Tests
{
    public class PlcFrameTests
    {
        [Fact]
        public void BufferReadsAnyNonZeroByteAsTrueAndStopsAtTheShorterArray()
        {
            var buffer = new CPLCBuffer();
            buffer.Input.DI[0] = 7;
            buffer.Input.DI[2] = 1;
            buffer.Input.AI[1] = 1.5f;

            var di = new bool[3];
            buffer.UpdateDI(di);
            Assert.Equal(new[] { true, false, true }, di);

            var ai = new float[300];
            buffer.UpdateAI(ai);
            Assert.Equal(1.5f, ai[1]);
        }

        [Fact]
        public void BufferWritesOutputsAsOneOrZeroAndStopsAtTheShorterArray()
        {
            var buffer = new CPLCBuffer();
            buffer.UpdateDO(new[] { true, false, true });
            // Only three values are given, so DO[3] stays 0.
            Assert.Equal(new byte[] { 1, 0, 1, 0 }, new[] { buffer.Output.DO[0], buffer.Output.DO[1], buffer.Output.DO[2], buffer.Output.DO[3] });

            var ao = new float[250];
            ao[199] = 3f;
            buffer.UpdateAO(ao);
            Assert.Equal(3f, buffer.Output.AO[199]);
            // 250 source values are cut to the frame's 200.
            Assert.Equal(200, buffer.Output.AO.Length);
        }

        [Fact]
        public void OutputFrameIsThousandBytesAndRoundTrips()
        {
            var buffer = new CPLCBuffer();
            buffer.Output.DO[5] = 1;
            buffer.Output.AO[10] = 12.25f;

            byte[] bytes = Converter.StructToBytes(buffer.Output);
            // The 200 floats take 800 bytes, which leaves 200 bytes for the digital part.
            Assert.Equal(1000, bytes.Length);
            Assert.Equal(1, bytes[5]);

            // The input frame shares the output frame's layout, so DO[5] reads back as DI[5] and
            // AO[10] as AI[10].
            var back = (PLC_INPUT_DATA)Converter.BytesToStruct(bytes, typeof(PLC_INPUT_DATA));
            Assert.Equal(1, back.DI[5]);
            Assert.Equal(12.25f, back.AI[10]);
        }
    }
}
