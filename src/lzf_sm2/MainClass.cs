/*
 * Reads the single file named on the command line, encodes it with LZF for five buffer/look-ahead
 * splits and keeps the smallest result, which it writes next to the input with an .enc suffix. It
 * then decodes that result and compares it with the input byte by byte, so a run that returns 0
 * has checked the round trip; every failure path prints a message and returns 1.
 */
using System;
using System.IO;
using LZFlex;

namespace lzf_sm2
{
	class MainClass
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length == 1)
			{
				string sPath = args[0];
				if (File.Exists(sPath))
				{
					byte[] b = ReadFully(sPath);

					LZF LZFlow = null;
					LZF LZFnext;
					Int32 iLowestByteCnt = Int32.MaxValue;

					DateTime StartTime = System.DateTime.Now;

					byte i;
					// Buffer sizes 8 through 12, each paired with 16 minus it so the two sum to 16
					// as the constructor demands; i = 10 gives 10 and 6.
					for (i = 8; i < 13; i++)
					{

						Console.WriteLine("Now Trying " + i.ToString());

						LZFnext = new LZF(b, i, (byte)(16 - i));

						// An empty file gives no encoding to save.
						if (LZFnext.IsValid == false)
						{
							Console.WriteLine(sPath + " can not be encoded");
							return 1;
						}

						// Strict less-than keeps the earlier split when two sizes tie.
						if (LZFnext.GetSize < iLowestByteCnt)
						{
							LZFlow = LZFnext;
							iLowestByteCnt = LZFnext.GetSize;
							Console.WriteLine("Smallest Size now " + iLowestByteCnt.ToString());
						}

					}

					Console.WriteLine("Now saving " + sPath + ".enc");
					WriteBinary(sPath + ".enc", LZFlow.GetEnc());
	
					/* debug section */

					Console.WriteLine("Now decode ...");
					byte[] bDec = LZFlow.Decode();

					Console.Write("Now compare org and decoded ... ");
					if (Compare2ByteArrays(ref b, ref bDec) == false)
					{
						Console.Write("death\n");
						return 1;
					}

					DateTime EndTime = System.DateTime.Now;

					TimeSpan Diff = EndTime - StartTime;
				
					Console.Write("OK\n");
					Console.WriteLine("OK - needed " + ((long)Diff.TotalMilliseconds).ToString() + " Milliseconds\n");

					return 0;

				}
				else
					Console.WriteLine(sPath + " does not exist");
			}
			else
				Console.WriteLine("You have to specify exactly one bin file");
 
			return 1;
		}

		private static bool Compare2ByteArrays(ref byte[] b1, ref byte[] b2)
		{

			if (b1.Length != b2.Length)
				return false;
			for (int i = 0; i < b1.Length; i++)
				if (b1[i] != b2[i])
					return false;

			return true;
		}

		private static bool DeleteFile(string sPath)
		{
			try
			{
				// remove att.read att.
				File.SetAttributes(sPath, File.GetAttributes(sPath) & ~FileAttributes.ReadOnly);
				File.Delete(sPath);
				return true;
			}
			catch { return false; }
		}

		private static void WriteBinary(string sPath, byte[] bA)
		{

			// OpenOrCreate does not truncate, so deleting first stops a longer old file from
			// leaving trailing bytes.
			DeleteFile(sPath);
			FileStream oFileStream = new FileStream(sPath, FileMode.OpenOrCreate, FileAccess.Write);
			oFileStream.Write(bA, 0, bA.Length);
			oFileStream.Close();

		}

		/* ReadFully
		 * read file as binary and dynamic
		 * 
		 * it seem to be faster to read it in a weird way this, blocksize * 2
		 * */

		private static byte[] ReadFully(string sPath)
		{
			FileStream fs = new FileStream(sPath, FileMode.OpenOrCreate, FileAccess.Read);
			int BlockSize = 32768;
			byte[] b = new byte[BlockSize];

			int b_pos = 0;

			int iReadByte;
			while ((iReadByte = fs.Read(b, b_pos, b.Length - b_pos)) > 0)
			{
				b_pos += iReadByte;
				// On a full buffer, one ReadByte tells end of file from more data; a 32768-byte
				// file is returned as is, a 40000-byte one grows to 65536 and is trimmed at the
				// end.
				if (b_pos == b.Length)
				{
					int i = fs.ReadByte();
					if (i == -1)
					{
						fs.Close();
						return b;
					}
					else
					{
						byte[] bNew = new byte[b.Length * 2];
						Array.Copy(b, bNew, b.Length);
						bNew[b_pos] = (byte)i;
						b = bNew;
						b_pos++;
					}
				}
			}

			byte[] bRet = new byte[b_pos];
			Array.Copy(b, bRet, b_pos);
			fs.Close();

			return bRet;
		}

	}
}
