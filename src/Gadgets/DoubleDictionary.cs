/*
 * Stores values under a pair of keys as a dictionary of inner dictionaries, with one inner
 * dictionary per first key. Add and the indexer setter create the inner dictionary when needed and
 * overwrite existing pairs. Remove drops an inner dictionary once it becomes empty, so entries
 * written only through these methods never leave an empty group behind. Enumeration flattens both
 * levels into DoubleKeyPairValue objects, and Equals compares two instances entry by entry.
 */
using UnityEngine;

namespace Gadgets
{
    // 定义两个Key的字典
    // 比如key为string和int. 或者string与string.
    /// <summary>
    /// 2-key dictionary.
    /// </summary>
    public class DoubleKeyDictionary<K, T, V> : System.Collections.Generic.IEnumerable<DoubleKeyPairValue<K, T, V>>, System.IEquatable<DoubleKeyDictionary<K, T, V>>
    {   
        //构造函数
        public DoubleKeyDictionary()
        {

            // OuterDictionary has a public setter, and every method below reads it on each call,
            // so assigning a new dictionary to it replaces all contents.
            OuterDictionary = new System.Collections.Generic.Dictionary<K, System.Collections.Generic.Dictionary<T, V>>();

        }

        //定义外部字典:2层字典关系 其中 K: 类目key Dictionary<T,V> 类目下映射关系
        public System.Collections.Generic.Dictionary<K, System.Collections.Generic.Dictionary<T, V>> OuterDictionary { get; set; }


        /// <summary>
        /// Works as insert-or-overwrite: an existing (key1, key2) pair gets the new value instead
        /// of throwing, which Dictionary.Add would do.
        /// </summary>
        public void Add(K key1, T key2, V value)
        {
            if (OuterDictionary.ContainsKey(key1))
            {
                if (OuterDictionary[key1].ContainsKey(key2))
                {
                    OuterDictionary[key1][key2] = value;
                }
                else
                {
                    System.Collections.Generic.Dictionary<T, V> temp = OuterDictionary[key1];
                    temp.Add(key2, value);
                    OuterDictionary[key1] = temp;
                }
            }
            else
            {
                // A new first key gets a fresh inner dictionary that holds just this one pair.
                System.Collections.Generic.Dictionary<T, V> inner = new System.Collections.Generic.Dictionary<T, V>();
                inner[key2] = value;
                OuterDictionary.Add(key1, inner);
            }
        }

        /// <summary>
        /// key1 must be present, because the indexer on OuterDictionary throws KeyNotFoundException
        /// otherwise; Dictionary.Remove ignores a missing key2 under an existing key1.
        /// </summary>
        public void Remove(K key1, T key2)
        {
            OuterDictionary[key1].Remove(key2);

            // 如果包含的是空的记录, 不合法, 要删除key1本身
            if (OuterDictionary[key1].Keys.Count == 0)
            {
                OuterDictionary.Remove(key1);
            }

        }

        /// <summary>
        /// Reading throws KeyNotFoundException if either key is absent; writing goes through Add,
        /// so it creates or overwrites.
        /// </summary>
        public V this[K index1, T index2]
        {
            get => OuterDictionary[index1][index2];
            set
            {
                this.Add(index1, index2, value);
            }
        }

        /// <summary>
        /// key1 is checked first so that the inner lookup runs only on a dictionary that exists.
        /// </summary>
        public bool ContainsKey(K key1, T key2)
        {
            bool output = false;
            if (OuterDictionary.ContainsKey(key1))
            {
                if (OuterDictionary[key1].ContainsKey(key2))
                {
                    output = true;
                }
            }


            return output;
        }

        /// <summary>
        /// Yields a new pair object for each entry, grouped by outer key, in the dictionaries' own
        /// enumeration order; changing a yielded pair does not change the stored value. Modifying
        /// the dictionary during enumeration makes the underlying Dictionary enumerator throw.
        /// </summary>
        public System.Collections.Generic.IEnumerator<DoubleKeyPairValue<K, T, V>> GetEnumerator()
        {
            foreach (System.Collections.Generic.KeyValuePair<K, System.Collections.Generic.Dictionary<T, V>> outerPair in OuterDictionary)
            {
                foreach (System.Collections.Generic.KeyValuePair<T, V> innerPair in outerPair.Value)
                {
                    yield return new DoubleKeyPairValue<K, T, V>(outerPair.Key, innerPair.Key, innerPair.Value);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


        // According to IEquatable

        /// <summary>
        /// Compare the OuterDictionary's contents with the other's contents.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(DoubleKeyDictionary<K, T, V> other)
        {
            // Check 1: 数量必须相等
            if (OuterDictionary.Keys.Count != other.OuterDictionary.Keys.Count)
            {
                return false;
            }

            // Once the first-key counts match, every first key here must exist in other with an
            // inner dictionary of the same count and equal values. Together the counts make the
            // key sets identical. Example: {a:{1:x}} against {a:{1:x, 2:y}} passes the outer count
            // but fails the inner count at a.
            bool result = true;
            // Check 2: 内容必须完全一样
            foreach (System.Collections.Generic.KeyValuePair<K, System.Collections.Generic.Dictionary<T, V>> outerPair in OuterDictionary)
            {
                if (!other.OuterDictionary.ContainsKey(outerPair.Key))
                {
                    result = false;
                }

                if (!result)
                {
                    break;
                }

                System.Collections.Generic.Dictionary<T, V> otherInnerDictionary = other.OuterDictionary[outerPair.Key];

                // The count check runs first and short-circuits, so CheckInnerDictionary only sees
                // inner dictionaries of equal size; there, finding each of this side's keys in the
                // other proves that the key sets match.
                result = outerPair.Value.Count == otherInnerDictionary.Count && CheckInnerDictionary(outerPair, otherInnerDictionary);

                if (!result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// innerItems is an outer entry, and only its Value is read. Values are compared with
        /// EqualityComparer&lt;V&gt;.Default, so a missing key or a differing value makes the
        /// result false. The loop keeps going after a mismatch, but the result stays false.
        /// </summary>
        private static bool CheckInnerDictionary(System.Collections.Generic.KeyValuePair<K, System.Collections.Generic.Dictionary<T, V>> innerItems,
            System.Collections.Generic.Dictionary<T, V> otherInnerDictionary)
        {
            bool result = true;
            foreach (System.Collections.Generic.KeyValuePair<T, V> innerKeyValPair in innerItems.Value)
            {
                if (!otherInnerDictionary.TryGetValue(innerKeyValPair.Key, out V otherValue) || !System.Collections.Generic.EqualityComparer<V>.Default.Equals(otherValue, innerKeyValPair.Value))
                {
                    result = false;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// DoubleKeyDictionary中用的类型之一.
    /// </summary>
    public class DoubleKeyPairValue<K, T, V>
    {
        // 构造函数
        public DoubleKeyPairValue(K key1, T key2, V value)
        {
            // A plain holder used as the enumeration element; it keeps no link back to the
            // dictionary.
            this.Key1 = key1;
            this.Key2 = key2;
            this.Value = value;
        }

        // 属性
        public K Key1 { get; set; }

        public T Key2 { get; set; }

        public V Value { get; set; }

        // 重载函数
        public override string ToString()
        {
            // Calls ToString on each part, so both keys and the value must be non-null.
            return this.Key1.ToString() + " - " + this.Key2.ToString() + " - " + this.Value.ToString();
        }
    }
}
