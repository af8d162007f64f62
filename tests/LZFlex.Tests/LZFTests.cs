/*
 * Tests LZF and the command-line entry point lzf_sm2.MainClass.Main. The first test expects Main
 * to return 0 and write the smallest LZF encoding among the splits 8/8 to 12/4 to the input path
 * plus ".enc". The other tests pin one exact encoding, check Decode round trips, and check failure
 * codes and IsValid on bad input.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace LZFlex.Tests
{
	public class LZFTests
	{

		[Fact]
		public void ProgramSavesSmallestEncodingAndDecodesIt()
		{
			string sPath = Path.GetTempFileName();
			byte[] b = Encoding.ASCII.GetBytes(string.Concat(System.Linq.Enumerable.Repeat("the quick brown fox jumps over the lazy dog, ", 40)));
			File.WriteAllBytes(sPath, b);

			LZF LZFlow = null;
			// The strict less-than keeps the earlier split on a tie, starting from 8/8.
			for (byte i = 8; i < 13; i++)
			{
				LZF LZFnext = new LZF(b, i, (byte)(16 - i));
				if (LZFlow == null || LZFnext.GetSize < LZFlow.GetSize)
					LZFlow = LZFnext;
			}

			Assert.Equal(0, lzf_sm2.MainClass.Main(new string[] { sPath }));
			Assert.Equal(LZFlow.GetEnc(), File.ReadAllBytes(sPath + ".enc"));
			Assert.True(LZFlow.GetSize < b.Length);

			File.Delete(sPath);
			File.Delete(sPath + ".enc");
		}

		[Fact]
		public void ProgramRejectsWrongArgumentsMissingAndEmptyFile()
		{
			Assert.Equal(1, lzf_sm2.MainClass.Main(new string[0]));
			Assert.Equal(1, lzf_sm2.MainClass.Main(new string[] { "a", "b" }));
			// A new Guid name under the temp folder names a file that does not exist.
			Assert.Equal(1, lzf_sm2.MainClass.Main(new string[] { Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) }));

			// GetTempFileName creates an empty file, so this covers empty input.
			string sPath = Path.GetTempFileName();
			Assert.Equal(1, lzf_sm2.MainClass.Main(new string[] { sPath }));
			File.Delete(sPath);
		}

		[Fact]
		public void CompressWritesHeaderLiteralsAndToken()
		{
			// 0 and "abcde" as literals, then "abcd" 5 back as one token ending with the literal
			// "X"; 0x01 is the least-used byte, so it is the marker.
			LZF oLZF = new LZF(Encoding.ASCII.GetBytes("\0abcdeabcdX"), 12, 4);

			// After the marker and the two parameters come 11 (the input length) and 21 (the
			// length of the whole encoding), as four bytes each with the high byte first. The
			// token bytes 0x00 0x54 split into a 12-bit distance of 5 and a 4-bit length of 4.
			byte[] bExpected = {
				0x01, 12, 4, 0, 0, 0, 11, 0, 0, 0, 21,
				0x00, (byte)'a', (byte)'b', (byte)'c', (byte)'d', (byte)'e',
				0x01, 0x00, (5 << 4) | 4, (byte)'X' };

			Assert.True(oLZF.IsValid);
			Assert.Equal(bExpected, oLZF.GetEnc());
			Assert.Equal(21, oLZF.GetSize);
			Assert.Equal("15", oLZF.SizeHex);
		}

		[Fact]
		public void DecodeGivesBackTextAndEveryByteValue()
		{
			byte[] bText = Encoding.ASCII.GetBytes("abracadabra, abracadabra, abracadabra and cadabra again");
			byte[] bAll = new byte[512];
			// Since 7 is odd, i*7 mod 256 takes every byte value once in each run of 256 entries.
			for (int i = 0; i < bAll.Length; i++)
				bAll[i] = (byte)(i * 7);

			Assert.Equal(bText, new LZF(bText, 8, 8).Decode());
			Assert.Equal(bAll, new LZF(bAll, 8, 8).Decode());
		}

		[Fact]
		public void EscapedMarkerThreeBytesBeforeBufferEndDecodes()
		{
			// 1..255, 255..1, then 0 1 2: the one 0 is the marker, escaped 3 bytes before the buffer end.
			byte[] b = new byte[513];
			for (int i = 0; i < 255; i++)
			{
				b[i] = (byte)(i + 1);
				b[255 + i] = (byte)(255 - i);
			}
			// Index 510 is never written, so it stays 0.
			b[511] = 1;
			b[512] = 2;

			Assert.Equal(b, new LZF(b, 8, 8).Decode());
		}

		[Fact]
		public void InvalidInputLeavesIsValidFalse()
		{
			Assert.False(new LZF(null, 8, 8).IsValid);
			Assert.False(new LZF(new byte[0], 8, 8).IsValid);
			Assert.False(new LZF(new byte[] { 1, 2, 3 }, 8, 7).IsValid);
		}

	}

}
