/*
 * Keeps a list of values per key on top of a Dictionary. Reading an unseen key through the indexer
 * stores an empty list, so ContainsKey is true after a mere read even with no values.
 */
using System.Collections.Generic;

/// <summary>
/// 키 하나에 값 목록. 없는 키를 읽으면 빈 목록을 만들어 돌려준다.
/// </summary>
public class MultiDictionary<TKey, TValue>
{
    private Dictionary<TKey, List<TValue>> _dic = new Dictionary<TKey, List<TValue>>();

    public List<TValue> this[TKey key]
    {
        get
        {
            List<TValue> list;
            if (!_dic.TryGetValue(key, out list))
            {
                list = new List<TValue>();
                _dic.Add(key, list);
            }
            return list;
        }
    }

    public void Add(TKey key, TValue value)
    {
        // Goes through the indexer, so the first Add for a key creates its list.
        this[key].Add(value);
    }

    public bool ContainsKey(TKey key)
    {
        return _dic.ContainsKey(key);
    }

    public void Clear()
    {
        _dic.Clear();
    }
}
