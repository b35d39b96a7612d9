/*
 * Grid helpers over block indexes written as a row letter followed by a 1-based column number,
 * such as B3. LoadBlockInfo must run first; it stores the passed dictionaries as they are. Index
 * movement works on the text itself, changing the letter for vertical offsets and the number for
 * horizontal ones. Direction and distance instead read row and column from the loaded row-column
 * map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public class BlockUtil : Singleton<BlockUtil>
    {
        private int m_Height, m_Width;
        private Dictionary<string, Block> m_BlockIndexToBlockMap;
        private Dictionary<string, (int row, int col)> m_BlockIndexToRowColMap;

        public void LoadBlockInfo(int height, int width, Dictionary<string, Block> blockIndexToBlockMap, Dictionary<string, (int row, int col)> blockIndexToRowColMap)
        {
            m_Height = height;
            m_Width = width;
            m_BlockIndexToBlockMap = blockIndexToBlockMap;
            m_BlockIndexToRowColMap = blockIndexToRowColMap;
        }

        /// <param name="blockIndex">block index</param>
        /// <returns>whether the block index is valid</returns>
        public bool IsBlockIndexValid(string blockIndex)
        {
            // The text after the first character must be an integer, or int.Parse throws.
            int col = int.Parse(blockIndex.Substring(1, blockIndex.Length - 1));
            // With height 3 and width 5, letters A to C and columns 1 to 5 pass the range test, so
            // D1 and A0 fail. An index in range but absent from the block map throws
            // KeyNotFoundException.
            if (blockIndex[0] >= 'A' && blockIndex[0] < 'A' + m_Height && col >= 1 && col <= m_Width)
            {
                if (m_BlockIndexToBlockMap[blockIndex].Type == BlockType.Invalid)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <param name="currentIndex">current block index</param>
        /// <param name="hOffset">horizontal offset; left is negative</param>
        /// <param name="vOffset">vertical offset; down is negative</param>
        /// <returns>block index after movement</returns>
        public string GetBlockIndex(string currentIndex, int hOffset, int vOffset)
        {
            // No range check is done, so results can fall off the grid. For example, B3 moved by
            // -1 and 1 gives C2, and A1 moved down gives @1, which IsBlockIndexValid rejects.
            int col = int.Parse(currentIndex.Substring(1, currentIndex.Length - 1));
            col += hOffset;
            string rowLetter = ((char)(currentIndex[0] + vOffset)).ToString();
            return rowLetter + col;
        }

        public string GetBlockIndex(string currentIndex, Toward toward, int offset)
        {
            // A Toward value other than the four cases leaves both offsets at 0 and returns the
            // same index.
            int h = 0, v = 0;
            switch (toward)
            {
                case Toward.Up:
                    {
                        v = offset;   
                        break;
                    }
                case Toward.Down:
                    {
                        v = -offset;
                        break;
                    }
                case Toward.Left:
                    {
                        h = -offset;
                        break;
                    }
                case Toward.Right:
                    {
                        h = offset;
                        break;
                    }
            }
            return GetBlockIndex(currentIndex, h, v);
        }

        public Direction GetDirection(string src, string dst)
        {
            var srcRC = m_BlockIndexToRowColMap[src];
            var dstRC = m_BlockIndexToRowColMap[dst];
            // Only the eight one-step moves map to a direction; the same block or any longer move
            // gives Error. Up is a row increase of one.
            var dcol = dstRC.col - srcRC.col;
            var drow = dstRC.row - srcRC.row;
            if (dcol == 0 && drow == 1) { return Direction.Up; }
            else if (dcol == 0 && drow == -1) { return Direction.Down; }
            else if (dcol == -1 && drow == 0) { return Direction.Left; }
            else if (dcol == 1 && drow == 0) { return Direction.Right; }
            else if (dcol == -1 && drow == 1) { return Direction.UpLeft; }
            else if (dcol == 1 && drow == 1) { return Direction.UpRight; }
            else if (dcol == -1 && drow == -1) { return Direction.DownLeft; }
            else if (dcol == 1 && drow == -1) { return Direction.DownRight; }

            return Direction.Error;
        }

        /// <summary>
        /// Calculate the Manhattan Distance between two blocks.
        /// </summary>
        /// <param name="start">starting block index</param>
        /// <param name="end">destination block index</param>
        /// <param name="straightCost">straight movement cost</param>
        public int GetManhattanDistance(string start, string end, int straightCost)
        {
            var startRC = m_BlockIndexToRowColMap[start];
            var endRC = m_BlockIndexToRowColMap[end];
            var dcol = System.Math.Abs(startRC.col - endRC.col);
            var drow = System.Math.Abs(startRC.row - endRC.row);
            // For example, going from row 0, column 0 to row 2, column 3 with cost 10 gives 50.
            return dcol * straightCost + drow * straightCost;
        }

        /// <summary>
        /// Calculate the Euclidian Distance between two blocks.
        /// </summary>
        /// <param name="start">starting block index</param>
        /// <param name="end">destination block index</param>
        /// <param name="straightCost">straight movement cost</param>
        public int GetEuclidianDistance(string start, string end, int straightCost)
        {
            var startRC = m_BlockIndexToRowColMap[start];
            var endRC = m_BlockIndexToRowColMap[end];
            int dcol = startRC.col - endRC.col;
            int drow = startRC.row - endRC.row;
            // Convert.ToInt32 rounds to the nearest integer, so one diagonal step at cost 10 gives
            // 14 rather than 14.14.
            return System.Convert.ToInt32(System.Math.Sqrt(dcol * dcol + drow * drow) * straightCost);
        }

        /// <summary>
        /// Calculate the Diagonal Distance between two blocks.
        /// </summary>
        /// <param name="start">starting block index</param>
        /// <param name="end">destination block index</param>
        /// <param name="straightCost">straight movement cost</param>
        /// <param name="diagCost">diagonal movement cost</param>
        public int GetDiagonalDistance(string start, string end, int straightCost, int diagCost)
        {
            var startRC = m_BlockIndexToRowColMap[start];
            var endRC = m_BlockIndexToRowColMap[end];
            int dcol = Mathf.Abs(startRC.col - endRC.col);
            int drow = Mathf.Abs(startRC.row - endRC.row);
            // Takes as many diagonal steps as the smaller difference allows and goes straight for
            // the rest; for example, dcol 3 and drow 1 with costs 10 and 14 give 14 + 10 * 2 = 34.
            int diagSteps = Mathf.Min(dcol, drow);
            int totalSteps = dcol + drow;
            return diagCost * diagSteps + straightCost * (totalSteps - 2 * diagSteps);
        }
    }
}
