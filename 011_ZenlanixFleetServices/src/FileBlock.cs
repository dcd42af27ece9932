/*
 * Splits a byte array into fixed-size blocks for transfer one at a time. The constructor computes
 * the block count; GetBlockData returns a given block.
 */
using System;

namespace Zenlanix.Fleet.Services
{
	public class FileBlock
	{

		public int BlockSize { private set; get; }
		public int TotalBlocks { private set; get; }

		byte[] Data = null;

		public FileBlock(int blocksize, byte[] data)
		{
			BlockSize = blocksize;
			Data = data;
			int remainder = 0;
			// Rounds the block count up. Example: 10 bytes with a block size of 4 gives 2
			// remainder 2, so 3 blocks. Block 2 starts at offset 8 and holds the last 2 bytes. A
			// block size of 0 throws DivideByZeroException.
			int blocks = Math.DivRem(data.Length, blocksize, out remainder);
			if (remainder > 0) blocks++;
			TotalBlocks = blocks;
		}

		public byte[] GetBlockData(int blockindex)
		{
			if (TotalBlocks == 1) //special case of a single block
			{
				// Returns the original array, not a copy, for any index.
				return Data;
			}
			else if (blockindex < (TotalBlocks - 1))
			{
				//standard block
				byte[] output = new byte[BlockSize];
				int srcOffset = blockindex * BlockSize;
				Buffer.BlockCopy(Data, srcOffset, output, 0, output.Length);
				return output;
			}
			else
			{
				//last block
				int srcOffset = blockindex * BlockSize;
				int remainingbytes = Data.Length - srcOffset;
				byte[] output = new byte[remainingbytes];
				Buffer.BlockCopy(Data, srcOffset, output, 0, output.Length);
				return output;
			}

		}
	}
}
