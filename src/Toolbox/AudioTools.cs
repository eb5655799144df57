using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Assertions;

namespace Toolbox
{
	/// <summary>
	/// Audio tools, see Malkov Chain for an example of realtime procedural music.
	/// </summary>
	public class AudioTools
	{
		/// <summary>
		/// Convert a TRS audio array to an audio clip.
		/// This is especially handy for WebGL builds since AudioSource.PlayOneShot will hang for a few seconds.
		/// </summary>
		/// <returns>The audio clip.</returns>
		/// <param name="data">The audio data.</param>
		/// <param name="frequency">Frequency (i.e. 44100).</param>
		/// <param name="lengthSamples">Length, in samples,.</param>
		public static AudioClip ArrayToAudioClip(float[,] data, int frequency, string name, bool saveableAsset)
		{
			// The array is indexed [sample frame, channel], so dimension 0 is the clip length and
			// dimension 1 the channel count.
			var lengthSamples = data.GetLength(0);
			var channels = data.GetLength(1);

			var audioClip = AudioClip.Create(name, lengthSamples, channels, frequency, false);
			// Clips made only for playback are kept out of saved scenes and builds.
			if (!saveableAsset)
				audioClip.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

			var samples = new float[audioClip.samples * channels];

			// Unity expects interleaved samples: for stereo the buffer is L0, R0, L1, R1 and so
			// on.
			var index = 0;
			for (var i = 0; i < data.GetLength(0); i++)
				for (var j = 0; j < channels; j++)
				{
					samples[index] = data[i, j];
					index++;
				}

			audioClip.SetData(samples, 0);

			return audioClip;
		}

		/// <summary>
		/// Converts a TRS array to WAV.
		/// </summary>
		/// <param name="audioData">TRS audio data.</param>
		/// <param name="sampleRate">Frequency (i.e. 44100).</param>
		/// <param name="writer">Binary writer for the destination file/stream.</param>
		public static void ArrayToWav(float[,] audioData, int sampleRate, BinaryWriter writer)
		{
			// Header fields go out in the fixed WAV order. The 2-byte fields need their (ushort)
			// casts, since Write(int) emits 4 bytes and would shift every later field. Tags are
			// written as byte arrays, which carry no length prefix, unlike Write(string).
			int channels = audioData.GetLength(1);
			int samples = audioData.GetLength(0);
			int totalSamples = channels * samples;

			// The RIFF size leaves out the 8 bytes of the "RIFF" tag and this field. With a
			// 44-byte header, 1000 stereo frames give 4000 data bytes and 4036 here.
			var chunkSize = samples * channels * 2 + 44 - 8;
			var audioFormat = 1; // Hardcode for PCM, which appears to be the only format Unity can import.
			var bitsPerSample = 16; // .NET interop only supports 16-bit audio data types
			var subchunkSize = 16;
			// Bytes per frame and per second: stereo 16-bit at 44100 Hz gives 4 and 176400.
			var blockAlign = channels * bitsPerSample / 8;
			var byteRate = sampleRate * blockAlign;

			// "RIFF"
			writer.Write(Encoding.ASCII.GetBytes("RIFF"));

			// Chunk size
			writer.Write(chunkSize);

			// "WAVE"
			writer.Write(Encoding.ASCII.GetBytes("WAVE"));

			// Marker ("fmt ")
			writer.Write(Encoding.ASCII.GetBytes("fmt "));

			// Subchunk size
			writer.Write(subchunkSize);

			// Audio format
			writer.Write((ushort) audioFormat);

			// Number of channels
			writer.Write((ushort) channels);

			// Sample rate
			writer.Write(sampleRate);

			// Byte rate
			writer.Write(byteRate);

			// Block align
			writer.Write((ushort) blockAlign);

			// Bits per sample
			writer.Write((ushort) bitsPerSample);

			// Data marker ("data")
			writer.Write(Encoding.ASCII.GetBytes("data"));

			// Subchunk size
			writer.Write(samples * channels * 2);

			// Audio data
			var intData = new short[totalSamples];
			var bytesData = new byte[totalSamples * 2];
			var index = 0;

			for (var i = 0; i < samples; i++)
			{
				for (var j = 0; j < channels; j++)
				{
					// Samples are scaled by 32767 so 1.0 maps to the largest short, and they stay
					// interleaved as in the clip buffer.
					intData[index] = (short) (audioData[i, j] * 32767.0f);
					var byteMemory = new byte[2];
					byteMemory = System.BitConverter.GetBytes(intData[index]);
					byteMemory.CopyTo(bytesData, index * 2);
					index++;
				}
			} 

			writer.Write(bytesData, 0, bytesData.Length);
		}

		/// <summary>
		/// Converts an audio clip to a TRS array.
		/// </summary>
		/// <param name="audioClip">Audio clip.</param>
		public static float[,] AudioClipToArray(AudioClip audioClip)
		{
			int channels = audioClip.channels;
			var audioData = new float[audioClip.samples, channels];
			var samples = new float[audioClip.samples * channels];
			// On failure this logs and returns null, so callers must check the result.
			if (!audioClip.GetData(samples, 0))
			{
				Debug.LogWarning("GetData failed!");
				return null;
			}

			var index = 0;
			for (var i = 0; i < audioData.GetLength(0); i++)
				for (var j = 0; j < channels; j++)
				{
					audioData[i,j] = samples[index];
					index++;
				}

			return audioData;
		}

		/// <summary>
		/// Converts an audio clip to WAV.
		/// </summary>
		/// <param name="clip">The audio clip.</param>
		/// <param name="writer">A BinaryWriter working on the output we want.</param>
		public static void AudioClipToWav(AudioClip clip, BinaryWriter writer)
		{
			// Writes the same 44-byte header as ArrayToWav, taking rate, channels and length from
			// the clip.
			var frequency = clip.frequency;
			int channels = clip.channels;
			int samples = clip.samples;

			var chunkSize = samples * channels * 2 + 44 - 8;
			var audioFormat = 1; // Hardcode for PCM, which appears to be the only format Unity can import.
			var bitsPerSample = 16; // .NET interop only supports 16-bit audio data types
			var subchunkSize = 16;
			var blockAlign = channels * bitsPerSample / 8;
			var byteRate = frequency * blockAlign;

			// "RIFF"
			writer.Write(Encoding.ASCII.GetBytes("RIFF"));

			// Chunk size
			writer.Write(chunkSize);

			// "WAVE"
			writer.Write(Encoding.ASCII.GetBytes("WAVE"));

			// Marker ("fmt ")
			writer.Write(Encoding.ASCII.GetBytes("fmt "));

			// Subchunk size
			writer.Write(subchunkSize);

			// Audio format
			writer.Write((ushort) audioFormat);

			// Number of channels
			writer.Write((ushort) channels);

			// Sample rate
			writer.Write(frequency);

			// Byte rate
			writer.Write(byteRate);

			// Block align
			writer.Write((ushort) blockAlign);

			// Bits per sample
			writer.Write((ushort) bitsPerSample);

			// Data marker ("data")
			writer.Write(Encoding.ASCII.GetBytes("data"));

			// Subchunk size
			writer.Write(samples * channels * 2);

			// Audio data
			var intData = new short[clip.samples * clip.channels];
			var bytesData = new byte[clip.samples * clip.channels * 2];

			var floatData = new float[clip.samples * clip.channels];
			// GetData fills the interleaved buffer from the clip start; each float is then scaled
			// by 32767 into 16-bit PCM.
			clip.GetData(floatData, 0);

			for (var i = 0; i < floatData.Length; i++)
			{
				intData[i] = (short)(floatData[i] * 32767.0f);
				var byteMemory = new byte[2];
				byteMemory = System.BitConverter.GetBytes(intData[i]);
				byteMemory.CopyTo(bytesData, i * 2);
			}

			writer.Write(bytesData, 0, bytesData.Length);
		}

		/// <summary>
		/// Converts WAV stream data to a TRS audio array.
		/// </summary>
		/// <returns><c>true</c>, if Wav Reader was conveted,</returns>
		/// <param name="reader">Reader.</param>
		/// <param name="streamLength">Length of the stream.</param>
		/// <param name="data">2-channel float array (time, channel).</param>
		/// <param name="sampleRate">Sample rate.</param>
		public static bool WavToArray(BinaryReader reader, long streamLength, out float[,] data, out int sampleRate)
		{
			// The out values are set before any read, so every early return leaves data null.
			// sampleRate may still hold the file's rate when a later check fails.
			sampleRate = 0;
			data = null;

			// RIFF
			if (!VerifyASCIIString(reader, "RIFF"))
			{
				return false;
			}

			// Chunk size (not that we need this)
			reader.ReadInt32();

			// WAVE
			if (!VerifyASCIIString(reader, "WAVE"))
			{
				return false;
			}
				
			// Marker ("fmt ")
			if (!VerifyASCIIString(reader, "fmt "))
			{
				return false;
			}

			// Subchunk size
			var subchunkSize = reader.ReadInt32();
			if (subchunkSize != 16 && subchunkSize != 18)
			{
				Debug.LogError("Format length is " + subchunkSize + ", expected 16 or 18!");
				return false;
			}

			// Audio format
			var audioFormat = reader.ReadUInt16();
			if (audioFormat != 1)
			{
				Debug.LogError("Wave type is " + audioFormat + ", only wave type 1 (PCM) is supported!");
				return false;
			}

			// Number of channels
			var channels = reader.ReadUInt16();

			// Sample rate
			sampleRate = reader.ReadInt32();

			// Byte rate (not that we need this)
			reader.ReadInt32();

			// Block align (not that we need this)
			reader.ReadUInt16();

			// Bits per sample
			var bitsPerSample = reader.ReadUInt16();
			if (bitsPerSample != 16)
			{
				Debug.LogError("Only 16-bit samples are currently supported!");
				return false;
			}

			// An 18-byte format chunk carries a size field and extra bytes, which are skipped so
			// the next read lands on the data tag. Any other chunk between fmt and data fails the
			// tag check.
			if (subchunkSize == 18)
			{
				// Extra param size
				var extraParamSize = reader.ReadInt16();
				// (And additional data that we're not using here)
				reader.ReadBytes(extraParamSize);
			}

			// Marker ("data")
			if (!VerifyASCIIString(reader, "data"))
			{
				return false;
			}

			// Data size
			var rawSize = reader.ReadInt32();

			// Two bytes per sample, so 4000 data bytes of stereo give 1000 frames.
			var pcmSize = 2; // 16 bits / 2 bytes per sample

			// Total bytes per channel
			var sampleCount = rawSize / pcmSize / channels;

			// "data" chunk, where every element is audio data: data[sample#, channel]
			data = new float[sampleCount, (int) channels];

			// Samples arrive interleaved: i % channels picks the channel, and the frame index
			// advances after the last channel of each frame. Dividing by 32768 keeps values in
			// [-1, 1).
			var outerIndex = 0;
			for (var i = 0; i < rawSize / pcmSize; i++)
			{
				var channel = i % channels;
				data[outerIndex, channel] = (float) reader.ReadInt16() / 32768.0f;
				if (channel == channels - 1)
				{
					outerIndex++;
				}
			}

			return true;
		}

		private static bool VerifyASCIIString(BinaryReader reader, string expected)
		{
			// Reads exactly as many bytes as the tag has, advancing the stream even on a mismatch.
			var str = Encoding.ASCII.GetString(reader.ReadBytes(expected.Length));
			if (str != expected)
			{
				Debug.LogError("Invalid string: " + str + ", expected " + expected + "!");
				return false;
			}

			return true;
		}
	}
}
