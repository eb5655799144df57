/*
 * Orders strings so that digit runs compare by number, which puts file2 before file10. Each string
 * is split once into text and digit parts and cached. Parts are compared pairwise until one
 * differs, and isAscending flips the sign for descending order. Dispose empties and drops the
 * cache, after which the comparer must not be used.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace Gadgets
{
    /// <summary>
    /// 自然排序
    /// </summary>
    public class NaturalSortComparer<T> : IComparer<string>, IDisposable
    {
        private bool isAscending;

        /// <summary>
        /// 构造函数: 默认排序为正序.
        /// </summary>
        public NaturalSortComparer(bool inAscendingOrder = true)
        {
            this.isAscending = inAscendingOrder;
        }

        private Dictionary<string, string[]> table = new Dictionary<string, string[]>();

        /// <summary>
        /// 比较两个值
        /// </summary>
        int IComparer<string>.Compare(string x, string y)
        {
            if (x == y)
                return 0;

            string[] x1, y1;
            if (!this.table.TryGetValue(x, out x1))
            {
                // " ", string.Empty: 将所有的空格用empty(即消除, "")替代
                // "([0-9]+)": 正则匹配数字, 按数字分段
                x1 = Regex.Split(x.Replace(" ", string.Empty), "([0-9]+)");
                // The capturing group keeps each digit run as its own element, and spaces are
                // removed first, so "file 10b" becomes ["file", "10", "b"]; results are cached
                // under the original string.
                this.table.Add(x, x1);
            }
            
            if (!this.table.TryGetValue(y, out y1))
            {
                y1 = Regex.Split(y.Replace(" ", string.Empty), "([0-9]+)");
                this.table.Add(y, y1);
            }

            int returnVal;
            for (int i = 0; i < x1.Length && i < y1.Length; i++)
            {
                if (x1[i] != y1[i])
                {
                    returnVal = PartCompare(x1[i], y1[i]);
                    return this.isAscending ? returnVal : -returnVal;
                }
            }

            // When all shared parts are equal, the string with more parts sorts first in ascending
            // order.
            if (y1.Length > x1.Length)
                returnVal = 1;
            else if (x1.Length > y1.Length)
                returnVal = -1;
            else
                returnVal = 0;

            return this.isAscending ? returnVal : -returnVal;
        }
        
        private static int PartCompare(string left, string right)
        {
            int x, y;
            // Two parts compare as numbers only when both parse as int; text parts, and digit runs
            // too long for int, use string.CompareTo.
            if (!int.TryParse(left, out x))
                return left.CompareTo(right);

            if (!int.TryParse(right, out y))
                return left.CompareTo(right);

            return x.CompareTo(y);
        }

        public void Dispose()
        {
            this.table.Clear();
            this.table = null;
        }
    }
}
