namespace LZFlex
{
	public partial class LZF
	{

		/// <summary>
		/// Returns the byte value that occurs least often in b, the lowest one on a tie; it
		/// becomes the token marker, so the escapes stay few.
		/// </summary>
		byte LeastUsed(ref byte[] b)
		{
			int[] iCount = new int[byte.MaxValue+1];

			for(int i = 0; i < b.Length; i++)
				iCount[b[i]]++;

			byte bLeast = 0;

			for(int i = 1; i < iCount.Length; i++)
				if (iCount[i] < iCount[bLeast])
					bLeast = (byte) i;

			return bLeast;

		}

	}

}
