using System;
using System.Collections;

namespace LZFlex
{
	public partial class LZF
	{

		/// <summary>
		/// Header: marker, window bits, look-ahead bits, original length (4 bytes, big-endian),
		/// encoded length incl. header (4 bytes, big-endian).
		/// </summary>
		const int HEADERSIZE = 11;

		byte[]	_bEnc = null;
		byte[]	_bHash = null;

		bool	_bValid = false;
		string	_sError = "";
		int		_iEncSize = 0;

		/// <summary>
		/// One list per byte value holds the input positions where that byte occurred, so a match
		/// search only visits candidates that share the first byte.
		/// </summary>
		ArrayList[]	alLastBytePos = new ArrayList[byte.MaxValue+1];

		public LZF(byte[] bOrg, byte bBufferSize, byte bLookAheadSize)
		{

			if (bOrg == null)
			{
				_sError = "Not a ByteStream";
				return;
			}

			if (bOrg.Length == 0)
			{
				_sError = "Size = 0";
				return;
			}

			int i;

			// The match token stores distance and length in exactly 16 bits, so the two field
			// widths must add up to 16.
			if ((bBufferSize+bLookAheadSize) != 16)
			{
				_sError = bBufferSize.ToString() + " + " + bLookAheadSize.ToString() + " = " + (bBufferSize+bLookAheadSize).ToString();
				_sError += "\nbut have to be 16 together (2^16 = 2Byte)";
				return;
			}

			if (bBufferSize < bLookAheadSize)
			{
				_sError = bBufferSize.ToString() + " < " + bLookAheadSize.ToString();
				_sError += "\nbut this is not very usefull ...";
			}

			/* create List of Positions translated from byte */

			for(i = 0; i < byte.MaxValue+1; i++)
				alLastBytePos[i] = new ArrayList();


			/* create Stream Hash to reduce compare time */

			_bHash = new byte[bOrg.Length];

			for(i = 0; i < bOrg.Length; i++)
				_bHash[i] = GenHash(ref bOrg, i);

			/* find used byte */

			byte bMarker = LeastUsed(ref bOrg);

			/* 
			 * 
			 * we can not say how much space we need, i decided to let the same as bOrg
			 * This does not be clever, but it is the best worst case.
			 * 
			 * */
			_bEnc = new byte[bOrg.Length+HEADERSIZE]; 

			/* Begin encoding */

			int iEncPos = HEADERSIZE;

			_bEnc[0] = bMarker;
			_bEnc[1] = bBufferSize;
			_bEnc[2] = bLookAheadSize;
			
			// Big-endian; Decode reads these four bytes back in the same order.
			_bEnc[3] = (byte) ((bOrg.Length	& 0xFF000000)	>> 24);
			_bEnc[4] = (byte) ((bOrg.Length	& 0x00FF0000)	>> 16);
			_bEnc[5] = (byte) ((bOrg.Length	& 0x0000FF00)	>> 8);
			_bEnc[6] = (byte) (bOrg.Length	& 0x000000FF);

			int iPos = 0;
			int iLength = 0;

			/* compare masks */

			int iBufferAndMask		= (1 << bBufferSize) - 1;
			// With 4 look-ahead bits the mask is 15, which also caps the match length.
			int iLookAheadAndMask	= (1 << bLookAheadSize) - 1;

			/* this is the longest count of identical bytes (with our settings upto 15) */

			int iHighestByteCnt = 0;
			int iLastPos		= -1;

			int iByteCnt		= 0;

			while(iPos < bOrg.Length)
			{

				/* add actual pos to list */

				alLastBytePos[bOrg[iPos]].Add(iPos);

				// FIX - we reach the end
				if ((iPos + iLookAheadAndMask) > (bOrg.Length-1))
					iLookAheadAndMask = bOrg.Length - iPos - 1;

				// find the start the next buffer
				iHighestByteCnt = SearchBack(ref bOrg, iLastPos, iByteCnt, iPos, iLookAheadAndMask, ref alLastBytePos[bOrg[iPos]], out iLength);

				// extend the buffer if it gets to small
				if (iEncPos + iHighestByteCnt + 4 > _bEnc.Length)
				{
					// A token takes at most 4 bytes, so growth here keeps every write in range.
					_bEnc		= (byte[]) ResizeArray(_bEnc, _bEnc.Length*2);
				}

				// use this to store the count of red bytes
				int iReadBytes = 0;

				// if it is shorter, it seems to be useless and would grow up to much
				if (iHighestByteCnt > 3)
				{

					// add read chars to Bytelist
					for(i = 1; i <= iHighestByteCnt; i++)
						alLastBytePos[bOrg[iPos+i]].Add(iPos+i);

					// move position conter forward
					iPos += iHighestByteCnt;

					// AND Mask

					_bEnc[iEncPos] = bMarker;

					iEncPos++;

					// i encode short, so i like the noration

					int	iWrite = iLength << (16 - bBufferSize);

					iWrite |= iHighestByteCnt;

					_bEnc[iEncPos] = (byte)	((iWrite	& 0xFF00)	>> 8);
					iEncPos++;
					_bEnc[iEncPos] = (byte)	(iWrite	& 0x00FF);
					iEncPos++;
					// Each match token ends with the next literal byte, so one token covers
					// length+1 input bytes.
					_bEnc[iEncPos] = bOrg[iPos];
					iEncPos++;

					iPos++;

					iReadBytes = iHighestByteCnt;

				}
				else
				{
					// needed to code the marker
					if (bOrg[iPos] == bMarker)
					{
						// A literal equal to the marker is written as a token of distance 0 and
						// length 0 followed by the marker, which Decode turns back into just that
						// byte.
						_bEnc[iEncPos] = bMarker;
						iEncPos++;
						_bEnc[iEncPos] = 0x00;
						iEncPos++;
						_bEnc[iEncPos] = 0x00;
						iEncPos++;
						_bEnc[iEncPos] = bMarker;
						iEncPos++;

						iPos++;
					}
					else
					{
						_bEnc[iEncPos] = bOrg[iPos];
						iEncPos++;
						iPos++;
					}

				}

				// accumulate count of read bytes

				if (iByteCnt < iBufferAndMask)
				{
					// iByteCnt tracks how much history lies behind the current position,
					// saturating at the window mask.
					iByteCnt += iReadBytes+1;

					if (iByteCnt > iBufferAndMask)
						iByteCnt = iBufferAndMask;

				}

				// the next one has prefecth bytes more ...

				iLastPos += iReadBytes+1;

			}

			// Trim to the written length; GetEnc returns this exact array.
			_bEnc = (byte[]) ResizeArray(_bEnc, iEncPos);

			_bEnc[7] =	(byte) ((iEncPos & 0xFF000000)	>> 24);
			_bEnc[8] =	(byte) ((iEncPos & 0x00FF0000)	>> 16);
			_bEnc[9] =	(byte) ((iEncPos & 0x0000FF00)	>> 8);
			_bEnc[10] =	(byte) (iEncPos & 0x000000FF);
			
			_iEncSize = iEncPos - HEADERSIZE;
			_bValid	  = true;


		}

		/// <summary>
		/// XOR of a byte and its next three; near the end only the byte itself is used.
		/// </summary>
		byte GenHash(ref byte[] b, int i)
		{
			byte bA = b[i];

			if (i < (b.Length -3))
				for(int iF = 1; iF < 4; iF++)
					bA =	(byte) (bA ^ (b[i+iF]));

			return bA;

		}

		/// <summary>
		/// Returns the longest match length and, in oPos, its distance back from the current
		/// position. Positions older than the window are pruned from the list.
		/// </summary>
		int SearchBack(ref byte[] b, int iBufferEnd, int iBufferLen, int iLAPos, int iLALen, ref ArrayList alBytePos, out int oPos)
		{

			oPos = 0;

			int i;
			int iMaxByteRead = 0;
			int iByteRead;

			int iBufferStart = iBufferEnd - iBufferLen;

			int iListCount = alBytePos.Count;

			// read list from end

			for(; iListCount > 0 && (int) alBytePos[iListCount-1] > iBufferStart; iListCount--)
			{
				iByteRead = 0;
				i = iLAPos;

				int iLALenEnd = iLAPos + iLALen;
				int iWindowPos = (int) alBytePos[iListCount-1];

				// Positions with different hashes are skipped without a byte compare.
				if (_bHash[i] == _bHash[iWindowPos])
				{

					for(;i < iLALenEnd && (iWindowPos+iByteRead) <= iBufferEnd; i++, iByteRead++)
					{
						if (b[i] != b[iWindowPos+iByteRead])
							break;
					}

					if (iByteRead > iMaxByteRead)
					{
						iMaxByteRead = iByteRead;
						// Distance counted back from the current position; Decode copies from
						// iBytePos minus this value.
						oPos = iBufferEnd - iWindowPos + 1;

						// lets make a short cut, what if she is equal 
						if (iMaxByteRead == iLALen)
						{
							// endloop ...
							iListCount = 0;
							break;
						}

					}

				}

			}

			// remove last entrys of the list, thease are to old to use
			if (iListCount > 0)
				alBytePos.RemoveRange(0, iListCount);

			return iMaxByteRead;

		}

		Array ResizeArray (Array oldArray, int newSize) 
		{ 
			int oldSize	= oldArray.Length; 
			Type elementType	= oldArray.GetType().GetElementType(); 
			Array newArray		= Array.CreateInstance(elementType, newSize); 
			int preserveLength	= System.Math.Min(oldSize,newSize); 

			if (preserveLength > 0) 
				Array.Copy (oldArray, newArray, preserveLength); 				
			return newArray; 
		}

		public byte[] Decode()
		{

			int l = (_bEnc[3]	<< 24);
			l |=	(_bEnc[4]	<< 16);
			l |=	(_bEnc[5]	<< 8);
			l |=	_bEnc[6];

			byte[] bDec = new byte[l];
			
			byte bTknMarker = _bEnc[0];
			byte bBuffer	= _bEnc[1];
			byte bLA		= _bEnc[2];
			// Overwritten by the first token before use.
			int i			= (_bEnc[1] << 8) | (_bEnc[2]);

			int iProgressCnt = HEADERSIZE;
			int iBytePos	= 0;

			while(iProgressCnt < _bEnc.Length)
			{
				if (_bEnc[iProgressCnt] == bTknMarker)
				{
					iProgressCnt++;
					i = (_bEnc[iProgressCnt] << 8);
					iProgressCnt++;
					i |= _bEnc[iProgressCnt];
					iProgressCnt++;

					// Length 0 means an escaped marker byte, so the copy loop is skipped and only
					// the trailing literal is written.
					int iPosL = i >> (16-bBuffer);
					int iLenL = i & AndMask(bLA);
		
					int iPos = iBytePos;

					for(int iC = 0; iC < iLenL; iC++)
					{
						bDec[iBytePos] = bDec[iPos-iPosL+iC];
						iBytePos++;
					}
				
					bDec[iBytePos] = _bEnc[iProgressCnt];
					iProgressCnt++;

					iBytePos++;

				}
				else
				{
					bDec[iBytePos] = _bEnc[iProgressCnt];
					iBytePos++;
					iProgressCnt++;
				}
			}

			return bDec;
			 
		}

		int AndMask(int cnt)
		{
			int iRet = 0x0000;

			for(int iC = 0; iC < cnt; iC++)
				iRet |= (1 << iC);

			return iRet;

		}

		public byte[] GetEnc()
		{
			return _bEnc;
		}


		/* properties */

		public bool IsValid
		{
			get
			{
				return _bValid;
			}

		}

		public int GetSize
		{
			get
			{

				// Includes the 11-byte header, matching the length of the trimmed array.
				return _iEncSize + HEADERSIZE;

			}

		}


		public string SizeHex
		{
			get
			{
				return this.GetSize.ToString("X");
			}
		}

	}

}
