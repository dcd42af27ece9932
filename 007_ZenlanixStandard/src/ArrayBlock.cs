/*
 * Splits an array into fixed-size blocks. The constructor only counts how many blocks are needed,
 * and GetBlock copies one block's elements into a new array on each call. The last block may be
 * shorter.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Standard
{
    public class ArrayBlock<T>
    {
        readonly T[] _items;

        /// <summary>
        /// 区块的数量
        /// </summary>
        public int Length => this._length;

        int _blocksize = -1;

        /// <summary>
        /// 切割整个数组为指定大小的区块
        /// </summary>
        /// <param name="items"></param>
        /// <param name="blocksize"></param>
        public ArrayBlock(T[] items, int blocksize)
        {
            _items = items;
            this._blocksize = blocksize;

            int left;
            // Rounds the division up. For example, 10 items with blocksize 4 gives 2 remainder 2,
            // so there are 3 blocks. A blocksize of 0 throws DivideByZeroException, and an empty
            // array gives 0 blocks.
            int temp= Math.DivRem(items.Length, blocksize, out left);
            if (left > 0)
            {
                temp++;
            }
            this._length = temp;
        }

        int _length = 1;

        /// <summary>
        /// 按具体索引取得区块中的内容
        /// </summary>
        /// <param name="blockindex"></param>
        /// <returns></returns>
        public T[] GetBlock(int blockindex)
        {
            List<T> list = new List<T>();
            // For block 2 of 10 items with size 4, copying starts at index 8, adds items 8 and 9,
            // then stops at the array end. An element is added before any bound is checked, so a
            // start index past the array throws.
            var index = blockindex * this._blocksize;
            int items = 0;
            do
            {
                
                list.Add(_items[index]);
                items++;
                if (items == this._blocksize)
                {
                    break;
                }
                index++;
                if (index == _items.Length)
                {
                    break;
                }
            }
            while (true);

            return list.ToArray();
        }
    }
}
