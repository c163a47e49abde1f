/*
 * Keeps one PLC input image and one output image, each with 200 channels per signal type, and
 * copies between them and caller arrays. UpdateDI and UpdateAI read from the input image into the
 * caller's arrays, and UpdateDO and UpdateAO write the caller's values into the output image. Each
 * copy stops at the shorter of the two lengths, so a short caller array leaves the remaining
 * channels as they were.
 */
using Torrozo.Core.RT.PLC;

namespace Torrozo.Triton160.RT.PLC
{
	public class CPLCBuffer : IDataBuffer<PLC_INPUT_DATA, PLC_OUTPUT_DATA>
	{
		private PLC_INPUT_DATA input;
		private PLC_OUTPUT_DATA output;

		/// <summary>
		/// 输入数据
		/// </summary>
		public PLC_INPUT_DATA Input
		{
			get { return input; }
			set { input = value; }
		}
		/// <summary>
		/// 输出数据
		/// </summary>
		public PLC_OUTPUT_DATA Output
		{
			get { return output; }
			set { output = value; }
		}
		public void UpdateDI(bool[] values)
		{
			for (int i = 0; i < input.DI.Length && i < values.Length; i++)
			{
				// Any nonzero byte reads as true, so a raw value of 2 counts as on.
				values[i] = input.DI[i] == 0 ? false : true;
			}
		}

		public void UpdateAI(float[] values)
		{
			for (int i = 0; i < input.AI.Length && i < values.Length; i++)
			{
				values[i] = input.AI[i];
			}
		}

		public void UpdateDO(bool[] values)
		{
			for (int i = 0; i < output.DO.Length && i < values.Length; i++)
			{
				// Booleans are stored as exactly 1 or 0.
				output.DO[i] = values[i] ? (byte)1 : (byte)0;
			}
		}

		public void UpdateAO(float[] values)
		{
			for (int i = 0; i < output.AO.Length && i < values.Length; i++)
			{
				output.AO[i] = values[i];
			}
		}

		public CPLCBuffer()
		{
			input = new PLC_INPUT_DATA();
			input.DI = new byte[200];
			input.AI = new float[200];
			output = new PLC_OUTPUT_DATA();
			output.DO = new byte[200];
			output.AO = new float[200];
		}
	}
}
