// Stand-in for the host SDK's web application framework: a snapshot of a dictionary, so that
// entries can be removed while going through it.
using System.Collections.Generic;
using System.Linq;

namespace WB.Utility
{
	public class DictionaryAnalyzer<K, V>
	{
		public DictionaryAnalyzer(Dictionary<K, V> dictionary)
		{
			lock (dictionary)
			{
				Keys = dictionary.Keys.ToArray();
				Values = dictionary.Values.ToArray();
			}
		}

		public K[] Keys { get; }
		public V[] Values { get; }
		public int Count { get { return Keys.Length; } }
	}
}
