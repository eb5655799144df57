/*
 * Native bindings into NintendoSDKPlugin for vibration files. Parse reads a byte buffer of
 * fileSize bytes and fills an info struct and a parser context. RetrieveValue then reads the value
 * at a given position from that same context.
 */
using nn.hid;
using System.Runtime.InteropServices;

namespace nn.hid
{
	public static class VibrationFile
	{
		[DllImport("NintendoSDKPlugin", EntryPoint = "nn_hid_ParseVibrationFile", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern Result Parse(ref VibrationFileInfo pOutInfo, ref VibrationFileParserContext pOutContext, byte[] address, int fileSize);

		[DllImport("NintendoSDKPlugin", EntryPoint = "nn_hid_RetrieveVibrationValue", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void RetrieveValue(ref VibrationValue pOutValue, int position, ref VibrationFileParserContext pContext);

		public static readonly ErrorRange ResultInvalid = new ErrorRange(202, 140, 150);
	}
}
