using System.Collections.Generic;

namespace ContactShare
{
    /// <summary>
    /// One group of the grouped contact list: the list shows Key as the group's header, then the
    /// items in their order.
    /// </summary>
    public class Group<T> : List<T>
    {
        public Group(string key, IEnumerable<T> items)
            : base(items)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
